/*
 * Once the window handle exists it is registered with the hid object, and every window message
 * passes through hid.ParseMessages, which raises the arrival and removal events. On arrival the
 * ID, serial number, ABP data and clock are read in turn, and the label and list update is queued
 * with BeginInvoke. The id and serialNumber fields keep the first two results for ShowDevice,
 * which the clock button reuses.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using WatchBPO3.Decode;
using CmdEnum = WatchBPO3.WatchBPO3Hid.CmdEnum;

namespace WatchBPO3.Example
{
    /// <summary>
    /// Shows the device's ID, clock, serial number and ABP readings, and sets its clock from the PC.
    /// </summary>
    class MainForm : Form
    {
        private readonly WatchBPO3Hid hid;
        private readonly Label deviceLabel = new Label { Dock = DockStyle.Top, Height = 70, Text = "Waiting for the device..." };
        private readonly ListBox readingsList = new ListBox { Dock = DockStyle.Fill };
        private readonly Button setClockButton = new Button { Dock = DockStyle.Bottom, Height = 32, Text = "Set the device clock from the PC" };
        /// <summary>
        /// Both stay null until the device first arrives, so ShowDevice prints them as empty text
        /// before then.
        /// </summary>
        private string id, serialNumber;

        public MainForm(WatchBPO3Hid hid)
        {
            this.hid = hid;
            Text = "WatchBP O3";
            ClientSize = new Size(420, 360);
            // The Fill list is added before the docked label and button because WinForms docks the
            // last-added controls first, which leaves the list the space between them.
            Controls.Add(readingsList);
            Controls.Add(deviceLabel);
            Controls.Add(setClockButton);
            setClockButton.Click += SetClockButton_Click;
            hid.SpecifiedDeviceArrived += Hid_SpecifiedDeviceArrived;
            hid.SpecifiedDeviceRemoved += delegate { BeginInvoke((Action)(() => deviceLabel.Text = "The device was removed.")); };
        }

        protected override void OnHandleCreated(EventArgs e)
        {
            base.OnHandleCreated(e);
            hid.RegisterHandle(Handle);
        }

        protected override void WndProc(ref Message m)
        {
            // Messages are only inspected here, and base.WndProc still handles each one.
            hid.ParseMessages(ref m);
            base.WndProc(ref m);
        }

        private void Hid_SpecifiedDeviceArrived(object sender, EventArgs e)
        {
            List<Data> readings;
            DeviceInfoParser.ParseDeviceID(hid.WriteCmd(CmdEnum.ReadID), out id);
            DeviceInfoParser.ParseDeviceSerialNumber(hid.WriteCmd(CmdEnum.ReadSerialNumber), out serialNumber);
            DataParser.ParseABPData(hid.WriteCmd(CmdEnum.ReadABPData), out readings);
            string clock = ReadClock();
            BeginInvoke((Action)(() =>
            {
                ShowDevice(clock);
                // The time is left-aligned in 18 columns, systole is right-aligned in 4 and
                // diastole is left-aligned in 4.
                foreach (Data reading in readings)
                    readingsList.Items.Add(string.Format("{0,-18} {1,4} / {2,-4} pulse {3}", reading.MeasureDateTime, reading.Systole, reading.Diastole, reading.Pulse));
            }));
        }

        private void SetClockButton_Click(object sender, EventArgs e)
        {
            // SendPCDateTime runs only while CanCommunication is true, and the label is refreshed
            // from a new clock read only when it reports success.
            if (hid.CanCommunication && hid.SendPCDateTime())
                ShowDevice(ReadClock());
        }

        private string ReadClock()
        {
            string clock;
            DeviceInfoParser.ParseDeviceDateTime(hid.WriteCmd(CmdEnum.ReadDeviceDateTime), out clock);
            return clock;
        }

        private void ShowDevice(string clock)
        {
            deviceLabel.Text = string.Format("ID: {0}\nSerial number: {1}\nClock: {2}", id, serialNumber, clock);
        }
    }
}
