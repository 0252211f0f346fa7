/*
 * Turns raw byte frames of blood-pressure readings into lists of Data records, or into timestamp
 * strings for memo frames. Each public parser first runs CheckSumData over the whole frame and
 * returns false with an empty list when the last byte does not match. Otherwise it walks
 * fixed-size records from a fixed offset: 7 bytes each, or 8 in the E315 layout. Systole, diastole
 * and pulse are read as plain byte values, and the measurement time is read as bit fields packed
 * across the following bytes. The usual, diagnostic and ABP parsers then append extra entries read
 * after the measurements, such as the Average/Day/Night or Average/Morning/Evening summaries. The
 * two ABP parsers share the static ErrCount, which they zero on entry and raise for each error
 * record.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace WatchBPO3.Decode
{
    public abstract class DataParser
    {
        /// <summary>
        /// This field is static, so every caller shares it. ParseABPData and ParseABPDataE315 set
        /// it to zero on entry, even when the checksum then fails, and add one for each record
        /// whose first two bytes are 0x45 and 0x72. Read it right after the parse it is meant to
        /// describe.
        /// </summary>
        public static int ErrCount =0;

        /// <summary>
        /// 測量資料是否正確Checksum
        /// </summary>
        /// <param name="DataAry"></param>
        /// <param name="size"></param>
        /// <returns></returns>
        private static bool CheckSum(byte[] DataAry, int size)
        {
            byte checksum = 0;
            try
            {
                //Data Sum
                for (int i = 1; i <= size - 3; i++)
                {
                    checksum += DataAry[i];
                }
            }
            catch (Exception)
            {
            }
            //Getting cecksum
            Encoding ascii = Encoding.ASCII;
            char[] sourceAry;
            sourceAry = string.Format("{0:X2}", checksum).ToCharArray();
            char[] _sourceAry = new char[] { sourceAry[sourceAry.Length - 2], sourceAry[sourceAry.Length - 1] };
            Byte[] byteAry = ascii.GetBytes(_sourceAry);
            //check Checksum
            if (DataAry[size - 2] == byteAry[0] && DataAry[size - 1] == byteAry[1])
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// 量測資料是否正確Checksum
        /// </summary>
        /// <param name="DataAry"></param>
        /// <param name="size"></param>
        /// <returns></returns>
        private static bool CheckSumData(byte[] DataAry, int size)
        {
            // Adds bytes 1 through size-2 into a byte, which wraps modulo 256, then compares that
            // sum's two-digit hex text with the hex text of the last byte. Byte 0 and the last
            // byte are left out of the sum, so the test amounts to last byte == sum mod 256.
            // Example: for frame 02 F0 20 10, F0 + 20 = 0x110, which wraps to 0x10 and matches the
            // last byte, so the result is true.
            byte checksum = 0;
            try
            {
                // A size of 0 skips the loop but then reads DataAry[-1], which throws. The catch
                // below turns that, and any other out-of-range index, into a false result instead
                // of letting it escape.
                for (int i = 1; i <= size - 2; i++)
                {
                    checksum += DataAry[i];
                }
                char[] sourceAry;
                sourceAry = string.Format("{0:X2}", checksum).ToCharArray();
                // X2 always yields exactly two characters for a byte (at most "FF"), so characters
                // 0 and 1 are the whole sum text.
                string _sourceAry = string.Format("{0}{1}", sourceAry[0], sourceAry[1]);
                if (string.Format("{0:X2}", DataAry[size - 1]) == _sourceAry)
                {
                    return true;
                }                
                return false;
            }
            catch (Exception)
            {
            }
            return false;
        }

        /// <summary>
        /// 取得ID
        /// </summary>
        /// <param name="dataAry"></param>
        /// <returns></returns>
        private static string GetIDInData(byte[] dataAry)
        {
            string deviceID = String.Empty;
            int i = 1;
            int y = 9;
            while (i <= 22)
            {
                string temp = FormatTransfer.ByteToString(new byte[] {
                                dataAry[y],
                                dataAry[++y]
                                });
                //空字符移除
                if (temp != "\0" && !string.IsNullOrWhiteSpace(temp))
                {
                    deviceID += temp;
                }
                i += 2;
                y++;
            }

            return deviceID;
        }

        #region Data

        /// <summary>
        /// Parsing Usual Data
        /// </summary>
        /// <param name="dataAry"></param>
        /// <param name="usuData"></param>
        /// <returns></returns>
        public static bool ParseUsuData(byte[] dataAry, out List<Data> usuData)
        {
            // The list is created before the checksum test, so a false return hands back an empty
            // list rather than null.
            usuData = new List<Data>();            
            //檢查量測資料正確性
            if (!CheckSumData(dataAry, dataAry.Length))
            {
                return false;
            }
            // Byte 1 holds the record count plus one. A value of 0 gives -1, which skips the loop
            // and makes the trailing entry below read its three bytes from indices 1 to 3.
            int counts = dataAry[1]-1;
            // When byte 7 equals 1, the count taken from byte 1 is replaced by 250. The loop and
            // the trailing entry then read indices up to 10 + 7*250 = 1760.
            if (dataAry[7] == 1)
            {
                counts = 250;//以防device發生異常，若計數大於等於為250時則自動改成250
            }

            //量測資料
            for (int i = 0; i < counts; i++)
            {
                // Record i occupies bytes 8+7i to 14+7i: systole, diastole and pulse as plain byte
                // values, then three date bytes and a flag byte. The first record starts at index
                // 8; the other parsers in this class start their records at index 1.
                Data usual = new Data()
                {
                    Systole = dataAry[(1 + 7 * (i + 1))].ToString(),
                    Diastole = dataAry[(2 + 7 * (i + 1))].ToString(),
                    Pulse = dataAry[(3 + 7 * (i + 1))].ToString()
                };

                // The result is used as an eight-character string of '0' and '1'. The code indexes
                // characters 0 to 7 and passes slices to Convert.ToByte with base 2, which throws
                // FormatException on any other character; nothing here catches it.
                string year = FormatTransfer.To8bit(FormatTransfer.ByteToString(dataAry[(4 + 7 * (i + 1))]));
                string day = FormatTransfer.To8bit(FormatTransfer.ByteToString(dataAry[(5 + 7 * (i + 1))]));
                string time = FormatTransfer.To8bit(FormatTransfer.ByteToString(dataAry[(6 + 7 * (i + 1))]));

                //高低血壓判斷
                string high = FormatTransfer.To8bit(FormatTransfer.ByteToString(dataAry[(7 + 7 * (i + 1))]));

                string case_year = string.Empty;

                // Fields are packed across the strings. Year is high[0] + year[0..3] (5 bits),
                // month is year[4..7], day is day[0..4], hour is day[5..7] + time[0..1], and
                // minute is time[2..7]. Example: high[0]='0', year "00010010", day "00011001" and
                // time "00000101" decode to year 1, month 2, day 3, hour 4, minute 5.
                case_year += high[0];
                for (int a = 0; a < 4; a++)
                {
                    case_year += year[a];
                }
                // Five bits give 0 to 31, so the year text runs from 2000 to 2031. The 4-bit month
                // can hold 0 to 15 and is written as decoded.
                int D_year = Convert.ToByte(case_year, 2);
                string casestr_year = string.Format("20{0:00}", D_year);

                string case_month = string.Empty;
                for (int a = 4; a < 8; a++)
                {
                    case_month += year[a];
                }
                int D_month = Convert.ToByte(case_month, 2);

                string case_day = string.Empty;

                for (int a = 0; a < 5; a++)
                {
                    case_day += day[a];
                }
                int D_day = Convert.ToByte(case_day, 2);

                string case_hour = string.Empty;
                for (int a = 5; a < 8; a++)
                {
                    case_hour += day[a];
                }
                for (int a = 0; a < 2; a++)
                {
                    case_hour += time[a];
                }
                int D_hour = Convert.ToByte(case_hour, 2);

                string case_minute = string.Empty;
                for (int a = 2; a < 8; a++)
                {
                    case_minute += time[a];
                }
                int D_minute = Convert.ToByte(case_minute, 2);

                // Month and day both zero marks a slot without a usable time, shown as "---". A
                // zero in only one of them is still formatted.
                if (D_month == 0 && D_day == 0)
                {
                    usual.MeasureDateTime = "---";
                }
                else
                {
                    // Month and day are not zero-padded here, so the packed example above gives
                    // "2001-2-3 04:05"; the ABP parsers pad them to two digits.
                    usual.MeasureDateTime = string.Format("{0}-{1}-{2} {3:00}:{4:00}", casestr_year, D_month, D_day, D_hour, D_minute);
                }
                //Arrhythmia
                if (high[7] != '0')
                {
                    usual.Arr = ArrhythmiaEnum.AFIB;
                }
                else
                {
                    usual.Arr = ArrhythmiaEnum.noArr;
                }
                // Any character other than '0' at position 7 of the flag string selected AFIB just
                // above; only '0' gives noArr.
                usual.DataType = Data.DataTypeEnum.usual;
                usuData.Add(usual);
            }

            //ID            
            Data id = new Data()
            {
                Systole = dataAry[(8 + 7 * counts)].ToString(),
                Diastole = dataAry[(9 + 7 * counts)].ToString(),
                Pulse = dataAry[(10 + 7 * counts)].ToString(),
                MeasureDateTime = "---",
                DataType = Data.DataTypeEnum.usual
            };
            // After the measurements, one more group at 8+7*counts is read for systole, diastole
            // and pulse only, with time "---". A successful result therefore holds counts + 1
            // entries. Example: byte 1 = 4 gives three measurements at indices 8, 15 and 22, and
            // this entry at 29.
            usuData.Add(id);
            return true;
        }

        /// <summary>
        /// Parsing Diagnostic Data
        /// </summary>
        /// <param name="dataAry"></param>
        /// <param name="diagData"></param>
        /// <returns></returns>
        public static bool ParseDiagData(byte[] dataAry, out List<Data> diagData)
        {
            // The list exists before the checksum test, so a false return comes with an empty
            // list.
            diagData = new List<Data>();
            Data dgData;
            // The record count is fixed at 56, not read from the frame. Records start at index 1,
            // and the 56 records plus three summaries read up to index 3 + 7*58 = 409. A frame
            // that passes the checksum but is shorter throws IndexOutOfRangeException.
            int counts = 56 ;
            /*
             * 收到原始資料會多傳一回合Checksum與END部分(共8回合)
             * 針對第一回和最後一回合(削頭去尾)，其餘皆為(56)回合
             */
            //量測資料正確性檢查
            if (!CheckSumData(dataAry, dataAry.Length))
            {
                return false;
            }
            //量測資料
            for (int i = 0; i < counts; i++)
            {                
                // Record i sits at 1+7i with the same seven-byte order as in ParseUsuData: three
                // readings, two date bytes, a time byte and the flag byte.
                dgData = new Data()
                {
                    Systole = dataAry[(1 + 7 * i)].ToString(),
                    Diastole = dataAry[(2 + 7 * i)].ToString(),
                    Pulse = dataAry[(3 + 7 * i)].ToString(),
                };
                // A zero reading is shown as "---". The summary entries appended after the loop
                // keep their zeros.
                if (dgData.Systole == "0")
                {
                    dgData.Systole = "---";
                }
                if (dgData.Diastole == "0")
                {
                    dgData.Diastole = "---";
                }
                if (dgData.Pulse == "0")
                {
                    dgData.Pulse = "---";
                }

                // Uses the same packed date layout as ParseUsuData, with the bytes taken from
                // record i at 1+7i.
                string year = FormatTransfer.To8bit(FormatTransfer.ByteToString(dataAry[(4 + 7 * i)]));
                string day = FormatTransfer.To8bit(FormatTransfer.ByteToString(dataAry[(5 + 7 * i)]));
                string time = FormatTransfer.To8bit(FormatTransfer.ByteToString(dataAry[(6 + 7 * i)]));
                string high = FormatTransfer.To8bit(FormatTransfer.ByteToString(dataAry[(7 + 7 * i)]));

                string case_year = string.Empty;

                case_year += high[0];
                for (int a = 0; a < 4; a++)
                {
                    case_year += year[a];
                }
                int D_year = Convert.ToByte(case_year, 2);
                string casestr_year = string.Format("20{0:00}", D_year);
                string case_month = string.Empty;

                for (int a = 4; a < 8; a++)
                {
                    case_month += year[a];
                }
                // Month and day are kept as text here, so the empty-slot test below compares them
                // with "0". The output format matches ParseUsuData and is unpadded.
                string D_month = Convert.ToByte(case_month, 2).ToString();

                string case_day = string.Empty;

                for (int a = 0; a < 5; a++)
                {
                    case_day += day[a];
                }
                string D_day = Convert.ToByte(case_day, 2).ToString();

                string case_hour = string.Empty;
                for (int a = 5; a < 8; a++)
                {
                    case_hour += day[a];
                }
                for (int a = 0; a < 2; a++)
                {
                    case_hour += time[a];
                }
                int D_hour = Convert.ToByte(case_hour, 2);

                string case_minute = string.Empty;

                for (int a = 2; a < 8; a++)
                {
                    case_minute += time[a];
                }
                int D_minute = Convert.ToByte(case_minute, 2);

                if (D_month == "0" && D_day == "0")
                {
                    dgData.MeasureDateTime = "---";
                }
                else
                {
                    dgData.MeasureDateTime = string.Format("{0}-{1}-{2} {3:00}:{4:00}", casestr_year, D_month, D_day, D_hour, D_minute);
                }
             
                //Arrhythmia
                if (high[7] != '0')
                {
                    dgData.Arr = ArrhythmiaEnum.AFIB;
                }
                else
                {
                    dgData.Arr = ArrhythmiaEnum.noArr;
                }

                // Position 5 of the flag string gives am and position 6 gives pm; position 5 wins
                // when both are set. When neither is set, Ampm keeps the value the new Data gave
                // it.
                if (high[5] != '0')
                {
                    dgData.Ampm = Data.AMPM.am;
                }
                else if (high[6] != '0')
                {
                    dgData.Ampm = Data.AMPM.pm;
                }
                dgData.DataType = Data.DataTypeEnum.diagnostic;
               
                diagData.Add(dgData);
            }

            //Average
            dgData = new Data()
            {
                Systole = dataAry[(1 + 7 * counts)].ToString(),
                Diastole = dataAry[(2 + 7 * counts)].ToString(),
                Pulse = dataAry[(3 + 7 * counts)].ToString(),
                MeasureDateTime = "Average",
                DataType = Data.DataTypeEnum.diagnostic
            };
            // Three summary groups follow the 56 records, at 1+7*56 = 393, 400 and 407. They are
            // labelled Average, Morning and Evening through MeasureDateTime, and only their first
            // three bytes are read.
            diagData.Add(dgData);

            dgData = new Data()
            {
                Systole = dataAry[(1 + 7 * (counts + 1))].ToString(),
                Diastole = dataAry[(2 + 7 * (counts + 1))].ToString(),
                Pulse = dataAry[(3 + 7 * (counts + 1))].ToString(),
                MeasureDateTime = "Morning",
                DataType = Data.DataTypeEnum.diagnostic
            };
            diagData.Add(dgData);

            dgData = new Data()
            {
                Systole = dataAry[(1 + 7 * (counts + 2))].ToString(),
                Diastole = dataAry[(2 + 7 * (counts + 2))].ToString(),
                Pulse = dataAry[(3 + 7 * (counts + 2))].ToString(),
                MeasureDateTime = "Evening",
                DataType = Data.DataTypeEnum.diagnostic
            };
            diagData.Add(dgData);
            return true;
        }

        /// <summary>
        /// Parse Memo Data
        /// </summary>
        /// <param name="dataAry"></param>
        /// <param name="memoData"></param>
        /// <returns></returns>
        public static bool ParseMemoData(byte[] dataAry, out List<string> memoData)
        {
            // Memo frames use a flat layout. Each 7-byte group from index 1 holds year, month,
            // day, hour, minute and second as plain bytes rather than bit fields, and the seventh
            // byte of each group is not read.
            memoData = new List<string>();

            if (!CheckSumData(dataAry, dataAry.Length))
            {
                return false;
            }

            // The count comes from the length, and integer division drops leftover bytes. Example:
            // a 15-byte frame gives (15-1)/7 = 2 groups at 1..6 and 8..13, leaving byte 14 for the
            // checksum.
            int counts = (dataAry.Length - 1) / 7;

            for (int i = 0; i < counts; i++)
            {
                int year = dataAry[(1 + 7 * (i))];
                int month = dataAry[(2 + 7 * (i))];
                int day = dataAry[(3 + 7 * (i))];
                int hour = dataAry[(4 + 7 * (i))];
                int minute = dataAry[(5 + 7 * (i))];
                int second = dataAry[(6 + 7 * (i))];
                // Bytes 1, 2, 3, 4, 5 and 6 become "2001-02-03 04:05:06". The year byte is printed
                // after a literal 20, so values of 100 or more give more than four year digits.
                string tmp = string.Format("20{0:00}-{1:00}-{2:00} {3:00}:{4:00}:{5:00}", year, month, day, hour, minute, second);
                memoData.Add(tmp);
            }

            return true;
        }

        /// <summary>
        /// Parsing ABPM Data
        /// </summary>
        /// <param name="dataAry"></param>
        /// <param name="abpData"></param>
        /// <returns></returns>
        public static bool ParseABPData(byte[] dataAry, out List<Data> abpData)
        {
            // ErrCount is zeroed before the checksum test, so a rejected frame also leaves it at
            // 0.
            ErrCount = 0;
            abpData = new List<Data>();
            if (!CheckSumData(dataAry, dataAry.Length))
            {
                return false;
            }
            // All but 22 bytes are taken as 7-byte records, and three summary groups follow them.
            // Example: a 113-byte frame gives (113-22)/7 = 13 records at 1+7i and summaries
            // starting at 92, 99 and 106.
            int counts = (dataAry.Length - 22) / 7;     //bytes - 22    for 14 set  & 1 start(2 bytes, Bluetooth lock Id1 &2) & 2 end(checksum & lock ta)
            
            for (int i = 0; i < counts; i++)
            {
                Data abpm = new Data();

                // A record whose first two bytes are 0x45 and 0x72 is treated as an error record,
                // and its third byte selects the code. Its date bytes are still decoded below.
                if (dataAry[(1 + 7 * i)] == 0x45 && dataAry[(2 + 7 * i)] == 0x72)
                {
                    ErrCount++;
                    //Er1:the signal is too weak
                    //Er2:error signal
                    //Er3:no pressure in the cuff.
                    //Er4:System error
                    //Er5:inflation stopped due to check measurement noise
                    switch (dataAry[(3 + 7 * i)])
                    {
                        case 1:
                            abpm.Err = "Er 1";
                            abpm.ErrMsg = Data.ErrMsgEnum.SignalsIsTooWeak;
                            break;
                        case 2:
                            abpm.Err = "Er 2";
                            abpm.ErrMsg = Data.ErrMsgEnum.ErrorSignal;
                            break;
                        case 3:
                            abpm.Err = "Er 3";
                            abpm.ErrMsg = Data.ErrMsgEnum.NoPressureInTheCuff;
                            break;
                        case 5:
                            abpm.Err = "Er 5";
                            abpm.ErrMsg = Data.ErrMsgEnum.AbnormalResult;
                            break;
                        // Code 0x42 is mapped to a low-battery report rather than a numbered
                        // error. Codes other than 1, 2, 3, 5 and 0x42 leave Err and ErrMsg as the
                        // new Data had them.
                        case 0x42:
                            abpm.Err = "Low Battery";
                            abpm.ErrMsg = Data.ErrMsgEnum.LowBattery;
                            break;
                        default:

                            break;
                    }
                    // The Err text is copied into all three reading columns, so the error appears
                    // wherever a value would be shown.
                    abpm.Systole = abpm.Err;
                    abpm.Diastole = abpm.Err;
                    abpm.Pulse = abpm.Err;
                }
                else
                {
                    abpm.Systole = dataAry[(1 + 7 * i)].ToString();
                    abpm.Diastole = dataAry[(2 + 7 * i)].ToString();
                    abpm.Pulse = dataAry[(3 + 7 * i)].ToString();
                }
                // Zero readings become "---". The Err texts set above are not "0", so error
                // records pass through this step unchanged.
                if (abpm.Systole == "0")
                {
                    abpm.Systole = "---";
                }
                if (abpm.Diastole == "0")
                {
                    abpm.Diastole = "---";
                }
                if (abpm.Pulse == "0")
                {
                    abpm.Pulse = "---";
                }

                string year = FormatTransfer.To8bit(FormatTransfer.ByteToString(dataAry[(4 + 7 * i)]));
                string day = FormatTransfer.To8bit(FormatTransfer.ByteToString(dataAry[(5 + 7 * i)]));
                string time = FormatTransfer.To8bit(FormatTransfer.ByteToString(dataAry[(6 + 7 * i)]));
                string high = FormatTransfer.To8bit(FormatTransfer.ByteToString(dataAry[(7 + 7 * i)]));

                string case_year = string.Empty;
                case_year += high[0];
                for (int a = 0; a < 4; a++)
                {
                    case_year += year[a];
                }
                int D_year = Convert.ToByte(case_year, 2);
                string case_month = string.Empty;
                for (int a = 4; a < 8; a++)
                {
                    case_month += year[a];
                }
                
                int D_month = Convert.ToByte(case_month, 2);
                string case_day = string.Empty;

                for (int a = 0; a < 5; a++)
                {
                    case_day += day[a];
                }
                int D_day = Convert.ToByte(case_day, 2);
                string case_hour = string.Empty;
                for (int a = 5; a < 8; a++)
                {
                    case_hour += day[a];
                }
                for (int a = 0; a < 2; a++)
                {
                    case_hour += time[a];
                }
                int D_hour = Convert.ToByte(case_hour, 2);
                string case_minute = string.Empty;

                for (int a = 2; a < 8; a++)
                {
                    case_minute += time[a];
                }
                int D_minute = Convert.ToByte(case_minute, 2);
                if (D_month == 0 && D_day == 0)
                {
                    abpm.MeasureDateTime = "---";
                }
                else
                {
                    // Unlike ParseUsuData, month and day are padded to two digits, so the packed
                    // example gives "2001-02-03 04:05".
                    abpm.MeasureDateTime = string.Format("20{0:00}-{1:00}-{2:00} {3:00}:{4:00}", D_year, D_month, D_day, D_hour, D_minute);
                }
                
                //Arrhythmia
                if (high[7] != '0')
                {
                    abpm.Arr = ArrhythmiaEnum.AFIB;
                }
                else if (high[1] != '0')
                {
                    abpm.Arr = ArrhythmiaEnum.PAD;
                }
                else
                {
                    abpm.Arr = ArrhythmiaEnum.noArr;
                }

                // Arr above took AFIB from position 7 before PAD from position 1. Here position 5
                // gives am over position 6 for pm, and position 1 gives night over position 4 for
                // day, so position 1 marks both PAD and night. Fields with no matching bit keep
                // the new Data's values.
                if (high[5] != '0')
                {
                    abpm.Ampm = Data.AMPM.am;
                }
                else if (high[6] != '0')
                {
                    abpm.Ampm = Data.AMPM.pm;
                }
                if (high[1] != '0')
                {
                    abpm.DayNight = Data.DayNightEnum.night;
                }
                else if (high[4] != '0')
                {
                    abpm.DayNight = Data.DayNightEnum.day;
                }
                abpm.DataType = Data.DataTypeEnum.ABP;
                abpData.Add(abpm);
            }

            //Average
            Data average = new Data()
            {
                Systole = dataAry[(1 + 7 * counts)].ToString(),
                Diastole = dataAry[(2 + 7 * counts)].ToString(),
                Pulse = dataAry[(3 + 7 * counts)].ToString(),
                MeasureDateTime = "Average",
                DataType = Data.DataTypeEnum.ABP
            };
            // The summary groups after the records are read for systole, diastole and pulse only
            // and labelled Average, Day and Night. They skip both the error-record check and the
            // zero-to-"---" step.
            abpData.Add(average);

            //Day
            Data daytime = new Data()
            {
                Systole = dataAry[(1 + 7 * (counts + 1))].ToString(),
                Diastole = dataAry[(2 + 7 * (counts + 1))].ToString(),
                Pulse = dataAry[(3 + 7 * (counts + 1))].ToString(),
                MeasureDateTime = "Day",
                DataType = Data.DataTypeEnum.ABP
            };
            abpData.Add(daytime);

            //Night
            Data nighttime = new Data()
            {
                Systole = dataAry[(1 + 7 * (counts + 2))].ToString(),
                Diastole = dataAry[(2 + 7 * (counts + 2))].ToString(),
                Pulse = dataAry[(3 + 7 * (counts + 2))].ToString(),
                MeasureDateTime = "Night",
                DataType = Data.DataTypeEnum.ABP
            };
            abpData.Add(nighttime);
            return true;
        }
                
        /// <summary>
        /// Parsing ABPM Data
        /// </summary>
        /// <param name="dataAry"></param>
        /// <param name="abpDataE315"></param>
        /// <returns></returns>
        public static bool ParseABPDataE315(byte[] dataAry, out List<Data> abpDataE315)
        {
            // E315
            ErrCount = 0;
            // Follows the same flow as ParseABPData, but with 8-byte records whose eighth byte is
            // MAP. ErrCount is likewise reset before the checksum test.
            abpDataE315 = new List<Data>();
            if (!CheckSumData(dataAry, dataAry.Length))
            {
                return false;
            }
            // All but 25 bytes form 8-byte records, followed by three summary groups. Example: a
            // 129-byte frame gives (129-25)/8 = 13 records at 1+8i and summaries starting at 105,
            // 113 and 121.
            int counts = (dataAry.Length - 25) / 8;

            for (int i = 0; i < counts; i++)
            {
                Data abpm = new Data();

                if (dataAry[(1 + 8 * i)] == 0x45 && dataAry[(2 + 8 * i)] == 0x72)
                {
                    ErrCount++;
                    //Er1:the signal is too weak
                    //Er2:error signal
                    //Er3:no pressure in the cuff.
                    //Er4:System error
                    //Er5:inflation stopped due to check measurement noise
                    switch (dataAry[(3 + 8 * i)])
                    {
                        case 1:
                            abpm.Err = "Er 1";
                            abpm.ErrMsg = Data.ErrMsgEnum.SignalsIsTooWeak;
                            break;
                        case 2:
                            abpm.Err = "Er 2";
                            abpm.ErrMsg = Data.ErrMsgEnum.ErrorSignal;
                            break;
                        case 3:
                            abpm.Err = "Er 3";
                            abpm.ErrMsg = Data.ErrMsgEnum.NoPressureInTheCuff;
                            break;
                        case 5:
                            abpm.Err = "Er 5";
                            abpm.ErrMsg = Data.ErrMsgEnum.AbnormalResult;
                            break;
                        case 0x42:
                            abpm.Err = "Low Battery";
                            abpm.ErrMsg = Data.ErrMsgEnum.LowBattery;
                            break;
                        default:
                            break;
                    }
                    abpm.Systole = abpm.Err;
                    abpm.Diastole = abpm.Err;
                    abpm.Pulse = abpm.Err;
                    // Error records copy the Err text into MAP as well. MAP is not part of the
                    // zero-to-"---" step below, so a zero MAP stays "0".
                    abpm.MAP = abpm.Err;
                }
                else
                {
                    abpm.Systole = dataAry[(1 + 8 * i)].ToString();
                    abpm.Diastole = dataAry[(2 + 8 * i)].ToString();
                    abpm.Pulse = dataAry[(3 + 8 * i)].ToString();
                    //E315要增加MAP
                    abpm.MAP = dataAry[(8 + 8 * i)].ToString();
                }
                if (abpm.Systole == "0")
                {
                    abpm.Systole = "---";
                }
                if (abpm.Diastole == "0")
                {
                    abpm.Diastole = "---";
                }
                if (abpm.Pulse == "0")
                {
                    abpm.Pulse = "---";
                }

                string year = FormatTransfer.To8bit(FormatTransfer.ByteToString(dataAry[(4 + 8 * i)]));
                string day = FormatTransfer.To8bit(FormatTransfer.ByteToString(dataAry[(5 + 8 * i)]));
                string time = FormatTransfer.To8bit(FormatTransfer.ByteToString(dataAry[(6 + 8 * i)]));
                string high = FormatTransfer.To8bit(FormatTransfer.ByteToString(dataAry[(7 + 8 * i)]));

                string case_year = string.Empty;
                case_year += high[0];
                for (int a = 0; a < 4; a++)
                {
                    case_year += year[a];
                }
                int D_year = Convert.ToByte(case_year, 2);
                string case_month = string.Empty;
                for (int a = 4; a < 8; a++)
                {
                    case_month += year[a];
                }

                int D_month = Convert.ToByte(case_month, 2);
                string case_day = string.Empty;

                for (int a = 0; a < 5; a++)
                {
                    case_day += day[a];
                }
                int D_day = Convert.ToByte(case_day, 2);
                string case_hour = string.Empty;
                for (int a = 5; a < 8; a++)
                {
                    case_hour += day[a];
                }
                for (int a = 0; a < 2; a++)
                {
                    case_hour += time[a];
                }
                int D_hour = Convert.ToByte(case_hour, 2);
                string case_minute = string.Empty;

                for (int a = 2; a < 8; a++)
                {
                    case_minute += time[a];
                }
                int D_minute = Convert.ToByte(case_minute, 2);
                if (D_month == 0 && D_day == 0)
                {
                    abpm.MeasureDateTime = "---";
                }
                else
                {
                    abpm.MeasureDateTime = string.Format("20{0:00}-{1:00}-{2:00} {3:00}:{4:00}", D_year, D_month, D_day, D_hour, D_minute);
                }

                //Arrhythmia
                if (high[7] != '0')
                {
                    abpm.Arr = ArrhythmiaEnum.AFIB;
                }
                else
                {
                    abpm.Arr = ArrhythmiaEnum.noArr;
                }

                // Arr above only separates AFIB from noArr: in this layout position 1 of the flag
                // string does not set PAD, though it still marks night below.
                if (high[5] != '0')
                {
                    abpm.Ampm = Data.AMPM.am;
                }
                else if (high[6] != '0')
                {
                    abpm.Ampm = Data.AMPM.pm;
                }
                if (high[1] != '0')
                {
                    abpm.DayNight = Data.DayNightEnum.night;
                }
                else if (high[4] != '0')
                {
                    abpm.DayNight = Data.DayNightEnum.day;
                }
                abpm.DataType = Data.DataTypeEnum.ABP;
                abpDataE315.Add(abpm);
            }

            //Average
            Data average = new Data()
            {
                Systole = dataAry[(1 + 8 * counts)].ToString(),
                Diastole = dataAry[(2 + 8 * counts)].ToString(),
                Pulse = dataAry[(3 + 8 * counts)].ToString(),
                MAP = dataAry[(8 + 8 * counts)].ToString(),
                MeasureDateTime = "Average",
                DataType = Data.DataTypeEnum.ABP
            };
            // Each summary group also reads MAP from its eighth byte, at 8+8*counts,
            // 8+8*(counts+1) and 8+8*(counts+2).
            abpDataE315.Add(average);

            //Day
            Data daytime = new Data()
            {
                Systole = dataAry[(1 + 8 * (counts + 1))].ToString(),
                Diastole = dataAry[(2 + 8 * (counts + 1))].ToString(),
                Pulse = dataAry[(3 + 8 * (counts + 1))].ToString(),
                MAP = dataAry[(8 + 8 * (counts + 1))].ToString(),
                MeasureDateTime = "Day",
                DataType = Data.DataTypeEnum.ABP
            };
            abpDataE315.Add(daytime);

            //Night
            Data nighttime = new Data()
            {
                Systole = dataAry[(1 + 8 * (counts + 2))].ToString(),
                Diastole = dataAry[(2 + 8 * (counts + 2))].ToString(),
                Pulse = dataAry[(3 + 8 * (counts + 2))].ToString(),
                MAP = dataAry[(8 + 8 * (counts + 2))].ToString(),
                MeasureDateTime = "Night",
                DataType = Data.DataTypeEnum.ABP
            };
            abpDataE315.Add(nighttime);
            return true;
        }

        #endregion

    }
}
