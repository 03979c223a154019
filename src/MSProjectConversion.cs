using System;
using MTPOPublisher;

using Microsoft.Office.Interop.MSProject;

public class MSProjectConversion
{
    public void ConvertDocument(string sourceDocPath, string targetFilePath, bool includeDocProperties, bool paramMarkup)
    {
        if (!System.IO.File.Exists(sourceDocPath))
        {
            throw new MTPO.ProcessException("The specified source document does not exist.");
            
        }

        Microsoft.Office.Interop.MSProject.ApplicationClass appMSProject = null;
        string logMsg = "";

        // Try to start new instance of MSProject
        try
        {
            // Every call starts a separate MSProject process; it is shut down again on both the
            // success and the failure path below.
            appMSProject = new Microsoft.Office.Interop.MSProject.ApplicationClass();
            logMsg = "Starting new instance of MSProject.";
        }

        catch (Exception)
        {
            throw new MTPO.NoMSOfficeException("The MSProject application could not be started.");

        }

        if (appMSProject == null)
        {
            throw new MTPO.NoMSOfficeException("The MSProject application could not be started.");
        }

        // Registered right after startup so the termination timer can kill a hung "winproj"
        // process during open or export.
        MTPO.TerminationTimer.SetProcess("winproj");

        MTPOfficeLib.LogToDebugWindow(logMsg, 0);

        Microsoft.Office.Interop.MSProject.PjDocExportType oExportFileType = Microsoft.Office.Interop.MSProject.PjDocExportType.pjPDF;
        object missingValue = Type.Missing;

        // Open the project schedule file.
        try
        {

            // Only the pool-open argument is set: pjPoolReadOnly opens a sharer's resource pool
            // read-only, with no prompt; every other option keeps the application default.
            bool bResult = appMSProject.FileOpen(sourceDocPath,
                Type.Missing, 
                Type.Missing, 
                Type.Missing, 
                Type.Missing,
                Type.Missing, 
                Type.Missing, 
                Type.Missing, 
                Type.Missing,
                Type.Missing,
                Type.Missing,
                PjPoolOpen.pjPoolReadOnly,
                Type.Missing,
                Type.Missing,
                Type.Missing,
                Type.Missing);

            // Check result of file open
            if (bResult)
            {

                // The export format is always PDF here; XPS is not reachable from this method.
                appMSProject.DocumentExport(targetFilePath, oExportFileType,
                    includeDocProperties, paramMarkup, Type.Missing, Type.Missing, Type.Missing);
            }

            else
            {
                // A false return from FileOpen is reported the same way as an invalid document.
                throw new MTPO.ProcessException("The document is not valid.");
            }
        }

        // Exception Handling
        catch (Exception Excep)
        {

            // Shut down Microsoft MSProject through the Office interface
            if (appMSProject != null)
            {
                // Files are closed without saving first, so the following Quit should find nothing
                // unsaved to prompt for.
                appMSProject.FileCloseAll(PjSaveType.pjDoNotSave);
                appMSProject.Quit(PjSaveType.pjPromptSave);
                appMSProject = null;
            }
            // Again, pass the exception back up
            throw (Excep);
        }
        // Shut down Microsoft MSProject through the Office interface
        if (appMSProject != null)
        {
            // The same shutdown as on the failure path; both must stay in step or the success path
            // leaves a process running.
            appMSProject.FileCloseAll(PjSaveType.pjDoNotSave);
            appMSProject.Quit(PjSaveType.pjPromptSave);
            appMSProject = null;
        }
    }
}
