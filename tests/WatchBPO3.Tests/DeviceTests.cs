using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading.Tasks;
using System.Windows.Forms;
using HidSharp;
using WatchBPO3;
using WatchBPO3.Decode;
using WatchBPO3.Stubs;
using Xunit;
using static WatchBPO3.Tests.TestData;
using CmdEnum = WatchBPO3.WatchBPO3Hid.CmdEnum;

namespace WatchBPO3.Tests
{
    /// <summary>
    /// Each job of WatchBPO3Hid against the stand-in device.
    /// </summary>
    [Collection("Device")]
    public class DeviceTests
    {
        private readonly DeviceFixture fixture;
        private readonly WatchBPO3Device device;
        private readonly WatchBPO3Hid hid;

        public DeviceTests(DeviceFixture fixture)
        {
            this.fixture = fixture;
            device = fixture.Device;
            hid = fixture.Hid;
        }

        [Fact]
        public void InitWatchBPSDK_RefusesAnUnknownKey()
        {
            // Only the exception's type name and message are checked.
            Exception e = Assert.ThrowsAny<Exception>(() => new WatchBPO3Hid().InitWatchBPSDK("KEY_UNKNOWN"));
            Assert.Equal("NotValidKeyException", e.GetType().Name);
            Assert.Equal("The key is not valid.", e.Message);
        }

        [Fact]
        public void Device_ArrivesOnRegisterHandle_AndIsRemovedOnDeviceChange()
        {
            // Arrived is an AutoResetEvent set when the fixture registered the handle, so this
            // first wait succeeds whichever test ran before; no other test waits on it.
            Assert.True(fixture.Arrived.WaitOne(2000));
            hid.WriteCmd(CmdEnum.ReadID);
            Assert.True(hid.CanCommunication);

            // 0x0219 is the WM_DEVICECHANGE value that UsbHidPort.ParseMessages looks for before
            // it checks the device list again.
            Message deviceChange = Message.Create(IntPtr.Zero, 0x0219, IntPtr.Zero, IntPtr.Zero);
            device.Unplug();
            hid.ParseMessages(ref deviceChange);
            Assert.True(fixture.Removed.WaitOne(2000));
            Assert.False(hid.CanCommunication);

            device.PlugIn();
            hid.ParseMessages(ref deviceChange);
            Assert.True(fixture.Arrived.WaitOne(2000));
        }

        [Fact]
        public void ReadID()
        {
            device.ID = "PATIENT-7";
            string id;
            Assert.True(DeviceInfoParser.ParseDeviceID(hid.WriteCmd(CmdEnum.ReadID), out id));
            Assert.Equal("PATIENT-7", id);
        }

        [Fact]
        public void RequestDeviceVer()
        {
            device.Name = "WBO3A";
            string name;
            Assert.True(DeviceInfoParser.ParseDeviceName(hid.WriteCmd(CmdEnum.RequestDeviceVer), out name));
            Assert.Equal("WBO3A", name);
        }

        [Fact]
        public void ReadDeviceDateTime()
        {
            device.Clock = new DateTime(2024, 2, 29, 23, 58, 0);
            string clock;
            Assert.True(DeviceInfoParser.ParseDeviceDateTime(hid.WriteCmd(CmdEnum.ReadDeviceDateTime), out clock));
            Assert.StartsWith("2024-02-29 23:58:0", clock);
        }

        [Fact]
        public void ReadSerialNumber()
        {
            device.DeviceSerialNumber = "SN20240229O3X0000042";
            string serialNumber;
            Assert.True(DeviceInfoParser.ParseDeviceSerialNumber(hid.WriteCmd(CmdEnum.ReadSerialNumber), out serialNumber));
            Assert.Equal("SN20240229O3X0000042", serialNumber);
        }

