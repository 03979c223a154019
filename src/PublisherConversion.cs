using System;
using MTPOPublisher;

using Microsoft.Office.Interop.Publisher;

public class PublisherConversion
{
    public void ConvertDocument(string sourceDocPath, string targetFilePath, PbFixedFormatType paramType,
        PbFixedFormatIntent paramIntent,
        bool includeDocProperties,
        bool paramDocStructureTags,
        bool paramBitmapMissingFonts,
        bool paramUseISO19005_1)
    {
        // Check if source doc is valid
        if (!System.IO.File.Exists(sourceDocPath))
        {
            throw new MTPO.ProcessException("The specified source document does not exist.");
        }
        Microsoft.Office.Interop.Publisher.ApplicationClass appPub = null;
        Microsoft.Office.Interop.Publisher.Document docPub = null;
        string logMsg = "";

        // Try to start new instance of Publisher
        try
        {
            appPub = new Microsoft.Office.Interop.Publisher.ApplicationClass();
            logMsg = "Starting new instance of Publisher.";
        }
        catch (Exception)
        {
            throw new MTPO.NoMSOfficeException("The Publisher application could not be started.");
        }

        if (appPub == null)
        {
            throw new MTPO.NoMSOfficeException("The Publisher application could not be started.");
        }

        // Registered so the termination timer can kill a hung "mspub" process.
        MTPO.TerminationTimer.SetProcess("mspub");

        MTPOfficeLib.LogToDebugWindow(logMsg, 0);

        try
        {
            // Open the publication read-only
            docPub = appPub.Open(sourceDocPath, true, false, PbSaveOptions.pbDoNotSaveChanges);

            if (docPub == null)
            {
                throw new MTPO.ProcessException("The document is not valid.");
            }

            // Save publication into PDF or XPS format
            docPub.ExportAsFixedFormat(paramType, targetFilePath, paramIntent, includeDocProperties,
                DocStructureTags: paramDocStructureTags, BitmapMissingFonts: paramBitmapMissingFonts, UseISO19005_1: paramUseISO19005_1);
        }
        catch (Exception ex)
        {
            // Publisher files carry no password, so every failure is passed on.
            MTPOfficeLib.LogToDebugWindow(ex.Message, 1000);
            throw ex;
        }
        finally
        {
            // Close and release objects
            if (docPub != null)
            {
                docPub.Close();
                if (System.Runtime.InteropServices.Marshal.IsComObject(docPub))
                    System.Runtime.InteropServices.Marshal.FinalReleaseComObject(docPub);
                docPub = null;
            }
            if (appPub != null)
            {
                appPub.Quit();
                if (System.Runtime.InteropServices.Marshal.IsComObject(appPub))
                    System.Runtime.InteropServices.Marshal.FinalReleaseComObject(appPub);
                appPub = null;
            }

            // To make sure the Publisher process is killed even under heavy load
            GC.GetTotalMemory(false);
            GC.Collect();
            GC.WaitForPendingFinalizers();
            GC.Collect();
            GC.GetTotalMemory(true);
        }
    }
}
