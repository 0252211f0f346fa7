using System;
using System.Threading;
using WatchBPO3;
using WatchBPO3.Stubs;
using Xunit;

// DataParser.ErrCount is static as well: no two tests run at once.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace WatchBPO3.Tests
{
    /// <summary>
    /// One WatchBPO3Hid started behind the licence check, with RegisterHandle called and the stand-in plugged in.
    /// </summary>
    public class DeviceFixture
    {
        public readonly WatchBPO3Device Device = new WatchBPO3Device();
        public readonly WatchBPO3Hid Hid = new WatchBPO3Hid();
        /// <summary>
        /// Each Set lets one WaitOne through. A signal stays set until a wait takes it.
        /// </summary>
        public readonly AutoResetEvent Arrived = new AutoResetEvent(false);
        public readonly AutoResetEvent Removed = new AutoResetEvent(false);

        public DeviceFixture()
        {
            Hid.InitWatchBPSDK("KEY_PLACEHOLDER_001");
            // Handlers are attached before PlugIn and RegisterHandle, so the first arrival is not
            // missed.
            Hid.SpecifiedDeviceArrived += delegate { Arrived.Set(); };
            Hid.SpecifiedDeviceRemoved += delegate { Removed.Set(); };
            Device.PlugIn();
            // This signals Arrived once. The signal waits for the first test that takes it.
            Hid.RegisterHandle(IntPtr.Zero);
        }
    }

    /// <summary>
    /// HidSharp's device list, the SDK's static timer and the stand-in are shared: these tests run one at a time.
    /// </summary>
    [CollectionDefinition("Device")]
    public class DeviceCollection : ICollectionFixture<DeviceFixture>
    {
    }
}
