namespace CargaBoms.Models;

/// <summary>
/// Representa una fila leída desde Excel.
/// </summary>
public class BomExcelRow
{
    /// <summary>
    /// Código del modelo leído desde el Excel.
    /// </summary>
    public string CodigoModelo { get; set; } = "";

    /// <summary>
    /// Código del componente leído desde el Excel.
    /// </summary>
    public string CodigoComponente { get; set; } = "";

    /// <summary>
    /// Cantidad leída desde el Excel.
    /// </summary>
    public double Cantidad { get; set; }

    /// <summary>
    /// Fecha inicial de vigencia.
    /// </summary>
    public DateTime FechaInicial { get; set; }

    /// <summary>
    /// Fecha final de vigencia.
    /// </summary>
    public DateTime FechaFinal { get; set; }

    /// <summary>
    /// Porcentaje de merma.
    /// </summary>
    public double? Merma { get; set; }

    /// <summary>
    /// Porcentaje de desperdicio.
    /// </summary>
    public double? Desperdicio { get; set; }

    /// <summary>
    /// Número de fila dentro del Excel.
    /// Se usa para reportar errores con exactitud.
    /// </summary>
    public int RowNumber { get; set; }

    /// <summary>
    /// Llave única para identificar un registro por modelo + componente + vigencia.
    /// </summary>
    public string Key
    {
        // A code that contains a pipe can make two different rows produce the same key.
        get
        {
            // Dates keep only the day, so two rows that differ only by time share a key. Example:
            // model A, part B, 2024-01-01 to 2024-12-31 gives "A|B|20240101|20241231".
            return $"{CodigoModelo}|{CodigoComponente}|{FechaInicial:yyyyMMdd}|{FechaFinal:yyyyMMdd}";
        }
    }
}
