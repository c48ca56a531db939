using System;
using System.Collections.Generic;
using System.IO;

using iTextSharp.text;
using iTextSharp.text.pdf;

namespace Raldator.LibUtils
{
    /// <summary>
    /// Page imposition helpers for printing.
    /// </summary>
    public static class PdfPrintUtils
    {
        /// <summary>
        /// Writes dest from src, cutting each sheet (a page of src, its MediaBox) into the 1, 2 or 4
        /// pages it holds. The offsets are in millimetres: x moves the content right, y down.
        /// </summary>
        public static void SeparateMultiPrintFile(String _strDestFile, String _strSrcFile, FenveviaMultiPrintType _mtType, Boolean _boSimplexInput, Boolean _boSwapPages, float _fOffsetX, float _fOffsetY)
        {
            PdfReader pr = Utils.CreatePdfReaderFromRandomAccessFileOrArray(_strSrcFile, true);
            Document document = null;

            try
            {
                // Every page that comes out, in order: the sheet it is cut from and its piece of that sheet.
                List<int> lstSheets = new List<int>();
                List<Rectangle> lstPieces = new List<Rectangle>();

                for (int nSheet = 1; nSheet <= pr.NumberOfPages; nSheet++)
                {
                    Rectangle rSheet = pr.GetPageSize(nSheet);
                    int nColumns = 1;
                    int nRows = 1;

                    // Two pages are cut across the longer side: left and right, or top and bottom.
                    if (_mtType == FenveviaMultiPrintType.MultiPrint2 && rSheet.Width > rSheet.Height) { nColumns = 2; }
                    else if (_mtType == FenveviaMultiPrintType.MultiPrint2) { nRows = 2; }
                    else if (_mtType == FenveviaMultiPrintType.MultiPrint4) { nColumns = 2; nRows = 2; }

                    float fWidth = rSheet.Width / nColumns;
                    float fHeight = rSheet.Height / nRows;

                    // Pieces are taken row by row from the top, each row from the left.
                    for (int nRow = 0; nRow < nRows; nRow++)
                    {
                        for (int nColumn = 0; nColumn < nColumns; nColumn++)
                        {
                            float fLeft = rSheet.Left + nColumn * fWidth;
                            float fTop = rSheet.Top - nRow * fHeight;

                            lstSheets.Add(nSheet);
                            lstPieces.Add(new Rectangle(fLeft, fTop - fHeight, fLeft + fWidth, fTop));
                        }
                    }
                }

                document = new Document();
                PdfWriter pw = PdfWriter.GetInstance(document, new FileStream(_strDestFile, FileMode.Create));

                document.Open();

                for (int nPage = 0; nPage < lstPieces.Count; nPage++)
                {
                    int nFrom = SwappedIndex(nPage, lstPieces.Count, _boSwapPages);
                    Rectangle rPiece = lstPieces[nFrom];
                    float fOffsetX = FenveviaPaperInfo.Mm2Pt(_fOffsetX);

                    // Without simplex input every second sheet is the back of the one before; its x
                    // offset is mirrored so that both sides line up when printed back to back.
                    if (!_boSimplexInput && lstSheets[nFrom] % 2 == 0) { fOffsetX = -fOffsetX; }

                    document.SetPageSize(new Rectangle(rPiece.Width, rPiece.Height));
                    document.NewPage();

                    pw.DirectContent.AddTemplate(pw.GetImportedPage(pr, lstSheets[nFrom]), 1, 0, 0, 1, fOffsetX - rPiece.Left, -FenveviaPaperInfo.Mm2Pt(_fOffsetY) - rPiece.Bottom);
                }

                document.Close();
                document = null;
            }
            finally
            {
                if (document != null) document.Close();
                pr.Close();
            }
        }

        /// <summary>
        /// Writes dest with the pages of src swapped in pairs: 2 1 4 3 ...; an odd last page stays last.
        /// </summary>
        public static void SwapPages(String _strDestFile, String _strSrcFile)
        {
            PdfReader pr = Utils.CreatePdfReaderFromRandomAccessFileOrArray(_strSrcFile, true);
            Document document = null;

            try
            {
                document = new Document();
                PdfCopy pc = new PdfCopy(document, new FileStream(_strDestFile, FileMode.Create));

                document.Open();

                for (int nPage = 0; nPage < pr.NumberOfPages; nPage++)
                {
                    pc.AddPage(pc.GetImportedPage(pr, SwappedIndex(nPage, pr.NumberOfPages, true) + 1));
                }

                document.Close();
                document = null;
            }
            finally
            {
                if (document != null) document.Close();
                pr.Close();
            }
        }

        // Index 0 takes 1, 1 takes 0, 2 takes 3 ...; a last index without a partner keeps its own.
        private static int SwappedIndex(int _nIndex, int _nCount, Boolean _boSwap)
        {
            return (_boSwap && (_nIndex ^ 1) < _nCount) ? _nIndex ^ 1 : _nIndex;
        }
    }
}
