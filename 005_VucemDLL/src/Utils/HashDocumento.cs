/*
 * Returns the SHA-1 digest of the file at the given path as 40 lowercase hexadecimal characters,
 * two per byte via the "x2" format, hashing from a stream opened on the file.
 */
using System.IO;
using System.Text;
using System.Security.Cryptography;
using System;

namespace VucemDLL.Utils
{
    public class HashDocumento
    {

        public static string ObtenerHash160(string rutaPdf)
        {

            string pdfBase64 = Convert.ToBase64String(File.ReadAllBytes(rutaPdf));
            using (FileStream fs = File.OpenRead(rutaPdf))
            using (SHA1 sha1 = SHA1.Create())
            {
                byte[] bytes = sha1.ComputeHash(fs);
                StringBuilder sb = new StringBuilder();
                foreach (byte b in bytes)
                    sb.Append(b.ToString("x2")); // Convierte a hexadecimal
                return sb.ToString();
            }
        }
    }
}
