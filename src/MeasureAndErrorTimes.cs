/*
 * Holds a measurement count alongside five separate integer counters, each starting at zero.
 */
namespace WatchBPO3
{
    public class MeasureAndErrorTimes
    {
        public int MeasureTimes { get; set; }
        public int EE1 { get; set; }
        public int EE2 { get; set; }
        public int EE3 { get; set; }
        public int EE5 { get; set; }
        public int EE6 { get; set; }
    }
}
