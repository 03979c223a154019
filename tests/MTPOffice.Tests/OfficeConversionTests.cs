/*
 * Runs each converter end to end and checks what it writes: the page count and PDF/A for
 * PowerPoint, the XPS package structure, text that survives conversion, and ProcessException for a
 * missing source. The Visio test also starts a fake visio process to see that TerminationTimer
 * records its id. The Publisher test listens on Trace during the print-intent run to read the PDF
 * options passed on.
 */
using System;
using System.Diagnostics;
using System.IO;
using Microsoft.Office.Interop.PowerPoint;
using Microsoft.Office.Interop.Publisher;
using Xunit;

namespace MTPO.Tests
{
    /// <summary>
    /// PowerPoint, Visio, Publisher and Project, each called with Main's arguments.
    /// </summary>
    public class OfficeConversionTests
    {
        [Fact]
        public void PowerPointConvertsToPdfAOrXps()
        {
            var folder = Support.NewFolder();
            var pdf = Path.Combine(folder, "deck.pdf");
            var xps = Path.Combine(folder, "deck.xps");

            // The PDF run passes true as the last argument and is then checked for PDF/A; the XPS
            // run passes false.
            new PowerPointConversion().ConvertDocument(Support.Data("deck.pptx"), pdf, PpFixedFormatType.ppFixedFormatTypePDF,
                PpFixedFormatIntent.ppFixedFormatIntentScreen, false, false, false, true, " ");
            new PowerPointConversion().ConvertDocument(Support.Data("deck.pptx"), xps, PpFixedFormatType.ppFixedFormatTypeXPS,
                PpFixedFormatIntent.ppFixedFormatIntentScreen, false, false, false, false, " ");

            Assert.Equal(2, Support.Pages(pdf));
            Assert.True(Support.IsPdfA(pdf));
            using (var package = System.IO.Packaging.Package.Open(xps, FileMode.Open, FileAccess.Read))
            {
                // An XPS package holds one fixed-representation relationship at its root, pointing
                // to its fixed document sequence. Assert.Single fails on none as well as on more
                // than one.
                Assert.Single(package.GetRelationshipsByType("http://schemas.microsoft.com/xps/2005/06/fixedrepresentation"));
            }
        }

        [Fact]
        public void VisioConvertsToPdfAndWatchesItsProcess()
        {
            var folder = Support.NewFolder();
            var drawing = Path.Combine(folder, "plan.vsd");
            File.WriteAllText(drawing, "Visio drawing");
            // Init runs before the fake visio starts, and after the conversion
            // TerminationTimer.pid must hold that process's id.
            var timer = new TerminationTimer { isVisio = true };
            timer.Init();
            var visio = TerminationTimerTests.StartFake("visio");
            try
            {
                new VisioConversion().ConvertDocument(drawing, Path.Combine(folder, "plan.pdf"), false, false, false);

                Assert.Contains("Visio drawing", Support.Text(Path.Combine(folder, "plan.pdf")));
                Assert.Equal(visio.Id, TerminationTimer.pid);
                // Main keeps its timer for the whole conversion; a collected one would clear the
                // process table in its finalizer.
                GC.KeepAlive(timer);
            }
            finally
            {
                // Killed in finally, so a failed assertion leaves no fake process running.
                visio.Kill();
            }
        }

        [Fact]
        public void PublisherConvertsWithFormatAndIntent()
        {
            var folder = Support.NewFolder();
            var publication = Path.Combine(folder, "flyer.pub");
            File.WriteAllText(publication, "Publisher flyer");
            var trace = new StringWriter();
            var listener = new TextWriterTraceListener(trace);

            new PublisherConversion().ConvertDocument(publication, Path.Combine(folder, "flyer.pdf"), PbFixedFormatType.pbFixedFormatTypePDF,
                PbFixedFormatIntent.pbIntentStandard, false, false, false, true);
            // The listener is added only for the second run, so the trace searched below holds the
            // print run's options alone.
            Trace.Listeners.Add(listener);
            try
            {
                // -f PDF -o Print
                new PublisherConversion().ConvertDocument(publication, Path.Combine(folder, "print.pdf"), PbFixedFormatType.pbFixedFormatTypePDF,
                    PbFixedFormatIntent.pbIntentPrinting, false, false, false, false);
            }
            finally
            {
                Trace.Listeners.Remove(listener);
            }

            Assert.True(Support.IsPdfA(Path.Combine(folder, "flyer.pdf")));
            // The standard-intent run and the print run also differ in the last argument, and only
            // the first is expected to be PDF/A.
            Assert.False(Support.IsPdfA(Path.Combine(folder, "print.pdf")));
            Assert.Contains("Publisher flyer", Support.Text(Path.Combine(folder, "print.pdf")));
            // print intent: images are kept at full resolution
            Assert.Contains("\\\"ReduceImageResolution\\\":{\\\"type\\\":\\\"boolean\\\",\\\"value\\\":\\\"false\\\"}", trace.ToString());
            // A missing publication raises ProcessException, as the Project test below also
            // expects for a missing schedule.
            Assert.Throws<ProcessException>(() => new PublisherConversion().ConvertDocument(Path.Combine(folder, "missing.pub"),
                Path.Combine(folder, "a.pdf"), PbFixedFormatType.pbFixedFormatTypePDF, PbFixedFormatIntent.pbIntentStandard, false, false, false, true));
        }

        [Fact]
        public void ProjectConvertsToPdf()
        {
            var folder = Support.NewFolder();
            var project = Path.Combine(folder, "schedule.mpx");
            File.WriteAllText(project, "Project schedule");

            // The schedule is a plain text file named .mpx; the test needs only that its text
            // reaches the PDF.
            new MSProjectConversion().ConvertDocument(project, Path.Combine(folder, "schedule.pdf"), false, false);

            Assert.Contains("Project schedule", Support.Text(Path.Combine(folder, "schedule.pdf")));
            Assert.Throws<ProcessException>(() => new MSProjectConversion().ConvertDocument(Path.Combine(folder, "missing.mpx"),
                Path.Combine(folder, "a.pdf"), false, false));
        }
    }
}
