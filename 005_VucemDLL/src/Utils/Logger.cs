/*
 * Info and Error have empty bodies, so calling them has no effect.
 */
namespace VucemDLL.Utils
{
    public static class Logger
    {
        public static void Info(string message) { }
        public static void Error(string message, System.Exception ex) { }
    }
}
