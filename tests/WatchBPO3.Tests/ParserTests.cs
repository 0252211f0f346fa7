/*
 * Checks how DataParser and DeviceInfoParser decode byte replies built with the TestData helpers.
 * Each test builds a reply from MakeReading, ABPReply, WithByteChecksum or plain arrays. It calls
 * one static parse method, which returns success and gives its result through an out parameter,
 * then asserts on the strings and numbers that result holds. DataParser.ErrCount is static state
 * written by a parse, so it is read right after the call it belongs to.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using WatchBPO3.Decode;
using WatchBPO3.Stubs;
using Xunit;
using static WatchBPO3.Tests.TestData;

namespace WatchBPO3.Tests
{
    /// <summary>
    /// The rules of DataParser and DeviceInfoParser, on replies laid out as shared/PROTOCOL.md says.
    /// </summary>
    public class ParserTests
    {
        [Fact]
        public void EachChecksumKind_RefusesAReplyWithOneByteChanged()
        {
            // This is the 13-byte setting form, which has no Ack and whose checksum is the low
            // byte of the sum of the first 12 bytes: 7+22+30+60+50+200+30 = 399, stored as 143.
            byte[] abpSetting13 = { 7, 22, 30, 60, 50, 200, 0, 0, 0, 0, 0, 30, 0 };
            abpSetting13[12] = (byte)abpSetting13.Take(12).Sum(b => b);
            var replies = new List<Tuple<Func<byte[], bool>, byte[]>>
            {
                Tuple.Create<Func<byte[], bool>, byte[]>(r => DeviceInfoParser.ParseDeviceDateTime(r, out _), WithAsciiChecksum("03052620143059")),
                Tuple.Create<Func<byte[], bool>, byte[]>(r => DeviceInfoParser.ParseDeviceSerialNumber(r, out _),
                    WithByteChecksum(new[] { Ack }.Concat(Encoding.ASCII.GetBytes("SN20240229O3X0000042")))),
                Tuple.Create<Func<byte[], bool>, byte[]>(r => DataParser.ParseABPData(r, out _), ABPReply(MakeReading("2026-06-01 10:00", 120, 80, 70))),
                Tuple.Create<Func<byte[], bool>, byte[]>(r => DeviceInfoParser.ParseABPSetting(r, out _), abpSetting13)
            };
            // Byte 3 falls inside the checksummed range of all four replies, so changing it makes
            // every parser reject a reply it accepted a moment before.
            foreach (var reply in replies)
            {
                Assert.True(reply.Item1(reply.Item2));
                // The array is changed in place, so the first assert must run before this line.
                reply.Item2[3]++;
                Assert.False(reply.Item1(reply.Item2));
            }
        }

        [Fact]
        public void ReadingDate_TakesBit4OfTheYearFromBit7OfTheFlags()
        {
            List<Data> readings;
            // The years are chosen so that the bit named in the test is both clear and set. The
            // text must come back unchanged, which shows the parser puts that bit back into the
            // year.
            Assert.True(DataParser.ParseABPData(ABPReply(
                MakeReading("2015-12-31 23:59", 120, 80, 70),
                MakeReading("2016-01-01 00:00", 120, 80, 70),
                MakeReading("2031-07-04 12:34", 120, 80, 70)), out readings));
            // Take(3) leaves out any entries built from the zero blocks that ABPReply adds after
            // the readings.
            Assert.Equal(new[] { "2015-12-31 23:59", "2016-01-01 00:00", "2031-07-04 12:34" }, readings.Take(3).Select(r => r.MeasureDateTime));
        }

        [Fact]
        public void ZeroValuesAndZeroDate_AreShownAsDashes()
        {
            List<Data> readings;
            // An all-zero body of sixty 7-byte records sums to 0, so the appended checksum is 0
            // and the parse still succeeds.
            Assert.True(DataParser.ParseDiagData(WithByteChecksum(new byte[1 + 7 * 60]), out readings));
            Assert.All(readings.Take(56), r => Assert.Equal(new[] { "---", "---", "---", "---" }, new[] { r.Systole, r.Diastole, r.Pulse, r.MeasureDateTime }));
        }

        [Fact]
        public void ReadingFlags_GiveAFIBPADAmPmDayAndNight()
        {
            List<Data> readings;
            Assert.True(DataParser.ParseABPData(ABPReply(
                MakeReading("2026-06-01 09:00", 120, 80, 70, Reading.AFIB | Reading.Day | Reading.AM),
                MakeReading("2026-06-01 15:00", 120, 80, 70, Reading.Day | Reading.PM),
                MakeReading("2026-06-01 23:00", 120, 80, 70, Reading.Night | Reading.PM),
                MakeReading("2026-06-02 01:00", 120, 80, 70, Reading.AFIB | Reading.Night)), out readings));
            // The third reading has no AFIB flag but is still expected as PAD from its Night and
            // PM flags. The fourth has AFIB without Day.
            Assert.Equal(new[] { ArrhythmiaEnum.AFIB, ArrhythmiaEnum.noArr, ArrhythmiaEnum.PAD, ArrhythmiaEnum.AFIB }, readings.Take(4).Select(r => r.Arr).ToArray());
            // Only three readings are checked because the fourth sets neither AM nor PM.
            Assert.Equal(new[] { Data.AMPM.am, Data.AMPM.pm, Data.AMPM.pm }, readings.Take(3).Select(r => r.Ampm).ToArray());
            Assert.Equal(new[] { Data.DayNightEnum.day, Data.DayNightEnum.day, Data.DayNightEnum.night, Data.DayNightEnum.night }, readings.Take(4).Select(r => r.DayNight).ToArray());
        }

        [Fact]
        public void ABPErrorReadings_GiveTheirErrorAndAreCounted()
        {
            Reading[] abp =
            {
                MakeReading("2026-06-01 09:00", 0, 0, 0, Reading.Day, 1),
                MakeReading("2026-06-01 09:30", 0, 0, 0, Reading.Day, 2),
                MakeReading("2026-06-01 10:00", 0, 0, 0, Reading.Day, 3),
                MakeReading("2026-06-01 10:30", 0, 0, 0, Reading.Day, 5),
                MakeReading("2026-06-01 11:00", 0, 0, 0, Reading.Day, 0x42),
                MakeReading("2026-06-01 11:30", 120, 80, 70, Reading.Day)
            };
            // The null is for the one normal reading, which carries no error text.
            string[] errors = { "Er 1", "Er 2", "Er 3", "Er 5", "Low Battery", null };
            var errMsgs = new[] { Data.ErrMsgEnum.SignalsIsTooWeak, Data.ErrMsgEnum.ErrorSignal, Data.ErrMsgEnum.NoPressureInTheCuff, Data.ErrMsgEnum.AbnormalResult, Data.ErrMsgEnum.LowBattery };

            List<Data> readings, readingsE315;
            Assert.True(DataParser.ParseABPData(ABPReply(abp), out readings));
            // Asserting 5 again after the E315 parse shows that ErrCount is recounted by each
            // parse rather than added to.
            Assert.Equal(5, DataParser.ErrCount);
            Assert.True(DataParser.ParseABPDataE315(ABPReplyE315(abp), out readingsE315));
            Assert.Equal(5, DataParser.ErrCount);
            foreach (List<Data> parsed in new[] { readings, readingsE315 })
            {
                Assert.Equal(errors, parsed.Take(6).Select(r => r.Err));
                Assert.Equal(errMsgs, parsed.Take(5).Select(r => r.ErrMsg).ToArray());
                // An error reading puts its error text in place of values, so Systole of the first
                // reading is "Er 1" and Pulse of the fourth is "Er 5".
                Assert.Equal(new[] { "Er 1", "Er 5", "120" }, new[] { parsed[0].Systole, parsed[3].Pulse, parsed[5].Systole });
            }
            // E315 readings carry a MAP byte, set to 0 by ABPReplyE315, and an error fills that
            // field with the error text as well.
            Assert.Equal("Low Battery", readingsE315[4].MAP);
        }

        [Fact]
        public void UsualMemory_FullFlag_Gives250Readings()
        {
            // Ack, six zero bytes, then 1 as the full-memory flag.
            List<byte> reply = new List<byte> { Ack, 0, 0, 0, 0, 0, 0, 1 };
            for (int i = 0; i < 250; i++)
                reply.AddRange(MakeReading("2026-03-05 08:30", (byte)(100 + i % 100), 80, 70).ToBytes());
            reply.AddRange(new byte[7]);
            List<Data> readings;
            Assert.True(DataParser.ParseUsuData(WithByteChecksum(reply), out readings));
            // The parser returns one entry more than the 250 readings.
            Assert.Equal(250 + 1, readings.Count);
            // Reading 249 has systole 100 + 249 % 100 = 149, which checks both the record order
            // and the record count.
            Assert.Equal("149", readings[249].Systole);
        }

        [Fact]
        public void Settings_ReadTheir13And14ByteForms()
        {
            byte[] abp = { 7, 22, 30, 60, 50, 200, 0x03, 0, 0, 0, 0, 29 };
            // 7+22+30+60+50+200+3+29 = 401, so the 13-byte form ends in 145. The 14-byte form adds
            // Ack and sums only the bytes after it.
            byte[] abp13 = abp.Concat(new[] { (byte)abp.Sum(b => b) }).ToArray();
            foreach (byte[] reply in new[] { abp13, WithByteChecksum(new[] { Ack }.Concat(abp)) })
            {
                ABPSetting setting;
                Assert.True(DeviceInfoParser.ParseABPSetting(reply, out setting));
                Assert.Equal(new[] { "7", "22", "30", "60", "50", "200" },
                    new[] { setting.DayPeriod, setting.NightPeriod, setting.DayInterval, setting.NightInterval, setting.MemorySetOfMemo, setting.Hi_infPressure });
                Assert.True(setting.Silent && setting.HideABPMData);
                // The last byte, 29, is read as tenths of a volt.
                Assert.Equal(2.9f, setting.Batteryf);
            }

            byte[] bpm = { 4, 9, 18, 23, 7, 1, 44, 5, 3, 0x04, 200, 0x10 };
            byte[] bpm13 = bpm.Concat(new[] { (byte)bpm.Sum(b => b) }).ToArray();
            foreach (byte[] reply in new[] { bpm13, WithByteChecksum(new[] { Ack }.Concat(bpm)) })
            {
                BPMSetting setting;
                Assert.True(DeviceInfoParser.ParseBPMSetting(reply, out setting));
                // WaitTime is 300 only if the bytes 1 and 44 are read as 1 × 256 + 44.
                Assert.Equal(new[] { 4, 9, 300, 5, 3, 200 }, new[] { setting.MorAFrom, setting.MorATo, setting.WaitTime, setting.RESTTime, setting.WorkingDay, setting.MemorySet });
                // The flag bytes 0x04 and 0x10 turn on 12h display and PAD, and leave linear
                // values and AFIB off.
                Assert.True(setting.Setting1.O12h_Or_24h && setting.Setting2.ALL_PADOn_Or_PADOff);
                Assert.False(setting.Setting1.Linear_Or_Passive_Value || setting.Setting2.ALL_AFIBOn_Or_AFIBOff);
            }
        }

        [Fact]
        public void FiveSchedule_Period255IsDisabled_AndSafeguardPressureGoesAbove255()
        {
            // 300 & 0xFF stores only 44 in its byte, so the parser has to take the part above 255
            // from another byte. Period 5 is set to 255 in all three of its fields.
            byte[] schedule = { 6, 9, 15, 30, 0x32, 300 & 0xFF, 0x04, 9, 18, 18, 23, 23, 6, 255, 255, 30, 60, 255, 0x05, 29 };
            ABPM_5ScheduleObj read;
            Assert.True(DeviceInfoParser.ParseABPM5ScheduleSetting(WithByteChecksum(new[] { Ack }.Concat(schedule)), out read));
            Assert.True(read.ABPM_period_5.disable);
            // A disabled period keeps its raw 255 values instead of having them cleared.
            Assert.Equal(new[] { 255, 255, 255 }, new[] { read.ABPM_period_5.start, read.ABPM_period_5.end, read.ABPM_period_5.interval });
            Assert.False(read.ABPM_period_4.disable);
            Assert.Equal(300, read.Safe_guard_pressure);
            Assert.True(read.show_ABPM_data);
            Assert.True(read.ABPM_period_1.reminder && read.ABPM_period_3.reminder && !read.ABPM_period_2.reminder);
        }
    }
}
