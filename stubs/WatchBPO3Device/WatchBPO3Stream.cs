// Part of the stand-in for the WatchBP O3 device (see WatchBPO3Device.cs): an opened connection to it.
using System;
using System.Collections.Concurrent;
using System.Threading;
using HidSharp;

namespace WatchBPO3.Stubs
{
    /// <summary>
    /// A HidSharp stream to the stand-in: each output report goes to the device, its input reports wait here to be read.
    /// </summary>
    class WatchBPO3Stream : HidStream
    {
        private readonly WatchBPO3Device device;
        private readonly BlockingCollection<byte[]> inputReports = new BlockingCollection<byte[]>();
        private readonly CancellationTokenSource closed = new CancellationTokenSource();

        public WatchBPO3Stream(WatchBPO3Device device)
            : base(device)
        {
            this.device = device;
            ReadTimeout = 3000;
        }

        public override int ReadTimeout { get; set; }
        public override int WriteTimeout { get; set; }

        public override int Read(byte[] buffer, int offset, int count)
        {
            byte[] report;
            if (!inputReports.TryTake(out report, ReadTimeout, closed.Token))
                throw new TimeoutException("No input report came in time.");
            Array.Copy(report, 0, buffer, offset, Math.Min(count, report.Length));
            return Math.Min(count, report.Length);
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            byte[] report = new byte[count];
            Array.Copy(buffer, offset, report, 0, count);
            foreach (byte[] inputReport in device.Answer(report))
                inputReports.Add(inputReport);
        }

        public override void GetFeature(byte[] buffer, int offset, int count)
        {
            throw new NotSupportedException();
        }

        public override void SetFeature(byte[] buffer, int offset, int count)
        {
            throw new NotSupportedException();
        }

        protected override void Dispose(bool disposing)
        {
            closed.Cancel();
            base.Dispose(disposing);
        }
    }
}
