namespace WatchBPO3.Decode
{
    /// <summary>
    /// The BPM (home measurement) setting of the device.
    /// </summary>
    public class BPMSetting
    {
        public int MorAFrom { get; set; }
        public int MorATo { get; set; }
        public int EveAFrom { get; set; }
        public int EveATo { get; set; }
        public int DiagTimes { get; set; }
        public int WaitTime { get; set; }
        public int RESTTime { get; set; }
        public int WorkingDay { get; set; }
        public int MemorySet { get; set; }
        /// <summary>
        /// The bits of the first setting byte.
        /// </summary>
        public BPMSetting1 Setting1 { get; set; } = new BPMSetting1();
        /// <summary>
        /// The bits of the second setting byte.
        /// </summary>
        public BPMSetting2 Setting2 { get; set; } = new BPMSetting2();
    }
}
