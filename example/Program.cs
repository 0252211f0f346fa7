using System;
using System.Windows.Forms;
using WatchBPO3.Stubs;

namespace WatchBPO3.Example
{
    static class Program
    {
        /// <summary>
        /// WatchBPO3.Example.exe KEY [--stand-in]
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            WatchBPO3Hid hid = new WatchBPO3Hid();
            try
            {
                hid.InitWatchBPSDK(args.Length > 0 ? args[0] : "");
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message, "WatchBP O3");
                return;
            }

            if (args.Length > 1 && args[1] == "--stand-in")
                PlugInStandIn();
            Application.Run(new MainForm(hid));
        }

        /// <summary>
        /// Plug in the stand-in for the device, with an ID, a serial number and a few ABP readings.
        /// </summary>
        private static void PlugInStandIn()
        {
            WatchBPO3Device device = new WatchBPO3Device { ID = "PATIENT-1", DeviceSerialNumber = "O3-STAND-IN-0001", Clock = new DateTime(2026, 1, 1, 8, 0, 0) };
            // Hours 8, 11 and so on up to 29 give eight readings, and those past 23 fall on the
            // next day. Hour 11 gives systole 129 and diastole 85, because the integer 11/2 is 5.
            // Hours from 22 on are flagged Night.
            for (int hour = 8; hour < 32; hour += 3)
            {
                device.ABPReadings.Add(new Reading
                {
                    Time = new DateTime(2026, 12, 1).AddHours(hour),
                    Systole = (byte)(140 - hour),
                    Diastole = (byte)(90 - hour / 2),
                    Pulse = 70,
                    Flags = hour < 22 ? Reading.Day : Reading.Night
                });
            }
            device.PlugIn();
        }
    }
}
