/*
 * Checks that Optimizer.OptimizePdf turns a PDF's image grayscale and resamples it to a given
 * resolution, both into a new file and in place, and that it throws on a missing input without
 * leaving a temporary file behind. xUnit makes a fresh instance for each test, so each test gets
 * its own directory, created in the constructor and deleted with its contents in Dispose.
 * ColourPdf draws a known colour page with Ghostscript, and Image reads the result back by
 * matching text in the raw file bytes.
 */
using System;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using Ghostscript.NET.Processor;
using PdfOptimizerLib;
using Xunit;

namespace PdfOptimizerLib.Tests
{
    public class OptimizerTests : IDisposable
    {
        /// <summary>
        /// The "N" format gives 32 hex digits with no dashes, so each instance's directory name
        /// differs and tests never see each other's files.
        /// </summary>
        readonly string dir = Path.Combine(Path.GetTempPath(), "pdfopt_" + Guid.NewGuid().ToString("N"));

        public OptimizerTests() => Directory.CreateDirectory(dir);

        public void Dispose() => Directory.Delete(dir, true);

        // A 2x2 inch page holding a 400x400 RGB image (200 dpi) and a red square, drawn by Ghostscript.
        string ColourPdf(string name)
        {
            string pdf = Path.Combine(dir, name);
            new GhostscriptProcessor().StartProcessing(new[] { "-empty", "-dQUIET", "-dSAFER", "-dBATCH",
                "-dNOPAUSE", "-sDEVICE=pdfwrite", "-sOutputFile=" + pdf, "-c",
                "<< /PageSize [144 144] >> setpagedevice /row 1200 string def " +
                "0 1 1199 { row exch dup 7 mul 256 mod put } for gsave 144 144 scale " +
                "400 400 8 [400 0 0 -400 0 400] { row } false 3 colorimage grestore " +
                "1 0 0 setrgbcolor 10 10 50 50 rectfill showpage" }, null);
            return pdf;
        }

        // The image XObject's colour space and width, read from its dictionary (a stream's, never compressed).
        static (string space, int width) Image(string pdf)
        {
            string text = Encoding.ASCII.GetString(File.ReadAllBytes(pdf));
            // Decoding as ASCII turns bytes above 127 into '?', which leaves the ASCII keys being
            // searched intact; each regex takes the first match in the file, so a page with more
            // than one image would report only the first.
            var space = Regex.Match(text, "/ColorSpace */(Device\\w+)");
            var width = Regex.Match(text, "/Width +(\\d+)");
            Assert.True(space.Success && width.Success, "no image in " + pdf);
            return (space.Groups[1].Value, int.Parse(width.Groups[1].Value));
        }

        [Fact]
        public void WritesAGrayscaleCopyDownsampledToTheDpi()
        {
            string input = ColourPdf("colour.pdf"), output = Path.Combine(dir, "gray.pdf");
            // The baseline is 400 pixels across a 2-inch page, which is 200 dpi.
            Assert.Equal(("DeviceRGB", 400), Image(input));

            // At 50 dpi, a 2-inch-wide image needs 2 × 50 = 100 pixels, which is the width
            // expected below.
            Optimizer.OptimizePdf(input, output, 50);

            Assert.Equal(("DeviceGray", 100), Image(output));
            // The input must be unchanged after writing to a separate output.
            Assert.Equal(("DeviceRGB", 400), Image(input));
        }

        [Fact]
        public void InPlaceReplacesTheInputAndLeavesNoTempFile()
        {
            string input = ColourPdf("report.pdf");

            // The two-argument overload writes the result over the input; at 72 dpi, 2 inches
            // become 144 pixels.
            Optimizer.OptimizePdf(input, 72);

            Assert.Equal(("DeviceGray", 144), Image(input));
            // Only the input is left, so any intermediate file has been removed or renamed onto
            // it.
            Assert.Equal(new[] { input }, Directory.GetFiles(dir));
        }

        [Fact]
        public void AMissingInputThrowsAndLeavesNoTempFile()
        {
            string missing = Path.Combine(dir, "missing.pdf");

            Assert.ThrowsAny<Exception>(() => Optimizer.OptimizePdf(missing, Path.Combine(dir, "out.pdf"), 72));
            Assert.ThrowsAny<Exception>(() => Optimizer.OptimizePdf(missing, 72));
            // Both overloads must throw, and the in-place one must not leave a file matching
            // *_temp_* after failing.
            Assert.Empty(Directory.GetFiles(dir, "*_temp_*"));
        }
    }
}
