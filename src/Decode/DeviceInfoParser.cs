/*
 * Decodes device information and setting frames (identifier, serial number, name, clock, ABP, BPM
 * and five-period ABPM schedule) into strings or settings objects. Each parser validates the frame
 * first and returns false on a mismatch. It uses one of three checks: CheckSum for frames ending
 * in two ASCII hex characters, CheckSumData for a final byte summed without byte 0, and
 * CheckSumData_ABPMSetting, which also counts byte 0. ParseABPSetting and ParseBPMSetting choose
 * between the last two by frame length and shift every field index by the same offset. A frame
 * that passes its check but is too short for its fixed field indices throws rather than returning
 * false.
 */
using System;
using System.Text;
using System.Collections;

namespace WatchBPO3.Decode
{
    public abstract class DeviceInfoParser
    {
        /// <summary>
        /// 測試資料是否正確Checksum
        /// </summary>
        /// <param name="DataAry"></param>
        /// <param name="size"></param>
        /// <returns></returns>
        private static bool CheckSum(byte[] DataAry, int size)
        {
            // Adds bytes 1 through size-3 into a wrapping byte and expects the last two bytes to
            // be its uppercase hex digits as ASCII characters. Example: a sum of 0x3A must be
            // followed by '3' (0x33) and 'A' (0x41). An out-of-range index while summing is
            // swallowed, and the partial sum is still compared.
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
            // A size of 0 returns false before the index step, which would otherwise read
            // DataAry[-2].
            Byte[] byteAry = ascii.GetBytes(_sourceAry);

            //check Checksum
            if (size != 0)
            {
                if (DataAry[size - 2] == byteAry[0] && DataAry[size - 1] == byteAry[1])
                {
                    return true;
                }
                return false;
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
            // Uses the same rule as DataParser.CheckSumData: the last byte must equal bytes 1
            // through size-2 summed modulo 256, and any indexing failure yields false.
            byte checksum = 0;
            try
            {
                for (int i = 1; i <= size - 2; i++)
                {
                    checksum += DataAry[i];
                }

                char[] sourceAry;
                sourceAry = string.Format("{0:X2}", checksum).ToCharArray();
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
        /// 量測資料是否正確Checksum
        /// </summary>
        /// <param name="DataAry"></param>
        /// <param name="size"></param>
        /// <returns></returns>
        private static bool CheckSumData_ABPMSetting(byte[] DataAry, int size)
        {
            // Unlike CheckSumData, byte 0 is included: bytes 0 through size-2 are summed in an int
            // and reduced with % 256 before comparing with the last byte. Example: for 10 20 E0
            // 10, the sum is 0x110, and 0x110 % 256 = 0x10 matches, so the result is true.
            int checksum = 0;
            try
            {
                for (int i = 0; i < size - 1; i++)
                {
                    checksum += DataAry[i];
                }

                if (string.Format("{0:X2}", DataAry[size - 1]) == string.Format("{0:X2}", checksum % 256))  // (remainder)  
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
        /// Any positive value counts as set. That suits a byte already masked to one bit, such as
        /// dataAry[19] &amp; 0x08, which is 8 or 0.
        /// </summary>
        static public bool bitToBoolean(int input)
        {
            if(input > 0)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        public static bool ParseABPM5ScheduleSetting(byte[] dataAry, out ABPM_5ScheduleObj ABPM_5SchObj)
        {
            ABPM_5SchObj = new ABPM_5ScheduleObj();
            if (!CheckSumData(dataAry, dataAry.Length))
            {
                // On checksum failure the out object is replaced by null. The other parsers in
                // this class hand back an empty or freshly constructed result instead.
                ABPM_5SchObj = null;
                return false;
            }
            // Layout: period 1 start, end and interval at 1–3, and period 2 interval at 4. Guard
            // pressure is at 6 with a ninth bit in byte 7. Periods 2–5 have start/end pairs at
            // 8–15 and periods 3–5 intervals at 16–18, followed by reminder bits at 19 and battery
            // at 20.
            ABPM_5SchObj.ABPM_period_1.start                = dataAry[1];
            ABPM_5SchObj.ABPM_period_1.end                  = dataAry[2];
            ABPM_5SchObj.ABPM_period_1.interval             = dataAry[3];
            ABPM_5SchObj.ABPM_period_2.interval             = dataAry[4];
            // Bit 2 of byte 7 is a ninth bit worth 256, since (b7 & 0x04)/0x04 is 0 or 1. Example:
            // byte 6 = 0x2C (44) with that bit set gives 300.
            ABPM_5SchObj.Safe_guard_pressure                = dataAry[6] + (dataAry[7] & 0x04) / 0x04 * 0x100;
            // The bit is inverted: a clear bit 0 in byte 7 means show_ABPM_data is true.
            if ((dataAry[7] & 0x01) == 0)
            {
                ABPM_5SchObj.show_ABPM_data = true;
            }
            else
            {
                ABPM_5SchObj.show_ABPM_data = false;
            }
            ABPM_5SchObj.ABPM_period_2.start                = dataAry[8];
            ABPM_5SchObj.ABPM_period_2.end                  = dataAry[9];
            ABPM_5SchObj.ABPM_period_3.start                = dataAry[10];
            ABPM_5SchObj.ABPM_period_3.end                  = dataAry[11];
            ABPM_5SchObj.ABPM_period_4.start                = dataAry[12];
            ABPM_5SchObj.ABPM_period_4.end                  = dataAry[13];
            ABPM_5SchObj.ABPM_period_5.start                = dataAry[14];
            ABPM_5SchObj.ABPM_period_5.end                  = dataAry[15];
            ABPM_5SchObj.ABPM_period_3.interval             = dataAry[16];
            ABPM_5SchObj.ABPM_period_4.interval             = dataAry[17];
            ABPM_5SchObj.ABPM_period_5.interval             = dataAry[18];
            // Bits 0 to 4 of byte 19 are the reminders of periods 1 to 5, in order.
            ABPM_5SchObj.ABPM_period_1.reminder             = bitToBoolean( dataAry[19] & 0x01);
            ABPM_5SchObj.ABPM_period_2.reminder             = bitToBoolean( dataAry[19] & 0x02);
            ABPM_5SchObj.ABPM_period_3.reminder             = bitToBoolean( dataAry[19] & 0x04);
            ABPM_5SchObj.ABPM_period_4.reminder             = bitToBoolean( dataAry[19] & 0x08);
            ABPM_5SchObj.ABPM_period_5.reminder             = bitToBoolean( dataAry[19] & 0x10);
            // Battery is sent in tenths, so 31 becomes 3.1.
            ABPM_5SchObj.Batteryf = ((float)dataAry[20] / (float)10.0);
            // A start of 255 marks a period as disabled. Any other start leaves disable as the new
            // ABPM_5ScheduleObj set it.
            if (ABPM_5SchObj.ABPM_period_1.start == 255)
            {
                ABPM_5SchObj.ABPM_period_1.disable  = true;
            }
            if (ABPM_5SchObj.ABPM_period_2.start == 255)
            {
                ABPM_5SchObj.ABPM_period_2.disable  = true;
            }
            if (ABPM_5SchObj.ABPM_period_3.start == 255)
            {
                ABPM_5SchObj.ABPM_period_3.disable  = true;
            }
            if (ABPM_5SchObj.ABPM_period_4.start == 255)
            {
                ABPM_5SchObj.ABPM_period_4.disable  = true;
            }
            if (ABPM_5SchObj.ABPM_period_5.start == 255)
            {
                ABPM_5SchObj.ABPM_period_5.disable  = true;
            }
            
            return true;
        }
        

        #region Setting

        /// <summary>
        /// Parse ID
        /// </summary>
        /// <param name="dataAry"></param>
        /// <param name="deviceID"></param>
        /// <returns></returns>
        public static bool ParseDeviceID(byte[] dataAry, out string deviceID)
        {
            deviceID = String.Empty;
            //Check
            if (!CheckSum(dataAry, dataAry.Length))
            {
                return false;
            }
            // Reads bytes 1 to 22 as eleven pairs, (1,2), (3,4) … (21,22). Here i only counts
            // iterations: the array initializer reads dataAry[y] before ++y, and the closing y++
            // moves to the next pair. Pairs whose text is "\0", empty or whitespace are skipped.
            int i = 1;
            int y = 1;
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
            return true;
        }

        /// <summary>
        /// Parse serial number
        /// </summary>
        /// <param name="dataAry"></param>
        /// <param name="deviceSerialNumber"></param>
        /// <returns></returns>
        public static bool ParseDeviceSerialNumber(byte[] dataAry, out string deviceSerialNumber)
        {
            deviceSerialNumber = String.Empty;
            //Check
            if (!CheckSumData(dataAry, dataAry.Length))
            {
                return false;
            }
            //20 bytes 序號
            byte[] tmp = new byte[20];
            // The serial number is the 20 bytes from index 1, decoded with Encoding.Default, which
            // varies by platform, and padding bytes stay in the string. A frame under 21 bytes
            // makes Array.Copy throw.
            Array.Copy(dataAry, 1, tmp, 0, 20);
            deviceSerialNumber = System.Text.Encoding.Default.GetString(tmp);

            return true;
        }

        /// <summary>
        /// Parse device name
        /// </summary>
        /// <param name="dataAry"></param>
        /// <param name="deviceName"></param>
        /// <returns></returns>
        public static bool ParseDeviceName(byte[] dataAry, out string deviceName)
        {
            deviceName = String.Empty;
            //Check
            if (!CheckSum(dataAry, dataAry.Length))
            {
                return false;
            }

            //廠商識別文字
            for (int i = 1; i < dataAry.Length - 2; i++)
            {
                // The ++i in the initializer takes the second byte of each pair, and the loop's
                // i++ moves to the next pair. A 7-byte frame thus reads (1,2) and (3,4) and stops
                // before the checksum characters at 5 and 6. Unlike ParseDeviceID, no pair is
                // skipped.
                byte[] tmp = new byte[] { dataAry[i], dataAry[++i] };
                deviceName += FormatTransfer.ByteToString(tmp);
            }

            return true;
        }

        /// <summary>
        /// Parse device datetime
        /// </summary>
        /// <param name="dataAry"></param>
        /// <param name="deviceDateTime"></param>
        /// <returns></returns>
        public static bool ParseDeviceDateTime(byte[] dataAry, out string deviceDateTime)
        {
            deviceDateTime = String.Empty;
            //Check
            if (!CheckSum(dataAry, dataAry.Length))
            {
                return false;
            }
            //Second
            byte[] second = new byte[] { dataAry[5], dataAry[6] };
            //Month
            byte[] month = new byte[] { dataAry[1], dataAry[2] };
            //Day
            byte[] day = new byte[] { dataAry[3], dataAry[4] };
            //Hour
            byte[] hour = new byte[] { dataAry[9], dataAry[10] };
            //Minute
            byte[] minute = new byte[] { dataAry[11], dataAry[12] };
            //Year
            byte[] year = new byte[] { dataAry[13], dataAry[14] };

            // Fields come in two-byte pairs: month at 1–2, day 3–4, second 5–6, hour 9–10, minute
            // 11–12 and year 13–14; bytes 7–8 are not read. The argument order here is second,
            // month, day, hour, minute, year, which differs from the frame order.
            deviceDateTime = FormatTransfer.DateTimeByteToAsc(second, month, day, hour,
                                                                minute, year);
            return true;
        }

        /// <summary>
        /// Parse ABP Setting
        /// </summary>
        /// <param name="dataAry"></param>
        /// <param name="abpSetting"></param>
        /// <returns></returns>
        public static bool ParseABPSetting(byte[] dataAry, out ABPSetting abpSetting)
        {
            abpSetting = new ABPSetting();            

            // A 14-byte frame carries a leading byte outside its checksum, so fields start at
            // index 1 and CheckSumData is used. Any other length starts at index 0 and uses
            // CheckSumData_ABPMSetting, which includes byte 0.
            int addr = 0;
            if(dataAry.Length == 14)
            {
                addr = 1;
            }
            switch (addr)
            {
                case 0:
                    if (!CheckSumData_ABPMSetting(dataAry, dataAry.Length))
                    {
                        return false;
                    }
                    break;
                case 1:
                    if (!CheckSumData(dataAry, dataAry.Length))
                    {
                        return false;
                    }
                    break;
            }

            //Day Period
            abpSetting.DayPeriod = dataAry[addr].ToString();
            //Night Period
            abpSetting.NightPeriod = dataAry[(1 + addr)].ToString();
            //Day Interval
            abpSetting.DayInterval = dataAry[(2 + addr)].ToString();
            //Night Interval
            abpSetting.NightInterval = dataAry[(3 + addr)].ToString();
            //Memory Set of memo
            abpSetting.MemorySetOfMemo = dataAry[(4 + addr)].ToString();
            //Hi-infation pressure
            abpSetting.Hi_infPressure = dataAry[(5 + addr)].ToString();

            // Positions 6 and 7 of the flag string set Silent and HideABPMData, and a '0' leaves
            // each as the new ABPSetting had it. Bytes 7+addr to 10+addr are not read, and battery
            // in tenths sits at 11+addr.
            string case1 = FormatTransfer.To8bit(FormatTransfer.ByteToString(dataAry[(6 + addr)]));

            if (case1[6] != '0')
            {
                abpSetting.Silent = true;
            }
            if (case1[7] != '0')
            {
                abpSetting.HideABPMData = true;
            }
            // Battery check
            abpSetting.Batteryf = dataAry[(11 + addr)] / 10.0f;

            return true;
        }

        /// <summary>
        /// Parse BPM Setting
        /// </summary>
        /// <param name="dataAry"></param>
        /// <param name="bpmSetting"></param>
        /// <returns></returns>
        public static bool ParseBPMSetting(byte[] dataAry, out BPMSetting bpmSetting)
        {
            // The offset rule is the reverse of ParseABPSetting's: a 13-byte frame starts at index
            // 0 and uses CheckSumData_ABPMSetting, while any other length starts at index 1 and
            // uses CheckSumData.
            bpmSetting = new BPMSetting();
            //檢查量測資料
            if (dataAry.Length == 13 ? CheckSumData_ABPMSetting(dataAry, dataAry.Length) : CheckSumData(dataAry, dataAry.Length))
            {
                // 如果len為13時, addr起始index為[0]
                // 其他長度時, addr起始index為[1]
                int addr = ( dataAry.Length == 13 )? 0 : 1;
                bpmSetting.MorAFrom = dataAry[(0 + addr)];
                bpmSetting.MorATo = dataAry[(1  + addr)];
                bpmSetting.EveAFrom = dataAry[(2 + addr)];
                bpmSetting.EveATo = dataAry[(3 + addr)];
                bpmSetting.DiagTimes = dataAry[(4 + addr)];        
                // This is a big-endian 16-bit value, so bytes 0x01, 0x2C give 256 + 44 = 300.
                bpmSetting.WaitTime = dataAry[(5 + addr)] * 256 + dataAry[(6 + addr)];
                bpmSetting.RESTTime = dataAry[(7 + addr)];
                bpmSetting.WorkingDay = dataAry[(8 + addr)];
                // A BitArray built from one byte puts its least significant bit at index 0, so
                // 0x05 sets arr[0] and arr[2]. The same holds for arr1 below.
                BitArray arr = new BitArray(new Byte[] { dataAry[(9 + addr)] });
                bpmSetting.Setting1.Linear_Or_Passive_Value = arr[0];
                bpmSetting.Setting1.SP40_Or_Standard_Sensor = arr[1];
                bpmSetting.Setting1.O12h_Or_24h = arr[2];
                bpmSetting.Setting1.WithRTC_Or_WithoutRTC = arr[3];
                bpmSetting.Setting1.BeepOn_Or_BeepOff = arr[4];
                bpmSetting.Setting1.With_Or_Without_liminate1stdayreading = arr[5];
                bpmSetting.Setting1.ESH_Or_JSH_Version = arr[6];
                bpmSetting.Setting1.With_Or_Without_LabVIEW_RS232 = arr[7];
                bpmSetting.MemorySet = dataAry[(10 + addr)];
                BitArray arr1 = new BitArray(new Byte[] { dataAry[(11 + addr)] });
                bpmSetting.Setting2.ALL_AFIBOn_Or_AFIBOff = arr1[0];
                bpmSetting.Setting2.UsualMode_PADOn_Or_PADOff = arr1[1];
                bpmSetting.Setting2.UsualMode_AFIBOn_Or_AFIBOff = arr1[2];
                bpmSetting.Setting2.ALL_BeepOn_Or_BeepOff = arr1[3];
                bpmSetting.Setting2.ALL_PADOn_Or_PADOff = arr1[4];
                bpmSetting.Setting2.ABPMMode_PADOn_Or_PADOff = arr1[5];
                bpmSetting.Setting2.ABPMMode_AFIBOn_Or_AFIBOff = arr1[6];
                bpmSetting.Setting2.DebugMode_Or_NormalMode = arr1[7];
                return true;
            }
            return false;
        }

        #endregion
    }
}
