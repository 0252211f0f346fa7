using System;

namespace WatchBPO3.UsbHid
{
    /// <summary>
    /// An output report sent to the device, report ID at [0].
    /// </summary>
    class DataSendEventArgs : EventArgs
    {
        public readonly byte[] data;

        public DataSendEventArgs(byte[] data)
        {
            // Not copied: changing the buffer later also changes what handlers see.
            this.data = data;
        }
    }
}
