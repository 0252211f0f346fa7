// Part of the stand-in for the WatchBP O3 device (see WatchBPO3Device.cs): one reading in its memory.
using System;

namespace WatchBPO3.Stubs
{
    /// <summary>
    /// A reading in the stand-in's memory: its time, sys, dia, pulse and flags, or an ABP error code.
    /// </summary>
    public class Reading
    {
        public const byte AFIB = 0x01;
        public const byte PM = 0x02;
        public const byte AM = 0x04;
        public const byte Day = 0x08;
        /// <summary>
        /// PAD in an ABP reading, and night.
        /// </summary>
        public const byte Night = 0x40;

        public DateTime Time { get; set; }
        public byte Systole { get; set; }
        public byte Diastole { get; set; }
        public byte Pulse { get; set; }
        public byte Flags { get; set; }
        /// <summary>
        /// 1, 2, 3, 5 or 0x42 (low battery) for an ABP error reading, else 0.
        /// </summary>
        public byte ErrorCode { get; set; }

        /// <summary>
        /// The 7 bytes of the reading, with the time packed and the year's bit 4 in bit 7 of the flags.
        /// </summary>
        public byte[] ToBytes()
        {
            int year = Time.Year - 2000;
            byte[] bytes = { Systole, Diastole, Pulse, 0, 0, 0, 0 };
            if (ErrorCode != 0)
            {
                bytes[0] = 0x45;
                bytes[1] = 0x72;
                bytes[2] = ErrorCode;
            }
            bytes[3] = (byte)((year & 0x0F) << 4 | Time.Month);
            bytes[4] = (byte)(Time.Day << 3 | Time.Hour >> 2);
            bytes[5] = (byte)((Time.Hour & 3) << 6 | Time.Minute);
            bytes[6] = (byte)((year & 0x10) << 3 | Flags);
            return bytes;
        }
    }
}
