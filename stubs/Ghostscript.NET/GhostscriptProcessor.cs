// Stand-in for Ghostscript.NET's GhostscriptProcessor (the Ghostscript.NET package is not served here):
// only the call PdfOptimizerLib makes, handed on to Debian's Ghostscript library (libgs.so, from
// libgs-dev) through its C API. Ghostscript writes its messages to the process's own stdout/stderr.
using System;
using System.Runtime.InteropServices;

namespace Ghostscript.NET.Processor
{
    public class GhostscriptProcessor
    {
        const int ArgEncodingUtf8 = 1, ErrorQuit = -101;
        // libgs runs one instance at a time unless built thread-safe.
        static readonly object Gate = new object();

        [DllImport("gs")] static extern int gsapi_new_instance(out IntPtr instance, IntPtr callerHandle);
        [DllImport("gs")] static extern int gsapi_set_arg_encoding(IntPtr instance, int encoding);
        // Mono marshals LPStr as UTF-8, matching the encoding set above.
        [DllImport("gs")] static extern int gsapi_init_with_args(IntPtr instance, int argc,
            [MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.LPStr)] string[] argv);
        [DllImport("gs")] static extern int gsapi_exit(IntPtr instance);
        [DllImport("gs")] static extern void gsapi_delete_instance(IntPtr instance);

        /// <summary>
        /// Runs Ghostscript with the switches as its command line, the first one standing in argv[0]'s
        /// place. stdIO is not used: no callbacks are installed. A Ghostscript error code throws.
        /// </summary>
        public void StartProcessing(string[] switches, object stdIO)
        {
            int code;
            lock (Gate)
            {
                code = gsapi_new_instance(out IntPtr instance, IntPtr.Zero);
                if (code < 0)
                    throw new ExternalException("gsapi_new_instance failed: " + code, code);
                try
                {
                    code = gsapi_set_arg_encoding(instance, ArgEncodingUtf8);
                    if (code == 0)
                        code = gsapi_init_with_args(instance, switches.Length, switches);
                    int exit = gsapi_exit(instance);
                    if (code == 0 || code == ErrorQuit)
                        code = exit;
                }
                finally
                {
                    gsapi_delete_instance(instance);
                }
            }
            if (code < 0 && code != ErrorQuit)
                throw new ExternalException("Ghostscript failed with code " + code, code);
        }
    }
}
