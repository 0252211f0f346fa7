namespace WatchBPO3.Decode
{
    /// <summary>
    /// The bits of the second BPM setting byte, bit 0 first.
    /// </summary>
    public class BPMSetting2
    {
        public bool ALL_AFIBOn_Or_AFIBOff { get; set; }
        public bool UsualMode_PADOn_Or_PADOff { get; set; }
        public bool UsualMode_AFIBOn_Or_AFIBOff { get; set; }
        public bool ALL_BeepOn_Or_BeepOff { get; set; }
        public bool ALL_PADOn_Or_PADOff { get; set; }
        public bool ABPMMode_PADOn_Or_PADOff { get; set; }
        public bool ABPMMode_AFIBOn_Or_AFIBOff { get; set; }
        public bool DebugMode_Or_NormalMode { get; set; }
    }
}
