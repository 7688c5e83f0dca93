/*
 * Adds one line to a file named after today's date, creating the BotVucem/Logs folder on each
 * call, and echoes the same line to the console when asked.
 */
using System;
using System.IO;

namespace Bot_Vucem_472.Utils
{
    /// <summary>
    /// Daily text log under the executable's folder; each line carries its date and time.
    /// </summary>
    public class TextLog
    {
        private static readonly object _lock = new object();

        public void WriteLog(string texto, bool consola)
        {
            string linea = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " " + texto;
            string logsFolder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "BotVucem", "Logs");
            // The lock is static, so every TextLog instance in the process shares it and no two
            // appends to the file overlap.
            lock (_lock)
            {
                Directory.CreateDirectory(logsFolder);
                File.AppendAllText(Path.Combine(logsFolder, "BotVucem472_log_" + DateTime.Now.ToString("yyyy_MM_dd") + ".txt"), linea + Environment.NewLine);
            }
            if (consola)
                Console.WriteLine(linea);
        }
    }
}
