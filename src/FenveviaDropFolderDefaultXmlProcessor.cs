/*
 * Rewrites the letter's PDF file in place, following the instruction elements found under an
 * attachment's onPreSubmit node. OnPreSubmit walks those child elements in document order and
 * hands each recognized name to one of four operations: putting pages on new paper with a scale
 * and offset, rotating all pages, separating multi-up sheets, or swapping pages. Each operation
 * reads m_Parent.PdfFileName, writes a temp PDF and force-moves it over the original. Each step
 * therefore sees the result of the steps before it, so element order matters. The operations
 * return 1 for a caught failure, and OnPreSubmit sums these into its result.
 */
using System;
using Raldator.LibUtils;
using System.Xml;

using iTextSharp;
using iTextSharp.text;
using iTextSharp.text.pdf;

namespace Raldator
{
    public class FenveviaDropFolderDefaultXmlProcessor : FenveviaXmlAttachmentProcessor
    {
        /// <summary>
        /// Element names recognized under onPreSubmit; any other child element name is ignored.
        /// </summary>
        public const string XML_TYPE_NEWPAPER = "newPaper";
        public const string XML_TYPE_ROTATEPAPER = "rotatePaper";
        /// <summary>
        /// Attribute names read by NewPaper; the scaled attribute takes either the literal auto
        /// value or a number.
        /// </summary>
        public const string XML_SIZE = "size";
        public const string XML_SCALED = "scaled";
        public const string XML_AUTO = "auto";

        /// <summary>
        /// The offset attribute is read by NewPaper and SeparateMultiPrint, and rotation only by
        /// RotatePaper.
        /// </summary>
        public const string XML_OFFSET = "offset";
        public const string XML_ROTATION = "rotation";

        /// <summary>
        /// Both an element name and, with swapPages, an attribute name read by SeparateMultiPrint.
        /// </summary>
        public const string XML_SEPARATEMULTIPRINT = "separateMultiPrint";
        public const string XML_DOWNVALUE = "downValue";
        public const string XML_SIMPLEXINPUT = "simplexInput";
        public const string XML_SWAPPAGES = "swapPages";

        /// <summary>
        /// Protected so that instances are made through Create.
        /// </summary>
        protected FenveviaDropFolderDefaultXmlProcessor(FenveviaLetterInfo _liParent) : base(_liParent)
        {            
        }


        public static FenveviaDropFolderDefaultXmlProcessor Create(FenveviaLetterInfo _liParent)
        {
            return new FenveviaDropFolderDefaultXmlProcessor(_liParent);
        }

        //Return:
        // 0 - Successful
        // n - Number of failed operations
        public override int OnPreSubmit(XmlNode _xAttachment)
        {
            FenveviaTracer.Trace("(_xAttachment={0})", _xAttachment != null ? _xAttachment.InnerText : "null");

            int nReturn = 0;

            try
            {
                // The "*" step selects element children only, which makes the XmlElement casts
                // below valid. With no onPreSubmit node the list is empty and 0 is returned. A
                // null attachment throws here and is logged and rethrown.
                XmlNodeList xnl = _xAttachment.SelectNodes("onPreSubmit/*");

                foreach (XmlNode xn in xnl)
                {
                    if (xn.Name.Is(XML_TYPE_NEWPAPER))
                    {
                        nReturn += NewPaper((XmlElement)xn);
                    }
                    else if (xn.Name.Is(XML_TYPE_ROTATEPAPER))
                    {
                        nReturn += RotatePaper((XmlElement)xn);
                    }
                    else if (xn.Name.Is(XML_SEPARATEMULTIPRINT))
                    {
                        nReturn += SeparateMultiPrint((XmlElement)xn);
                    }
                    else if (xn.Name.Is(XML_SWAPPAGES))
                    {
                        nReturn += SwapPages((XmlElement)xn);
                    }
                }
            }
            catch (Exception ex)
            {
                FenveviaTracer.Error(ex);
                // Rethrowing after logging discards the failure count gathered from earlier steps.
                throw;
            }

            FenveviaTracer.Trace("() - returns {0}", nReturn);

            return nReturn;
        }

