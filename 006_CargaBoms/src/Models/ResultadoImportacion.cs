namespace CargaBoms.Models;

/// <summary>
/// Resume el resultado final de la importación.
/// </summary>
public class ResultadoImportacion
{
    /// <summary>
    /// Cantidad de registros nuevos agregados.
    /// </summary>
    public int Agregados { get; set; }

    /// <summary>
    /// Cantidad de registros actualizados.
    /// </summary>
    public int Actualizados { get; set; }

    /// <summary>
    /// Cantidad de registros sin cambios.
    /// </summary>
    public int SinCambios { get; set; }

    /// <summary>
    /// Lista de errores encontrados durante la validación o importación.
    /// </summary>
    public List<string> Errores { get; set; } = new();
}
