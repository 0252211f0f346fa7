namespace WatchBPO3.Decode
{
    /// <summary>
    /// The ABP (ambulatory) measurement setting of the device.
    /// </summary>
    public class ABPSetting
    {
        public string DayPeriod { get; set; }
        public string NightPeriod { get; set; }
        public string DayInterval { get; set; }
        public string NightInterval { get; set; }
        public string MemorySetOfMemo { get; set; }
        /// <summary>
        /// Highest inflation pressure.
        /// </summary>
        public string Hi_infPressure { get; set; }
        public bool Silent { get; set; }
        public bool HideABPMData { get; set; }
        /// <summary>
        /// Battery level in volts.
        /// </summary>
        public float Batteryf { get; set; }
    }
}
