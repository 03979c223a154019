using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using MTPOPublisher;

using Microsoft.Office.Interop.PowerPoint;


using Microsoft.Office.Core;

public class PowerPointConversion
{
    public void ConvertDocument(string sourceDocPath, string targetFilePath, PpFixedFormatType paramType,
        PpFixedFormatIntent paramIntent, 
        bool includeDocProperties,
        bool paramDocStructureTags,
        bool paramBitmapMissingFonts,
        bool paramUseISO19005_1,
        string paramPassword)
    {
        // Check if source doc is valid
        if (!System.IO.File.Exists(sourceDocPath))
        {
            throw new MTPO.ProcessException("The specified source document does not exist.");
            
        }
        Microsoft.Office.Interop.PowerPoint.ApplicationClass appIMPR = null;
        Microsoft.Office.Interop.PowerPoint.Presentation docIMPR = null;
        string logMsg = "";

        // Try to start new instance of PowerPoint
        try
        {
            // A new PowerPoint process is started for each conversion and quit in the finally
            // block.
            appIMPR = new Microsoft.Office.Interop.PowerPoint.ApplicationClass();
            logMsg = "Starting new instance of PowerPoint.";
        }

        catch (Exception)
        {

            throw new MTPO.NoMSOfficeException("The PowerPoint application could not be started.");
        }

        if (appIMPR == null)
        {
            throw new MTPO.NoMSOfficeException("The PowerPoint application could not be started.");
        }

        // Registered so the termination timer can kill a hung "powerpnt" process.
        MTPO.TerminationTimer.SetProcess("powerpnt");

        MTPOfficeLib.LogToDebugWindow(logMsg, 0);

        // Create a file object for the document and open it using Office Interop 12
        object missingValue = Type.Missing;

        MsoTriState WithWindow = MsoTriState.msoTrue;
        MsoTriState ReadOnly = MsoTriState.msoTrue;
        MsoTriState WithOutWindow = MsoTriState.msoFalse;
        MsoTriState Untitled = MsoTriState.msoFalse;
        PpPrintHandoutOrder handoutOrder = PpPrintHandoutOrder.ppPrintHandoutHorizontalFirst;
        PpPrintOutputType OutputType = PpPrintOutputType.ppPrintOutputSlides;
        MsoTriState PrintHiddenSlides = MsoTriState.msoFalse;
        PrintRange PrintRange = null;
        PpPrintRangeType RangeType = PpPrintRangeType.ppPrintAll;
        string UseOutputFileName = "";
        // Passed as the sixth export argument, after the caller's document-properties flag.
        bool includeDocProps = true;

        try
        {
            // The password is embedded in the file name between "::" markers; an empty password
            // still yields the markers.
            docIMPR = appIMPR.Presentations.Open(sourceDocPath + @"::" + paramPassword + @"::", WithWindow, ReadOnly, WithOutWindow);

            if (docIMPR == null)
            {
                throw new MTPO.ProcessException("The document is not valid.");
            }
            // Only slides are exported, in full, without hidden slides.
            docIMPR.ExportAsFixedFormat(targetFilePath, paramType, paramIntent, Untitled,
                handoutOrder, OutputType, PrintHiddenSlides, PrintRange, RangeType, UseOutputFileName, includeDocProperties, includeDocProps, paramDocStructureTags, paramBitmapMissingFonts, paramUseISO19005_1, missingValue);

        }
        catch (Exception ex)
        {
            // PowerPoint signals a missing password only through its prompt text, which is matched
            // in four languages.
            if (isPasswordProtected(ex.Message))
            {
                throw new MTPO.PasswordProtectedException("Document is password protected.");
            }
            throw ex;

        }
        finally
        {
            // Close and release objects
            if (docIMPR != null)
            {
                docIMPR.Close();
                // Releasing the wrappers after Close and Quit lets the PowerPoint process end.
                if (System.Runtime.InteropServices.Marshal.IsComObject(docIMPR))
                    System.Runtime.InteropServices.Marshal.FinalReleaseComObject(docIMPR);
                docIMPR = null;
            }
            if (appIMPR != null)
            {
                appIMPR.Quit();
                if (System.Runtime.InteropServices.Marshal.IsComObject(appIMPR))
                    System.Runtime.InteropServices.Marshal.FinalReleaseComObject(appIMPR);
                appIMPR = null;
            }

            // To make sure the PowerPoint process is killed even under heavy load
            GC.GetTotalMemory(false);
            // Running finalizers between two collections frees COM wrappers still referenced
            // indirectly.
            GC.Collect();
            GC.WaitForPendingFinalizers();
            GC.Collect();
            GC.GetTotalMemory(true);
        }
        
    }


    /// <summary>
    /// The ampersands are part of the matched text, since the prompt strings contain accelerator
    /// markers.
    /// </summary>
    private bool isPasswordProtected(string msg)
    {
        List<string> doubleExport = new List<string>(new string[]{@"Reenter the &password required to open files",
            @"Geben Sie das &Kennwort zum Öffnen der Datei erneut ein",
            @"Retapez le &mot de passe requis pour ouvrir les fichiers",
            @"Escri&bir de nuevo la contraseña necesaria para abrir los archivos"});

        return doubleExport.Any(msg.Contains);
    }
}