        protected int NewPaper(XmlElement _XE)
        {
            FenveviaTracer.Trace("(_XE={0})", _XE != null ? _XE.Name : "null");

            int nReturn = 0;

            PdfReader pr = null;

            try
            {
                // The outer finally closes this reader if the rewrite below did not already close
                // it. A failure while opening the file or reading attributes is not caught in this
                // method and reaches OnPreSubmit.
                pr = Utils.CreatePdfReaderFromRandomAccessFileOrArray(m_Parent.PdfFileName, true);
            
                //Paper-Settings Defaults
                FenveviaPaperInfo pi = new FenveviaPaperInfo(FenveviaPaperSize.Letter, FenveviaPaperOrientation.Portrait);

                // Identity scale and zero offset copy pages unchanged onto the default Letter
                // portrait paper.
                float fImportScaleX = 1.0f;
                float fImportScaleY = 1.0f;

                float fImportOffsetToX = 0.0f;
                float fImportOffsetToY = 0.0f;

                if (_XE.HasAttribute(XML_SIZE))     //Size string <width>x<height>mm/in
                {
                    pi = new FenveviaPaperInfo(_XE.GetAttribute(XML_SIZE));
                }

                if (_XE.HasAttribute(XML_SCALED))     //Scale factor or "auto"
                {
                    if (_XE.GetAttribute(XML_SCALED).Is(XML_AUTO))
                    {
                        // The auto value scales each axis separately, from the first page's
                        // rotated size to the target paper, and applies that to every page.
                        // Example: target width 612 over source width 595 gives about 1.029, so
                        // the aspect ratio can change.
                        fImportScaleX = pi.GetPageRect().Width / pr.GetPageSizeWithRotation(1).Width;
                        fImportScaleY = pi.GetPageRect().Height / pr.GetPageSizeWithRotation(1).Height;
                    }
                    else
                    {
                        // If the scale text does not parse, the scale stays at 1.
                        if (!float.TryParse(_XE.GetAttribute(XML_SCALED), out fImportScaleX)) fImportScaleX = 1.0f;
                        // A numeric scale is applied uniformly to both axes.
                        fImportScaleY = fImportScaleX;
                    }
                }

                if (_XE.HasAttribute(XML_OFFSET))     //Offset of Paper String <x>,<y>mm
                {
                    float fOx = 0.0f;
                    float fOy = 0.0f;

                    // The text before the comma is the X offset and the text after it the Y
                    // offset. A value that fails to parse leaves that axis at 0.
                    float.TryParse(_XE.GetAttribute(XML_OFFSET).Left(','), out fOx);
                    float.TryParse(_XE.GetAttribute(XML_OFFSET).Right(','), out fOy);

                    fImportOffsetToX = FenveviaPaperInfo.Mm2Pt(fOx);
                    // The Y value is negated because PDF's Y axis points up, so a positive
                    // millimetre value moves content down. For "10,5" the content moves Mm2Pt(10)
                    // right and Mm2Pt(5) down.
                    fImportOffsetToY = -FenveviaPaperInfo.Mm2Pt(fOy);
                }

                Document document = null;

                try
                {
                    String strViewFile = Utils.GetLocalTempFileName(".pdf");

                    iTextSharp.text.Rectangle r = pi.GetPageRect();
                    float fLeft = pi.GetActualRect().Left;
                    float fBottom = pi.GetActualRect().Bottom;
                    // The page box is the paper rect moved by the actual rect's left and bottom
                    // values.
                    FenveviaPaperInfo.OffsetRect(ref r, fLeft, fBottom);

                    document = new Document(r);
                    PdfWriter pwNew = PdfWriter.GetInstance(document, new System.IO.FileStream(strViewFile, System.IO.FileMode.Create));

                    document.Open();
                        
                    for (int nPage = 1; nPage <= pr.NumberOfPages; nPage++)
                    {
                        PdfImportedPage importedPage = pwNew.GetImportedPage(pr, nPage);

                        // The size is set before NewPage because NewPage applies the current page
                        // size to the page it starts.
                        document.SetPageSize(r);
                        document.NewPage();                            

                        // Matrix (sx, 0, 0, sy, dx, dy) scales the imported page about the origin,
                        // then translates it, with no rotation or skew.
                        pwNew.DirectContent.AddTemplate(importedPage, fImportScaleX, 0, 0, fImportScaleY, fImportOffsetToX, fImportOffsetToY);
                    }
                        
                    // The document and reader are closed and nulled before the move, because the
                    // move replaces the very file the reader has open. Nulling them also keeps the
                    // finally blocks from closing them a second time.
                    document.Close();
                    document = null;

                    pr.Close();
                    pr = null;

                    Utils.FileForceMove(strViewFile, m_Parent.PdfFileName);
                }
                catch (Exception ex)
                {
                    FenveviaTracer.Error(ex);

                    // A failed rewrite leaves the original file in place and counts as one failed
                    // operation.
                    nReturn = 1;
                }
                finally
                {
                    if (document != null) document.Close();
                }
            }
            finally
            {
                if (pr != null) pr.Close();
            }

            FenveviaTracer.Trace("() - returns {0}", nReturn);

            return nReturn;
        }

