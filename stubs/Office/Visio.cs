// Stand-in of Microsoft Visio's automation objects (Microsoft.Office.Interop.Visio): only the
// types and members that the converters call. LibreOffice renders the drawings.
using OfficeStandIn;

namespace Microsoft.Office.Interop.Visio
{
    public enum VisFixedFormatTypes
    {
        visFixedFormatPDF = 1
    }

    public enum VisDocExIntent
    {
        visDocExIntentPrint = 1
    }

    public enum VisPrintOutRange
    {
        visPrintAll = 0
    }

    public class ApplicationClass
    {
        public ApplicationClass()
        {
            Documents = new Documents();
        }

        public bool Visible { get; set; }

        public Documents Documents { get; private set; }

        public void Quit()
        {
        }
    }

    public class Documents
    {
        public Document OpenEx(string FileName, short Flags)
        {
            LibreOffice.CheckOpen(FileName, "The file is password protected.");
            return new Document(FileName);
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
        /// Only the intent and UseISO19005_1 are used. Unlike Visio, this stub ignores the page
        /// range, ColorAsBlack, the background and structure tags.
        /// </summary>
        public void ExportAsFixedFormat(VisFixedFormatTypes FixedFormat, string OutputFileName, VisDocExIntent Intent,
            VisPrintOutRange PrintRange, int FromPage, int ToPage, bool ColorAsBlack, bool IncludeBackground,
            bool IncludeDocumentProperties, bool IncludeStructureTags, bool UseISO19005_1, object FixedFormatExtClass)
        {
            LibreOffice.Export(path, OutputFileName, false, LibreOffice.PdfOptions(UseISO19005_1, null, Intent != VisDocExIntent.visDocExIntentPrint));
        }

        public void Close()
        {
        }
    }
}
