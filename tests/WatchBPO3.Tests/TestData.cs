using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using WatchBPO3.Stubs;

namespace WatchBPO3.Tests
{
    /// <summary>
    /// Readings and replies laid out as shared/PROTOCOL.md says.
    /// </summary>
    static class TestData
    {
        public const byte Ack = 0x06;

        public static Reading MakeReading(string time, byte systole, byte diastole, byte pulse, byte flags = 0, byte errorCode = 0)
        {
            return new Reading
            {
                Time = DateTime.Parse(time, CultureInfo.InvariantCulture),
                Systole = systole,
                Diastole = diastole,
                Pulse = pulse,
                Flags = flags,
                ErrorCode = errorCode
            };
        }

        /// <summary>
        /// The bytes with the low byte of the sum of all but the first appended.
        /// </summary>
        public static byte[] WithByteChecksum(IEnumerable<byte> bytes)
        {
            List<byte> reply = bytes.ToList();
            // Skips the ACK at [0]. The cast keeps the low byte, so a sum of 300 gives 44.
            reply.Add((byte)reply.Skip(1).Sum(b => b));
            return reply.ToArray();
        }

        /// <summary>
        /// ACK, the text, and the low byte of the text's sum as two hex digits.
        /// </summary>
        public static byte[] WithAsciiChecksum(string text)
        {
            byte[] bytes = Encoding.ASCII.GetBytes(text);
            byte sum = (byte)bytes.Sum(b => b);
            // Two uppercase hex digits: a sum of 0x3C gives the characters "3C".
            return new[] { Ack }.Concat(bytes).Concat(Encoding.ASCII.GetBytes(sum.ToString("X2"))).ToArray();
        }

        /// <summary>
        /// A reply to ReadABPData: the readings, then average, day and night blocks of zeros.
        /// </summary>
        public static byte[] ABPReply(params Reading[] readings)
        {
            // 21 zero bytes: three 7-byte blocks for the average, day and night.
            return WithByteChecksum(new[] { Ack }.Concat(readings.SelectMany(r => r.ToBytes())).Concat(new byte[21]));
        }

        /// <summary>
        /// A reply to ReadABPDataE315: the readings with MAP 0, then three blocks of zeros.
        /// </summary>
        public static byte[] ABPReplyE315(params Reading[] readings)
        {
            // Each reading gets an extra MAP byte of 0, making 8 bytes. The three blocks are 8
            // bytes each, 24 in all.
            return WithByteChecksum(new[] { Ack }.Concat(readings.SelectMany(r => r.ToBytes().Concat(new byte[1]))).Concat(new byte[24]));
        }
    }
}
