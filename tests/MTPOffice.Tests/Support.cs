/*
 * Gives the tests unique scratch folders, paths to fixture files, generated .docx sources and
 * readings of produced PDFs. PDF readings shell out through Run to the pdfinfo and pdftotext
 * command-line tools and parse what they print. MakeDocx builds documents whose page count,
 * headings and fonts are known in advance, so tests can check page counts, extracted text and font
 * substitution against them.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using Xunit;

// soffice runs sharing one user profile get in each other's way: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MTPO.Tests
{
    /// <summary>
    /// Folders, documents and PDF readings for the tests.
    /// </summary>
    static class Support
    {
        public static string NewFolder()
        {
            // GetRandomFileName gives a new name on each call, so every test writes into its own
            // folder under a shared mtpo-tests root; nothing here deletes these folders.
            var folder = Path.Combine(Path.GetTempPath(), "mtpo-tests", Path.GetRandomFileName());
            Directory.CreateDirectory(folder);
            return folder;
        }

        public static string Data(string name)
        {
            // Fixtures such as locked.docx are found in a data folder under the test assembly's
            // base directory, not the working directory.
            return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data", name);
        }

        /// <summary>
        /// A .docx of the given pages, each a heading and a line of text; with fontName, the runs use
        /// that font and the font table gives altName for it.
        /// </summary>
        public static string MakeDocx(string path, int pages, string fontName = null, string altName = null)
        {
            using (var doc = WordprocessingDocument.Create(path, WordprocessingDocumentType.Document))
            {
                var main = doc.AddMainDocumentPart();
                var body = new Body();
                // For pages = 2 the body is "Chapter 1", "Text of page 1", a page-break paragraph,
                // "Chapter 2", "Text of page 2"; breaks go only between pages, so the document has
                // exactly pages pages.
                for (var page = 1; page <= pages; page++)
                {
                    var heading = new Paragraph(new ParagraphProperties(new OutlineLevel { Val = 0 }), new Run(new Text("Chapter " + page)));
                    var run = new Run(new Text("Text of page " + page));
                    if (fontName != null)
                    {
                        // Only the text runs get the font, not the headings; prepending puts the
                        // run properties ahead of the Text the run already holds.
                        run.PrependChild(new RunProperties(new RunFonts { Ascii = fontName, HighAnsi = fontName }));
                    }
                    body.Append(heading, new Paragraph(run));
                    if (page < pages)
                    {
                        body.Append(new Paragraph(new Run(new Break { Type = BreakValues.Page })));
                    }
                }
                main.Document = new Document(body);
                if (fontName != null)
                {
                    // The font table names fontName and gives altName as its alternative name.
                    main.AddNewPart<FontTablePart>().Fonts = new Fonts(new Font(new AltName { Val = altName }) { Name = fontName });
                }
            }
            return path;
        }

        public static string Run(string program, string arguments)
        {
            var startInfo = new ProcessStartInfo(program, arguments) { UseShellExecute = false, RedirectStandardOutput = true };
            using (var process = Process.Start(startInfo))
            {
                // Standard output is read to the end before waiting, since waiting first could
                // block once the child fills the redirected pipe.
                var output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return output;
            }
        }

        public static int Pages(string pdf)
        {
            // First throws if no line starts with "Pages:"; Substring(6) drops that prefix, so
            // "Pages:     2" gives 2.
            var line = Run("pdfinfo", "\"" + pdf + "\"").Split('\n').First(l => l.StartsWith("Pages:"));
            return int.Parse(line.Substring(6).Trim());
        }

        public static bool IsPdfA(string pdf)
        {
            // With -meta pdfinfo prints the XMP metadata, and a pdfaid:part entry there is taken
            // to mean PDF/A.
            return Run("pdfinfo", "-meta \"" + pdf + "\"").Contains("pdfaid:part");
        }

        public static string Text(string pdf)
        {
            // The "-" target makes pdftotext write the text to standard output, which Run returns.
            return Run("pdftotext", "\"" + pdf + "\" -");
        }

        public static List<string> Custom(params string[] keys)
        {
            return keys.ToList();
        }
    }
}
