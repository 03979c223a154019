// Stand-in of Microsoft PowerPoint's automation objects (Microsoft.Office.Interop.PowerPoint):
// only the types and members that the converters call. LibreOffice renders the presentations.
using Microsoft.Office.Core;
using OfficeStandIn;

namespace Microsoft.Office.Interop.PowerPoint
{
    public enum PpFixedFormatType
    {
        ppFixedFormatTypeXPS = 1,
        ppFixedFormatTypePDF = 2
    }

    public enum PpFixedFormatIntent
    {
        ppFixedFormatIntentScreen = 1,
        ppFixedFormatIntentPrint = 2
    }

    public enum PpPrintHandoutOrder
    {
        ppPrintHandoutHorizontalFirst = 2
    }

    public enum PpPrintOutputType
    {
        ppPrintOutputSlides = 1
    }

    public enum PpPrintRangeType
    {
        ppPrintAll = 1
    }

    public interface PrintRange
    {
    }

    public class ApplicationClass
    {
        public ApplicationClass()
        {
            Presentations = new Presentations();
        }

        public Presentations Presentations { get; private set; }

        /// <summary>
        /// Empty here, whereas PowerPoint's Quit closes the application.
        /// </summary>
        public void Quit()
        {
        }
    }

    public class Presentations
    {
        /// <summary>
        /// Opens FileName, which may carry a password as "path::password::".
        /// </summary>
        public Presentation Open(string FileName, MsoTriState ReadOnly, MsoTriState Untitled, MsoTriState WithWindow)
        {
            var marker = FileName.IndexOf("::");
            var path = marker >= 0 && FileName.EndsWith("::") ? FileName.Substring(0, marker) : FileName;
            LibreOffice.CheckOpen(path, "PowerPoint could not open the file. Reenter the &password required to open files.");
            return new Presentation(path);
        }
    }

    public class Presentation
    {
        readonly string path;

        internal Presentation(string path)
        {
            this.path = path;
        }

        /// <summary>
        /// Only the format, the intent and UseISO19005_1 reach LibreOffice. PowerPoint also honours
        /// the print range, hidden slides, and the handout and frame settings, which this stub
        /// ignores.
        /// </summary>
        public void ExportAsFixedFormat(string Path, PpFixedFormatType FixedFormatType, PpFixedFormatIntent Intent,
            MsoTriState FrameSlides, PpPrintHandoutOrder HandoutOrder, PpPrintOutputType OutputType,
            MsoTriState PrintHiddenSlides, PrintRange PrintRange, PpPrintRangeType RangeType, string SlideShowName,
            bool IncludeDocProperties, bool KeepIRMSettings, bool DocStructureTags, bool BitmapMissingFonts,
            bool UseISO19005_1, object ExternalExporter)
        {
            var xps = FixedFormatType == PpFixedFormatType.ppFixedFormatTypeXPS;
            LibreOffice.Export(path, Path, xps,
                LibreOffice.PdfOptions(UseISO19005_1 && !xps, null, Intent == PpFixedFormatIntent.ppFixedFormatIntentScreen));
        }

        /// <summary>
        /// Empty, while PowerPoint's Close closes the presentation.
        /// </summary>
        public void Close()
        {
        }
    }
}