        [Fact]
        public void ReadBPMSetting()
        {
            // Bytes 5 and 6 form one big-endian value, 1 * 256 + 44 = 300; byte 9 (0x11) and byte
            // 11 (0x81) are the two bit-setting bytes and byte 10 is MemorySet.
            device.BPMSetting = new byte[] { 4, 9, 18, 23, 7, 1, 44, 5, 3, 0x11, 200, 0x81 };
            BPMSetting setting;
            Assert.True(DeviceInfoParser.ParseBPMSetting(hid.WriteCmd(CmdEnum.ReadBPMSetting), out setting));
            Assert.Equal(new[] { 4, 9, 18, 23, 7, 256 + 44, 5, 3, 200 },
                new[] { setting.MorAFrom, setting.MorATo, setting.EveAFrom, setting.EveATo, setting.DiagTimes, setting.WaitTime, setting.RESTTime, setting.WorkingDay, setting.MemorySet });
            // 0x11 sets bits 0 and 4 of Setting1, so Linear_Or_Passive_Value and BeepOn_Or_BeepOff
            // are true and bit 1, SP40_Or_Standard_Sensor, is false; 0x81 sets bits 0 and 7 of
            // Setting2 but not bit 4.
            Assert.True(setting.Setting1.Linear_Or_Passive_Value && setting.Setting1.BeepOn_Or_BeepOff);
            Assert.False(setting.Setting1.SP40_Or_Standard_Sensor);
            Assert.True(setting.Setting2.ALL_AFIBOn_Or_AFIBOff && setting.Setting2.DebugMode_Or_NormalMode);
            Assert.False(setting.Setting2.ALL_PADOn_Or_PADOff);
        }

        [Fact]
        public void ReadCasualData()
        {
            device.UsualReadings.Clear();
            device.UsualReadings.Add(MakeReading("2026-03-05 08:30", 128, 84, 71));
            // The two years cover both halves of the 5-bit packed year: 2015 gives 15, held in the
            // 4 bits of byte 3, while 2026 gives 26, whose bit 4 (16) goes to bit 7 of the flags
            // byte.
            device.UsualReadings.Add(MakeReading("2015-11-20 21:07", 141, 92, 66, Reading.AFIB));
            List<Data> readings;
            Assert.True(DataParser.ParseUsuData(hid.WriteCmd(CmdEnum.ReadCasualData), out readings));
            Assert.Equal(3, readings.Count);
            Assert.Equal(new[] { "128", "84", "71", "2026-3-5 08:30" }, new[] { readings[0].Systole, readings[0].Diastole, readings[0].Pulse, readings[0].MeasureDateTime });
            Assert.Equal("2015-11-20 21:07", readings[1].MeasureDateTime);
            Assert.Equal(ArrhythmiaEnum.AFIB, readings[1].Arr);
        }

        [Fact]
        public void ReadDiagnosticData()
        {
            device.DiagnosticReadings.Clear();
            device.DiagnosticReadings.Add(MakeReading("2026-01-12 07:15", 130, 80, 60, Reading.AM));
            device.DiagnosticReadings.Add(MakeReading("2026-01-12 19:45", 150, 90, 70, Reading.PM));
            List<Data> readings;
            Assert.True(DataParser.ParseDiagData(hid.WriteCmd(CmdEnum.ReadDiagnosticData), out readings));
            // All 56 diagnostic slots are sent, filled or not, followed by three mean blocks: all
            // readings, AM, then PM.
            Assert.Equal(56 + 3, readings.Count);
            Assert.Equal("2026-1-12 19:45", readings[1].MeasureDateTime);
            Assert.Equal(Data.AMPM.pm, readings[1].Ampm);
            Assert.Equal("---", readings[2].Systole);
            // The overall mean is (130 + 150) / 2 = 140, (80 + 90) / 2 = 85 and (60 + 70) / 2 =
            // 65; the AM and PM means each hold a single reading.
            Assert.Equal(new[] { "140", "85", "65" }, new[] { readings[56].Systole, readings[56].Diastole, readings[56].Pulse });
            Assert.Equal("130", readings[57].Systole);
            Assert.Equal("150", readings[58].Systole);
        }

        private void GiveABPReadings()
        {
            device.ABPReadings.Clear();
            device.ABPReadings.Add(MakeReading("2026-06-01 10:00", 120, 80, 70, Reading.Day));
            device.ABPReadings.Add(MakeReading("2026-06-01 14:00", 140, 90, 80, Reading.Day));
            // Error code 3 turns this into an error reading, which the means leave out.
            device.ABPReadings.Add(MakeReading("2026-06-01 14:30", 0, 0, 0, Reading.Day, 3));
            device.ABPReadings.Add(MakeReading("2026-06-02 02:00", 110, 65, 55, Reading.Night));
        }

