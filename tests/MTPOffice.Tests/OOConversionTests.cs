/*
 * Runs OOConversion.ConvertDocument on a generated three-page .docx and a small CSV sheet, then
 * checks the PDFs with Support's page count, its PDF/A test and pdfinfo. The tests cover PDF/A on
 * and off, a page range with bookmarks, and the large paper used when the document's paper size is
 * off. They also cover the exceptions for a missing source and for no office program on PATH.
 */
using System;
using System.IO;
using System.Linq;
using Xunit;

namespace MTPO.Tests
{
    public class OOConversionTests
    {
        /// <summary>
        /// OOConversion with Main's arguments; the defaults are those of a plain command line.
        /// </summary>
        static void Convert(string source, string target, bool pdfA = true, bool pageRange = false, int from = 1, int to = 999999,
            bool bookmarks = false, bool documentPaperSize = true)
        {
            new OOConversion().ConvertDocument(source, target, pdfA, pageRange, from, to, false, bookmarks, documentPaperSize);
        }

        /// <summary>
        /// Searches the file as text for the /Outlines key, which a PDF's catalog holds when the
        /// document has bookmarks.
        /// </summary>
        static bool HasBookmarks(string pdf)
        {
            return File.ReadAllText(pdf).Contains("/Outlines");
        }

        [Fact]
        public void ConvertsToPdfAOrPdf()
        {
            var folder = Support.NewFolder();
            var doc = Support.MakeDocx(Path.Combine(folder, "text.docx"), 3);
            var sheet = Path.Combine(folder, "sheet.csv");
            File.WriteAllText(sheet, "a,b\n1,2\n");

            Convert(doc, Path.Combine(folder, "text.pdf"));
            Convert(sheet, Path.Combine(folder, "sheet.pdf"));
            Convert(doc, Path.Combine(folder, "plain.pdf"), pdfA: false);

            // MakeDocx with 3 gives three pages here, so this shows the full document was
            // converted.
            Assert.Equal(3, Support.Pages(Path.Combine(folder, "text.pdf")));
            Assert.True(Support.IsPdfA(Path.Combine(folder, "text.pdf")));
            Assert.True(Support.IsPdfA(Path.Combine(folder, "sheet.pdf")));
            Assert.False(Support.IsPdfA(Path.Combine(folder, "plain.pdf")));
            // bookmarks defaults to false, so no outline is written.
            Assert.False(HasBookmarks(Path.Combine(folder, "plain.pdf")));
        }

        [Fact]
        public void PageRangeAndBookmarks()
        {
            var folder = Support.NewFolder();
            var doc = Support.MakeDocx(Path.Combine(folder, "text.docx"), 3);

            Convert(doc, Path.Combine(folder, "range.pdf"), pdfA: false, pageRange: true, from: 2, to: 3, bookmarks: true);

            // Pages 2 to 3 of three leave two pages.
            Assert.Equal(2, Support.Pages(Path.Combine(folder, "range.pdf")));
            Assert.True(HasBookmarks(Path.Combine(folder, "range.pdf")));
        }

        [Fact]
        public void LargePaperForSpreadsheets()
        {
            var folder = Support.NewFolder();
            var sheet = Path.Combine(folder, "sheet.csv");
            File.WriteAllText(sheet, "a,b\n1,2\n");

            Convert(sheet, Path.Combine(folder, "large.pdf"), documentPaperSize: false);

            // 8503.94 pt / 72 × 2.54 ≈ 300 cm, so the sheet is set on a 300 cm square page instead
            // of its own paper size.
            Assert.Contains("8503.94 x 8503.94 pts", Support.Run("pdfinfo", "\"" + Path.Combine(folder, "large.pdf") + "\""));
        }

        [Fact]
        public void MissingSourceOrOpenOfficeFails()
        {
            var folder = Support.NewFolder();
            var doc = Support.MakeDocx(Path.Combine(folder, "text.docx"), 1);
            Assert.Throws<ProcessException>(() => Convert(Path.Combine(folder, "missing.docx"), Path.Combine(folder, "a.pdf")));

            var path = Environment.GetEnvironmentVariable("PATH");
            // PATH is set to the test folder, where no office program lives, and is restored in
            // finally so later tests find it again.
            Environment.SetEnvironmentVariable("PATH", folder);
            try
            {
                Assert.Throws<NoOpenOfficeException>(() => Convert(doc, Path.Combine(folder, "b.pdf")));
            }
            finally
            {
                Environment.SetEnvironmentVariable("PATH", path);
            }
        }
    }
}
