using System;
using System.IO;

using iTextSharp.text.pdf;

namespace Raldator.LibUtils
{
    /// <summary>
    /// File and PDF helpers.
    /// </summary>
    public static class Utils
    {
        /// <summary>
        /// Reads the whole file into a PdfReader and leaves no handle open on it, so the file can be
        /// replaced while the reader is in use. Page dictionaries that are changed in the reader stay
        /// changed, as iTextSharp's partial mode would not keep them.
        /// </summary>
        public static PdfReader CreatePdfReaderFromRandomAccessFileOrArray(String _strFileName, Boolean _boForceRead)
        {
            using (FileStream fs = new FileStream(_strFileName, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                return new PdfReader(fs, _boForceRead);
            }
        }

        public static String GetLocalTempFileName(String _strExtension)
        {
            return Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + _strExtension);
        }

        public static void FileForceMove(String _strSource, String _strDest)
        {
            File.Move(_strSource, _strDest, true);
        }
    }
}
