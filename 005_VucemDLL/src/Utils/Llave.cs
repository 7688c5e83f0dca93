/*
 * Static holder for the PEM key text, set by Program from its fourth argument.
 */
namespace VucemDLL.Utils
{
    public static class Llave
    {
        public static string FormatoPEM { get; set; }
    }
}
