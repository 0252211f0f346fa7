/*
 * Builds fixed-length byte frames for a device: a short command frame, a 21-byte five-period
 * schedule frame, a 34-byte clear-and-ID frame and a 13-byte settings frame. Each Set method fills
 * one static buffer in place, and the matching property returns that same array. A caller must
 * therefore call the setter first and use the bytes before the next call overwrites them. The
 * schedule and settings frames end in a one-byte additive checksum over the bytes before it.
 * ABPM_5ScheduleObj and ABPMObj carry the values that SetABPSetBuffer packs.
 */
using System;
using WatchBPO3.Decode;

namespace WatchBPO3
{
    abstract class Command
    {
        /// <summary>
        /// Returns a new nine-byte array on each call, with the command byte at index 5 and every
        /// other byte fixed.
        /// </summary>
        static public byte[] DoCommand(byte command)
        {
            return new byte[] { 0, 4, 18, 22, 24, command, 0, 0, 0 };
        }

        static private byte[] aBPSetBuffer = new byte[21];
        static public byte[] ABPSetBuffer { get { return aBPSetBuffer; } private set { aBPSetBuffer = value; } }

        /// <summary>
        /// Keeps only the low byte of each period field, so values above 255 wrap. Only the
        /// safeguard pressure keeps its ninth bit, which moves into the flag byte. All five periods
        /// are read, so none may be null.
        /// </summary>
        static public void SetABPSetBuffer(ABPM_5ScheduleObj obj)
        {
            aBPSetBuffer[0] = (byte)(obj.ABPM_period_1.start & 0xff);
            aBPSetBuffer[1] = (byte)(obj.ABPM_period_1.end & 0xff);              
            aBPSetBuffer[2] = (byte)(obj.ABPM_period_1.interval & 0xff);
            aBPSetBuffer[3] = (byte)(obj.ABPM_period_2.interval & 0xff);
            aBPSetBuffer[4] = 0x32; //iihb「50」設定。使用していないダミーデータなので固定値
            aBPSetBuffer[5] = (byte)(obj.Safe_guard_pressure&0xff);

            // The flag byte is reset before bits are added because the buffer persists between
            // calls. Bit 0 means the data is hidden and bit 2 holds the pressure's high bit.
            aBPSetBuffer[6] = 0x00;
            if (!obj.show_ABPM_data){ aBPSetBuffer[6] += 0x01; }//check hide ABPM_data
            if (obj.Safe_guard_pressure >= 0x100){ aBPSetBuffer[6] +=0x04; }

            aBPSetBuffer[7] = (byte)(obj.ABPM_period_2.start & 0xff);
            aBPSetBuffer[8] = (byte)(obj.ABPM_period_2.end & 0xff);

            aBPSetBuffer[9] = (byte)(obj.ABPM_period_3.start & 0xff);
            aBPSetBuffer[10] = (byte)(obj.ABPM_period_3.end & 0xff);

            aBPSetBuffer[11] = (byte)(obj.ABPM_period_4.start & 0xff);
            aBPSetBuffer[12] = (byte)(obj.ABPM_period_4.end & 0xff);

            aBPSetBuffer[13] = (byte)(obj.ABPM_period_5.start & 0xff);
            aBPSetBuffer[14] = (byte)(obj.ABPM_period_5.end & 0xff);

            aBPSetBuffer[15] = (byte)(obj.ABPM_period_3.interval & 0xff);
            aBPSetBuffer[16] = (byte)(obj.ABPM_period_4.interval & 0xff);
            aBPSetBuffer[17] = (byte)(obj.ABPM_period_5.interval & 0xff);

            // Reminder mask with one bit per period, period 1 in the lowest bit. It is reset first
            // so bits from an earlier call do not carry over.
            aBPSetBuffer[18] = 0x00;

            if (obj.ABPM_period_1.reminder) { aBPSetBuffer[18] += 0x01; } //REMINDER PERIOD 1(MORNING) 0b00000001
            if (obj.ABPM_period_2.reminder) { aBPSetBuffer[18] += 0x02; } //REMINDER PERIOD 2(2)          0b00000010
            if (obj.ABPM_period_3.reminder) { aBPSetBuffer[18] += 0x04; } //REMINDER PERIOD 3(3)          0b00000100
            if (obj.ABPM_period_4.reminder) { aBPSetBuffer[18] += 0x08; } //REMINDER PERIOD 4(4)          0b00001000
            if (obj.ABPM_period_5.reminder) { aBPSetBuffer[18] += 0x10; } //REMINDER PERIOD 5(5)          0b00010000

            aBPSetBuffer[19] = 0x00;
            // Sums bytes 0 to 19 and keeps the low byte; for example, a sum of 600 stores 88.
            int checksum = 0;
            for (int i = 0; i < 20; ++i)
            {
                checksum += (aBPSetBuffer[i] & 0xff);
            }
            aBPSetBuffer[20] = (byte)(checksum & 0xff);
        }

        static private byte[] clearDataAndSetID = new byte[34];
        static public byte[] ClearDataAndSetID { get { return clearDataAndSetID; } private set { clearDataAndSetID = value; } }

