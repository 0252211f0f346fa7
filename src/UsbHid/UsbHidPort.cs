using System;
using System.Windows.Forms;
using HidSharp;

namespace WatchBPO3.UsbHid
{
    /// <summary>
    /// Finds the USB HID device of VendorId and ProductId through HidSharp and reports its arrival, removal and data.
    /// </summary>
    class UsbHidPort
    {
        /// <summary>
        /// Windows sends this on device arrival and removal. Every other message is ignored.
        /// </summary>
        private const int WM_DEVICECHANGE = 0x0219;

        public int VendorId { get; set; }
        public int ProductId { get; set; }
        public SpecifiedDevice SpecifiedDevice { get; private set; }

        public event EventHandler OnSpecifiedDeviceArrived;
        public event EventHandler OnSpecifiedDeviceRemoved;
        public event EventHandler OnDeviceArrived;
        public event EventHandler OnDeviceRemoved;
        public event DataRecievedEventHandler OnDataRecieved;
        public event DataSendEventHandler OnDataSend;

        /// <summary>
        /// Look for the device once the window that gets the device messages exists.
        /// </summary>
        public void RegisterHandle(IntPtr Handle)
        {
            CheckDevicePresent();
        }

        /// <summary>
        /// Look for the device again on each device change message.
        /// </summary>
        public void ParseMessages(ref Message m)
        {
            if (m.Msg == WM_DEVICECHANGE)
                CheckDevicePresent();
        }

        /// <summary>
        /// At most one device is open at a time. A second match is ignored, and removal is seen
        /// only when no device with the IDs is listed.
        /// </summary>
        private void CheckDevicePresent()
        {
            HidDevice device = DeviceList.Local.GetHidDeviceOrNull(VendorId, ProductId);
            if (device != null && SpecifiedDevice == null)
            {
                // Set before the arrival events fire, so their handlers can send at once.
                SpecifiedDevice = new SpecifiedDevice(device.Open(), this);
                OnDeviceArrived?.Invoke(this, EventArgs.Empty);
                OnSpecifiedDeviceArrived?.Invoke(this, EventArgs.Empty);
            }
            else if (device == null && SpecifiedDevice != null)
            {
                // Closing the stream ends the read thread.
                SpecifiedDevice.Dispose();
                // Cleared before the removal events fire, so their handlers see no device.
                SpecifiedDevice = null;
                OnDeviceRemoved?.Invoke(this, EventArgs.Empty);
                OnSpecifiedDeviceRemoved?.Invoke(this, EventArgs.Empty);
            }
        }

        internal void DataRecieved(byte[] data)
        {
            // Runs on the read thread. A handler that throws stops all further reading.
            OnDataRecieved?.Invoke(this, new DataRecievedEventArgs(data));
        }

        internal void DataSend(byte[] data)
        {
            OnDataSend?.Invoke(this, new DataSendEventArgs(data));
        }
    }
}
