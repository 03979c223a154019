using System;
using System.Runtime.InteropServices;

using Microsoft.Office.Interop.Visio;
using MTPOPublisher;

/// <summary>
/// The SW_ constants are the values for the nCmd argument of ShowWindow.
/// </summary>
public class WindowsAPI 
{
    /// <summary> Win32 SW_HIDE constant. </summary>
    public const int SW_HIDE = 0;
    /// <summary> Win32 SW_MAXIMIZE constant. </summary>
    public const int SW_MAXIMIZE = 3;
    /// <summary> Win32 SW_MINIMIZE constant. </summary>
    public const int SW_MINIMIZE = 6;
    /// <summary> Win32 SW_RESTORE constant. </summary>
    public const int SW_RESTORE = 9;

    /// <summary> The Win32 ShowWindow function. </summary>
    [System.Runtime.InteropServices.DllImport("user32.dll")]
    public static extern int ShowWindow(int hwnd, int nCmd);


}

public class VisioConversion
{
    public void ConvertDocument(string sourceDocPath, string targetFilePath, bool includeDocProperties, 
        bool paramDocStructureTags, bool paramUseISO19005_1)
    {
        // Check if source doc is valid

        if (!System.IO.File.Exists(sourceDocPath))
        {
            throw new MTPO.ProcessException("The specified source document does not exist.");
        }
        Microsoft.Office.Interop.Visio.ApplicationClass appVisio = null;
        Microsoft.Office.Interop.Visio.Document docVisio = null;
        string logMsg = "";
       
        // Try to start new instance of Visio (hidden)

        try
        {
            // Visible is set inside the try so a failure while hiding the window also reports that
            // Visio could not start.
            appVisio = new Microsoft.Office.Interop.Visio.ApplicationClass();
            logMsg = "Starting new instance of Visio.";
            appVisio.Visible = false;

        }
        catch (Exception)
        {
            throw new MTPO.NoMSOfficeException("The Visio application could not be started.");

        }

        if (appVisio == null)
        {
            throw new MTPO.NoMSOfficeException("The Visio application could not be started.");
        }


        // This name is handed to the termination timer as the process to kill on timeout.
        MTPO.TerminationTimer.SetProcess("visio");

        MTPOfficeLib.LogToDebugWindow(logMsg, 0);

        // Export is always PDF for print intent over all pages; the sheet range arguments are
        // ignored with visPrintAll.
        VisFixedFormatTypes exportFormat = VisFixedFormatTypes.visFixedFormatPDF;
        VisDocExIntent exportIntent = VisDocExIntent.visDocExIntentPrint;
        VisPrintOutRange rangeType = VisPrintOutRange.visPrintAll;
        int FromSheetID = 0;
        int ToSheetID = 0;


        bool colorAsBlack = false;
        // Pages are exported in colour, with their backgrounds.
        bool includeBackground = true;

        object missingValue = Type.Missing;

        try
        {
            // Open the document (hidden)
            docVisio = appVisio.Documents.OpenEx(sourceDocPath, 320);


            // The call to Documents.Open() may succeed even when the document cannot be opened, with
            // the returned Visio.Document instance being invalid. We need to check if the
            // Visio.Document instance is valid.
            if (docVisio == null)
            {
                throw new MTPO.ProcessException("The document is not valid.");
            }


            // Save document into PDF or XPS format

            docVisio.ExportAsFixedFormat(exportFormat, targetFilePath, exportIntent, rangeType, 
                FromSheetID, ToSheetID, colorAsBlack, includeBackground, includeDocProperties, paramDocStructureTags, paramUseISO19005_1, missingValue);

        }
        catch (Exception ex)
        {
            // The message logged here is empty, so only the level reaches the debug window.
            MTPOfficeLib.LogToDebugWindow(@"", 1000);
            throw ex;
        }

        finally
        {
            //Close the document if it is still open
            if (docVisio != null)
            {
                // Visio wrappers are not released explicitly, unlike the Word and PowerPoint
                // paths.
                docVisio.Close();
                docVisio = null;
            }

            // Quit Visio if it is still active
            if (appVisio != null)
            {
                appVisio.Quit();
                appVisio = null;
           }
            
        }
        
    }
}
