using System;

namespace Raldator.LibUtils
{
    /// <summary>
    /// String helpers for reading the attachment's names and attribute values.
    /// </summary>
    public static class StringExtensions
    {
        public static Boolean Is(this String _str, String _strOther)
        {
            return String.Equals(_str, _strOther, StringComparison.OrdinalIgnoreCase);
        }

        public static Boolean Has(this String _str, String _strPart)
        {
            return _str.IndexOf(_strPart, StringComparison.OrdinalIgnoreCase) >= 0;
        }

        /// <summary>The text before the first separator, the whole text when there is none.</summary>
        public static String Left(this String _str, char _chSeparator)
        {
            int nPos = _str.IndexOf(_chSeparator);
            return nPos < 0 ? _str : _str.Substring(0, nPos);
        }

        /// <summary>The text after the first separator, empty when there is none.</summary>
        public static String Right(this String _str, char _chSeparator)
        {
            int nPos = _str.IndexOf(_chSeparator);
            return nPos < 0 ? String.Empty : _str.Substring(nPos + 1);
        }

        public static Boolean IsTrue(this String _str)
        {
            return _str.Is("true") || _str.Is("yes") || _str.Is("1");
        }
    }
}
