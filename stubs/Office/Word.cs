// Stand-in of Microsoft Word's automation objects (Microsoft.Office.Interop.Word): only the types
// and members that the converters call. LibreOffice renders the documents.
using System.Collections.Generic;
using System.IO;
using System.IO.Packaging;
using System.Linq;
using System.Xml.Linq;
using Microsoft.Office.Core;
using OfficeStandIn;

namespace Microsoft.Office.Interop.Word
{
    public enum WdExportFormat
    {
        wdExportFormatPDF = 17,
        wdExportFormatXPS = 18
    }

    public enum WdExportOptimizeFor
    {
        wdExportOptimizeForPrint = 0,
        wdExportOptimizeForOnScreen = 1
    }

    public enum WdExportRange
    {
        wdExportAllDocument = 0,
        wdExportFromTo = 3
    }

    public enum WdExportItem
    {
        wdExportDocumentContent = 0,
        wdExportDocumentWithMarkup = 7
    }

    public enum WdExportCreateBookmarks
    {
        wdExportCreateNoBookmarks = 0,
        wdExportCreateHeadingBookmarks = 1,
        wdExportCreateWordBookmarks = 2
    }

    public enum WdStatistic
    {
        wdStatisticPages = 2
    }

    public enum WdWordDialog
    {
        wdDialogToolsFontSubstitution = 581
    }

    public class ApplicationClass
    {
        public ApplicationClass()
        {
            Documents = new Documents(this);
            Dialogs = new Dialogs(this);
        }

        /// <summary>
        /// Stored but never read in this stub, whereas in Word it controls whether macros run in
        /// files opened by automation.
        /// </summary>
        public MsoAutomationSecurity AutomationSecurity { get; set; }

        public Documents Documents { get; private set; }

        public Dialogs Dialogs { get; private set; }

        internal Document ActiveDocument { get; set; }

        /// <summary>
        /// Empty, whereas Word's Quit closes the application.
        /// </summary>
        public void Quit(ref object SaveChanges, ref object OriginalFormat, ref object RouteDocument)
        {
        }
    }

    public class Documents
    {
        readonly ApplicationClass application;

        internal Documents(ApplicationClass application)
        {
            this.application = application;
        }

        /// <summary>
        /// PasswordDocument and the other options are ignored, and only the path goes to
        /// LibreOffice.CheckOpen. Word would use the password to open a protected file.
        /// </summary>
        public Document Open(ref object FileName, ref object ConfirmConversions, ref object ReadOnly, ref object AddToRecentFiles,
            ref object PasswordDocument, ref object PasswordTemplate, ref object Revert, ref object WritePasswordDocument,
            ref object WritePasswordTemplate, ref object Format, ref object Encoding, ref object Visible,
            ref object OpenAndRepair, ref object DocumentDirection, ref object NoEncodingDialog, ref object XMLTransform)
        {
            var path = (string)FileName;
            LibreOffice.CheckOpen(path, "The password is incorrect. Word cannot open the document. (" + Path.GetFileName(path) + ")");
            return new Document(application, path);
        }
    }

    public class Document
    {
        const string packageNamespace = "http://schemas.microsoft.com/office/2006/xmlPackage";
        readonly ApplicationClass application;
        readonly string path;

        internal Document(ApplicationClass application, string path)
        {
            this.application = application;
            this.path = path;
        }

        /// <summary>
        /// The document's package as flat OPC, as Word writes it; null for a source that is no .docx.
        /// </summary>
        public string WordOpenXML
        {
            get
            {
                XNamespace pkg = packageNamespace;
                var root = new XElement(pkg + "package", new XAttribute(XNamespace.Xmlns + "pkg", pkg));
                try
                {
                    using (var package = Package.Open(path, FileMode.Open, FileAccess.Read))
                    {
                        var parts = package.GetParts().ToList();
                        if (!parts.Any(part => part.Uri.OriginalString == "/word/document.xml"))
                        {
                            return null;
                        }
                        foreach (var part in parts)
                        {
                            var element = new XElement(pkg + "part",
                                new XAttribute(pkg + "name", part.Uri.OriginalString),
                                new XAttribute(pkg + "contentType", part.ContentType));
                            using (var stream = part.GetStream(FileMode.Open, FileAccess.Read))
                            {
                                if (part.ContentType.EndsWith("xml"))
                                {
                                    element.Add(new XElement(pkg + "xmlData", XElement.Load(stream)));
                                }
                                else
                                {
                                    var content = new MemoryStream();
                                    stream.CopyTo(content);
                                    element.Add(new XElement(pkg + "binaryData", System.Convert.ToBase64String(content.ToArray())));
                                }
                            }
                            root.Add(element);
                        }
                    }
                }
                catch (System.Exception)
                {
                    return null;
                }
                return "<?xml version=\"1.0\" standalone=\"yes\"?>\r\n<?mso-application progid=\"Word.Document\"?>\r\n" + root.ToString(SaveOptions.DisableFormatting);
            }
        }

