using System;
using System.Text;

namespace WatchBPO3.Decode
{
    abstract class FormatTransfer
    {
        private static Encoding ascii = Encoding.ASCII;

        /// <summary>
        /// 將 byte 陣列轉換為字串
        /// 以 16 進位的方式做 byte to string
        /// </summary>
        /// <param name="byteAry">要轉換的 byte 陣列</param>
        /// <returns>轉換過後的字串</returns>
        public static String ByteToString(byte[] byteAry)
        {
            string dn = ascii.GetString(byteAry);
            // Two zero bytes are not hex digits and would make Convert.ToInt32 throw, so they map
            // to a single NUL.
            if (dn == "\x00\x00")
            {
                return "\x00";
            }
            else
            {
                // The input is ASCII hex digits: "41" becomes 0x41, returned as "A".
                return char.ConvertFromUtf32(Convert.ToInt32(dn, 16));
            }
        }

        /// <summary>
        /// 將字串轉換成 byte 陣列
        /// </summary>
        /// <param name="str">要轉換的 string</param>
        /// <returns>由 string 轉換後的 byte 陣列</returns>
        public static byte[] StringToByte(string str)
        {
            byte[] asciiArray = ascii.GetBytes(str);
            // The output is always 22 bytes. Input over 11 characters overflows the array, and
            // shorter input leaves zero bytes at the end.
            byte[] nB = new byte[22];
            int j = 0;
            int k = 0;
            while (j < asciiArray.Length)
            {
                string st = string.Format("{0:X2}", asciiArray[j]);
                // Each character becomes two ASCII hex digits: 'A' (0x41) becomes '4','1', stored
                // as 0x34, 0x31.
                nB[k] = Convert.ToByte(st[0]);
                nB[++k] = Convert.ToByte(st[1]);
                j++;
                k++;
            }
            return nB;
        }

        /// <summary>
        /// 將 Date Time 的 Byte 陣列轉換成 ACSII　字串
        /// </summary>
        /// <param name="yearAry">年</param>
        /// <param name="monthAry">月</param>
        /// <param name="dayAry">日</param>
        /// <param name="hourAry">時</param>
        /// <param name="minuteAry">分</param>
        /// <param name="secAry">秒</param>
        /// <returns>ASCII 格式字串</returns>
        public static string DateTimeByteToAsc(
            byte[] yearAry,
            byte[] monthAry,
            byte[] dayAry,
            byte[] hourAry,
            byte[] minuteAry,
            byte[] secAry
            )
        {
            // A two-digit year "yy" becomes "20yy". The fields are joined as they arrive, without
            // padding or range checks.
            string year = "20" + ascii.GetString(yearAry);
            string month = ascii.GetString(monthAry);
            string day = ascii.GetString(dayAry);
            string hour = ascii.GetString(hourAry);
            string minute = ascii.GetString(minuteAry);
            string sec = ascii.GetString(secAry);

            return string.Format("{0}-{1}-{2} {3}:{4}:{5}", year, month, day, hour, minute, sec);
        }

        /// <summary>
        /// 將 Date Time 的 Byte 陣列轉換成 ASCII 格式資料
        /// </summary>
        /// <param name="yearAry">年份</param>
        /// <param name="monthAry">月份</param>
        /// <param name="dayAry">日（號）</param>
        /// <param name="hourAry">時</param>
        /// <param name="minuteAry">分</param>
        /// <returns>轉換過後的日期時間</returns>
        public static string DateTimeByteToAsc(
            byte[] yearAry,
            byte[] monthAry,
            byte[] dayAry,
            byte[] hourAry,
            byte[] minuteAry
            )
        {
            string year = "20" + ascii.GetString(yearAry);
            string month = ascii.GetString(monthAry);
            string day = ascii.GetString(dayAry);
            string hour = ascii.GetString(hourAry);
            string minute = ascii.GetString(minuteAry);

            return string.Format("{0}-{1}-{2} {3}:{4}", year, month, day, hour, minute);
        }
        
        /// <summary>
        /// 將傳進來的 8位數不足八位數的Bytes 補滿至 Bytes[8]，否則直接回傳
        /// </summary>
        /// <param name="a">要轉換的Bytes</param>
        /// <returns>有正規化的Bytes</returns>
        public static String To8bit(String a)
        {
            String b = String.Empty;
            // Left-pads with '0', so "101" becomes "00000101". Input longer than 8 is returned
            // unchanged.
            if (a.Length != 8)
            {
                int i = a.Length;
                while (i < 8)
                {
                    b += "0";
                    i++;
                }
                b += a;
            }
            else
            {
                b = a;
            }
            return b;
        }

        /// <summary>
        /// 將 byte 格式 值，轉成string格式，英文字母表示 byte8，byte7，byte6，byte5，byte4，byte3，byte2，byte4，即為byte8至byte1
        /// </summary>
        /// <param name="byte4">要被轉成string的byte</param>
        /// <returns>回傳表示byte值的 string 格式</returns>
        public static String ByteToString(byte byte4)
        {
            // The binary form has no leading zeros, so 5 gives "101". Pad it with To8bit for a
            // full 8 bits.
            return Convert.ToString(byte4, 2);
        }
    }
}
