/*
 * Appends text, with no added newline, to a daily file under BotVucem/Logs in the application's
 * base directory, creating the folder on first use. The file is named VUCEMDLL_log_ plus the local
 * date as yyyy_MM_dd.
 */
using System;
using System.IO;

namespace VucemDLL.Utils
{
    internal class TextLog
    {
        public static void WriteLog(string contenido)
        {
            string baseDir = AppDomain.CurrentDomain.BaseDirectory;
            // Directorio específico dentro del proyecto
            string logsFolder = Path.Combine(baseDir, "BotVucem", "Logs");

            if (!Directory.Exists(logsFolder))
                Directory.CreateDirectory(logsFolder);

            string fileName = "VUCEMDLL_log_" + DateTime.Now.ToString("yyyy_MM_dd") + ".txt";
            string logPath = Path.Combine(logsFolder, fileName);

            File.AppendAllText(logPath, contenido);
        }
    }
}
