/*
 * Arrhythmia categories as integer codes; noArr is 0, so it is the enum's default value.
 */
namespace WatchBPO3.Decode
{
    public enum ArrhythmiaEnum
    {
        noArr = 0, PAD = 1, AFIB = 2
    }
}
