// Stand-in of Microsoft Project's automation objects (Microsoft.Office.Interop.MSProject): only the
// types and members that the converters call. LibreOffice renders the projects.
using OfficeStandIn;

namespace Microsoft.Office.Interop.MSProject
{
    public enum PjDocExportType
    {
        pjPDF = 0
    }

    public enum PjPoolOpen
    {
        pjPoolReadOnly = 1
    }

    public enum PjSaveType
    {
        pjDoNotSave = 0,
        pjPromptSave = 2
    }

    public class ApplicationClass
    {
        string activeProject;

        /// <summary>
        /// False when the file can't be opened.
        /// </summary>
        public bool FileOpen(object Name, object ReadOnly, object Merge, object TaskInformation, object Table,
            object Sheet, object NoAuto, object UserID, object DatabasePassWord, object FormatID, object Map,
            PjPoolOpen openPool, object Password, object WriteResPassword, object IgnoreReadOnlyRecommended, object XMLName)
        {
            try
            {
                LibreOffice.CheckOpen((string)Name, "The file is password protected.");
            }
            catch (System.Runtime.InteropServices.COMException)
            {
                return false;
            }
            activeProject = (string)Name;
            return true;
        }

        /// <summary>
        /// Exports the open project; ArchiveFormat true asks for PDF/A.
        /// </summary>
        public void DocumentExport(string FileName, PjDocExportType FileType, object IncludeDocumentProperties,
            object IncludeDocumentMarkup, object ArchiveFormat, object FromDate, object ToDate)
        {
            LibreOffice.Export(activeProject, FileName, false, LibreOffice.PdfOptions(true.Equals(ArchiveFormat), null, false));
        }

        public void FileCloseAll(PjSaveType Save)
        {
            activeProject = null;
        }

        public void Quit(PjSaveType Save)
        {
        }
    }
}
