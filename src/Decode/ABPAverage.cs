namespace WatchBPO3.Decode
{
    /// <summary>
    /// 平均類型
    /// </summary>
    public enum AverageTypeEnum
    {
        /// <summary>
        /// 全部
        /// </summary>
        All,
        /// <summary>
        /// 日間
        /// </summary>
        Day,
        /// <summary>
        /// 夜間
        /// </summary>
        Night,
        /// <summary>
        /// 每小時
        /// </summary>
        Hourly
    }

    /// <summary>
    /// 動血壓平均
    /// </summary>
    public class ABPAverage
    {
        /// <summary>
        /// 每時日期
        /// </summary>
        public string HourlyDateTime { get; set; }
        /// <summary>
        /// 收縮壓
        /// </summary>
        public double Systole { get; set; }
        /// <summary>
        /// 舒張壓
        /// </summary>
        public double Diastole { get; set; }
        /// <summary>
        /// 脈搏數
        /// </summary>
        public double Pulse { get; set; }
        /// <summary>
        /// 平均動脈壓
        /// </summary>
        public double Map { get; set; }
        /// <summary>
        /// 平均類型
        /// </summary>
        public AverageTypeEnum AverageType { get; set; }
    }
}