        public void Activate()
        {
            application.ActiveDocument = this;
        }

        /// <summary>
        /// Statistic and IncludeFootnotesAndEndnotes are ignored, and the result is always a page
        /// count taken from a PDF rendering. Word returns the statistic asked for.
        /// </summary>
        public int ComputeStatistics(WdStatistic Statistic, ref object IncludeFootnotesAndEndnotes)
        {
            var pdf = LibreOffice.Convert(path, "pdf");
            if (pdf == null)
            {
                throw new System.Runtime.InteropServices.COMException("The document could not be read.");
            }
            var pages = LibreOffice.PageCount(pdf);
            Directory.Delete(Path.GetDirectoryName(pdf), true);
            return pages;
        }

        /// <summary>
        /// Item, CreateBookmarks, DocStructureTags, IncludeDocProps and OpenAfterExport are ignored
        /// here, unlike Word, so markup and bookmarks never reach the output.
        /// </summary>
        public void ExportAsFixedFormat(string OutputFileName, WdExportFormat ExportFormat, bool OpenAfterExport,
            WdExportOptimizeFor OptimizeFor, WdExportRange Range, int From, int To, WdExportItem Item,
            bool IncludeDocProps, bool KeepIRM, WdExportCreateBookmarks CreateBookmarks, bool DocStructureTags,
            bool BitmapMissingFonts, bool UseISO19005_1, ref object FixedFormatExtClassPtr)
        {
            var xps = ExportFormat == WdExportFormat.wdExportFormatXPS;
            var pageRange = Range == WdExportRange.wdExportFromTo ? From + "-" + To : null;
            LibreOffice.Export(path, OutputFileName, xps,
                LibreOffice.PdfOptions(UseISO19005_1 && !xps, pageRange, OptimizeFor == WdExportOptimizeFor.wdExportOptimizeForOnScreen));
        }

        /// <summary>
        /// Empty, while Word's Close closes the document.
        /// </summary>
        public void Close(ref object SaveChanges, ref object OriginalFormat, ref object RouteDocument)
        {
        }

        /// <summary>
        /// The first font of the document's font table that fc-list doesn't list, or "".
        /// </summary>
        internal string UnavailableFont()
        {
            XNamespace w = "http://schemas.openxmlformats.org/wordprocessingml/2006/main";
            var fonts = new List<string>();
            try
            {
                using (var package = Package.Open(path, FileMode.Open, FileAccess.Read))
                {
                    var fontTable = package.GetPart(new System.Uri("/word/fontTable.xml", System.UriKind.Relative));
                    using (var stream = fontTable.GetStream(FileMode.Open, FileAccess.Read))
                    {
                        fonts = XElement.Load(stream).Elements(w + "font").Select(font => (string)font.Attribute(w + "name")).ToList();
                    }
                }
            }
            catch (System.Exception)
            {
                // no font table: no font to substitute
            }
            var installed = new HashSet<string>(LibreOffice.Run("fc-list", ": family").Split('\n', ',').Select(family => family.Trim()),
                System.StringComparer.OrdinalIgnoreCase);
            return fonts.FirstOrDefault(font => !installed.Contains(font)) ?? "";
        }
    }

    public class Dialogs
    {
        readonly ApplicationClass application;

        internal Dialogs(ApplicationClass application)
        {
            this.application = application;
        }

        /// <summary>
        /// Index is ignored: every dialog constant gives the font substitution dialog, unlike Word.
        /// </summary>
        public Dialog this[WdWordDialog Index]
        {
            get { return new Dialog(application); }
        }
    }

    public class Dialog
    {
        readonly ApplicationClass application;

        internal Dialog(ApplicationClass application)
        {
            this.application = application;
        }

        /// <summary>
        /// The font tools' substitution dialog: the active document's font that is not installed.
        /// </summary>
        public string UnavailableFont
        {
            get { return application.ActiveDocument.UnavailableFont(); }
        }
    }
}
