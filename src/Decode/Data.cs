namespace WatchBPO3.Decode
{
    /// <summary>
    /// A blood-pressure reading as the device reports it.
    /// </summary>
    public class Data
    {
        /// <summary>
        /// Which memory the reading comes from.
        /// </summary>
        public enum DataTypeEnum
        {
            usual,
            diagnostic,
            ABP
        }

        /// <summary>
        /// Morning or evening reading.
        /// </summary>
        public enum AMPM
        {
            am,
            pm
        }

        /// <summary>
        /// Day or night reading.
        /// </summary>
        public enum DayNightEnum
        {
            day,
            night
        }

        /// <summary>
        /// Why a reading failed.
        /// </summary>
        public enum ErrMsgEnum
        {
            SignalsIsTooWeak,
            ErrorSignal,
            NoPressureInTheCuff,
            AbnormalResult,
            LowBattery
        }

        public string ID { get; set; }
        public string MeasureDateTime { get; set; }
        public string Systole { get; set; }
        public string Diastole { get; set; }
        public string Pulse { get; set; }
        public string Mam { get; set; }
        public string Comments { get; set; }
        /// <summary>
        /// Mean arterial pressure.
        /// </summary>
        public string MAP { get; set; }
        /// <summary>
        /// Error text of a failed reading.
        /// </summary>
        public string Err { get; set; }
        public ArrhythmiaEnum Arr { get; set; }
        public DataTypeEnum DataType { get; set; }
        public AMPM Ampm { get; set; }
        public DayNightEnum DayNight { get; set; }
        public ErrMsgEnum ErrMsg { get; set; }
    }
}