        /// <summary>
        /// The first eight bytes are four marker pairs, and a pair stays 0xFF when its category is
        /// not cleared. Array.Copy takes exactly 22 ID bytes into bytes 8 to 29 and throws if ID is
        /// shorter. Bytes 30 to 33 are zeroed.
        /// </summary>
        static public void SetClearDataAndSetID(byte[] ID, bool clearCasual, bool clearDiag, bool clearABP, bool clearMemo)
        {
            for (int i = 0; i != 8; ++i){ clearDataAndSetID[i] = 0xFF; }
                   
            if (clearCasual){ clearDataAndSetID[0] = 0x30; clearDataAndSetID[1] = 0x30; }
            if (clearDiag){ clearDataAndSetID[2] = 0x31; clearDataAndSetID[3] = 0x31; }
            if (clearABP){ clearDataAndSetID[4] = 0x32; clearDataAndSetID[5] = 0x32; }
            if (clearMemo){ clearDataAndSetID[6] = 0x33; clearDataAndSetID[7] = 0x33; }

            Array.Copy(ID, 0, clearDataAndSetID, 8, 22);

            for (int i = 30; i < clearDataAndSetID.Length; ++i){ clearDataAndSetID[i] = 0x00; }
        }

        static private byte[] abpSettingByteAry = new byte[13];
        static public byte[] ABPSettingByteAry { get { return abpSettingByteAry; } }

        /// <summary>
        /// Convert.ToByte throws OverflowException for any value outside 0 to 255, where
        /// SetABPSetBuffer wraps instead.
        /// </summary>
        static public void SetABPSettingByteAry(ABPSetting abpsetting)
        {
            abpSettingByteAry[0] = Convert.ToByte(abpsetting.DayPeriod);
            abpSettingByteAry[1] = Convert.ToByte(abpsetting.NightPeriod);
            abpSettingByteAry[2] = Convert.ToByte(abpsetting.DayInterval);
            abpSettingByteAry[3] = Convert.ToByte(abpsetting.NightInterval);
            abpSettingByteAry[4] = 50;
            abpSettingByteAry[5] = Convert.ToByte(abpsetting.Hi_infPressure);

            // The string is parsed as binary, so Silent sets bit 1 (0x02) and HideABPMData sets
            // bit 0 (0x01); both true gives 0x03.
            string binary_string = "000000";
            if (abpsetting.Silent) { binary_string += "1"; }else{binary_string += "0";}
            if (abpsetting.HideABPMData) { binary_string += "1"; }else{ binary_string += "0";}
            abpSettingByteAry[6] = Convert.ToByte(binary_string, 2);

            // Clears bytes 7 to 11 and leaves the last byte for the checksum.
            for (int i = 7; i < abpSettingByteAry.Length - 1; ++i)
            {
                abpSettingByteAry[i] = 0x00;
            }

            // Checksum over bytes 0 to 11, reduced modulo 256 into byte 12.
            int checksum = 0;
            for (int i = 0; i < abpSettingByteAry.Length - 1; ++i)
            {
                checksum += abpSettingByteAry[i];
            }

            abpSettingByteAry[12] = Convert.ToByte(checksum % 0x100);
        }
    }

    /// <summary>
    /// Holds the five periods, the safeguard pressure and the show flag that SetABPSetBuffer reads.
    /// The constructor starts every period at zero with no reminder, so no period is null.
    /// </summary>
    public class ABPM_5ScheduleObj
    {
        public ABPMObj ABPM_period_1 { get; set; }
        public ABPMObj ABPM_period_2 { get; set; }
        public ABPMObj ABPM_period_3 { get; set; }
        public ABPMObj ABPM_period_4 { get; set; }
        public ABPMObj ABPM_period_5 { get; set; }
        public int Safe_guard_pressure { get; set; }
        public bool show_ABPM_data { get; set; }

        public double Batteryf { get; set; }
        
        public ABPM_5ScheduleObj()
        {
            ABPM_period_1 = new ABPMObj(0,0,0,false);
            ABPM_period_2 = new ABPMObj(0, 0, 0, false);
            ABPM_period_3 = new ABPMObj(0, 0, 0, false);
            ABPM_period_4 = new ABPMObj(0, 0, 0, false);
            ABPM_period_5 = new ABPMObj(0, 0, 0, false);
        }
    }

    public class ABPMObj
    {
        private bool _disable;
        public int start { get; set; }
        public int end { get; set; }
        public int interval { get; set; }
        public bool reminder { get; set; }
        /// <summary>
        /// Setting true overwrites start, end and interval with 255, and setting false leaves them
        /// as they are.
        /// </summary>
        public bool disable
        {
            get { return _disable; }
            set
            {
                _disable = value;
                if (value)
                {
                    start = 255;
                    end = 255;
                    interval = 255;
                }
            }
        }
        public ABPMObj(int _start, int _end, int _interval, bool _reminder)
        {
            start = _start;
            end = _end;
            interval = _interval;
            reminder = _reminder;
            // Runs after the fields are set, and because false leaves them untouched, the passed
            // values stay.
            disable = false;
        }
    }
}
