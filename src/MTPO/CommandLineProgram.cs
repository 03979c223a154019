/*
 * Converts one or more documents to PDF, PDF/A or XPS by passing each to a converter picked from
 * its file extension, and reports the result as a numeric exit code. Main first splits the
 * arguments into leading source paths and dash-prefixed options, then folds the options into local
 * settings. It initializes the library and starts Office dialog suppression, then loops over the
 * sources: for each one it builds the target name, may arm a TerminationTimer, and calls the Word,
 * Excel, PowerPoint, Visio, Publisher, Project or OpenOffice converter. getParameter and getNumber
 * pull option values and throw CommandLineException, which Main maps to 100, while other exception
 * types map to codes from 200 to 401. indexFile finds an unused target name when overwriting is
 * off.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using MTPOPublisher;
using Microsoft.Office.Interop.Excel;
using Microsoft.Office.Interop.Word;
using PowerPoint = Microsoft.Office.Interop.PowerPoint;
using Publisher = Microsoft.Office.Interop.Publisher;

namespace MTPO
{
    /// <summary>
    /// The main program for command line.
    /// </summary>
    public class CommandLineProgram
    {
        /// <summary>
        /// Set once when the class is initialized, from the running executable's file version; it
        /// is printed only when Main gets no arguments at all.
        /// </summary>
        static readonly string versionString = "MadeToPrint Office " + System.Diagnostics.Process.GetCurrentProcess().MainModule.FileVersionInfo.FileVersion;

        // test if there is a console window
        static bool hasConsole = true;

        /// <summary>
        /// Gets or sets a value indicating whether [show console output].
        /// </summary>
        static bool showConsoleOutput = true;

        /// <summary>
        /// The main method.
        /// </summary>
        /// <param name="args">The arguments.</param>
        /// <returns>The exitcode.</returns>
        public static int Main(string[] args)
        {
            // Stays 0 unless a failure path sets it; Word results are folded in with Math.Max, so
            // over a batch the largest Word code wins.
            var exitcode = 0;
            // Declared outside the try blocks so the catch-all handler can ask whether the timer
            // killed an Office process and report 203 instead of 401.
            TerminationTimer terminationTimer = null;

            // Outer guard: anything that escapes the inner handlers ends as exit code 401 after
            // logging, including an exception thrown inside a catch block or by
            // StopSuppressingOfficeDialogs in the finally.
            try
            {
                // Every raw argument is logged before any validation, so the debug log shows the
                // exact command line even when parsing fails.
                for (var argIndex = 0; argIndex < args.Length; argIndex++) {
                    var arg = "Arg = " + args[argIndex];
                    MTPOfficeLib.LogToDebugWindow(arg);
                }

                // With no arguments nothing is parsed: the version line, the error and the usage
                // text go to the console, and 100 is returned.
                if (args.Length < 1)
                {
                    if (hasConsole)
                    {
                        Console.WriteLine(versionString);
                        Console.WriteLine("Argument missing!");
                        ShowUsage();
                    }
                    MTPOfficeLib.LogToDebugWindow("Argument missing!");
                    return 100; // No Argument
                }

                // Every return inside this block still runs the finally that calls
                // StopSuppressingOfficeDialogs, including the early returns of 100 for bad options
                // that happen before suppression was started.
                try
                {
                    // Filled from the leading arguments; the conversion loop further down handles
                    // each entry in this order.
                    var sourceList = new List<string>();

                    // start from command line, first word not starting with - sign
                    var i = 0;
                    // Source paths are all leading arguments up to the first one that starts with
                    // '-'. Everything after that point is treated as options. Empty arguments are
                    // skipped.
                    for (; i < args.Length; i++)
                    {
                        var word = args[i];
                        if (word.Length < 1)
                        {
                            continue;
                        }
                        if (word[0] == '-')
                        {
                            break;
                        }
                        sourceList.Add(word);
                    }

                    // For example, the arguments -p out a.doc give no sources, because the first
                    // argument already starts with '-', and the run ends here with 100.
                    if (sourceList.Count == 0)
                    {
                        if (hasConsole)
                        {
                            Console.WriteLine("Path missing!");
                            ShowUsage();
                        }

                        MTPOfficeLib.LogToDebugWindow("Path missing!");

                        return 100; // No Path
                    }

                    // now collect the word fragments
                    var optionList = new List<string>();
                    // Options and their values may come as separate arguments: each argument
                    // starting with '-' begins a new option, and each later argument is appended
                    // to it with no separator. For example, -d, my and file.pdf become the single
                    // option -dmyfile.pdf, so a value with spaces must be passed as one quoted
                    // argument.
                    var actualWord = "";

                    // Continues from where the source loop stopped, so it starts at the first '-'
                    // argument, or does not run when there are no options.
                    for (; i < args.Length; i++)
                    {
                        var word = args[i];
                        if (word.Length < 1)
                        {
                            continue;
                        }
                        if (word[0] == '-')
                        {
                            if (actualWord.Length > 0)
                            {
                                optionList.Add(actualWord);
                            }
                            actualWord = word;
                        }
                        else
                        {
                            actualWord += word;
                        }
                    }
                    // write last word
                    if (actualWord.Length > 0)
                    {
                        optionList.Add(actualWord);
                    }

                    // Placeholders only: both sourceDoc and targetDoc are set again for each file
                    // inside the conversion loop.
                    var sourceDoc = args[0];

                    // default settings 
                    var targetDoc = sourceDoc;

                    // An empty value means the option was not given: an empty targetDocName makes
                    // the name from each source file, and an empty targetDirectory uses each
                    // source file's own folder.
                    var targetDocName = "";
                    var targetDirectory = "";

                    var customKey1 = "";
                    var customKey2 = "";
                    var customKey3 = "";
                    var customKey4 = "";
                    var customKey5 = "";

                    var missingFontsFilePath = string.Empty;
                    var libraryLogPath = string.Empty;
                    // Passed to InitializeLibrary as 0, or as 1 after -h.
                    var customChineseLicense = 0;

                    var usePageRange = false;
                    var optimizeForPrint = false;

                    // Each interop library has its own enum for format and intent, so the defaults
                    // are kept in separate variables; Excel's format is worked out later from
                    // exportFormat.
                    var exportFormat = WdExportFormat.wdExportFormatPDF;
                    var pptExportFormat = PowerPoint.PpFixedFormatType.ppFixedFormatTypePDF;
                    var pubExportFormat = Publisher.PbFixedFormatType.pbFixedFormatTypePDF;
                    // useISO19005_1 is passed on to the Word, PowerPoint, Visio, Publisher and
                    // OpenOffice converters as well. It stays true only for the default PDFA and
                    // is cleared by both -f PDF and -f XPS.
                    var useISO19005_1 = true;

                    var optimizeFor = WdExportOptimizeFor.wdExportOptimizeForOnScreen;
                    var pptExportIntent = PowerPoint.PpFixedFormatIntent.ppFixedFormatIntentScreen;
                    var pubExportIntent = Publisher.PbFixedFormatIntent.pbIntentStandard;

                    var exportRange = WdExportRange.wdExportAllDocument;
                    // With no -s or -e the whole document is exported. When only one end is given
                    // the other keeps its default, so -s3 exports from page 3 to 999999.
                    var exportFrom = 1;
                    var exportTo = 999999;

                    var exportItem = WdExportItem.wdExportDocumentContent;

                    var excelPageLayout = false;

                    var exportProperties = false;
                    var exportDocStructTags = false;

                    var exportCreateBookmarks = WdExportCreateBookmarks.wdExportCreateWordBookmarks;

                    var exportMissingFontsAsBitmaps = false;

                    // When false, indexFile makes an indexed name instead of replacing an existing
                    // target.
                    var overwrite = false;

                    var forcedExtension = "";

                    var showCustomSettingsDialog = false;

                    var processAllFiles = false;

                    var customizedParametersSuppressAlert = false;

                    var useDocumentPaperSize = true;

                    // The default is a single space, used when -P is absent; it goes to the Word,
                    // Excel and PowerPoint converters.
                    var password = " ";

                    // -1 means -T was not given, and the timer is then never started.
                    var terminationTimerSeconds = -1;

                    // Filled from each -C option in order, with duplicates kept; passed to the
                    // Word and Excel converters.
                    var customSettings = new List<string>();

                    // interpret the option list
                    foreach (var optionWord in optionList)
                    {
                        // The way the list is built, every entry starts with '-', so this mainly
                        // rejects a bare '-' that no value argument followed; it gets the
                        // unknown-option error and 100.
                        if (optionWord[0] != '-' || optionWord.Length < 2)
                        {
                            showCmdError(optionWord);
                            return 100; // wrong command line option
                        }

                        // Only the second character picks the option, and the match is
                        // case-sensitive, so -b and -B, -s and -S, -c and -C are different
                        // options; the rest of the word is the value that getParameter or
                        // getNumber reads.
                        var optionLetter = optionWord[1];

                        switch (optionLetter)
                        {
                            // target document name
                            case 'd':
                                // getParameter throws CommandLineException when no value follows
                                // the letter; the handler below turns that into 100.
                                targetDocName = getParameter(optionWord);
                                break;

                            // target path
                            case 'p':
                                targetDirectory = getParameter(optionWord);
                                break;

                            // export format
                            case 'f':
                                // Matched without regard to case, so -f xps and -fXPS both choose
                                // XPS; Excel follows this choice later through exportFormat.
                                var ef = getParameter(optionWord).ToUpperInvariant();
                                if (ef == "XPS")
                                {
                                    exportFormat = WdExportFormat.wdExportFormatXPS;
                                    pptExportFormat = PowerPoint.PpFixedFormatType.ppFixedFormatTypeXPS;
                                    useISO19005_1 = false;
                                }
                                else if (ef == "PDF")
                                {
                                    useISO19005_1 = false;
                                }
                                else if (ef == "PDFA")
                                {
                                    // correct format, end of test
                                }
                                else
                                {
                                    showCmdError(optionWord);
                                    return 100; // wrong command line option
                                }
                                break;

                            // optimize for 
                            case 'o':
                                // PRINT moves Word, PowerPoint and Publisher to their print intent
                                // and sets optimizeForPrint for the OpenOffice converter; SCREEN
                                // keeps the defaults.
                                var op = getParameter(optionWord).ToUpperInvariant();
                                if (op == "PRINT")
                                {
                                    optimizeFor = WdExportOptimizeFor.wdExportOptimizeForPrint;
                                    pptExportIntent = PowerPoint.PpFixedFormatIntent.ppFixedFormatIntentPrint;
                                    pubExportIntent = Publisher.PbFixedFormatIntent.pbIntentPrinting;
                                    optimizeForPrint = true;
                                }
                                else if (op == "SCREEN")
                                {
                                    // correct option is optimize for screen, end of test
                                }
                                else
                                {
                                    showCmdError(optionWord);
                                    return 100; // wrong command line option
                                }
                                break;

                            // page range start
                            case 's':
                                exportFrom = getNumber(optionWord);
                                // Setting either end of the range switches Word to a from/to
                                // export. usePageRange carries the same request to the OpenOffice
                                // converter.
                                exportRange = WdExportRange.wdExportFromTo;
                                usePageRange = true;
                                break;

                            // page range end
                            case 'e':
                                // getNumber throws CommandLineException on a non-numeric value,
                                // which ends the run with exit code 100.
                                exportTo = getNumber(optionWord);
                                exportRange = WdExportRange.wdExportFromTo;
                                usePageRange = true;
                                break;

                            // export markup
                            case 'm':
                                // exportItem goes only to the Word converter.
                                exportItem = WdExportItem.wdExportDocumentWithMarkup;
                                break;

                            // export doc properties
                            case 'c':
                                // Passed to every converter except the OpenOffice one.
                                exportProperties = true;
                                break;

                            // create bookmarks
                            case 'b':
                                // OOO leaves the Word bookmark setting alone; it only sets the
                                // flag that the OpenOffice converter receives as its custom
                                // settings dialog switch.
                                var bm = getParameter(optionWord).ToUpperInvariant();
                                if (bm == "WORD")
                                {
                                    // Word bookmarks are the default
                                }
                                else if (bm == "HEAD")
                                {
                                    exportCreateBookmarks = WdExportCreateBookmarks.wdExportCreateHeadingBookmarks;
                                }
                                else if (bm == "NO")
                                {
                                    exportCreateBookmarks = WdExportCreateBookmarks.wdExportCreateNoBookmarks;
                                }
                                else if(bm == "OOO")
                                {
                                    showCustomSettingsDialog = true;
                                }
                                else
                                {
                                    showCmdError(optionWord);
                                    return 100; // wrong command line option
                                }
                                break;

                            // export tags
                            case 'g':
                                // Passed to the Word, PowerPoint, Visio, Publisher and Project
                                // converters.
                                exportDocStructTags = true;
                                break;

                            // export missing fonts as images
                            case 't':
                                // Passed to the Word, PowerPoint and Publisher converters.
                                exportMissingFontsAsBitmaps = true;
                                break;

                            // overwrite document
                            case 'w':
                                overwrite = true;
                                break;

                            // key 1
                            case '1':
                                // The five key values go unchanged to InitializeLibrary before any
                                // conversion starts.
                                customKey1 = getParameter(optionWord);
                                break;

                            // key 2
                            case '2':
                                customKey2 = getParameter(optionWord);
                                break;

                            // key 3
                            case '3':
                                customKey3 = getParameter(optionWord);
                                break;

                            // key 4
                            case '4':
                                customKey4 = getParameter(optionWord);
                                break;

                            // key 5
                            case '5':
                                customKey5 = getParameter(optionWord);
                                break;

                            // chinese license
                            case 'h':
                                customChineseLicense = 1;
                                break;

                            // process all files with OpenOffice
                            case 'a':
                                // -a sends every file to the OpenOffice converter and also skips
                                // creating a TerminationTimer, so -T has no effect when it is
                                // given.
                                processAllFiles = true;
                                break;

                            // use field print options in Excel
                            case 'B':
                                // -B also changes naming: without it an Excel target gets no
                                // extension and is handled as a sheet folder.
                                excelPageLayout = true;
                                break;

                            case 'y':
                                // A4 and LARGE are matched without regard to case; any other value
                                // is accepted and changes nothing. -S below is handled the same
                                // way.
                                var py = getParameter(optionWord).ToUpperInvariant();
                                if (py == "A4")
                                {
                                    customizedParametersSuppressAlert = true;
                                }
                                else
                                {
                                    if (py == "LARGE")
                                    {
                                        useDocumentPaperSize = false;
                                    }
                                }
                                break;

                            case 'S':
                                // Same handling as -y: A4 sets the alert flag for Excel and LARGE
                                // clears the paper-size flag for OpenOffice.
                                var sp = getParameter(optionWord).ToUpperInvariant();
                                if (sp == "A4")
                                {
                                    customizedParametersSuppressAlert = true;
                                }
                                else
                                {
                                    if (sp == "LARGE")
                                    {
                                        useDocumentPaperSize = false;
                                    }
                                }
                                break;

                            case 'C':
                                // Stored in upper case, so -C ShrinkToFit arrives at the
                                // converters as SHRINKTOFIT.
                                var key = getParameter(optionWord).ToUpperInvariant();

                                customSettings.Add(key);
                                break;

                            case 'M':
                                // Passed only to the Word converter.
                                missingFontsFilePath = getParameter(optionWord);
                                break;

                            case 'T':
                                // A non-numeric value ends the run with 100. Values below 5 are
                                // ignored later by TerminationTimer.Run, and -1 keeps the timer
                                // from being started here.
                                terminationTimerSeconds = getNumber(optionWord);
                                break;

                            case 'L':
                                // Handed to InitializeLibrary together with the keys.
                                libraryLogPath = getParameter(optionWord);
                                break;

                            case 'P':
                                // Replaces the single-space default for the Word, Excel and
                                // PowerPoint converters.
                                password = getParameter(optionWord);
                                break;

                            case 'F':
                                // The value is matched by substring just like a real extension, so
                                // -F docx and -F .docx both choose the Word converter.
                                forcedExtension = getParameter(optionWord);
                                break;

                            // suppress Console output
                            case '0':
                                // Clears the static flag for the rest of the run. Usage and
                                // command-line errors still print when a console exists, because
                                // those paths test only hasConsole.
                                showConsoleOutput = false;
                                break;

                            // Any letter not listed above is rejected with the unknown-option
                            // error and 100.
                            default:
                                showCmdError(optionWord);
                                return 100; // wrong command line option
                        }
                    }

                    // Reached only after every option has been accepted.
                    if (hasConsole && showConsoleOutput)
                    {
                        Console.WriteLine("Starting conversion.");
                        Console.WriteLine("MTP Library version: {0}", MTPOfficeLib.GetMTPOfficeLibraryVersion());
                    }

                    MTPOfficeLib.LogToDebugWindow("Starting conversion");

                    // initialize License
                    MTPOfficeLib.InitializeLibrary(customKey1, customKey2, customKey3, customKey4, customKey5, libraryLogPath, customChineseLicense);

                    // create targetPath
                    if (targetDirectory.Length > 0)
                    {
                        // Created once for the whole batch; Directory.CreateDirectory also creates
                        // any missing parent folders.
                        if (!Directory.Exists(targetDirectory))
                        {
                            Directory.CreateDirectory(targetDirectory);
                        }
                    }

                    // Used both for default target names and for names given with -d that have no
                    // extension.
                    var extension = ".pdf";
                    if (exportFormat == WdExportFormat.wdExportFormatXPS)
                    {
                        extension = ".xps";
                    }

                    // With -p every target goes to that folder; otherwise targetPath is reset for
                    // each file to that source's folder.
                    var targetPath = targetDirectory;
                    // With -d every source gets that same name, so in a batch without -w indexFile
                    // keeps the outputs apart, for example out.pdf and then out0001.pdf.
                    var inputTargetDoc = targetDocName;

                    // suppress all Office Alerts and Message boxes to make sure that the conversion runs through
                    var suppressConverterOfficeDialogsResult = MTPOfficeLib.StartSuppressingOfficeDialogs();
                    // Any nonzero result stops before the first file with exit code 202.
                    if (suppressConverterOfficeDialogsResult != 0)
                    {
                        if (hasConsole && showConsoleOutput)
                        {
                            Console.WriteLine("Library not activated, canceling conversion.");
                        }

                        MTPOfficeLib.LogToDebugWindow("Library not activated");

                        exitcode = 202; // key is not valid
                        return exitcode;
                    }

                    // Files are handled strictly in order, and an exception at any step leaves the
                    // loop, so files after a failing one are not converted while earlier outputs
                    // stay in place.
                    foreach (string filepath in sourceList)
                    {
                        sourceDoc = filepath;

                        var fileinfo = new FileInfo(sourceDoc);
                        try
                        {
                            // Opening for read and closing at once checks that the file exists and
                            // can be read; any failure, such as a missing file, a sharing
                            // violation or denied access, returns 201 before any conversion.
                            var stream = fileinfo.OpenRead();
                            stream.Close();
                        }
                        catch (Exception e)
                        {
                            if (showConsoleOutput)
                            {
                                Console.WriteLine("File Error: " + e.Message);
                            }

                            var errorText = "File Error: " + e.Message;
                            MTPOfficeLib.LogToDebugWindow(errorText);

                            exitcode = 201; // file already open
                            return exitcode;
                        }

                        // A forced extension from -F replaces the real one for type detection only.
                        var sourceExt = forcedExtension.Length == 0 ? fileinfo.Extension : forcedExtension;
                        // The upper-cased extension keeps its leading dot, and the tests below
                        // match by substring: .DOCX contains DOC and .XLSM contains XLS. If an
                        // extension fits more than one set, the converter chain below uses its
                        // first match, with Word first; with no extension none of the sets match
                        // and the file goes to OpenOffice.
                        var oType = sourceExt.ToUpperInvariant();

                        var isWordDoc = oType.IndexOf("DOC") != -1 || oType.IndexOf("DOT") != -1 || oType.IndexOf("RTF") != -1 || oType.IndexOf("TXT") != -1 || oType.IndexOf("XML") != -1 || oType.IndexOf("VCF") != -1;
                        var isExcelDoc = oType.IndexOf("XLS") != -1 || oType.IndexOf("XLT") != -1;
                        var isPowerPointDoc = oType.IndexOf("PPT") != -1 || oType.IndexOf("POT") != -1 || oType.IndexOf("PPS") != -1 || oType.IndexOf("PPA") != -1;
                        var isVisioDoc = oType.IndexOf("VSD") != -1 || oType.IndexOf("VDX") != -1 || oType.IndexOf("VDW") != -1 || oType.IndexOf("VSS") != -1 || oType.IndexOf("VSX") != -1;
                        var isPublisherDoc = oType.IndexOf("PUB") != -1;
                        var isProjectDoc = oType.IndexOf("MPP") != -1 || oType.IndexOf("MPT") != -1 || oType.IndexOf("MPD") != -1 || oType.IndexOf("MPW") != -1 || oType.IndexOf("MPX") != -1;

                        if (!processAllFiles)
                        {
                            // A new timer for each file. Its constructor replaces the shared
                            // static process table and sets the static pid to -1. Init then
                            // records the ids of already running processes of the detected Office
                            // type, so SetProcess(name) can later pick out a process that was not
                            // running before.
                            terminationTimer = new TerminationTimer()
                            {
                                isWord = isWordDoc,
                                isExcel = isExcelDoc,
                                isPowerPoint = isPowerPointDoc,
                                isVisio = isVisioDoc,
                                isPublisher = isPublisherDoc,
                                isProject = isProjectDoc
                            };
                            terminationTimer.Init();
                        }

                        // Null when -a is given, so -T is ignored then. Run's first tick arms the
                        // timer and the second kills the process stored in TerminationTimer.pid,
                        // if pid is above 0 and that process has not exited.
                        if (terminationTimer != null && -1 != terminationTimerSeconds)
                        {
                            terminationTimer.Run(terminationTimerSeconds);
                        }

                        // Excel without -B treats the target as a name with no extension: no .pdf
                        // or .xps is added, indexFile ignores any dot in it, and -w deletes an
                        // existing file or a whole directory of that name.
                        var targetIsSheetFolder = isExcelDoc && !excelPageLayout;

                        // target path is only needed if it is different from the source document
                        if (targetDirectory.Length == 0)
                        {
                            // FileInfo resolves a relative source path against the current
                            // directory, so targetPath is a full path here.
                            targetPath = fileinfo.Directory.FullName;
                        }

                        // target document name should be the source document name
                        if (targetDocName.Length == 0)
                        {
                            // cut the extension from source document
                            var sourceDocWithoutExtension = fileinfo.Name;
                            if (fileinfo.Extension.Length > 0)
                            {
                                // Cuts the file's own extension, also with -F. For example,
                                // report.docx becomes report, and upload.tmp with -F .docx upload.
                                sourceDocWithoutExtension = sourceDocWithoutExtension.Substring(0, sourceDocWithoutExtension.Length - fileinfo.Extension.Length);
                            }
                            // For example, book.xlsx without -B gives the target name book, while
                            // report.docx gives report.pdf with the default format.
                            inputTargetDoc = sourceDocWithoutExtension;
                            if (!targetIsSheetFolder)
                            {
                                inputTargetDoc = inputTargetDoc + extension;
                            }
                        }

                        // Joined with a backslash; a -d value is added to targetPath as it was
                        // given.
                        targetDoc = targetPath + '\\' + inputTargetDoc;

                        // FileInfo.Extension is whatever follows the last dot, so -d report.v2
                        // stays report.v2 with no .pdf added, while -d report becomes report.pdf.
                        var targetInfo = new FileInfo(targetDoc);

                        // if there is no extension we use the default extension pdf
                        if (!targetIsSheetFolder && targetInfo.Extension.Length == 0)
                        {
                            targetDoc = targetDoc + extension;
                        }

                        if (!overwrite)
                        {
                            // Returns targetDoc itself when nothing exists at that path, otherwise
                            // the first free indexed name.
                            targetDoc = indexFile(targetDoc, targetIsSheetFolder); // take care about potentially existing files
                        }
                        else
                        {
                            if (targetIsSheetFolder)
                            {
                                // Removes whatever already exists under the Excel target name, a
                                // single file or a whole directory tree, before the converter
                                // writes there.
                                if (File.Exists(targetDoc))
                                {
                                    File.Delete(targetDoc);
                                }
                                else if (Directory.Exists(targetDoc))
                                {
                                    Directory.Delete(targetDoc, true);
                                }
                            }
                            else if (Directory.Exists(targetDoc))
                            {
                                // For a normal target, a directory with the same name is not
                                // deleted; this exception ends the batch through the catch-all
                                // below, normally with 401.
                                throw new Exception("The target file is a directory.");
                            }
                        }

                        // call converter according to file extension
                        if ((isWordDoc) && (!processAllFiles))
                        {
                            var word = new WordConversion();
                            // Only the Word converter's return value is used as the exit code; the
                            // highest over the batch is kept, so an earlier file's 1 is not lost.
                            // The other converters report failure only by throwing.
                            exitcode = Math.Max(exitcode, word.ConvertDocument(sourceDoc, targetDoc, exportFormat, optimizeFor,
                                exportRange, exportFrom, exportTo, exportItem,
                                exportProperties, exportCreateBookmarks, exportDocStructTags, exportMissingFontsAsBitmaps, useISO19005_1, missingFontsFilePath, password, customSettings));
                        }
                        else if (isExcelDoc && !processAllFiles)
                        {
                            var excel = new ExcelConversion();
                            // XPS is the only -f value that changes Excel's output; PDF and PDFA
                            // both give xlTypePDF.
                            XlFixedFormatType excelExportFormat = XlFixedFormatType.xlTypePDF;
                            if (exportFormat == WdExportFormat.wdExportFormatXPS)
                            {
                                excelExportFormat = XlFixedFormatType.xlTypeXPS;
                            }
                            // The extension is passed as its own argument; a sheet-folder target
                            // name carries none.
                            excel.ConvertDocument(sourceDoc, targetDoc, extension, excelExportFormat,
                                exportProperties, excelPageLayout, customizedParametersSuppressAlert, password, customSettings);
                        }
                        else if (isPowerPointDoc && !processAllFiles)
                        {
                            var pp = new PowerPointConversion();
                            pp.ConvertDocument(sourceDoc, targetDoc, pptExportFormat, pptExportIntent,
                                exportProperties, exportDocStructTags, exportMissingFontsAsBitmaps, useISO19005_1, password);
                        }
                        else if (isVisioDoc && !processAllFiles)
                        {
                            var visio = new VisioConversion();
                            visio.ConvertDocument(sourceDoc, targetDoc,
                                exportProperties, exportDocStructTags, useISO19005_1);
                        }
                        else if (isPublisherDoc && !processAllFiles)
                        {
                            var publisher = new PublisherConversion();
                            publisher.ConvertDocument(sourceDoc, targetDoc, pubExportFormat, pubExportIntent,
                                exportProperties, exportDocStructTags, exportMissingFontsAsBitmaps, useISO19005_1);
                        }
                        else if (isProjectDoc && !processAllFiles)
                        {
                            var msp = new MSProjectConversion();
                            msp.ConvertDocument(sourceDoc, targetDoc, exportProperties, exportDocStructTags);
                        }
                        else
                        {
                            var ooo = new OOConversion();
                            // Of all the options, this converter gets only the PDF/A flag, the
                            // page range, the print intent, the -b OOo flag and the paper-size
                            // flag.
                            ooo.ConvertDocument(sourceDoc, targetDoc, useISO19005_1,
                                usePageRange, exportFrom, exportTo, optimizeForPrint, showCustomSettingsDialog,
                                useDocumentPaperSize);
                        }

                        // Printed once for each file whose converter returned without throwing.
                        if (hasConsole && showConsoleOutput)
                        {
                            Console.WriteLine("One document converted.");
                        }

                        MTPOfficeLib.LogToDebugWindow("One document converted.");
                    }
                }
                catch (CommandLineException e)
                {
                    if (hasConsole)
                    {
                        Console.WriteLine(e.Message);
                        ShowUsage();
                    }
                    MTPOfficeLib.LogToDebugWindow(e.Message);
                    exitcode = 100; // wrong command line option
                }
                catch (NoMSOfficeException e)
                {
                    // Each handler maps one exception type to an exit code. Only the first
                    // matching catch runs, so the specific types have to stay above the catch-all.
                    exitcode = 300;
                    if (showConsoleOutput)
                    {
                        Console.WriteLine("Microsoft Office not found.");
                    }

                    var errorText = "MS Office Not Found Error: " + e.Message;
                    MTPOfficeLib.LogToDebugWindow(errorText);
                }
                catch (NoOpenOfficeException e)
                {
                    exitcode = 350;
                    if (showConsoleOutput)
                    {
                        Console.WriteLine("Open Office not found.");
                    }

                    var errorText = "Open Office Not Found Error: " + e.Message;
                    MTPOfficeLib.LogToDebugWindow(errorText);
                }
                catch (TimeoutException te)
                {
                    // Logged but not printed to the console.
                    exitcode = 203; // 203 is timeout
                    MTPOfficeLib.LogToDebugWindow(te.Message);
                }
                catch (PasswordProtectedException el)
                {
                    exitcode = 205;
                    if (showConsoleOutput)
                    {
                        Console.WriteLine("Error: " + el.Message);
                    }
                    MTPOfficeLib.LogToDebugWindow(el.Message);
                }
                catch (ProcessException e)
                {
                    exitcode = 200;     // processing error
                    if (showConsoleOutput)
                    {
                        Console.WriteLine("Conversion Error: " + e.Message);
                    }

                    var errorText = "ProcessException Error: " + e.Message;
                    MTPOfficeLib.LogToDebugWindow(errorText, 1000);
                }

                // Due to handling from Office Suite, there might be a disposed exception
                catch (Exception e)
                {
                    // If the last timer created killed a process, the failure is reported as 203
                    // whatever the exception type, and nothing is printed or logged here.
                    if (terminationTimer != null && terminationTimer.killed)
                    {
                        exitcode = 203;
                    } 
                    else
                    {
                        exitcode = 401;     // unknown error

                        var errorText = "Unknown Exception Error: " + e.Message;

                        // Compared by the full type name as a string; an exception of this UNO
                        // type also gives 203, with its own log text.
                        if (e.GetType().ToString() == "unoidl.com.sun.star.lang.DisposedException")
                        {
                            exitcode = 203;
                            errorText = "DisposedException Error: " + e.Message;
                        }

                        if (showConsoleOutput)
                        {
                            Console.WriteLine("Conversion Error: " + e.Message);
                        }

                        MTPOfficeLib.LogToDebugWindow(errorText, 1000);
                    }
                }
                finally
                {
                    // Runs after every path through the inner try, including early returns and
                    // exceptions that were handled.
                    MTPOfficeLib.StopSuppressingOfficeDialogs();
                }

                return exitcode;
            }
            catch (Exception e)
            {
                // Last resort for anything thrown outside or out of the inner handlers; only the
                // message is logged.
                MTPOfficeLib.LogToDebugWindow(e.Message);
                return 401;
            }
        }

        /// <summary>
        /// Calls MTPOffice2010.
        /// </summary>
        /// <param name="args">
        /// The arguments.
        /// </param>
        /// <returns>
        /// Exit code of MTP Office 2010.
        /// </returns>
        static int callMTPOffice2010(string[] args)
        {
            try
            {
                // Finds the helper executable in a 2010 subfolder next to the running executable's
                // own file.
                var process = Process.GetCurrentProcess();
                var module = process.MainModule;
                var pathToProgram = module.FileName;

                var fi = new FileInfo(pathToProgram);
                var pathToExecutable = fi.Directory.FullName;
                pathToExecutable += @"\2010\MTPOffice2010.exe";
                
                // create arguments
                var parameters = "";
                // Each argument is put in double quotes, with any quote inside it escaped by a
                // backslash and a space after it; for example, the argument a"b becomes "a\"b"
                // followed by a space.
                for (var i = 0; i < args.Length; i++)
                {
                    parameters += '"' + args[i].Replace("\"", "\\\"") + "\"" + " ";
                }

                MTPOfficeLib.LogToDebugWindow("Arguments for MTPOffice2010: " + parameters);

                // Started without the shell and without a window, so nothing from the helper
                // appears on screen.
                var psi = new ProcessStartInfo(pathToExecutable, parameters)
                {
                    UseShellExecute = false,
                    CreateNoWindow = true,
                    WindowStyle = ProcessWindowStyle.Hidden
                };

                var newProcess = Process.Start(psi);
                if (newProcess == null)
                {
                    MTPOfficeLib.LogToDebugWindow("newProcess is null !");
                    throw new ProcessException("Could not launch MTPOffice2010.exe.");
                }

                // Waits with no time limit until the helper exits.
                newProcess.WaitForExit();
                var exitCode = newProcess.ExitCode;

                // 0 and any code not listed are returned unchanged; 202 and 300 are turned into
                // exceptions.
                switch (exitCode)
                {
                    case 0:
                        break;

                    case 202:
                        throw new ProcessException("Key code error from MTPOffice2010.");

                    case 300:
                        throw new NoMSOfficeException("Could not start MS Project 2010.");
                }

                return exitCode;
            }
            catch (Exception e)
            {
                MTPOfficeLib.LogToDebugWindow(e.Message);
                throw new ProcessException("Could not launch MTPOffice2010.exe.");
            }
        }

        /// <summary>
        /// Shows the unknown option.
        /// </summary>
        /// <param name="option">The option.</param>
        private static void showCmdError(string option)
        {
            // Also used for options whose letter is known but whose value is not, such as -f DOC,
            // so the text says unknown option in both cases.
            var text = "ERROR Unknown option: ";
            text += option;
            if (hasConsole)
            {
                Console.WriteLine(text);
                ShowUsage();
            }

            MTPOfficeLib.LogToDebugWindow(text);
        }

        /// <summary>
        /// Creates a new target file name.
        /// </summary>
        /// <param name="targetDoc">Target document.</param>
        /// <param name="isExcel">if set to <c>true</c> [is excel].</param>
        /// <returns>The corrected file name.</returns>
        public static string indexFile(string targetDoc, bool isExcel)
        {
            // Returns targetDoc unchanged when neither a file nor a directory has that name.
            // Otherwise it puts a four-digit counter before the extension, starting at 0001:
            // out.pdf becomes out0001.pdf, then out0002.pdf. For a sheet-folder target the whole
            // name is kept, so book becomes book0001.
            var testDoc = targetDoc;
            var root = new FileInfo(targetDoc);
            var path = root.Directory.FullName;
            var file = root.Name;
            var ext = "";
            var index = 0;
            // With isExcel true, ext stays empty, so a dot in the name is not treated as an
            // extension and the counter goes at the end.
            if (!isExcel)
                ext = root.Extension;
            if (ext.Length > 0)
                file = file.Substring(0, file.Length - ext.Length);
            while (File.Exists(testDoc) || Directory.Exists(testDoc))
            {
                // Post-increment: the numbers 0001 to 10000 are tried, the last printed with five
                // digits, before OperationCanceledException, which Main's catch-all turns into 401
                // unless the timer killed a process.
                if (index++ > 9999)
                {
                    throw new OperationCanceledException("indexFile aborted: too many files.");
                }

                testDoc = path + '\\' + file + index.ToString("D4") + ext;
            }
            return testDoc;
        }

        /// <summary>
        /// Shows usage.
        /// </summary>
        private static void ShowUsage()
        {
            // Writes only to Console; every caller checks hasConsole first.
            Console.WriteLine("");
            Console.WriteLine("Usage:");
            Console.WriteLine("");
            Console.WriteLine("MTPOffice docpath_1 [...docpath_n] [options]");
            Console.WriteLine("");
            Console.WriteLine("General Options:");
            Console.WriteLine("");
            Console.WriteLine("-d name        Name for exported document, default is old name + .pdf.");
            Console.WriteLine("-p path        Output path, default is the same as the input path.");
            Console.WriteLine("-w             Overwrite output file, default is creating indexed name.");
            Console.WriteLine("");
            Console.WriteLine("-f PDFA | PDF | XPS   Output format, default is PDFA,");
            Console.WriteLine("                      creates PDF/A according to ISO 19005-1.");
            Console.WriteLine("-s number             Start page of page range.");
            Console.WriteLine("-e number             End page of page range,");
            Console.WriteLine("                      default for page range is all pages.");
            Console.WriteLine("-a                    Process all files with OpenOffice.");
            Console.WriteLine("-1 path               License path No. 1, without filename");
            Console.WriteLine("-2 path               License path No. 2, without filename");
            Console.WriteLine("-3 path               License path No. 3, without filename");
            Console.WriteLine("-4 path               License path No. 4, without filename");
            Console.WriteLine("-h                    Use Chinese license");
            Console.WriteLine("");
            Console.WriteLine("Word Options:");
            Console.WriteLine("");
            Console.WriteLine("-o Screen | Print     Optimize for Screen or Print, default is Screen.");
            Console.WriteLine("-b Word | Head | No   Create Word bookmarks, heading bookmarks or no bookmarks,");
            Console.WriteLine("                      default is Word.");
            Console.WriteLine("");
            Console.WriteLine("-m        Export document with markup.");
            Console.WriteLine("-c        Include document properties.");
            Console.WriteLine("-g        Include document structure tags.");
            Console.WriteLine("-t        Create bitmaps for missing fonts, default is substitute missing font.");
            Console.WriteLine("");
            Console.WriteLine("Excel Options:");
            Console.WriteLine("");
            Console.WriteLine("-c        Include document properties.");
            Console.WriteLine("-B        Use Excel page layout.");
            Console.WriteLine("-C key    Custom settings, valid keys are:");
            Console.WriteLine("            ShowHiddenColumns: ");
            Console.WriteLine("            ShrinkToFit: ");
            Console.WriteLine("            PrintQualityAndComments: ");
            Console.WriteLine("");
            Console.WriteLine("PowerPoint Options:");
            Console.WriteLine("");
            Console.WriteLine("-o Screen | Print   Optimize for Screen or Print, default is Screen.");
            Console.WriteLine("-c                  Include document properties.");
            Console.WriteLine("-g                  Include document structure tags.");
            Console.WriteLine("-t                  Create bitmaps for missing fonts, default is substitute.");
            Console.WriteLine("");
            Console.WriteLine("Visio Options:");
            Console.WriteLine("");
            Console.WriteLine("-c                  Include document properties.");
            Console.WriteLine("-g                  Include document structure tags.");
            Console.WriteLine("");
            Console.WriteLine("Publisher Options:");
            Console.WriteLine("");
            Console.WriteLine("-o Screen | Print   Optimize for Screen or Print, default is Screen.");
            Console.WriteLine("-c                  Include document properties.");
            Console.WriteLine("-g                  Include document structure tags.");
            Console.WriteLine("-t                  Create bitmaps for missing fonts, default is substitute.");
            Console.WriteLine("");
            Console.WriteLine("MS Project 2010 Options:");
            Console.WriteLine("");
            Console.WriteLine("-c                  Include document properties.");
            Console.WriteLine("-g                  Include document markup.");
            Console.WriteLine("");
            Console.WriteLine("Open Office Options:");
            Console.WriteLine("");
            Console.WriteLine("-b OOo              Include bookmarks, default is no bookmarks.");
            Console.WriteLine("-o Screen | Print   Optimize for Screen or Print, default is Screen.");
            Console.WriteLine("-y Large            Use paper size 3m x 3m for Spreadsheets,");
            Console.WriteLine("                    default is the paper size of the document.");
            Console.WriteLine("");
            Console.WriteLine("");
            Console.WriteLine("The options must be separated by at least one space character.");
            Console.WriteLine("The space between the option and the value can be omitted.");
            Console.WriteLine("If -d is specified without extension then .pdf or .xps is appended.");
            Console.WriteLine("");
            Console.WriteLine("Return values:");
            Console.WriteLine("If successful, the program returns Zero.");
            Console.WriteLine("If the command line is wrong, a value in the range 100...199 is returned.");
            Console.WriteLine("If a processing error by MTP is detected,");
            Console.WriteLine("                       the value is in the range 200...299.");
            Console.WriteLine("If an error occurs inside the Office application,");
            Console.WriteLine("                       the value is in the range 300...399.");
            Console.WriteLine("");
            Console.WriteLine("Specific Return Values:");
            Console.WriteLine("201       Input file is already open");
            Console.WriteLine("202       Keycode not valid");
            Console.WriteLine("203       Timeout of OpenOffice");
            Console.WriteLine("300       Microsoft Office not found");
            Console.WriteLine("301       Document is password protected"); // Excel
            Console.WriteLine("350       OpenOffice not found");
            Console.WriteLine("");
            Console.WriteLine("Copyright 2009-2010 Vendor One");
            Console.WriteLine("www.vendor-one.example  info@vendor-one.example");
            Console.WriteLine("Copyright 2010-2015 Vendor Two");
            Console.WriteLine("www.vendor-two.example  info@vendor-two.example");
            Console.WriteLine("");
        }

        /// <summary>
        /// Converts the value text to an integer.
        /// </summary>
        /// <param name="option">The option.</param>
        /// <returns>Integer value.</returns>
        private static int getNumber(string option)
        {
            var number = 0;

            // getParameter runs first, so a missing value throws its message before any parse is
            // tried.
            var valueText = getParameter(option);

            // Int32.TryParse with its default style accepts a leading sign and whitespace around
            // the number, so -T60 and -T-1 both parse. A negative value has to be attached,
            // because a separate -1 argument starts the -1 key option. A value such as 1.5 or abc
            // throws CommandLineException, which Main maps to 100.
            if (Int32.TryParse(valueText, out number))
            {
                return number;
            }
            // else
            var text = "Value not numeric in option: ";
            text += option;
            throw new CommandLineException(text);
        }

        /// <summary>
        /// Gets the parameter value text.
        /// </summary>
        /// <param name="option">The option.</param>
        /// <returns>The value text.</returns>
        private static string getParameter(string option)
        {
            // The value is everything after the option letter with leading spaces and tabs
            // removed; trailing whitespace is kept. For example, the quoted argument -p  C:\out
            // gives C:\out.
            var text = "Value missing in option: ";
            text += option;

            // Two characters mean only the dash and the letter are present; this check also makes
            // sure the loop below starts with at least one character.
            if (option.Length < 3)
            {
                throw new CommandLineException(text);
            }

            var valueString = option.Substring(2);

            var j = 0;
            // Stops at the first character that is not a space or tab; if all are blank, j reaches
            // the length and the substring below is empty.
            do
            {
                if (valueString[j] != ' ' && valueString[j] != '\t')
                {
                    break;
                }

                j++;
            } while (j < valueString.Length);

            valueString = valueString.Substring(j);

            // A value made only of blanks counts as missing and throws the same message as no
            // value at all.
            if (valueString.Length < 1)
            {
                throw new CommandLineException(text);
            }
            return valueString;
        }
    }
}
