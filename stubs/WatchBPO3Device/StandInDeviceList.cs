// Part of the stand-in for the WatchBP O3 device (see WatchBPO3Device.cs): the device list that holds it.
using System.Collections.Generic;
using HidSharp;

namespace WatchBPO3.Stubs
{
    /// <summary>
    /// A HidSharp device list of the stand-in devices that are plugged in.
    /// </summary>
    class StandInDeviceList : DeviceList
    {
        internal readonly List<Device> Devices = new List<Device>();

        public override bool AreDriversBeingInstalled
        {
            get { return false; }
        }

        public override IEnumerable<Device> GetAllDevices()
        {
            lock (Devices)
            {
                return Devices.ToArray();
            }
        }
    }
}
