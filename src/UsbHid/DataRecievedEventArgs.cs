using System;

namespace WatchBPO3.UsbHid
{
    /// <summary>
    /// An input report received from the device, report ID at [0].
    /// </summary>
    class DataRecievedEventArgs : EventArgs
    {
        public readonly byte[] data;

        public DataRecievedEventArgs(byte[] data)
        {
            // Not copied: every handler gets the same array that was read.
            this.data = data;
        }
    }
}
