/*
 * Rewrites a PDF through Ghostscript's pdfwrite device, converting it to grayscale and
 * downsampling color, gray and mono images to one DPI value. One overload writes to a separate
 * output path. The other writes to a uniquely named temporary file beside the input and then swaps
 * that file over the original.
 */
using Ghostscript.NET.Processor;
using System;
using System.Collections.Generic;
using System.IO;

namespace PdfOptimizerLib
{
    public static class Optimizer
    {
        /// <summary>
        /// Optimizes a PDF file to grayscale with a specified maximum DPI.
        /// </summary>
        /// <param name="inputFilePath">Path to the source PDF file.</param>
        /// <param name="outputFilePath">Path to where the optimized PDF will be saved.</param>
        /// <param name="targetDpi">Maximum image resolution (e.g., 150).</param>
        public static void OptimizePdf(string inputFilePath, string outputFilePath, int targetDpi)
        {
            var processor = new GhostscriptProcessor();
            var switches = new List<string>
            {
                "-empty",
                "-dQUIET",
                "-dSAFER",
                "-dBATCH",
                "-dNOPAUSE",
                "-sDEVICE=pdfwrite",
                $"-sOutputFile={outputFilePath}",

                // Grayscale Conversion
                "-sColorConversionStrategy=Gray",
                "-dProcessColorModel=/DeviceGray",

                // Image Downsampling
                "-dDownsampleColorImages=true",
                $"-dColorImageResolution={targetDpi}",
                "-dDownsampleGrayImages=true",
                $"-dGrayImageResolution={targetDpi}",
                "-dDownsampleMonoImages=true",
                $"-dMonoImageResolution={targetDpi}",

                "-f",
                inputFilePath
            };

            processor.StartProcessing(switches.ToArray(), null);
        }

        public static void OptimizePdf(string inputFilePath, int targetDpi)
        {
            string dir = Path.GetDirectoryName(inputFilePath);
            string filename = Path.GetFileNameWithoutExtension(inputFilePath);
            // The "N" format gives 32 hex digits without hyphens, and keeping the file in the
            // input's directory keeps it on the same volume for File.Replace.
            string tempFile = Path.Combine(dir, filename + "_temp_" + Guid.NewGuid().ToString("N") + ".pdf");

            try
            {
                OptimizePdf(inputFilePath, tempFile, targetDpi);
                // A null backup path means the original is overwritten with no backup copy.
                File.Replace(tempFile, inputFilePath, null);
            }
            finally
            {
                // Runs whether processing or the replace failed, so no temporary file is left
                // behind; after a successful replace the temporary file no longer exists.
                if (File.Exists(tempFile))
                {
                    File.Delete(tempFile);
                }
            }
        }
    }
}
