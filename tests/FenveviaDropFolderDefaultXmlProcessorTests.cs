/*
 * Runs the drop folder's default XML processor end to end. Each test writes a small PDF to the
 * temp folder, hands Run a list of steps, then reads the same file back, because the steps replace
 * the PDF in place. Describe reduces every output page to its size, the drawn sheet and the matrix
 * placing it, so imposition and scaling can be checked as one string.
 */
using System;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;

using iTextSharp.text;
using iTextSharp.text.pdf;
using Xunit;

namespace Raldator.Tests
{
    public class FenveviaDropFolderDefaultXmlProcessorTests
    {
        // Writes a PDF with a page for each rectangle, at its size and rotation.
        private static String MakePdf(params Rectangle[] _arPages)
        {
            String strFile = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".pdf");
            Document document = new Document(_arPages[0]);
            PdfWriter pw = PdfWriter.GetInstance(document, new FileStream(strFile, FileMode.Create));

            document.Open();

            foreach (Rectangle r in _arPages)
            {
                document.SetPageSize(r);
                document.NewPage();
                // The filled square gives each page content, so the next NewPage opens a page at
                // the new size instead of being skipped as empty.
                pw.DirectContent.Rectangle(0, 0, 10, 10);
                pw.DirectContent.Fill();
            }

            document.Close();

            return strFile;
        }

        private static Rectangle Page(float _fWidth, float _fHeight, int _nRotation = 0)
        {
            Rectangle r = new Rectangle(_fWidth, _fHeight);

            // Each Rotate() turns the page by 90 degrees more.
            for (int nTurned = 0; nTurned < _nRotation; nTurned += 90) r = r.Rotate();

            // Each turn swaps the sides too: Page(200, 300, 270) is 300 wide and 200 high.
            return r;
        }

        private static int Run(String _strPdfFile, String _strSteps)
        {
            XmlDocument xd = new XmlDocument();
            // The steps become children of one onPreSubmit root, and the whole document is passed,
            // as Program passes a loaded file.
            xd.LoadXml("<onPreSubmit>" + _strSteps + "</onPreSubmit>");

            return FenveviaDropFolderDefaultXmlProcessor.Create(new FenveviaLetterInfo(_strPdfFile)).OnPreSubmit(xd);
        }

        // Each page as "<width>x<height> <drawn page> <scale x> <scale y> <move x> <move y>", from the
        // matrix with which its content stream places the old page.
        private static String Describe(String _strPdfFile)
        {
            PdfReader pr = new PdfReader(_strPdfFile);
            StringBuilder sb = new StringBuilder();

            for (int nPage = 1; nPage <= pr.NumberOfPages; nPage++)
            {
                // Only the first unrotated, unskewed placement of an imported page is read; a page
                // without one leaves the groups empty, and float.Parse below then throws.
                Match m = Regex.Match(Encoding.ASCII.GetString(pr.GetPageContent(nPage)), @"(\S+) 0 0 (\S+) (\S+) (\S+) cm\s*/(\w+) Do");
                Rectangle r = pr.GetPageSize(nPage);

                sb.Append(nPage > 1 ? " | " : "").Append(Num(r.Width) + "x" + Num(r.Height)).Append(' ').Append(m.Groups[5].Value);

                for (int nGroup = 1; nGroup <= 4; nGroup++)
                {
                    sb.Append(' ').Append(Num(float.Parse(m.Groups[nGroup].Value, CultureInfo.InvariantCulture)));
                }
            }

            pr.Close();

            return sb.ToString();
        }

        private static String Num(float _f)
        {
            // For example, 10 mm is 28.3465 pt and prints as 28.35, while 612 prints as 612.
            return _f.ToString("0.##", CultureInfo.InvariantCulture);
        }

        [Fact]
        public void OnPreSubmit_RunsStepsInOrderOnTheLastStepsPdf_AndSkipsUnknownNames()
        {
            String strPdf = MakePdf(Page(306, 396), Page(200, 300));

            // newPaper drops the rotation, so the pages only end turned if rotatePaper ran after it.
            Assert.Equal(0, Run(strPdf, "<newPaper/><unknownStep/><rotatePaper rotation=\"90\"/>"));

            PdfReader pr = new PdfReader(strPdf);
            Assert.Equal(2, pr.NumberOfPages);
            // Page 2 ends 612 wide, the Letter default, and turned by 90, so the unknown step
            // neither failed nor stopped the step after it.
            Assert.Equal(90, pr.GetPageRotation(2));
            Assert.Equal(612, pr.GetPageSize(2).Width);
            pr.Close();
        }

        [Fact]
        public void OnPreSubmit_CountsFailedSteps_AndRethrowsNullAttachment()
        {
            String strMissing = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".pdf");

