// The stand-in for the WatchBP O3 device: no machine here has the real one. It is a HidSharp HID device
// that answers the protocol of shared/PROTOCOL.md from its own state, and that PlugIn() puts into
// HidSharp's DeviceList.Local, where the SDK looks for the real device.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using HidSharp;

namespace WatchBPO3.Stubs
{
    /// <summary>
    /// The stand-in for the WatchBP O3 device.
    /// </summary>
    public class WatchBPO3Device : HidDevice
    {
        private const byte Ack = 0x06;
        private const int DiagnosticSlots = 56;
        private const int UsualMemorySize = 250;
        private static readonly StandInDeviceList deviceList = new StandInDeviceList();
        private static readonly byte[] CommandHeader = { 0x12, 0x16, 0x18 };
        /// <summary>
        /// Each set command and how many data bytes follow it.
        /// </summary>
        private static readonly Dictionary<byte, int> SetDataLength = new Dictionary<byte, int>
        {
            { 0x27, 16 }, { 0x23, 34 }, { 0xF3, 13 }, { 0xF5, 21 }
        };

        private readonly object answerLock = new object();
        private readonly List<byte> setData = new List<byte>();
        private byte setCommand;
        private TimeSpan clockOffset;

        public string ID { get; set; } = "";
        /// <summary>
        /// The 5-character device name.
        /// </summary>
        public string Name { get; set; } = "O3ABP";
        /// <summary>
        /// Up to 20 characters.
        /// </summary>
        public string DeviceSerialNumber { get; set; } = "";
        /// <summary>
        /// Battery level in volts.
        /// </summary>
        public double Battery { get; set; } = 3.0;
        /// <summary>
        /// The 12 BPM setting bytes.
        /// </summary>
        public byte[] BPMSetting { get; set; } = new byte[12];
        /// <summary>
        /// The 13 bytes that 0xF3 last wrote.
        /// </summary>
        public byte[] ABPSetting { get; private set; } = new byte[13];
        /// <summary>
        /// The 21 bytes that 0xF5 last wrote.
        /// </summary>
        public byte[] FiveScheduleSetting { get; private set; } = new byte[21];
        public List<Reading> UsualReadings { get; } = new List<Reading>();
        /// <summary>
        /// At most 56 readings.
        /// </summary>
        public List<Reading> DiagnosticReadings { get; } = new List<Reading>();
        public List<Reading> ABPReadings { get; } = new List<Reading>();
        public List<DateTime> MemoMarks { get; } = new List<DateTime>();

        /// <summary>
        /// The device clock, which runs on from where it was set.
        /// </summary>
        public DateTime Clock
        {
            get { return DateTime.Now + clockOffset; }
            set { clockOffset = value - DateTime.Now; }
        }

        public override int VendorID
        {
            get { return 0x04B4; }
        }

        public override int ProductID
        {
            get { return 0x5500; }
        }

        public override int ReleaseNumberBcd
        {
            get { return 0x0100; }
        }

        public override string DevicePath
        {
            get { return "stand-in:WatchBP O3"; }
        }

        /// <summary>
        /// Plug the device in: put it into a device list of its own and make that list HidSharp's DeviceList.Local.
        /// </summary>
        public void PlugIn()
        {
            lock (deviceList.Devices)
            {
                if (!deviceList.Devices.Contains(this))
                    deviceList.Devices.Add(this);
            }
            typeof(DeviceList).GetProperty("Local").SetValue(null, deviceList);
        }

        /// <summary>
        /// Unplug the device: take it out of the device list.
        /// </summary>
        public void Unplug()
        {
            lock (deviceList.Devices)
            {
                deviceList.Devices.Remove(this);
            }
        }

        public override string GetFileSystemName()
        {
            return DevicePath;
        }

        public override int GetMaxInputReportLength()
        {
            return 9;
        }

        public override int GetMaxOutputReportLength()
        {
            return 9;
        }

        public override int GetMaxFeatureReportLength()
        {
            return 0;
        }

