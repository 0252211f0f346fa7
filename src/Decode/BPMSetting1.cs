namespace WatchBPO3.Decode
{
    /// <summary>
    /// The bits of the first BPM setting byte, bit 0 first.
    /// </summary>
    public class BPMSetting1
    {
        public bool Linear_Or_Passive_Value { get; set; }
        public bool SP40_Or_Standard_Sensor { get; set; }
        public bool O12h_Or_24h { get; set; }
        public bool WithRTC_Or_WithoutRTC { get; set; }
        public bool BeepOn_Or_BeepOff { get; set; }
        public bool With_Or_Without_liminate1stdayreading { get; set; }
        public bool ESH_Or_JSH_Version { get; set; }
        public bool With_Or_Without_LabVIEW_RS232 { get; set; }
    }
}
