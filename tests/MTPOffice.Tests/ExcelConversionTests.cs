/*
 * Converts the sample workbook with ExcelConversion and checks the result. With page layout, all
 * visible sheets go into one PDF/A file; without it, the target path becomes a folder with one
 * file per visible sheet, named after the sheet, in PDF or XPS. It also checks SHRINKTOFIT and the
 * exceptions for a missing or locked workbook.
 */
using System.IO;
using System.Linq;
using Microsoft.Office.Interop.Excel;
using Xunit;

namespace MTPO.Tests
{
    /// <summary>
    /// book.xlsx: sheet Alpha spans several pages, Beta holds one line, Gamma is hidden.
    /// </summary>
    public class ExcelConversionTests
    {
        /// <summary>
        /// The defaults give PDF output, no page layout and no custom options, so each test names
        /// only what it changes. Support.Custom turns the given names into ExcelConversion's custom
        /// options.
        /// </summary>
        static void Convert(string source, string target, string extension = ".pdf", bool pageLayout = false,
            XlFixedFormatType format = XlFixedFormatType.xlTypePDF, params string[] custom)
        {
            new ExcelConversion().ConvertDocument(source, target, extension, format, false, pageLayout, false, " ", Support.Custom(custom));
        }

        [Fact]
        public void PageLayoutExportsAllVisibleSheetsInOneFile()
        {
            var target = Path.Combine(Support.NewFolder(), "book.pdf");

            Convert(Support.Data("book.xlsx"), target, pageLayout: true);

            Assert.True(Support.IsPdfA(target));
            var text = Support.Text(target);
            Assert.Contains("A0-0", text);
            Assert.Contains("Beta only", text);
            Assert.DoesNotContain("Gamma hidden", text);
        }

        [Fact]
        public void WithoutPageLayoutEachVisibleSheetGetsItsOwnFile()
        {
            var target = Path.Combine(Support.NewFolder(), "book");

            Convert(Support.Data("book.xlsx"), target);

            // Gamma is hidden and gets no file. Sorting keeps the check independent of the order
            // of the directory listing.
            Assert.Equal(new[] { "Alpha.pdf", "Beta.pdf" }, Directory.GetFiles(target).Select(Path.GetFileName).OrderBy(n => n));
            Assert.Contains("Beta only", Support.Text(Path.Combine(target, "Beta.pdf")));
            Assert.DoesNotContain("Beta only", Support.Text(Path.Combine(target, "Alpha.pdf")));
            // Alpha needs more than one page when it is not shrunk, which gives
            // ShrinkToFitPutsEachSheetOnOnePage its point.
            Assert.True(Support.Pages(Path.Combine(target, "Alpha.pdf")) > 1);
        }

        [Fact]
        public void XpsWithoutPageLayoutWritesXpsFiles()
        {
            var target = Path.Combine(Support.NewFolder(), "book");

            Convert(Support.Data("book.xlsx"), target, ".xps", format: XlFixedFormatType.xlTypeXPS);

            Assert.True(File.Exists(Path.Combine(target, "Alpha.xps")));
            Assert.True(File.Exists(Path.Combine(target, "Beta.xps")));
        }

        [Fact]
        public void ShrinkToFitPutsEachSheetOnOnePage()
        {
            var target = Path.Combine(Support.NewFolder(), "book");

            Convert(Support.Data("book.xlsx"), target, custom: "SHRINKTOFIT");

            Assert.Equal(1, Support.Pages(Path.Combine(target, "Alpha.pdf")));
        }

        [Fact]
        public void MissingOrEncryptedWorkbookFails()
        {
            var folder = Support.NewFolder();
            // A missing file and a locked file raise different exceptions, so callers can tell the
            // two cases apart.
            Assert.Throws<ProcessException>(() => Convert(Path.Combine(folder, "missing.xlsx"), Path.Combine(folder, "a")));
            Assert.Throws<PasswordProtectedException>(() => Convert(Support.Data("locked.xlsx"), Path.Combine(folder, "b")));
        }
    }
}
