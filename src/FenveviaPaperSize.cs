/*
 * Names paper sizes for FenveviaPaperInfo; Letter is its only value.
 */
namespace Raldator
{
    public enum FenveviaPaperSize
    {
        Letter
    }
}
