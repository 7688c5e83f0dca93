/*
 * Console entry point that runs one VUCEM operation chosen by the first argument and writes its
 * text result to a file. Arguments are positional: args[0] names the operation, args[1] is the
 * output file path, args[2] is the input handed to the operation, args[3] is an optional
 * base64-encoded PEM key, and args[4] is an extra input used by Digitalizacion. The key is decoded
 * and stored in Llave before any operation runs, so operations that read Llave.FormatoPEM depend
 * on at least four arguments being passed. Progress and errors go to the daily log through
 * TextLog.
 */
using System;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading.Tasks;
using VucemDLL.Services;
using VucemDLL.Utils;

namespace VucemDLL
{
    class Program
    {
        static async Task Main(string[] args)
        {
            TextLog.WriteLog("Se abrio VucemDll");

            // A value in args[3] that is not valid base64 makes Convert.FromBase64String throw
            // here, before any operation is dispatched.
            if (args.Length >= 4)
            {
                byte[] bytesPEM = Convert.FromBase64String(args[3]);
                Utils.Llave.FormatoPEM = Encoding.UTF8.GetString(bytesPEM);
                TextLog.WriteLog("PEM obtenido \n");
            }

            Llamadas llamadas = new Llamadas();
            EnviarPetciones petciones = new EnviarPetciones();

            string resultado = "";

            // With no arguments, only the opening log line is written. An unknown operation name
            // matches no case and writes no output file.
            if (args.Length > 0)
            {
                switch (args[0])
                {
                    case "Cove":
                        try
                        {
                            resultado = llamadas.EnviarCove(args[2]);
                            // File.WriteAllText creates or overwrites the output file, so any
                            // previous result at args[1] is replaced.
                            File.WriteAllText(args[1], resultado);
                            TextLog.WriteLog("resultado de vucem registrado en: " + args[1] + "\n");

                        }
                        catch (Exception ex)
                        {
                            TextLog.WriteLog(ex.ToString() + "\n");
                            // The bare throw rethrows with the original stack trace, so the
                            // process still ends with the failure after it has been logged.
                            throw;
                        }

                        break;
                    case "ConsultaCove":
                        try
                        {
                            resultado = llamadas.EnviarCoveConsulta(args[2]);
                            File.WriteAllText(args[1], resultado);
                            TextLog.WriteLog("resultado de vucem registrado en: " + args[1] + "\n");

                        }
                        catch (Exception ex)
                        {
                            TextLog.WriteLog(ex.ToString() + "\n");
                            throw;
                        }
                        break;
                    // This case needs five arguments for args[4], which also means args[3] was
                    // present and the key was set. It has no try block, so its failures are not
                    // written to the log.
                    case "Digitalizacion":

                        resultado = llamadas.EnviarDigitalizacion(args[2], args[4]);
                        File.WriteAllText(args[1], resultado);
                        TextLog.WriteLog("resultado de vucem registrado en: " + args[1] + "\n");
                        break;
                    case "ConsultaDigitalizacion":


                        resultado = llamadas.ConsultarDigitalizacion(args[2]);
                        File.WriteAllText(args[1], resultado);
                        TextLog.WriteLog("resultado de vucem registrado en: " + args[1] + "\n");
                        break;
                    case "MV":
                        try
                        {
                            resultado = llamadas.EnviarMV(args[2]);
                            File.WriteAllText(args[1], resultado);
                            TextLog.WriteLog("resultado de vucem registrado en: " + args[1] + "\n");
                        }
                        catch (Exception ex)
                        {

                            TextLog.WriteLog(ex.ToString() + "\n");
                            throw;
                        }
                        break;
                    case "ConsultaMV":
                        try
                        {

                            resultado = llamadas.EnviarMVConsulta(args[2]);
                            File.WriteAllText(args[1], resultado);
                            TextLog.WriteLog("resultado de vucem registrado en: " + args[1] + "\n");
                        }
                        catch (Exception ex)
                        {
                            TextLog.WriteLog(ex.ToString() + "\n");
                            throw;
                        }
                        break;
                    case "EnviarYConsultarMV":
                        try
                        {
                            resultado = llamadas.EnviarYConsultarMV(args[2]);
                            File.WriteAllText(args[1], resultado);
                            TextLog.WriteLog("resultado de vucem registrado en: " + args[1] + "\n");
                        }
                        catch (Exception ex)
                        {
                            TextLog.WriteLog(ex.ToString() + "\n");
                            throw;
                        }
                        break;
                    case "FirmarMV":
                        try
                        {
                            resultado = llamadas.FirmarXML(args[2]);
                            File.WriteAllText(args[1], resultado);
                            TextLog.WriteLog("resultado de vucem registrado en: " + args[1] + "\n");
                        }
                        catch (Exception ex)
                        {
                            TextLog.WriteLog(ex.ToString() + "\n");
                            // If FirmarXML threw, resultado is still the empty string and an empty
                            // file is written. If the first write failed after signing, resultado
                            // holds the signed text and this line writes it again.
                            File.WriteAllText(args[1], resultado);
                            TextLog.WriteLog("resultado de vucem registrado en: " + args[1] + "\n");
                            throw;
                        }
                        break;

                    case "PruebaClima":


                        // The weather test sends the file named by args[2] to a fixed public
                        // temperature-conversion service and writes no log line.
                        resultado = petciones.EnviarPeticionCelFan(args[2], "https://www.w3schools.com/xml/tempconvert.asmx");
                        File.WriteAllText(args[1], resultado);
                        break;

                    case "PruebaDescargaPDF":

                        string rfc = "XAXX010101000";
                        string token = "<TOKEN>";

                        // This case reads only args[1]. The query input comes from fixed values
                        // and from a file path inside ConsultarPedimentos.
                        resultado = petciones.ConsultarPedimentos(rfc, token);
                        File.WriteAllText(args[1], resultado);
                        break;

                }
            }
        }
    }
}
