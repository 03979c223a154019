/*
 * Converts a PowerPoint presentation to a fixed-format file by driving a new PowerPoint instance
 * through COM. ConvertDocument checks that the source exists, starts the application and hands its
 * process name to the termination timer. It then opens the file read-only with no window and
 * exports it with the caller's format, intent and PDF options. A failure whose message matches a
 * known password prompt becomes a PasswordProtectedException. Cleanup runs on every path: it
 * closes the presentation, quits the application, releases both COM wrappers and forces garbage
 * collection.
 */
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
        Microsoft.Office.Interop.PowerPoint.ApplicationClass appPowerPoint = null;
        Microsoft.Office.Interop.PowerPoint.Presentation docPowerPoint = null;
        string logMsg = "";

        // Try to start new instance of PowerPoint
        try
        {
            appPowerPoint = new Microsoft.Office.Interop.PowerPoint.ApplicationClass();
            logMsg = "Starting new instance of PowerPoint.";
        }

        catch (Exception)
        {

            // Any failure creating the COM object is reported as a missing-Office error, and the
            // original exception is dropped.
            throw new MTPO.NoMSOfficeException("The PowerPoint application could not be started.");
        }

        if (appPowerPoint == null)
        {
            throw new MTPO.NoMSOfficeException("The PowerPoint application could not be started.");
        }

        MTPO.TerminationTimer.SetProcess("powerpnt");

        MTPOfficeLib.LogToDebugWindow(logMsg, 0);

        // Create a file object for the document and open it using Office Interop 12
        object missingValue = Type.Missing;

        MsoTriState readOnly = MsoTriState.msoTrue;
        MsoTriState untitled = MsoTriState.msoTrue;
        MsoTriState withWindow = MsoTriState.msoFalse;
        MsoTriState frameSlides = MsoTriState.msoFalse;
        PpPrintHandoutOrder handoutOrder = PpPrintHandoutOrder.ppPrintHandoutHorizontalFirst;
        PpPrintOutputType outputType = PpPrintOutputType.ppPrintOutputSlides;
        MsoTriState printHiddenSlides = MsoTriState.msoFalse;
        PrintRange printRange = null;
        PpPrintRangeType rangeType = PpPrintRangeType.ppPrintAll;
        string slideShowName = "";
        // Passed as KeepIRMSettings, after the caller's document-properties flag.
        bool keepIRMSettings = true;

        try
        {
            // The password goes inside the file name, between '::' markers after the path. The
            // presentation opens read-only, untitled and without a window.
            docPowerPoint = appPowerPoint.Presentations.Open(sourceDocPath + @"::" + paramPassword + @"::", readOnly, untitled, withWindow);

            if (docPowerPoint == null)
            {
                throw new MTPO.ProcessException("The document is not valid.");
            }
            // Only format, intent, document properties, structure tags, bitmaps for missing fonts
            // and ISO 19005-1 come from the caller. All slides are exported without frames or
            // hidden slides, and IRM settings are kept.
            docPowerPoint.ExportAsFixedFormat(targetFilePath, paramType, paramIntent, frameSlides,
                handoutOrder, outputType, printHiddenSlides, printRange, rangeType, slideShowName, includeDocProperties, keepIRMSettings, paramDocStructureTags, paramBitmapMissingFonts, paramUseISO19005_1, missingValue);

        }
        catch (Exception ex)
        {
            // Only a matching password message is translated. Every other failure is rethrown,
            // including the invalid-document error above.
            if (isPasswordProtected(ex.Message))
            {
                throw new MTPO.PasswordProtectedException("Document is password protected.");
            }
            throw ex;

        }
        finally
        {
            // Close and release objects
            if (docPowerPoint != null)
            {
                // The presentation is closed before the application quits. FinalReleaseComObject
                // then drops each wrapper's COM reference count to zero.
                docPowerPoint.Close();
                if (System.Runtime.InteropServices.Marshal.IsComObject(docPowerPoint))
                    System.Runtime.InteropServices.Marshal.FinalReleaseComObject(docPowerPoint);
                docPowerPoint = null;
            }
            if (appPowerPoint != null)
            {
                appPowerPoint.Quit();
                if (System.Runtime.InteropServices.Marshal.IsComObject(appPowerPoint))
                    System.Runtime.InteropServices.Marshal.FinalReleaseComObject(appPowerPoint);
                appPowerPoint = null;
            }

            // To make sure the PowerPoint process is killed even under heavy load
            GC.GetTotalMemory(false);
            // Collecting, waiting for finalizers and collecting again lets leftover COM wrappers
            // be finalized, so none of them keeps the PowerPoint process alive.
            GC.Collect();
            GC.WaitForPendingFinalizers();
            GC.Collect();
            GC.GetTotalMemory(true);
        }
        
    }


    private bool isPasswordProtected(string msg)
    {
        // These are matched as substrings of the exception message. A prompt in any language not
        // listed is not recognized.
        List<string> passwordPrompts = new List<string>(new string[]{@"Reenter the &password required to open files",
            @"Geben Sie das &Kennwort zum Öffnen der Datei erneut ein",
            @"Retapez le &mot de passe requis pour ouvrir les fichiers",
            @"Escri&bir de nuevo la contraseña necesaria para abrir los archivos"});

        return passwordPrompts.Any(msg.Contains);
    }
}
