/*
 * Tests CommandLineProgram from its arguments to its exit code. Missing, unknown or non-numeric
 * arguments end with 100 and print usage or an error. A conversion while the library is not
 * activated ends with 202, both in process and as a separate mono process. indexFile picks the
 * first free numbered name beside an existing target.
 */
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace MTPO.Tests
{
    public class CommandLineTests
    {
        /// <summary>
        /// Swaps Console.Out for a StringWriter around CommandLineProgram.Main. The finally puts
        /// the previous writer back even when Main throws, so later tests still write to the real
        /// console, and it hands out whatever was written up to then.
        /// </summary>
        static int Main(out string output, params string[] args)
        {
            var console = Console.Out;
            var writer = new StringWriter();
            Console.SetOut(writer);
            try
            {
                return CommandLineProgram.Main(args);
            }
            finally
            {
                Console.SetOut(console);
                output = writer.ToString();
            }
        }

        [Fact]
        public void MissingArgumentOrPathEndsWith100()
        {
            Assert.Equal(100, Main(out var output));
            Assert.Contains("Argument missing!", output);
            Assert.Contains("Usage:", output);

            // A lone option is not taken as the source path, so the path is still missing.
            Assert.Equal(100, Main(out output, "-w"));
            Assert.Contains("Path missing!", output);
        }

        [Theory]
        [InlineData("-z")]
        [InlineData("-f", "DOC")]
        [InlineData("-o", "Fast")]
        [InlineData("-b", "Foo")]
        public void UnknownOptionEndsWith100(params string[] option)
        {
            // The source comes first, so only the option can be wrong. The expected message joins
            // the option's parts without a space, so -f DOC is reported as -fDOC.
            var args = new string[option.Length + 1];
            args[0] = "a.docx";
            option.CopyTo(args, 1);
            Assert.Equal(100, Main(out var output, args));
            Assert.Contains("ERROR Unknown option: " + string.Join("", option), output);
            Assert.Contains("Usage:", output);
        }

        [Fact]
        public void MissingOrNonNumericValueEndsWith100()
        {
            Assert.Equal(100, Main(out var output, "a.docx", "-s", "abc"));
            Assert.Contains("Value not numeric in option: -sabc", output);
            // -d as the last argument has no value at all, which also ends with 100.
            Assert.Equal(100, Main(out output, "a.docx", "-d"));
        }

        [Fact]
        public void ConversionStopsWhileLibraryIsNotActivated()
        {
            var folder = Support.NewFolder();
            var doc = Path.Combine(folder, "a.docx");
            File.WriteAllText(doc, "text");
            var log = Path.Combine(folder, "lib.log");

            // -L names a log file, and the activation failure is written there as well as to the
            // console.
            Assert.Equal(202, Main(out var output, doc, "-p", Path.Combine(folder, "out"), "-L", log));
            Assert.Contains("Starting conversion.", output);
            Assert.Contains("MTP Library version: ", output);
            Assert.Contains("Library not activated, canceling conversion.", output);
            Assert.Contains("Library not activated", File.ReadAllText(log));

            // -0 silences the console for the rest of the process, so the program runs on its own.
            var program = new ProcessStartInfo("mono", "MTPOffice.exe \"" + doc + "\" -p out -0")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory
            };
            // Standard output is read to the end before WaitForExit, so the child can't block on a
            // full pipe.
            using (var process = Process.Start(program))
            {
                var silent = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                Assert.Equal(202, process.ExitCode);
                Assert.DoesNotContain("Starting conversion.", silent);
                Assert.DoesNotContain("Library not activated", silent);
            }
        }

        [Fact]
        public void IndexFileCountsFilesAndFolders()
        {
            var folder = Support.NewFolder();
            var target = folder + '\\' + "out.pdf";
            File.WriteAllText(target, "");

            // With out.pdf present, the counter starts at 0001 and goes before the extension. A
            // folder with the candidate name counts as taken too, so a folder named out0002.pdf
            // gives out0003.pdf.
            Assert.Equal(folder + '\\' + "out0001.pdf", CommandLineProgram.indexFile(target, false));
            File.WriteAllText(folder + '\\' + "out0001.pdf", "");
            Assert.Equal(folder + '\\' + "out0002.pdf", CommandLineProgram.indexFile(target, false));
            Directory.CreateDirectory(folder + '\\' + "out0002.pdf");
            Assert.Equal(folder + '\\' + "out0003.pdf", CommandLineProgram.indexFile(target, false));

            // An Excel target is a base name: the number goes at the very end.
            Directory.CreateDirectory(folder + '\\' + "book.v2");
            Assert.Equal(folder + '\\' + "book.v20001", CommandLineProgram.indexFile(folder + '\\' + "book.v2", true));
        }
    }
}