        protected int RotatePaper(XmlElement _XE)
        {
            FenveviaTracer.Trace("(_XE={0})", _XE != null ? _XE.Name : "null");

            int nReturn = 0;

            // Without a rotation attribute nothing is rewritten and 0 is returned.
            if (_XE.HasAttribute(XML_ROTATION))
            {
                PdfReader pr = null;
                Document document = null;
                PdfCopy pc = null;

                try
                {
                    pr = Utils.CreatePdfReaderFromRandomAccessFileOrArray(m_Parent.PdfFileName, true);

                    String strViewFile = Utils.GetLocalTempFileName(".pdf");
                    document = new Document();
                    // The pages are copied whole rather than redrawn, so page content is kept and
                    // only the Rotate entry changes.
                    pc = new PdfSmartCopy(document, new System.IO.FileStream(strViewFile, System.IO.FileMode.Create));

                    document.Open();

                    int nRotation = 0;
                    int.TryParse(_XE.GetAttribute(XML_ROTATION), out nRotation);
                    // Integer division truncates toward zero: 135 gives 90, and 450 gives 450 %
                    // 360 = 90. A parse failure gives 0. Negative input stays negative: -100 gives
                    // -90.
                    nRotation = (nRotation / 90 * 90) % 360;      // Normalize value to one of { 0, 90, 180, 270 }

                    // The reader is opened a second time here, replacing the one opened above, which
                    // is closed first. Pages are imported from this second reader.
                    pr.Close();
                    pr = Utils.CreatePdfReaderFromRandomAccessFileOrArray(m_Parent.PdfFileName, true);
                    
                    for (int nPage = 1; nPage <= pr.NumberOfPages; nPage++)
                    {
                        PdfImportedPage page = pc.GetImportedPage(pr, nPage);

                        PdfDictionary pd = pr.GetPageN(nPage);

                        // The new Rotate value is the page's existing rotation plus nRotation,
                        // written without reduction. An existing 270 plus 180 writes 450.
                        pd.Put(PdfName.Rotate, new PdfNumber(pr.GetPageRotation(nPage) + nRotation));

                        pc.AddPage(page);
                    }

                    // Copy, document and reader are closed in that order before the move replaces
                    // the file the reader reads.
                    pc.Close();
                    pc = null;

                    document.Close();
                    document = null;

                    pr.Close();
                    pr = null;

                    Utils.FileForceMove(strViewFile, m_Parent.PdfFileName);
                }
                catch (Exception ex)
                {
                    FenveviaTracer.Error(ex);

                    nReturn = 1;
                }
                finally
                {
                    // These close only the objects still open after an exception, since the normal
                    // path nulls each one.
                    if (pr != null) pr.Close();
                    if (pc != null) pc.Close();
                    if (document != null) document.Close();
                }
            }

            FenveviaTracer.Trace("() - returns {0}", nReturn);

            return nReturn;
        }

