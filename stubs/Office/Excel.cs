// Stand-in of Microsoft Excel's automation objects (Microsoft.Office.Interop.Excel): only the
// types and members that the converters call. An open workbook is held as LibreOffice's flat ODS,
// where sheets and page setups are changed, and LibreOffice renders it. Excel's
// ExportAsFixedFormat has no PDF/A argument; the stand-in writes PDF/A, as Excel does with its
// "ISO 19005-1 compliant" option set.
using System.Collections;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Xml.Linq;
using OfficeStandIn;

namespace Microsoft.Office.Interop.Excel
{
    public enum XlFixedFormatType
    {
        xlTypePDF = 0,
        xlTypeXPS = 1
    }

    public enum XlFixedFormatQuality
    {
        xlQualityStandard = 0,
        xlQualityMinimum = 1
    }

    public enum XlSheetVisibility
    {
        xlSheetVisible = -1,
        xlSheetHidden = 0
    }

    public enum XlPaperSize
    {
        xlPaperA4 = 9
    }

    public enum XlPrintLocation
    {
        xlPrintSheetEnd = 1
    }

    public class ApplicationClass
    {
        public ApplicationClass()
        {
            Workbooks = new Workbooks();
        }

        public Workbooks Workbooks { get; private set; }

        public bool DisplayAlerts { get; set; }

        /// <summary>
        /// Does nothing here; Excel's Quit ends the application.
        /// </summary>
        public void Quit()
        {
        }
    }

    public class Workbooks
    {
        /// <summary>
        /// ReadOnly, UpdateLinks, Format and Password are ignored here; Excel opens a protected
        /// workbook when Password is right.
        /// </summary>
        public Workbook Open(string Filename, object UpdateLinks, object ReadOnly, object Format, object Password)
        {
            LibreOffice.CheckOpen(Filename, "The password you supplied is not correct. Verify that the CAPS LOCK key is off and be sure to use the correct capitalization.");
            var flatOds = LibreOffice.Convert(Filename, "fods");
            if (flatOds == null)
            {
                throw new COMException("Excel cannot open the file '" + Path.GetFileName(Filename) + "' because the file format or file extension is not valid.");
            }
            return new Workbook(flatOds);
        }
    }

    public class Workbook
    {
        internal static readonly XNamespace office = "urn:oasis:names:tc:opendocument:xmlns:office:1.0";
        internal static readonly XNamespace table = "urn:oasis:names:tc:opendocument:xmlns:table:1.0";
        internal static readonly XNamespace style = "urn:oasis:names:tc:opendocument:xmlns:style:1.0";
        readonly string flatOds;

        internal Workbook(string flatOds)
        {
            this.flatOds = flatOds;
            Content = XDocument.Load(flatOds);
            Worksheets = new Sheets(this);
        }

        internal XDocument Content { get; private set; }

        public Sheets Worksheets { get; private set; }

        public void ExportAsFixedFormat(XlFixedFormatType Type, object Filename, object Quality, object IncludeDocProperties, object IgnorePrintAreas)
        {
            Export(new XDocument(Content), Type, Filename, Quality, IgnorePrintAreas);
        }

        internal void Export(XDocument document, XlFixedFormatType type, object filename, object quality, object ignorePrintAreas)
        {
            if ((bool)ignorePrintAreas)
            {
                document.Descendants(table + "table").Attributes(table + "print-ranges").Remove();
            }
            document.Save(flatOds);
            var xps = type == XlFixedFormatType.xlTypeXPS;
            LibreOffice.Export(flatOds, (string)filename, xps,
                LibreOffice.PdfOptions(!xps, null, (XlFixedFormatQuality)quality == XlFixedFormatQuality.xlQualityMinimum));
        }

        internal XElement Style(string family, string name)
        {
            return Content.Descendants(style + "style").FirstOrDefault(element =>
                (string)element.Attribute(style + "family") == family && (string)element.Attribute(style + "name") == name);
        }

        /// <summary>
        /// SaveChanges is ignored and nothing is saved; Excel saves the workbook when it is true.
        /// </summary>
        public void Close(object SaveChanges)
        {
            Directory.Delete(Path.GetDirectoryName(flatOds), true);
        }
    }

    public class Sheets : IEnumerable
    {
        readonly Workbook workbook;

        internal Sheets(Workbook workbook)
        {
            this.workbook = workbook;
        }