            // Both steps fail on the missing file and the count is 2, so a failure does not stop
            // the next step.
            Assert.Equal(2, Run(strMissing, "<rotatePaper rotation=\"90\"/><swapPages/>"));
            // A null attachment is not counted; its exception leaves OnPreSubmit.
            Assert.Throws<NullReferenceException>(() => FenveviaDropFolderDefaultXmlProcessor.Create(new FenveviaLetterInfo(strMissing)).OnPreSubmit(null));
        }

        [Fact]
        public void RotatePaper_AddsNormalisedRotation_AndDoesNothingWithoutIt()
        {
            String strPdf = MakePdf(Page(200, 300), Page(200, 300, 270));
            // The byte comparison shows that without a rotation attribute the file is left as it
            // was.
            byte[] abBefore = File.ReadAllBytes(strPdf);

            Assert.Equal(0, Run(strPdf, "<rotatePaper/>"));
            Assert.Equal(abBefore, File.ReadAllBytes(strPdf));

            // 450 normalises to 90: 0 becomes 90, and 270 becomes 360, shown as 0.
            Assert.Equal(0, Run(strPdf, "<rotatePaper rotation=\"450\"/>"));

            PdfReader pr = new PdfReader(strPdf);
            Assert.Equal(90, pr.GetPageRotation(1));
            Assert.Equal(0, pr.GetPageRotation(2));
            pr.Close();
        }

        [Fact]
        public void NewPaper_SizesScalesAutoAndOffsets()
        {
            String strPdf = MakePdf(Page(306, 396), Page(100, 100));

            Assert.Equal(0, Run(strPdf, "<newPaper size=\"210x297mm\" scaled=\"auto\" offset=\"10,20\"/>"));
            // 210x297mm is 595.28x841.89 pt; the auto factors come from the 306x396 first page,
            // 595.28/306 to 1.95 and 841.89/396 to 2.13, and the 100x100 page gets the same;
            // offset 10,20 gives 28.35 right and 56.69 down.
            Assert.Equal("595.28x841.89 Xf1 1.95 2.13 28.35 -56.69 | 595.28x841.89 Xf2 1.95 2.13 28.35 -56.69", Describe(strPdf));
        }

        [Theory]
        [InlineData("<newPaper/>")]
        [InlineData("<newPaper scaled=\"abc\"/>")]
        public void NewPaper_DefaultsToLetterAtScaleOne(String _strStep)
        {
            String strPdf = MakePdf(Page(306, 396));

            Assert.Equal(0, Run(strPdf, _strStep));
            // A missing and an unreadable scaled value both give scale 1 and no move on a 612x792
            // Letter page.
            Assert.Equal("612x792 Xf1 1 1 0 0", Describe(strPdf));
        }

        [Fact]
        public void NewPaper_UnreadableSizeThrows_AndLeavesThePdf()
        {
            String strPdf = MakePdf(Page(306, 396));
            byte[] abBefore = File.ReadAllBytes(strPdf);

            // A4 ends in neither mm nor in, so the size fails to parse; unlike the missing file
            // above, this error leaves OnPreSubmit instead of being counted.
            Assert.Throws<FormatException>(() => Run(strPdf, "<newPaper size=\"A4\"/>"));
            Assert.Equal(abBefore, File.ReadAllBytes(strPdf));
        }

        /// <summary>
        /// A 600x400 sheet is cut left and right, so its right piece, which starts at x 300, moves
        /// by -300; a 400x600 sheet is cut top and bottom, so its top piece moves down 300; with
        /// offset 10,5 the second sheet's x move flips to -28.35 unless simplexInput is set.
        /// </summary>
        [Theory]
        [InlineData(600, 400, "downValue=\"2\"", "300x400 Xf1 1 1 0 0 | 300x400 Xf1 1 1 -300 0 | 300x400 Xf2 1 1 0 0 | 300x400 Xf2 1 1 -300 0")]
        [InlineData(600, 400, "downValue=\"2\" swapPages=\"true\"", "300x400 Xf1 1 1 -300 0 | 300x400 Xf1 1 1 0 0 | 300x400 Xf2 1 1 -300 0 | 300x400 Xf2 1 1 0 0")]
        [InlineData(400, 600, "downValue=\"2\"", "400x300 Xf1 1 1 0 -300 | 400x300 Xf1 1 1 0 0 | 400x300 Xf2 1 1 0 -300 | 400x300 Xf2 1 1 0 0")]
        [InlineData(400, 600, "downValue=\"four\"", "200x300 Xf1 1 1 0 -300 | 200x300 Xf1 1 1 -200 -300 | 200x300 Xf1 1 1 0 0 | 200x300 Xf1 1 1 -200 0 | "
            + "200x300 Xf2 1 1 0 -300 | 200x300 Xf2 1 1 -200 -300 | 200x300 Xf2 1 1 0 0 | 200x300 Xf2 1 1 -200 0")]
        [InlineData(400, 600, "offset=\"10,5\"", "400x600 Xf1 1 1 28.35 -14.17 | 400x600 Xf2 1 1 -28.35 -14.17")]
        [InlineData(400, 600, "offset=\"10,5\" simplexInput=\"true\"", "400x600 Xf1 1 1 28.35 -14.17 | 400x600 Xf2 1 1 28.35 -14.17")]
        public void SeparateMultiPrint_CutsEachSheetIntoItsPages(float _fWidth, float _fHeight, String _strAttributes, String _strExpected)
        {
            String strPdf = MakePdf(Page(_fWidth, _fHeight), Page(_fWidth, _fHeight));

            Assert.Equal(0, Run(strPdf, "<separateMultiPrint " + _strAttributes + "/>"));
            Assert.Equal(_strExpected, Describe(strPdf));
        }

        [Fact]
        public void SwapPages_SwapsPairs_AndKeepsAnOddLastPage()
        {
            // Widths 100, 200 and 300 tell the pages apart: the first two change places and the
            // odd third stays last.
            String strPdf = MakePdf(Page(100, 500), Page(200, 500), Page(300, 500));

            Assert.Equal(0, Run(strPdf, "<swapPages/>"));

            PdfReader pr = new PdfReader(strPdf);
            Assert.Equal(new float[] { 200, 100, 300 }, new float[] { pr.GetPageSize(1).Width, pr.GetPageSize(2).Width, pr.GetPageSize(3).Width });
            pr.Close();
        }
    }
}