        [Fact]
        public void ReadABPData()
        {
            GiveABPReadings();
            List<Data> readings;
            Assert.True(DataParser.ParseABPData(hid.WriteCmd(CmdEnum.ReadABPData), out readings));
            // Four readings plus the three mean blocks: all, day and night.
            Assert.Equal(4 + 3, readings.Count);
            Assert.Equal(new[] { "140", "90", "80", "2026-06-01 14:00" }, new[] { readings[1].Systole, readings[1].Diastole, readings[1].Pulse, readings[1].MeasureDateTime });
            Assert.Equal("Er 3", readings[2].Systole);
            Assert.Equal(Data.DayNightEnum.night, readings[3].DayNight);
            // ErrCount is static and counts the one error reading; this holds because tests never
            // run in parallel.
            Assert.Equal(1, DataParser.ErrCount);
            // Means use integer division over the three good readings: (120 + 140 + 110) / 3 = 123
            // for all, (120 + 140) / 2 = 130 for day and 110 for night.
            Assert.Equal(new[] { "123", "130", "110" }, new[] { readings[4].Systole, readings[5].Systole, readings[6].Systole });
        }

        [Fact]
        public void ReadABPDataE315()
        {
            GiveABPReadings();
            List<Data> readings;
            Assert.True(DataParser.ParseABPDataE315(hid.WriteCmd(CmdEnum.ReadABPDataE315), out readings));
            Assert.Equal(4 + 3, readings.Count);
            // With the E315 command each reading carries a MAP byte, (systole + 2 * diastole) / 3
            // = (120 + 160) / 3 = 93.
            Assert.Equal(new[] { "120", "80", "93" }, new[] { readings[0].Systole, readings[0].Diastole, readings[0].MAP });
            Assert.Equal("Er 3", readings[2].MAP);
            // The mean block's MAP comes from the mean values: diastole 235 / 3 = 78, then (123 +
            // 156) / 3 = 93; for day (130 + 170) / 3 = 100.
            Assert.Equal(new[] { "123", "78", "93" }, new[] { readings[4].Systole, readings[4].Diastole, readings[4].MAP });
            Assert.Equal(new[] { "130", "85", "100" }, new[] { readings[5].Systole, readings[5].Diastole, readings[5].MAP });
        }

        [Fact]
        public void ReadMemoData()
        {
            device.MemoMarks.Clear();
            device.MemoMarks.Add(new DateTime(2026, 6, 1, 12, 5, 9));
            device.MemoMarks.Add(new DateTime(2026, 6, 2, 6, 30, 0));
            List<string> marks;
            Assert.True(DataParser.ParseMemoData(hid.WriteCmd(CmdEnum.ReadMemoData), out marks));
            Assert.Equal(new[] { "2026-06-01 12:05:09", "2026-06-02 06:30:00" }, marks);
        }

        /// <summary>
        /// Call a set job twice while the device answers nothing: each call gives false in time, the second one too,
        /// which finds the timer stopped by the first one's time-out; once the device answers again, a read is whole.
        /// </summary>
        private void AssertFalseWhenUnanswered(Func<bool> send)
        {
            // The stand-in takes what follows a set command as that command's data, so it answers nothing until 0xF3's 13 bytes have come.
            using (HidStream other = device.Open())
            {
                other.Write(new byte[] { 0, 4, 0x12, 0x16, 0x18, 0xF3, 0, 0, 0 });
                for (int i = 0; i < 2; i++)
                {
                    Task<bool> unanswered = Task.Run(send);
                    // The bound turns a hung job into a failure instead of a blocked test run.
                    Assert.True(unanswered.Wait(15000));
                    Assert.False(unanswered.Result);
                }
                other.Write(new byte[] { 0, 5, 0, 0, 0, 0, 0, 0, 0 });
            }
            string id;
            // A complete read afterwards shows nothing from the stalled calls is left in the way.
            Assert.True(DeviceInfoParser.ParseDeviceID(hid.WriteCmd(CmdEnum.ReadID), out id));
        }

