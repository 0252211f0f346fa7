using System;
using System.Threading;
using HidSharp;

namespace WatchBPO3.UsbHid
{
    /// <summary>
    /// The opened device: reads its input reports on a background thread and writes output reports to it.
    /// </summary>
    class SpecifiedDevice : IDisposable
    {
        private readonly HidStream stream;
        private readonly UsbHidPort port;

        public SpecifiedDevice(HidStream stream, UsbHidPort port)
        {
            this.stream = stream;
            this.port = port;
            // An infinite timeout makes Read wait for the next report instead of throwing, which
            // would end the read loop.
            stream.ReadTimeout = Timeout.Infinite;
            Thread readThread = new Thread(ReadReports);
            // A background thread, so a blocked read does not keep the process alive.
            readThread.IsBackground = true;
            readThread.Start();
        }

        /// <summary>
        /// Write the buffer to the device as one output report.
        /// </summary>
        public void SendData(byte[] data)
        {
            stream.Write(data);
            // Raised only if the write did not throw.
            port.DataSend(data);
        }

        /// <summary>
        /// Hand on each input report until the stream is closed.
        /// </summary>
        private void ReadReports()
        {
            // Any exception ends the thread quietly, including the one when Dispose closes the
            // stream and the one from a throwing handler.
            try
            {
                while (true)
                {
                    port.DataRecieved(stream.Read());
                }
            }
            catch (Exception) { }
        }

        public void Dispose()
        {
            stream.Dispose();
        }
    }
}
