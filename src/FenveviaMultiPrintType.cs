namespace Raldator
{
    /// <summary>
    /// How many pages one printed sheet holds: 1, 2 or 4.
    /// </summary>
    public enum FenveviaMultiPrintType
    {
        Normal,
        MultiPrint2,
        MultiPrint4
    }
}
