/*
 * Represents one blood pressure reading as a Data subtype that adds whether it was measured
 * manually or automatically. The copy constructor turns a base Data object into an ABPData by
 * assigning the listed base properties one by one; MeasurementType is not copied and stays at its
 * default, Manual.
 */
namespace WatchBPO3.Decode
{
    /// <summary>
    /// 動血壓資料類別
    /// </summary>
    public class ABPData : Data
    {
        public enum MeasurementTypeEnum
        {
            /// <summary>
            /// 手動量測
            /// </summary>
            Manual,
            /// <summary>
            /// 自動測量
            /// </summary>
            automatic
        }

        /// <summary>
        /// 量測類型
        /// </summary>
        public MeasurementTypeEnum MeasurementType { get; set; }

        public ABPData()
        {
        }

        //Copy (基底的)屬性到(子層的)屬性
        public ABPData(Data obj)
        {
            // A null obj throws NullReferenceException here.
            ID = obj.ID;
            MeasureDateTime = obj.MeasureDateTime;
            Systole = obj.Systole;
            Diastole = obj.Diastole;
            Pulse = obj.Pulse;
            Mam = obj.Mam;
            Comments = obj.Comments;
            Arr = obj.Arr;
            Ampm = obj.Ampm;
            DayNight = obj.DayNight;
            DataType = obj.DataType;
            ErrMsg = obj.ErrMsg;
            MAP = obj.MAP;
            Err = obj.Err;
        }
    }
}