        protected override DeviceStream OpenDeviceDirectly(OpenConfiguration openConfig)
        {
            return new WatchBPO3Stream(this);
        }

        /// <summary>
        /// Take one output report ([1] = how many of the bytes from [2] count) and give the input reports of the answer.
        /// </summary>
        internal IEnumerable<byte[]> Answer(byte[] report)
        {
            byte[] bytes = report.Skip(2).Take(report[1]).ToArray();
            List<byte> reply;
            lock (answerLock)
            {
                if (setCommand != 0)
                    reply = TakeSetData(bytes);
                else if (bytes.Length == 4 && bytes.Take(3).SequenceEqual(CommandHeader))
                    reply = AnswerCommand(bytes[3]);
                else
                    reply = null;
            }
            if (reply == null)
                yield break;
            for (int i = 0; i < reply.Count; i += 7)
            {
                byte[] inputReport = new byte[9];
                int count = Math.Min(7, reply.Count - i);
                inputReport[1] = (byte)(0xF0 + count);
                reply.CopyTo(i, inputReport, 2, count);
                yield return inputReport;
            }
        }

        private List<byte> AnswerCommand(byte command)
        {
            if (SetDataLength.ContainsKey(command))
            {
                setCommand = command;
                return new List<byte> { Ack };
            }
            List<byte> reply = new List<byte> { Ack };
            switch (command)
            {
                case 0x24:
                    foreach (char c in ID.PadRight(11, '\0'))
                        reply.AddRange(Encoding.ASCII.GetBytes(((int)c).ToString("X2")));
                    reply.AddRange(Encoding.ASCII.GetBytes(",05.00\r\n"));
                    return AddAsciiChecksum(reply);
                case 0x3E:
                    foreach (char c in Name)
                        reply.AddRange(Encoding.ASCII.GetBytes(((int)c).ToString("X2")));
                    return AddAsciiChecksum(reply);
                case 0x26:
                    reply.AddRange(Encoding.ASCII.GetBytes(Clock.ToString("MMddyy20HHmmss", CultureInfo.InvariantCulture)));
                    return AddAsciiChecksum(reply);
                case 0xF8:
                    reply.AddRange(Encoding.ASCII.GetBytes(DeviceSerialNumber.PadRight(20)));
                    return AddByteChecksum(reply);
                case 0xF0:
                    reply.AddRange(BPMSetting);
                    return AddByteChecksum(reply);
                case 0xF2:
                    reply.AddRange(ABPSetting.Take(11));
                    reply.Add((byte)Math.Round(Battery * 10));
                    return AddByteChecksum(reply);
                case 0xF4:
                    reply.AddRange(FiveScheduleSetting.Take(19));
                    reply.Add((byte)Math.Round(Battery * 10));
                    return AddByteChecksum(reply);
                case 0x28:
                    List<Reading> usual = UsualReadings.Take(UsualMemorySize).ToList();
                    reply.AddRange(new byte[] { (byte)(usual.Count + 1), 0, 0, 0, 0, 0, (byte)(usual.Count == UsualMemorySize ? 1 : 0) });
                    foreach (Reading reading in usual)
                        reply.AddRange(reading.ToBytes());
                    reply.AddRange(new byte[7]);
                    return AddByteChecksum(reply);
                case 0x29:
                    List<Reading> diagnostic = DiagnosticReadings.Take(DiagnosticSlots).ToList();
                    foreach (Reading reading in diagnostic)
                        reply.AddRange(reading.ToBytes());
                    reply.AddRange(new byte[7 * (DiagnosticSlots - diagnostic.Count)]);
                    reply.AddRange(Mean(diagnostic, 0, false));
                    reply.AddRange(Mean(diagnostic, Reading.AM, false));
                    reply.AddRange(Mean(diagnostic, Reading.PM, false));
                    reply.AddRange(new byte[7]);
                    return AddByteChecksum(reply);
                case 0x30:
                case 0x40:
                    bool withMAP = command == 0x40;
                    foreach (Reading reading in ABPReadings)
                    {
                        reply.AddRange(reading.ToBytes());
                        if (withMAP)
                            reply.Add(reading.ErrorCode == 0 ? MAP(reading.Systole, reading.Diastole) : (byte)0);
                    }
                    reply.AddRange(Mean(ABPReadings, 0, withMAP));
                    reply.AddRange(Mean(ABPReadings, Reading.Day, withMAP));
                    reply.AddRange(Mean(ABPReadings, Reading.Night, withMAP));
                    return AddByteChecksum(reply);
                case 0x31:
                    foreach (DateTime mark in MemoMarks)
                        reply.AddRange(new byte[] { (byte)(mark.Year - 2000), (byte)mark.Month, (byte)mark.Day, (byte)mark.Hour, (byte)mark.Minute, (byte)mark.Second, 0 });
                    return AddByteChecksum(reply);
                default:
                    return null;
            }
        }

