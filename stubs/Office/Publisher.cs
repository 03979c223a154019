// Stand-in of Microsoft Publisher's automation objects (Microsoft.Office.Interop.Publisher): only
// the types and members that the converters call. LibreOffice renders the publications.
using OfficeStandIn;

namespace Microsoft.Office.Interop.Publisher
{
    public enum PbFixedFormatType
    {
        pbFixedFormatTypeXPS = 1,
        pbFixedFormatTypePDF = 2
    }

    public enum PbFixedFormatIntent
    {
        pbIntentStandard = 1,
        pbIntentPrinting = 3
    }

    public enum PbSaveOptions
    {
        pbDoNotSaveChanges = 3
    }

    public class ApplicationClass
    {
        public Document Open(string Filename, bool ReadOnly, bool AddToRecentFiles, PbSaveOptions SaveChanges)
        {
            LibreOffice.CheckOpen(Filename, "The file is password protected.");
            return new Document(Filename);
        }

        public void Quit()
        {
        }
    }

    public class Document
    {
        readonly string path;

        internal Document(string path)
        {
            this.path = path;
        }

        /// <summary>
        /// Only the format, the intent and UseISO19005_1 are used. Unlike Publisher, this stub
        /// ignores document properties, structure tags and bitmapped fonts.
        /// </summary>
        public void ExportAsFixedFormat(PbFixedFormatType Format, string Filename, PbFixedFormatIntent Intent,
            bool IncludeDocumentProperties, bool DocStructureTags, bool BitmapMissingFonts, bool UseISO19005_1)
        {
            var xps = Format == PbFixedFormatType.pbFixedFormatTypeXPS;
            LibreOffice.Export(path, Filename, xps,
                LibreOffice.PdfOptions(UseISO19005_1 && !xps, null, Intent != PbFixedFormatIntent.pbIntentPrinting));
        }

        public void Close()
        {
        }
    }
}