        public IEnumerator GetEnumerator()
        {
            return workbook.Content.Descendants(Workbook.office + "spreadsheet").Elements(Workbook.table + "table")
                .Select(table => new Worksheet(workbook, table)).ToList().GetEnumerator();
        }
    }

    public class Worksheet
    {
        readonly Workbook workbook;
        readonly XElement table;

        internal Worksheet(Workbook workbook, XElement table)
        {
            this.workbook = workbook;
            this.table = table;
        }

        public string Name
        {
            get { return (string)table.Attribute(Workbook.table + "name"); }
        }

        XElement TableStyle
        {
            get { return workbook.Style("table", (string)table.Attribute(Workbook.table + "style-name")); }
        }

        public XlSheetVisibility Visible
        {
            get
            {
                var display = TableStyle?.Element(Workbook.style + "table-properties")?.Attribute(Workbook.table + "display");
                return (string)display == "false" ? XlSheetVisibility.xlSheetHidden : XlSheetVisibility.xlSheetVisible;
            }
        }

        public Range Columns
        {
            get { return new Range(table.Descendants(Workbook.table + "table-column")); }
        }

        /// <summary>
        /// The page layout of the sheet's page style, with its properties created where missing.
        /// </summary>
        public PageSetup PageSetup
        {
            get
            {
                var style = Workbook.style;
                var masterPages = workbook.Content.Descendants(style + "master-page").ToList();
                var masterPageName = (string)TableStyle?.Attribute(style + "master-page-name") ?? "Default";
                var masterPage = masterPages.FirstOrDefault(page => (string)page.Attribute(style + "name") == masterPageName) ?? masterPages.First();
                var layout = workbook.Content.Descendants(style + "page-layout")
                    .First(page => (string)page.Attribute(style + "name") == (string)masterPage.Attribute(style + "page-layout-name"));
                var properties = layout.Element(style + "page-layout-properties");
                if (properties == null)
                {
                    properties = new XElement(style + "page-layout-properties");
                    layout.AddFirst(properties);
                }
                return new PageSetup(properties);
            }
        }

        public void ExportAsFixedFormat(XlFixedFormatType Type, object Filename, object Quality, object IncludeDocProperties, object IgnorePrintAreas)
        {
            // Only this sheet is written.
            var document = new XDocument(workbook.Content);
            document.Descendants(Workbook.office + "spreadsheet").Elements(Workbook.table + "table")
                .Where(other => (string)other.Attribute(Workbook.table + "name") != Name).Remove();
            workbook.Export(document, Type, Filename, Quality, IgnorePrintAreas);
        }
    }

    public class Range
    {
        readonly XElement[] columns;

        internal Range(System.Collections.Generic.IEnumerable<XElement> columns)
        {
            this.columns = columns.ToArray();
        }

        /// <summary>
        /// Settable only here; Excel's Hidden can also be read.
        /// </summary>
        public object Hidden
        {
            set
            {
                foreach (var column in columns)
                {
                    column.SetAttributeValue(Workbook.table + "visibility", (bool)value ? "collapse" : "visible");
                }
            }
        }
    }

    public class PageSetup
    {
        static readonly XNamespace fo = "urn:oasis:names:tc:opendocument:xmlns:xsl-fo-compatible:1.0";
        readonly XElement properties;

        internal PageSetup(XElement properties)
        {
            this.properties = properties;
        }

        /// <summary>
        /// Only false is handled; Excel also takes a percentage, which this stub ignores.
        /// </summary>
        public object Zoom
        {
            set
            {
                if (false.Equals(value))
                {
                    properties.SetAttributeValue(Workbook.style + "scale-to", null);
                }
            }
        }

        public object FitToPagesWide
        {
            set { properties.SetAttributeValue(Workbook.style + "scale-to-X", value); }
        }

        public object FitToPagesTall
        {
            set { properties.SetAttributeValue(Workbook.style + "scale-to-Y", value); }
        }

        public XlPrintLocation PrintComments
        {
            set
            {
                var print = (string)properties.Attribute(Workbook.style + "print") ?? "";
                properties.SetAttributeValue(Workbook.style + "print", (print + " annotations").Trim());
            }
        }

        public XlPaperSize PaperSize
        {
            set
            {
                properties.SetAttributeValue(fo + "page-width", "21.001cm");
                properties.SetAttributeValue(fo + "page-height", "29.7cm");
            }
        }
    }
}