        [Fact]
        public void SendPCDateTime_SetsTheDeviceClock()
        {
            // Setting a clock far from now means the closing range check passes only if
            // SendPCDateTime really set it.
            device.Clock = new DateTime(2019, 1, 1);
            AssertFalseWhenUnanswered(() => hid.SendPCDateTime());
            Assert.True(hid.SendPCDateTime());
            string clock;
            Assert.True(DeviceInfoParser.ParseDeviceDateTime(hid.WriteCmd(CmdEnum.ReadDeviceDateTime), out clock));
            DateTime read = DateTime.ParseExact(clock, "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
            // Allows for the time between setting and reading back the clock, which runs on.
            Assert.InRange((DateTime.Now - read).TotalSeconds, -1, 5);
        }

        [Fact]
        public void SendABPSetting_IsReadBack()
        {
            device.Battery = 2.9;
            ABPSetting sent = new ABPSetting
            {
                DayPeriod = "7", NightPeriod = "22", DayInterval = "30", NightInterval = "60",
                Hi_infPressure = "200", Silent = true, HideABPMData = false
            };
            AssertFalseWhenUnanswered(() => hid.SendABPSetting(sent));
            Assert.True(hid.SendABPSetting(sent));
            ABPSetting read;
            Assert.True(DeviceInfoParser.ParseABPSetting(hid.WriteCmd(CmdEnum.ReadABPSetting), out read));
            Assert.Equal(new[] { "7", "22", "30", "60", "200" }, new[] { read.DayPeriod, read.NightPeriod, read.DayInterval, read.NightInterval, read.Hi_infPressure });
            Assert.True(read.Silent);
            Assert.False(read.HideABPMData);
            Assert.Equal(2.9f, read.Batteryf);
        }

        [Fact]
        public void Send5ScheduleSetting_IsReadBack()
        {
            ABPM_5ScheduleObj sent = new ABPM_5ScheduleObj { Safe_guard_pressure = 180, show_ABPM_data = false };
            sent.ABPM_period_1 = new ABPMObj(6, 9, 15, true);
            sent.ABPM_period_2 = new ABPMObj(9, 18, 30, false);
            sent.ABPM_period_3 = new ABPMObj(18, 23, 30, true);
            // The fourth period runs across midnight, from 23 to 6.
            sent.ABPM_period_4 = new ABPMObj(23, 6, 60, false);
            sent.ABPM_period_5.disable = true;
            AssertFalseWhenUnanswered(() => hid.Send5ScheduleSetting(sent));
            Assert.True(hid.Send5ScheduleSetting(sent));
            ABPM_5ScheduleObj read;
            Assert.True(DeviceInfoParser.ParseABPM5ScheduleSetting(hid.WriteCmd(CmdEnum.ReadFiveScheduleSetting), out read));
            Assert.Equal(new[] { 6, 9, 15, 9, 18, 30, 18, 23, 30, 23, 6, 60 },
                new[] { read.ABPM_period_1.start, read.ABPM_period_1.end, read.ABPM_period_1.interval, read.ABPM_period_2.start, read.ABPM_period_2.end, read.ABPM_period_2.interval,
                        read.ABPM_period_3.start, read.ABPM_period_3.end, read.ABPM_period_3.interval, read.ABPM_period_4.start, read.ABPM_period_4.end, read.ABPM_period_4.interval });
            Assert.True(read.ABPM_period_1.reminder && read.ABPM_period_3.reminder && !read.ABPM_period_2.reminder);
            Assert.True(read.ABPM_period_5.disable);
            Assert.Equal(180, read.Safe_guard_pressure);
            Assert.False(read.show_ABPM_data);
        }

        [Fact]
        public void SendIDAndClearData_SetsTheIDAndClearsTheNamedMemories()
        {
            // These readings are added without clearing first, so the later counts depend on the
            // clearing command, not on earlier tests.
            device.UsualReadings.Add(MakeReading("2026-03-05 08:30", 128, 84, 71));
            device.ABPReadings.Add(MakeReading("2026-06-01 10:00", 120, 80, 70, Reading.Day));
            device.MemoMarks.Add(new DateTime(2026, 6, 1, 12, 5, 9));
            AssertFalseWhenUnanswered(() => hid.SendIDAndClearData("NEW-ID-42", true, false, true, false));
            // The flags name usual, diagnostic, ABP and memo memories in turn, as the asserts
            // below show: usual and ABP are cleared, memo marks are kept.
            Assert.True(hid.SendIDAndClearData("NEW-ID-42", true, false, true, false));

            string id;
            Assert.True(DeviceInfoParser.ParseDeviceID(hid.WriteCmd(CmdEnum.ReadID), out id));
            Assert.Equal("NEW-ID-42", id);
            List<Data> usual, abp;
            Assert.True(DataParser.ParseUsuData(hid.WriteCmd(CmdEnum.ReadCasualData), out usual));
            Assert.Single(usual);
            Assert.True(DataParser.ParseABPData(hid.WriteCmd(CmdEnum.ReadABPData), out abp));
            // With ABP memory cleared, only the three zero mean blocks remain.
            Assert.Equal(3, abp.Count);
            List<string> marks;
            Assert.True(DataParser.ParseMemoData(hid.WriteCmd(CmdEnum.ReadMemoData), out marks));
            Assert.NotEmpty(marks);
        }
    }
}