        /// <summary>
        /// Collect the data of the set command; keep it and acknowledge once all of it has come.
        /// </summary>
        private List<byte> TakeSetData(byte[] bytes)
        {
            setData.AddRange(bytes);
            if (setData.Count < SetDataLength[setCommand])
                return null;
            byte[] data = setData.ToArray();
            switch (setCommand)
            {
                case 0x27:
                    Clock = DateTime.ParseExact(Encoding.ASCII.GetString(data, 0, 14), "MMddyy20HHmmss", CultureInfo.InvariantCulture);
                    break;
                case 0x23:
                    IList[] memories = { UsualReadings, DiagnosticReadings, ABPReadings, MemoMarks };
                    for (int i = 0; i < memories.Length; i++)
                    {
                        if (data[2 * i] == 0x30 + i && data[2 * i + 1] == 0x30 + i)
                            memories[i].Clear();
                    }
                    string id = Encoding.ASCII.GetString(data, 8, 22);
                    ID = "";
                    for (int i = 0; i < id.Length; i += 2)
                    {
                        if (id.Substring(i, 2) != "00")
                            ID += (char)Convert.ToByte(id.Substring(i, 2), 16);
                    }
                    break;
                case 0xF3:
                    ABPSetting = data;
                    break;
                case 0xF5:
                    FiveScheduleSetting = data;
                    break;
            }
            setCommand = 0;
            setData.Clear();
            return new List<byte> { Ack };
        }

        /// <summary>
        /// A block of the mean sys, dia and pulse of the readings that carry the flag (all of them for 0), errors left out; 0 where there are none.
        /// </summary>
        private static byte[] Mean(IEnumerable<Reading> readings, byte flag, bool withMAP)
        {
            List<Reading> chosen = readings.Where(r => r.ErrorCode == 0 && (flag == 0 || (r.Flags & flag) != 0)).ToList();
            byte[] block = new byte[withMAP ? 8 : 7];
            if (chosen.Count == 0)
                return block;
            block[0] = (byte)(chosen.Sum(r => r.Systole) / chosen.Count);
            block[1] = (byte)(chosen.Sum(r => r.Diastole) / chosen.Count);
            block[2] = (byte)(chosen.Sum(r => r.Pulse) / chosen.Count);
            if (withMAP)
                block[7] = MAP(block[0], block[1]);
            return block;
        }

        private static byte MAP(byte systole, byte diastole)
        {
            return (byte)((systole + 2 * diastole) / 3);
        }

        /// <summary>
        /// The low byte of the sum of all bytes after the ACK, as two upper-case hex digits.
        /// </summary>
        private static List<byte> AddAsciiChecksum(List<byte> reply)
        {
            byte sum = (byte)reply.Skip(1).Sum(b => b);
            reply.AddRange(Encoding.ASCII.GetBytes(sum.ToString("X2")));
            return reply;
        }

        /// <summary>
        /// The low byte of the sum of all bytes after the ACK.
        /// </summary>
        private static List<byte> AddByteChecksum(List<byte> reply)
        {
            reply.Add((byte)reply.Skip(1).Sum(b => b));
            return reply;
        }
    }
}
