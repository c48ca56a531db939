/*
 * Names paper orientations for FenveviaPaperInfo; Portrait is its only value.
 */
namespace Raldator
{
    public enum FenveviaPaperOrientation
    {
        Portrait
    }
}
