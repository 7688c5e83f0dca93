/*
 * Chooses the OptimizePdf overload by argument count and takes the last argument as the dpi.
 * int.Parse throws on a dpi that is not a number, so that error ends the process instead of
 * returning code 2.
 */
using System;
using PdfOptimizerLib;

namespace PdfOptimizer
{
    // PdfOptimizer.exe <input.pdf> [<output.pdf>] <dpi>: a grayscale copy at <output.pdf>, or in place.
    static class Program
    {
        static int Main(string[] args)
        {
            if (args.Length == 2)
                Optimizer.OptimizePdf(args[0], int.Parse(args[1]));
            else if (args.Length == 3)
                Optimizer.OptimizePdf(args[0], args[1], int.Parse(args[2]));
            else
            {
                Console.Error.WriteLine("usage: PdfOptimizer.exe <input.pdf> [<output.pdf>] <dpi>");
                // Exit code 2 means the argument count was wrong; 0 means OptimizePdf returned.
                return 2;
            }
            return 0;
        }
    }
}