        protected int SeparateMultiPrint(XmlElement _XE)
        {
            FenveviaTracer.Trace("(_XE={0})", _XE != null ? _XE.Name : "null");

            int nReturn = 0;

            FenveviaMultiPrintType mtDownvalue = FenveviaMultiPrintType.Normal;
            Boolean boSimplexInput = false;
            Boolean boSwapPages = false;
            float fImportOffsetToX = 0.0f;
            float fImportOffsetToY = 0.0f;

            try
            {
                //Downgrade Value: Flat Sheet, 2-Up, or 4-Up
                if (_XE.HasAttribute(XML_DOWNVALUE))
                {
                    String strDownValue = _XE.GetAttribute(XML_DOWNVALUE);

                    // The test for "4" comes before the test for "2", so a value containing both
                    // picks MultiPrint4. A value matching neither stays Normal.
                    if (strDownValue.Has("4") || strDownValue.Has("four")) { mtDownvalue = FenveviaMultiPrintType.MultiPrint4; }
                    else if (strDownValue.Has("2") || strDownValue.Has("two")) { mtDownvalue = FenveviaMultiPrintType.MultiPrint2; }
                }

                if (_XE.HasAttribute(XML_SIMPLEXINPUT))     //Simplex input file
                {
                    boSimplexInput = _XE.GetAttribute(XML_SIMPLEXINPUT).IsTrue();
                }

                if (_XE.HasAttribute(XML_SWAPPAGES))     //Swap Pages (for impostion)
                {
                    boSwapPages = _XE.GetAttribute(XML_SWAPPAGES).IsTrue();
                }

                // Unlike NewPaper, these offsets are passed through as parsed, with no Mm2Pt
                // conversion and no Y negation.
                if (_XE.HasAttribute(XML_OFFSET))     //Offset Page <x>,<y>mm
                {
                    float fOx = 0.0f;
                    float fOy = 0.0f;

                    float.TryParse(_XE.GetAttribute(XML_OFFSET).Left(','), out fOx);
                    float.TryParse(_XE.GetAttribute(XML_OFFSET).Right(','), out fOy);

                    fImportOffsetToX = fOx;
                    fImportOffsetToY = fOy;
                }

                String strViewFile = Utils.GetLocalTempFileName(".pdf");

                // Reads the current PDF and writes the separated result to the temp file, which
                // then replaces the original.
                PdfPrintUtils.SeparateMultiPrintFile(strViewFile, m_Parent.PdfFileName, mtDownvalue, boSimplexInput, boSwapPages, fImportOffsetToX, fImportOffsetToY);

                Utils.FileForceMove(strViewFile, m_Parent.PdfFileName);
            }
            catch (Exception ex)
            {
                FenveviaTracer.Error(ex);

                nReturn = 1;
            }

            FenveviaTracer.Trace("() - returns {0}", nReturn);

            return nReturn;
        }

        protected int SwapPages(XmlElement _XE)
        {
            FenveviaTracer.Trace("(_XE={0})", _XE != null ? _XE.Name : "null");

            int nReturn = 0;

            try
            {
               String strViewFile = Utils.GetLocalTempFileName(".pdf");

               // No attributes are read; the element serves only to trigger the swap and appears
               // in the trace.
               PdfPrintUtils.SwapPages(strViewFile, m_Parent.PdfFileName);

               Utils.FileForceMove(strViewFile, m_Parent.PdfFileName);
            }
            catch (Exception ex)
            {
                FenveviaTracer.Error(ex);

                nReturn = 1;
            }

            FenveviaTracer.Trace("() - returns {0}", nReturn);

            return nReturn;
        }
    }
}
