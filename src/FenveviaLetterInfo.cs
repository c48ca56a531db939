using System;

namespace Raldator
{
    /// <summary>
    /// A letter in the drop folder: the PDF that its attachment's instructions apply to.
    /// </summary>
    public class FenveviaLetterInfo
    {
        public FenveviaLetterInfo(String _strPdfFileName)
        {
            PdfFileName = _strPdfFileName;
        }

        public String PdfFileName { get; private set; }
    }
}
