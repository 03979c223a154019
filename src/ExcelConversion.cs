using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using MTPOPublisher;

using Microsoft.Office.Interop.Excel;

public class ExcelConversion
{
    public void ConvertDocument(string sourceDocPath, string targetFilePath, string extension,
        XlFixedFormatType paramType,
        bool includeDocProperties,
        bool paramUsePageLayout,
        bool paramSuppressAlertA4,
        string paramPassword,
        List<string> paramCustom)
    {
        // Check if source doc is valid
        if (!System.IO.File.Exists(sourceDocPath))
        {
            throw new MTPO.ProcessException("The specified source document does not exist.");
        }
        Microsoft.Office.Interop.Excel.ApplicationClass appExcel = null;
        Microsoft.Office.Interop.Excel.Workbook workbook = null;
        string logMsg = "";

        // Try to start new instance of Excel
        try
        {
            appExcel = new Microsoft.Office.Interop.Excel.ApplicationClass();
            logMsg = "Starting new instance of Excel.";
        }
        catch (Exception)
        {
            throw new MTPO.NoMSOfficeException("The Excel application could not be started.");
        }

        if (appExcel == null)
        {
            throw new MTPO.NoMSOfficeException("The Excel application could not be started.");
        }

        // Registered so the termination timer can kill a hung "excel" process.
        MTPO.TerminationTimer.SetProcess("excel");

        MTPOfficeLib.LogToDebugWindow(logMsg, 0);

        object missingValue = Type.Missing;

        // Comments are printed only with print quality; otherwise the smallest output is made.
        XlFixedFormatQuality quality = XlFixedFormatQuality.xlQualityMinimum;
        if (paramCustom.Contains(@"PRINTQUALITYANDCOMMENTS"))
        {
            quality = XlFixedFormatQuality.xlQualityStandard;
        }

        try
        {
            // Open the workbook read-only
            workbook = appExcel.Workbooks.Open(sourceDocPath, missingValue, true, missingValue, paramPassword);

            if (workbook == null)
            {
                throw new MTPO.ProcessException("The document is not valid.");
            }

            List<Worksheet> visibleSheets = new List<Worksheet>();
            foreach (Worksheet sheet in workbook.Worksheets)
            {
                if (paramCustom.Contains(@"SHOWHIDDENCOLUMNS"))
                {
                    sheet.Columns.Hidden = false;
                }
                if (paramCustom.Contains(@"SHRINKTOFIT"))
                {
                    // Zoom must be off for the fit to pages to apply.
                    sheet.PageSetup.Zoom = false;
                    sheet.PageSetup.FitToPagesWide = 1;
                    sheet.PageSetup.FitToPagesTall = 1;
                }
                if (quality == XlFixedFormatQuality.xlQualityStandard)
                {
                    sheet.PageSetup.PrintComments = XlPrintLocation.xlPrintSheetEnd;
                }
                if (paramSuppressAlertA4)
                {
                    // Excel may warn about the printer's paper sizes while the paper is changed.
                    appExcel.DisplayAlerts = false;
                    sheet.PageSetup.PaperSize = XlPaperSize.xlPaperA4;
                    appExcel.DisplayAlerts = true;
                }
                if (sheet.Visible == XlSheetVisibility.xlSheetVisible)
                {
                    visibleSheets.Add(sheet);
                }
            }

            if (paramUsePageLayout)
            {
                // The workbook's own page layout: all sheets in one file, print areas kept.
                workbook.ExportAsFixedFormat(paramType, targetFilePath, quality, includeDocProperties, false);
            }
            else
            {
                // The target is a folder with one file per visible sheet, named after the sheet.
                Directory.CreateDirectory(targetFilePath);
                foreach (Worksheet sheet in visibleSheets)
                {
                    string sheetTarget = targetFilePath + '\\' + sheet.Name + extension;
                    MTPOfficeLib.LogToDebugWindow("Exporting sheet " + sheetTarget, 0);
                    sheet.ExportAsFixedFormat(paramType, sheetTarget, quality, includeDocProperties, true);
                }
            }
        }
        catch (Exception ex)
        {
            // Excel reports a wrong or missing password only through its message text.
            if (isPasswordProtected(ex.Message))
            {
                throw new MTPO.PasswordProtectedException("Document is password protected.");
            }
            throw ex;
        }
        finally
        {
            // Close and release objects
            if (workbook != null)
            {
                workbook.Close(false);
                if (System.Runtime.InteropServices.Marshal.IsComObject(workbook))
                    System.Runtime.InteropServices.Marshal.FinalReleaseComObject(workbook);
                workbook = null;
            }
            if (appExcel != null)
            {
                appExcel.Quit();
                if (System.Runtime.InteropServices.Marshal.IsComObject(appExcel))
                    System.Runtime.InteropServices.Marshal.FinalReleaseComObject(appExcel);
                appExcel = null;
            }

            // To make sure the Excel process is killed even under heavy load
            GC.GetTotalMemory(false);
            GC.Collect();
            GC.WaitForPendingFinalizers();
            GC.Collect();
            GC.GetTotalMemory(true);
        }
    }

    /// <summary>
    /// Matches Excel's wrong-password message in English, German, French and Spanish.
    /// </summary>
    private bool isPasswordProtected(string msg)
    {
        List<string> passwordTexts = new List<string>(new string[]{@"The password you supplied is not correct.",
            @"Das angegebene Kennwort ist nicht korrekt.",
            @"Le mot de passe que vous avez fourni est incorrect.",
            @"La contraseña proporcionada no es correcta."});

        return passwordTexts.Any(msg.Contains);
    }
}
