/*
 * Drives WordConversion.ConvertDocument end to end on .docx files built by Support and checks the
 * produced files with external tools or System.IO.Packaging. Every test goes through the Convert
 * helper, which supplies the options that stay fixed and turns a page range into an export range.
 * The tests cover PDF/A against plain PDF, XPS output, page ranges, failing sources and the font
 * substitution report.
 */
using System.IO;
using System.IO.Packaging;
using System.Linq;
using Microsoft.Office.Interop.Word;
using Xunit;

namespace MTPO.Tests
{
    public class WordConversionTests
    {
        /// <summary>
        /// WordConversion with the arguments that Main passes; the defaults are those of a plain
        /// command line (PDF/A, whole document).
        /// </summary>
        static int Convert(string source, string target, WdExportFormat format = WdExportFormat.wdExportFormatPDF,
            bool pdfA = true, int from = 1, int to = 999999, string fontsFile = "")
        {
            // Only the pair 1 and 999999 counts as the whole document; any other, such as from: 9
            // with to left at 999999, becomes a from-to export.
            var range = from == 1 && to == 999999 ? WdExportRange.wdExportAllDocument : WdExportRange.wdExportFromTo;
            return new WordConversion().ConvertDocument(source, target, format, WdExportOptimizeFor.wdExportOptimizeForOnScreen,
                range, from, to, WdExportItem.wdExportDocumentContent, false, WdExportCreateBookmarks.wdExportCreateWordBookmarks,
                false, false, pdfA, fontsFile, " ", Support.Custom());
        }

        [Fact]
        public void ConvertsToPdfAOrPdf()
        {
            var folder = Support.NewFolder();
            var doc = Support.MakeDocx(Path.Combine(folder, "report.docx"), 2);

            // The two-page source must give a two-page PDF, and with pdfA left at true its
            // metadata must carry the PDF/A marker.
            Assert.Equal(0, Convert(doc, Path.Combine(folder, "report.pdf")));
            Assert.Equal(2, Support.Pages(Path.Combine(folder, "report.pdf")));
            Assert.True(Support.IsPdfA(Path.Combine(folder, "report.pdf")));

            // The return value is not checked here; only that turning pdfA off leaves the marker
            // out.
            Convert(doc, Path.Combine(folder, "plain.pdf"), pdfA: false);
            Assert.False(Support.IsPdfA(Path.Combine(folder, "plain.pdf")));
        }

        [Fact]
        public void ConvertsToXps()
        {
            var folder = Support.NewFolder();
            var doc = Support.MakeDocx(Path.Combine(folder, "report.docx"), 2);
            var xps = Path.Combine(folder, "report.xps");

            Convert(doc, xps, WdExportFormat.wdExportFormatXPS, pdfA: false);

            using (var package = Package.Open(xps, FileMode.Open, FileAccess.Read))
            {
                // The package must have exactly one fixed-representation relationship, and one
                // fixed-page part for each of the two source pages.
                Assert.Single(package.GetRelationshipsByType("http://schemas.microsoft.com/xps/2005/06/fixedrepresentation"));
                Assert.Equal(2, package.GetParts().Count(part => part.ContentType == "application/vnd.ms-package.xps-fixedpage+xml"));
            }
        }

        [Fact]
        public void ExportsThePageRangeWithinTheDocument()
        {
            var folder = Support.NewFolder();
            var doc = Support.MakeDocx(Path.Combine(folder, "report.docx"), 2);

            // Exporting page 2 alone gives one page whose text holds "page 2" from "Text of page
            // 2".
            Convert(doc, Path.Combine(folder, "second.pdf"), from: 2, to: 2);
            Assert.Equal(1, Support.Pages(Path.Combine(folder, "second.pdf")));
            Assert.Contains("page 2", Support.Text(Path.Combine(folder, "second.pdf")));

            // A start page of 9 is past the two-page document and must throw ProcessException with
            // exactly this message.
            var error = Assert.Throws<ProcessException>(() => Convert(doc, Path.Combine(folder, "none.pdf"), from: 9));
            Assert.Equal("Parameter StartPage exceeds page range.", error.Message);
        }

        [Fact]
        public void MissingOrEncryptedSourceFails()
        {
            var folder = Support.NewFolder();
            // A missing source and a password-protected fixture must fail with different exception
            // types.
            Assert.Throws<ProcessException>(() => Convert(Path.Combine(folder, "missing.docx"), Path.Combine(folder, "a.pdf")));
            Assert.Throws<PasswordProtectedException>(() => Convert(Support.Data("locked.docx"), Path.Combine(folder, "b.pdf")));
        }

        [Fact]
        public void FontSubstitutionReturns1AndListsTheFont()
        {
            var folder = Support.NewFolder();
            var doc = Support.MakeDocx(Path.Combine(folder, "fonts.docx"), 1, "No Such Font", "DejaVu Sans");
            var fontsFile = Path.Combine(folder, "fonts.txt");

            // The font is named "No Such Font" and its table entry gives DejaVu Sans as the
            // alternative. Conversion must return 1 rather than 0, still write the PDF, and write
            // a fonts file with one line giving the requested name and DejaVu Sans separated by a
            // tab; Trim removes surrounding whitespace before comparing.
            Assert.Equal(1, Convert(doc, Path.Combine(folder, "fonts.pdf"), fontsFile: fontsFile));
            Assert.Equal("No Such Font\tDejaVu Sans", File.ReadAllText(fontsFile).Trim());
            Assert.True(File.Exists(Path.Combine(folder, "fonts.pdf")));
        }
    }
}
