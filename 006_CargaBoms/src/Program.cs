using CargaBoms.Data;
using CargaBoms.Services;
using System.Text;


class Program
{
    static async Task Main(string[] args)
    {
        Console.WriteLine("Importando BOMS");

        string rutaArchivo;
        string connectionString;
        string rutaLog;

        // Arguments go in the order file, connection string, log path. All three are needed,
        // otherwise the built-in defaults are used.
        if (args.Length >= 3)
        {
            rutaArchivo = args[0];
            connectionString = args[1];
            rutaLog = args[2];
        }
        else
        {
            rutaArchivo = "C:\\Users\\usuario\\Documents\\ImportarBoms\\BOMS_202606101608.txt";
            connectionString = "Server=servidor.example;Database=BaseDatos;User Id=usuario;Password=<password>;TrustServerCertificate=True;";
            rutaLog = "C:\\Users\\usuario\\Documents\\ImportarBoms\\BOMS_202606101608_Resultado.txt";
        }

        LimpiarDelimitadorBoms(rutaArchivo);
        await ImportarAsync(rutaArchivo, rutaLog);

        async Task ImportarAsync(string ruta, string rutaLog)
        {
            var log = new StringBuilder();

            try
            {
                // The context is disposed when ImportarAsync returns or throws.
                using var context = await GetContext(connectionString);
                var service =
                    new BomServices(context);

                var resultado =
                    await service.ImportarDesdeTxtAsync(ruta);

                Console.WriteLine($"Agregados: {resultado.Agregados}");
                Console.WriteLine($"Actualizados: {resultado.Actualizados}");
                Console.WriteLine($"Sin cambios: {resultado.SinCambios}");

                // Log informativo
                log.AppendLine($"Fecha: {DateTime.Now:yyyy-MM-dd HH:mm:ss}");
                log.AppendLine($"Archivo: {ruta}");
                log.AppendLine("");
                log.AppendLine($"Agregados: {resultado.Agregados}");
                log.AppendLine($"Actualizados: {resultado.Actualizados}");
                log.AppendLine($"Sin cambios: {resultado.SinCambios}");
                log.AppendLine($"Errores: {resultado.Errores.Count}");
                log.AppendLine("");
                log.AppendLine("===== SE MOSTRARAN LOS PRIMEROS 10,000 ERRORES =====");

                // Only the first 10,000 errors are written, while the "Errores" line above reports
                // the full count, so the two can differ.
                foreach (var error in resultado.Errores.Take(10000))
                {
                    log.AppendLine(error);
                }

                // Overwrites any existing log at rutaLog.
                File.WriteAllText(
                    rutaLog,
                    log.ToString(),
                    Encoding.UTF8
                );
            }
            catch (Exception ex)
            {
                Console.WriteLine(
                    ex.ToString()
                );
                // Waits for Enter so the error stays visible before the rethrow ends the process.
                Console.ReadLine();
                throw;
            }
        }
    }
    /// <summary>
    /// Rewrites the file in place. Blank lines are dropped, the border of a line that begins with
    /// '|' (that '|' and the last one) is removed, and each field is trimmed. For example,
    /// "| A | B ||" becomes "A|B|", and "A||B|" keeps all its fields.
    /// </summary>
    static void LimpiarDelimitadorBoms(string ruta)
    {
        // Leer líneas del archivo
        var lineas = File.ReadAllLines(ruta);

        // Limpiar cada línea
        var resultado = lineas
            // Eliminar líneas vacías
            .Where(l => !string.IsNullOrWhiteSpace(l))

            // Separar campos
            .Select(linea =>
            {
                // Separar usando |
                var campos = System.Text.RegularExpressions.Regex
                    .Replace(linea, @"^\|(.*)\|\s*$", "$1")   // elimina el borde: | al inicio y al final
                    .Split('|')
                    // Quitar espacios
                    .Select(c => c.Trim())
                    .ToArray();

                // Volver a unir usando |
                return string.Join("|", campos);
            })

            .ToArray();

        // Guardar archivo limpio
        File.WriteAllLines(
            ruta,
            resultado
        );

        Console.WriteLine(
            "Archivo actualizado correctamente."
        );
    }

    /// <summary>
    /// Construction is synchronous, so the returned task is already completed.
    /// </summary>
    internal static Task<MillenniumContext> GetContext(string connectionString)
    => Task.FromResult(new MillenniumContext(connectionString));
}
