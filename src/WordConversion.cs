/*
 * Converts a Word document to PDF or XPS by driving a new Word instance through COM, and can
 * optionally report which fonts were substituted. ConvertDocument opens the document with the
 * caller's password, validates any non-default page range, asks Word's font-substitution dialog
 * whether a font is unavailable, and exports. It returns 1 when fonts were substituted and 0
 * otherwise. When substitution occurs and a report path is given, parseOpenXML does three things:
 * it rebuilds the document's flat Open XML into a temporary package with
 * createPackageFromWordOpenXML, gathers run fonts with getFontsFromDoc, and writes each font with
 * its substitute. Cleanup always closes the document unsaved, quits Word and forces garbage
 * collection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.IO;
using System.IO.Packaging;

using System.Xml;
using System.Xml.XPath;

using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using MTPOPublisher;

using Microsoft.Office.Interop.Word;

using Microsoft.Office.Core;

// Alias for Open XML package part namespace.

using opc = System.IO.Packaging;
using DocumentFormat.OpenXml;

using Font = DocumentFormat.OpenXml.Wordprocessing.Font;



public class WordConversion
{

    

    public int ConvertDocument(string sourceDocPath, string targetFilePath, 
        WdExportFormat targetFormat,
        WdExportOptimizeFor paramExportOptimizeFor, 
        WdExportRange paramExportRange,
        int paramStartPage,
        int paramEndPage,
        WdExportItem paramExportItem,
        bool paramIncludeDocProps,
        WdExportCreateBookmarks paramCreateBookmarks,
        bool paramDocStructureTags,
        bool paramBitmapMissingFonts,
        bool paramUseISO19005_1,
        string paramMissingFontsFilePath,
        string paramPassword,
        List<string> paramCustom)
    {
        // Check if source doc is valid
 
        int result = 0;

        if (!System.IO.File.Exists(sourceDocPath))
        {
            throw new MTPO.ProcessException("The specified source document does not exist.");
            
        }
        Microsoft.Office.Interop.Word.ApplicationClass appWord = null;
        Microsoft.Office.Interop.Word.Document wordDoc = null;
        string logMsg = "";

        // Try to start new instance of Word
        try
        {
            appWord = new Microsoft.Office.Interop.Word.ApplicationClass();
            logMsg = "Starting new instance of Word.";
        }

        catch (Exception)
        {
            throw new MTPO.NoMSOfficeException("The Word application could not be started.");

        }

        if (appWord == null)
        {
            throw new MTPO.NoMSOfficeException("The Word application could not be started.");
        }

        MTPO.TerminationTimer.SetProcess("winword");
        MTPOfficeLib.LogToDebugWindow(logMsg, 0);

        // Macro security for documents opened through automation follows the level set in Word's
        // own security settings.
        appWord.AutomationSecurity = Microsoft.Office.Core.MsoAutomationSecurity.msoAutomationSecurityByUI;
        // Additional declares 

        object missingValue = Type.Missing;
        // Documents.Open takes its arguments by ref as objects, which is why these boxed locals
        // exist.
        object sourceDoc = sourceDocPath;
        object readOnly = false;

        object password = paramPassword;
        object confirmConversion = false;
        object visible = false;

        // The PRINTQUALITYANDCOMMENTS custom flag overrides the caller's choices with print
        // optimisation and export with markup.
        if (paramCustom.Contains(@"PRINTQUALITYANDCOMMENTS"))
        {
            paramExportOptimizeFor = WdExportOptimizeFor.wdExportOptimizeForPrint;
            paramExportItem = WdExportItem.wdExportDocumentWithMarkup;
        }

        try
        {
            // An over-long password is only logged; it is still passed to Open unchanged.
            if (paramPassword.Length > 15) 
            {
                MTPOfficeLib.LogToDebugWindow("Warning: Password too long (max. 15 characters)", 1000);
            }

            // Open document in Word
            wordDoc = appWord.Documents.Open(ref sourceDoc, ref confirmConversion, ref readOnly,
                ref missingValue, ref password, ref missingValue, ref missingValue, ref missingValue, ref missingValue,
                ref missingValue, ref missingValue, ref visible, ref missingValue, ref missingValue, ref missingValue, ref missingValue);
            
            // The call to Documents.Open() may succeed even when the document cannot be opened, with
            // the returned Word.Document instance being invalid. We need to check if the
            // Word.Document instance is valid.
            if (wordDoc == null)
            {
                throw new MTPO.ProcessException("The document is not valid.");
            }

            // These checks run only when the range differs from 1 to 999999. Example: StartPage 5
            // on a 3-page document with wdExportFromTo throws the first error. StartPage 0 or
            // EndPage 0 fails the second check.
            if (paramStartPage != 1 || paramEndPage != 999999)
            {
                object useHeadersAndFooters = true;
                int pageCount = wordDoc.ComputeStatistics(WdStatistic.wdStatisticPages, ref useHeadersAndFooters);
                if (paramExportRange == WdExportRange.wdExportFromTo && paramStartPage > pageCount)
                {
                   throw new MTPO.ProcessException("Parameter StartPage exceeds page range.");
                }
                if (paramStartPage < 1 || paramEndPage < 1)
                {
                    throw new MTPO.ProcessException("Page range parameters invalid.");
                }
            }

            // A result of 1 equals EMainError.SuccessFontSubstitution. The report is attempted
            // only when a path is given and Word returns its flat Open XML. If the report fails,
            // the failure is logged and the export still runs.
            if (isFontSubstitutionUsed(appWord, wordDoc))
            {
                result = 1;
                if ((!string.IsNullOrEmpty(paramMissingFontsFilePath)) && (wordDoc.WordOpenXML != null))
                {
                    parseOpenXML(wordDoc, paramMissingFontsFilePath);
                }
            }

            // Save document into PDF or XPS format
            wordDoc.ExportAsFixedFormat(targetFilePath, targetFormat, false, paramExportOptimizeFor, paramExportRange, paramStartPage, paramEndPage, paramExportItem, paramIncludeDocProps, true, paramCreateBookmarks, paramDocStructureTags, paramBitmapMissingFonts, paramUseISO19005_1, ref missingValue);

        }
        catch (Exception ex)
        {
            // Only a matching password message is translated. Every other failure is rethrown as
            // is.
            if (isPasswordProtected(ex.Message)) 
            {
                throw new MTPO.PasswordProtectedException("Document is password protected.");
            }
            throw ex;

        }
        finally
        {

            // Close and release objects
            if (wordDoc != null)
            {
                // The document is closed without saving, so the opened source is never written
                // back.
                object saveChanges = false;
                wordDoc.Close(ref saveChanges, ref missingValue, ref missingValue);
                if (System.Runtime.InteropServices.Marshal.IsComObject(wordDoc))
                    System.Runtime.InteropServices.Marshal.FinalReleaseComObject(wordDoc);
                wordDoc = null;
            }
            if (appWord != null)
            {
                // Word is quit and its wrapper's COM reference count is dropped to zero, after the
                // document has been released.
                appWord.Quit(ref missingValue, ref missingValue, ref missingValue);
                if (System.Runtime.InteropServices.Marshal.IsComObject(appWord))
                    System.Runtime.InteropServices.Marshal.FinalReleaseComObject(appWord);
                appWord = null;
            }

            // To make sure the Word process is killed even under heavy load
            GC.GetTotalMemory(false);
            // Collecting, waiting for finalizers and collecting again lets leftover COM wrappers
            // be finalized, so none of them keeps Word running.
            GC.Collect();
            GC.WaitForPendingFinalizers();
            GC.Collect();
            GC.GetTotalMemory(true);
        }
        return result;
    }


    private bool isPasswordProtected(string msg)
    {
        // These are matched as substrings of the exception message. A message in any language not
        // listed is rethrown unchanged.
        List<string> passwordMessages = new List<string>(new string[]{@"The password is incorrect.",
            @"Falsches Kennwort.",
            @"Mot de passe incorrect.",
            @"La contraseña es incorrecta."});

        return passwordMessages.Any(msg.Contains);
    }


    private bool isFontSubstitutionUsed(Microsoft.Office.Interop.Word.ApplicationClass wordApplication, Microsoft.Office.Interop.Word.Document wordDocument)
    {

		// The document is activated first, so that the font-substitution dialog reports on this
		// document.
		wordDocument.Activate();
	 	Microsoft.Office.Interop.Word.Dialog fontSubstitutionDialog = wordApplication.Dialogs[Microsoft.Office.Interop.Word.WdWordDialog.wdDialogToolsFontSubstitution];
	 	Type dialogType = typeof(Microsoft.Office.Interop.Word.Dialog);
	
	  	// UnavailableFont is not a member of the Dialog interface, so it is read by late binding.
	  	// A non-empty name means Word had to substitute at least one font.
	  	string fontName = (string)dialogType.InvokeMember("UnavailableFont", BindingFlags.GetProperty | BindingFlags.Instance | BindingFlags.Public, null, fontSubstitutionDialog, null);

		return (fontName.Length > 0);
    }

    /// <summary>
    /// Rebuilds the flat package XML from Document.WordOpenXML as a real OPC package on disk, so
    /// the Open XML SDK can open it.
    /// </summary>
    private void createPackageFromWordOpenXML(string wordOpenXML, string filePath)
    {

        string pkgNamespace = "http://schemas.microsoft.com/office/2006/xmlPackage";

        // FileMode.Create overwrites the empty temp file that the caller created.
        Package wordPackage = Package.Open(filePath, FileMode.Create);
        try
        {
            XPathDocument doc = new XPathDocument(new StringReader(wordOpenXML));
            XPathNavigator nav = doc.CreateNavigator();
            // The namespace for pkg:part.
            XmlNamespaceManager manager = new XmlNamespaceManager(nav.NameTable);
            manager.AddNamespace("pkg", pkgNamespace);
            // Select each package part.
            XPathNodeIterator partIter = nav.Select("//pkg:part", manager);

            while (partIter.MoveNext())
            {
                // Get the part URI.
                Uri partUri = new Uri(partIter.Current.GetAttribute("name", pkgNamespace), UriKind.Relative);
                // Create the document part, using the URI and the content type.
                PackagePart part = wordPackage.CreatePart(partUri, partIter.Current.GetAttribute("contentType", pkgNamespace));

                // The xmlData wrapper is stripped by exact text replacement, leaving the part's
                // own XML, which is then written as UTF-8.
                string cut = partIter.Current.InnerXml.Replace("<pkg:xmlData xmlns:pkg=\"http://schemas.microsoft.com/office/2006/xmlPackage\">", "").Replace("</pkg:xmlData>", "");
                byte[] bytes = System.Text.Encoding.UTF8.GetBytes(cut);
                part.GetStream().Write(bytes, 0, bytes.Length);
            }

            // Add code to flush the package.
            wordPackage.Flush();

        }
        finally
        {
            // Closing in finally releases the file even if parsing fails, so parseOpenXML can
            // reopen it or delete it.
            wordPackage.Close();
        }
    }

    /// <summary>
    /// Collects the ASCII font name from every rFonts element in headers, footers and the body.
    /// Distinct applies within one part only, so a font used in two parts appears twice. A run
    /// without an ASCII font adds an empty string.
    /// </summary>
    private List<string> getFontsFromDoc(WordprocessingDocument doc)
    {
        List<string> fonts = new List<string>();
        IEnumerable<RunFonts> runfonts;

        foreach (HeaderPart hp in doc.MainDocumentPart.HeaderParts)
        {
            runfonts = hp.Header.Descendants<RunFonts>();
            if (runfonts != null)
            {
                var temp = runfonts.Select(c => (c.Ascii != null && c.Ascii.HasValue) ? c.Ascii.InnerText : string.Empty).Distinct().ToList();
                fonts.AddRange(temp);
            }
        }

        foreach (FooterPart fp in doc.MainDocumentPart.FooterParts)
        {
            runfonts = fp.Footer.Descendants<RunFonts>();
            if (runfonts != null)
            {
                var temp = runfonts.Select(c => (c.Ascii != null && c.Ascii.HasValue) ? c.Ascii.InnerText : string.Empty).Distinct().ToList();
                fonts.AddRange(temp);
            }
        }

        {
            runfonts = doc.MainDocumentPart.Document.Descendants<RunFonts>();
            if (runfonts == null)
            {
                return fonts;
            }
            var temp = runfonts.Select(c => (c.Ascii != null && c.Ascii.HasValue) ? c.Ascii.InnerText : string.Empty).Distinct().ToList();
            fonts.AddRange(temp);
            return fonts;
        }

    }

    /// <summary>
    /// For each collected name with a font-table entry that has a non-empty altName, writes a line
    /// of the form name, tab, substitute. Any error is logged as a warning, and the temp file is
    /// deleted in every case.
    /// </summary>
    private void parseOpenXML(Microsoft.Office.Interop.Word.Document wordDocument, string paramMissingFontsFilePath)
    {
        string filePath = Path.GetTempFileName();

        try
        {
            createPackageFromWordOpenXML(wordDocument.WordOpenXML, filePath);
            using (WordprocessingDocument doc = WordprocessingDocument.Open(filePath, false))
            {
                List<Font> fontlist = doc.MainDocumentPart.FontTablePart.Fonts.Elements<Font>().ToList();
                if (fontlist == null)
                {
                    return;
                }

                List<string> missingFonts = getFontsFromDoc(doc);
                if ((missingFonts.Count != 0) && (fontlist != null) && (!string.IsNullOrEmpty(paramMissingFontsFilePath)))
                {
                    using (StreamWriter outfile = new StreamWriter(paramMissingFontsFilePath))
                    {
                        missingFonts.ForEach(name =>
                        {
                            // SingleOrDefault throws if two table entries match, which ends the
                            // report through the catch below. A name collected from several parts
                            // is written once for each occurrence.
                            Font font = fontlist.Where(fn => fn.Name.Value == name && fn.AltName != null && (string)fn.AltName.Val != string.Empty).SingleOrDefault();
                            if (font != null)
                            {
                                outfile.WriteLine(font.Name.Value + "\t" + (string)font.AltName.Val);
                                MTPOfficeLib.LogToDebugWindow("Missing document font: " + font.Name.Value + " --> Substituted font: " + (string)font.AltName.Val, 0);
                            }
                        });
                    }

                }

            }
        }
        catch (Exception e)
        {
            MTPOfficeLib.LogToDebugWindow("Warning (OpenXML failed): " + e.Message, 1000);
        }
        finally
        {
            System.IO.File.Delete(filePath);
        }
    }
}
