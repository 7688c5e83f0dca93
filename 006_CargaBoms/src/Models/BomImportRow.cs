/*
 * Holds one import row as plain settable properties: codes, quantity, validity dates, optional
 * Merma and Desperdicio, and source row number.
 */
namespace CargaBoms.Models;

public class BomImportRow
{
    public string CodigoModelo { get; set; } = "";

    public string CodigoComponente { get; set; } = "";

    public double Cantidad { get; set; }

    public DateTime FechaInicial { get; set; }

    public DateTime FechaFinal { get; set; }

    public double? Merma { get; set; }

    public double? Desperdicio { get; set; }

    public int RowNumber { get; set; }
}
