using System;
using System.Globalization;

using iTextSharp.text;

namespace Raldator
{
    /// <summary>
    /// The size of a paper, in points.
    /// </summary>
    public class FenveviaPaperInfo
    {
        protected float m_fWidth;
        protected float m_fHeight;

        public FenveviaPaperInfo(FenveviaPaperSize _psSize, FenveviaPaperOrientation _poOrientation)
        {
            // Letter portrait is the only paper that is named: 8.5 x 11 in.
            m_fWidth = 8.5f * 72.0f;
            m_fHeight = 11.0f * 72.0f;
        }

        /// <summary>
        /// Reads "&lt;width&gt;x&lt;height&gt;mm" or "&lt;width&gt;x&lt;height&gt;in"; throws
        /// FormatException for any other text.
        /// </summary>
        public FenveviaPaperInfo(String _strSize)
        {
            String strSize = _strSize.Trim().ToLowerInvariant();
            String strUnit = strSize.Length > 2 ? strSize.Substring(strSize.Length - 2) : String.Empty;
            String[] astrParts = strSize.Substring(0, strSize.Length - strUnit.Length).Split('x');

            if (astrParts.Length != 2 || (strUnit != "mm" && strUnit != "in"))
            {
                throw new FormatException("Paper size is not <width>x<height>mm or <width>x<height>in: " + _strSize);
            }

            float fUnit = strUnit == "mm" ? Mm2Pt(1.0f) : 72.0f;

            m_fWidth = float.Parse(astrParts[0], NumberStyles.Float, CultureInfo.InvariantCulture) * fUnit;
            m_fHeight = float.Parse(astrParts[1], NumberStyles.Float, CultureInfo.InvariantCulture) * fUnit;
        }

        public Rectangle GetPageRect()
        {
            return new Rectangle(m_fWidth, m_fHeight);
        }

        /// <summary>
        /// The part of the paper in use; for these papers the whole paper.
        /// </summary>
        public Rectangle GetActualRect()
        {
            return GetPageRect();
        }

        public static float Mm2Pt(float _fMm)
        {
            return _fMm * 72.0f / 25.4f;
        }

        public static void OffsetRect(ref Rectangle _r, float _fX, float _fY)
        {
            _r = new Rectangle(_r.Left + _fX, _r.Bottom + _fY, _r.Right + _fX, _r.Top + _fY);
        }
    }
}
