/*
 * Tests the BOM import service and the program's entry point against a new database for each test,
 * built from schema.sql and seeded with four MERCIA items, codes A to D. Each test adds any
 * existing BOMS rows through AgregarBoms and writes a pipe-separated text file or an Excel
 * workbook in its own temp folder. It then runs the import and reads BOMS back, ordered by Unico,
 * to check the counts, the stored values, the rewritten file and the log. Dispose deletes both the
 * folder and the database file, so no test sees another's rows.
 */
using CargaBoms.Data;
using CargaBoms.Models;
using CargaBoms.Services;
using ClosedXML.Excel;
using Microsoft.EntityFrameworkCore;
using Xunit;

namespace CargaBoms.Tests;

/// <summary>
/// Each test gets its own database, made from the program's schema.sql: Database=X of the connection string opens
/// X.db in the working directory (stubs/SqlServer).
/// </summary>
public class CargaBomsTests : IDisposable
{
    /// <summary>
    /// xUnit builds a new instance for each test, so each test gets its own temp folder.
    /// </summary>
    private readonly string _carpeta = Directory.CreateTempSubdirectory("cargaboms").FullName;
    /// <summary>
    /// The "N" format gives 32 hex digits without hyphens, which makes a name that is unique per
    /// test. It becomes the .db file name that Dispose deletes.
    /// </summary>
    private readonly string _baseDatos = "cargaboms_" + Guid.NewGuid().ToString("N");
    private readonly string _cadena;

    public CargaBomsTests()
    {
        _cadena = $"Server=servidor;Database={_baseDatos};User Id=usuario;Password=clave;TrustServerCertificate=True;";
        using var context = Contexto();
        // The schema has to run before seeding, or the Mercia rows would have no table. Item C
        // gets a null description, which the search test relies on.
        context.Database.ExecuteSqlRaw(File.ReadAllText("schema.sql"));
        context.Mercia.AddRange(
            new MerciaEntity { Unico = 1, Codigo = "A", Descripi = "Tornillo largo" },
            new MerciaEntity { Unico = 2, Codigo = "B", Descripi = "Tuerca" },
            new MerciaEntity { Unico = 3, Codigo = "C", Descripi = null },
            new MerciaEntity { Unico = 4, Codigo = "D", Descripi = "Arandela" });
        context.SaveChanges();
    }

    public void Dispose()
    {
        Directory.Delete(_carpeta, true);
        // The file name matches Database= in _cadena and is taken relative to the working
        // directory.
        File.Delete(_baseDatos + ".db");
    }

    private MillenniumContext Contexto() => new MillenniumContext(_cadena);

    /// <summary>
    /// These are the dates every file line in the tests uses (01/01/2025 and 12/31/2025), so rows
    /// built by Bom compare equal to imported ones.
    /// </summary>
    private static readonly DateTime Inicio = new DateTime(2025, 1, 1), Fin = new DateTime(2025, 12, 31);

    private void AgregarBoms(params BomsEntity[] filas)
    {
        using var context = Contexto();
        context.Boms.AddRange(filas);
        context.SaveChanges();
    }

    /// <summary>
    /// The period is fixed to Inicio..Fin and FactorMerma is left unset. desperdicio defaults to
    /// null, which matches an empty column in a file line.
    /// </summary>
    private static BomsEntity Bom(int unico, string par, string com, double cantidad, double? desperdicio = null) => new BomsEntity
    {
        Unico = unico, CodPar = par, CodCom = com, Cantidad = cantidad, FactorDesperdicio = desperdicio,
        InicioSqlDateHandle = Inicio, FinSqlDateHandle = Fin
    };

    private List<BomsEntity> Boms()
    {
        using var context = Contexto();
        // A fresh context with AsNoTracking reads what was committed. The order by Unico lets the
        // tests index rows by position.
        return context.Boms.AsNoTracking().OrderBy(x => x.Unico).ToList();
    }

    private string Archivo(params string[] lineas)
    {
        // The path is always the same, so a second call in one test overwrites the first file.
        var ruta = Path.Combine(_carpeta, "boms.txt");
        File.WriteAllLines(ruta, lineas);
        return ruta;
    }

    private async Task<ResultadoImportacion> ImportarTxt(params string[] lineas)
    {
        using var context = Contexto();
        // The context is disposed only after the awaited import finishes.
        return await new BomServices(context).ImportarDesdeTxtAsync(Archivo(lineas));
    }

    [Fact]
    public void Program_ImportaNuevasCambiadasYSinCambios_YEscribeElLog()
    {
        // Row 7 (A,B,1) is matched by the padded first file line, whose Cantidad 5 makes it an
        // update. Row 9 (A,C,2, desperdicio 0.5) equals the third line, so it stays unchanged. A|D
        // is new.
        AgregarBoms(Bom(7, "A", "B", 1), Bom(9, "A", "C", 2, 0.5));
        var archivo = Archivo(
            "| A | B | 01/01/2025 | 12/31/2025 | 5 | 0.5 | 1 |",
            "",
            "A|C|01/01/2025|12/31/2025|2||0.5",
            "A|D|01/01/2025|12/31/2025|3|0|0.25");
        var log = Path.Combine(_carpeta, "log.txt");

        // The entry point runs the async Main to its end.
        typeof(BomServices).Assembly.EntryPoint!.Invoke(null, new object[] { new[] { archivo, _cadena, log } });

        // The program rewrites the input: cells are trimmed, the outer pipes and the blank line
        // are dropped, and empty columns keep their place.
        Assert.Equal(
            new[] { "A|B|01/01/2025|12/31/2025|5|0.5|1", "A|C|01/01/2025|12/31/2025|2||0.5", "A|D|01/01/2025|12/31/2025|3|0|0.25" },
            File.ReadAllLines(archivo));
        var lineasLog = File.ReadAllLines(log);
        // TrimStart removes a UTF-8 byte order mark that may lead the log's first line.
        Assert.StartsWith("Fecha: ", lineasLog[0].TrimStart('\uFEFF'));
        Assert.Equal(new[] { "Archivo: " + archivo, "", "Agregados: 1", "Actualizados: 1", "Sin cambios: 1", "Errores: 0", "",
            "===== SE MOSTRARAN LOS PRIMEROS 10,000 ERRORES =====" }, lineasLog.Skip(1));

        var boms = Boms();
        // The added row gets Unico 10, one above the highest existing value, 9.
        Assert.Equal(new[] { 7, 9, 10 }, boms.Select(x => x.Unico));
        Assert.Equal((5.0, 0.5, 1.0), (boms[0].Cantidad, boms[0].FactorMerma, boms[0].FactorDesperdicio));
        Assert.Equal((2.0, (double?)null, 0.5), (boms[1].Cantidad, boms[1].FactorMerma, boms[1].FactorDesperdicio));
        var nueva = boms[2];
        Assert.Equal(("A", "D", 3.0, 0.0, 0.25, Inicio, Fin),
            (nueva.CodPar, nueva.CodCom, nueva.Cantidad, nueva.FactorMerma, nueva.FactorDesperdicio,
             nueva.InicioSqlDateHandle, nueva.FinSqlDateHandle));
    }

    [Fact]
    public void Program_ConservaElUltimoFactorVacio_AlLimpiarYAlVolverAImportar()
    {
        // Both lines leave desperdicio empty. The second has spaces and outer pipes, so its last
        // cell is "  " before trimming. The rewrite keeps the trailing pipe, so each line keeps
        // seven columns.
        var archivo = Archivo("A|B|01/01/2025|12/31/2025|6|0.1|", "| A | C | 01/01/2025 | 12/31/2025 | 6 | 0.1 |  |");
        var log = Path.Combine(_carpeta, "log.txt");
        var args = new object[] { new[] { archivo, _cadena, log } };

        typeof(BomServices).Assembly.EntryPoint!.Invoke(null, args);
        Assert.Equal(new[] { "A|B|01/01/2025|12/31/2025|6|0.1|", "A|C|01/01/2025|12/31/2025|6|0.1|" }, File.ReadAllLines(archivo));
        Assert.Contains("Agregados: 2", File.ReadAllLines(log));
        Assert.All(Boms(), b => Assert.Null(b.FactorDesperdicio));

        // The same file is imported again. Its empty desperdicio compares equal to the stored
        // null, so both rows count as unchanged.
        typeof(BomServices).Assembly.EntryPoint!.Invoke(null, args);
        Assert.Contains("Sin cambios: 2", File.ReadAllLines(log));
    }

    /// <summary>
    /// Each bad line comes after a valid A|C line, so its error is reported as Fila 2. No rows are
    /// saved at all, not even the valid one. Dates must be MM/dd/yyyy: "31/12/2025" fails on month
    /// 31, and "2025-01-01" fails outright.
    /// </summary>
    [Theory]
    [InlineData("A|B|01/01/2025|12/31/2025|1|0", "La línea no tiene las 7 columnas requeridas.")]
    [InlineData("|B|01/01/2025|12/31/2025|1||", "CodigoModelo es obligatorio.")]
    [InlineData("A||01/01/2025|12/31/2025|1||", "Codigo del Componente es obligatorio.")]
    [InlineData("A|B|01/01/2025|12/31/2025| ||", "Cantidad es obligatoria.")]
    [InlineData("A|B||12/31/2025|1||", "Fecha Inicial es obligatoria.")]
    [InlineData("A|B|01/01/2025||1||", "Fecha Final es obligatoria.")]
    [InlineData("A|A|01/01/2025|12/31/2025|1||", "Modelo y Componente no pueden ser iguales.")]
    [InlineData("A|B|01/01/2025|12/31/2025|uno||", "Cantidad no es válida.")]
    [InlineData("A|B|2025-01-01|12/31/2025|1||", "Fecha Inicial no es válida.")]
    [InlineData("A|B|01/01/2025|31/12/2025|1||", "Fecha Final no es válida.")]
    [InlineData("A|B|12/31/2025|01/01/2025|1||", "Fecha Inicial no puede ser mayor que Fecha Final.")]
    [InlineData("A|B|01/01/2025|12/31/2025|1|x|", "Cant. Merma no es válida.")]
    [InlineData("A|B|01/01/2025|12/31/2025|1||x", "Cant. Desperdicio no es válida.")]
    public async Task FilaInvalida_DaSuMensajeUnaVez_YNoGuardaNada(string linea, string mensaje)
    {
        var resultado = await ImportarTxt("A|C|01/01/2025|12/31/2025|1||", linea);

        // Exactly one message is expected, so a line reports only the first check it fails.
        Assert.Equal(new[] { "Fila 2: " + mensaje }, resultado.Errores);
        Assert.Equal((0, 0, 0), (resultado.Agregados, resultado.Actualizados, resultado.SinCambios));
        Assert.Empty(Boms());
    }

    [Fact]
    public async Task CodigoQueNoEstaEnMercia_EsError_YNoGuardaNada()
    {
        // Row 1 fails on the model and row 2 on the component. Row 3 is valid yet not saved,
        // because any error stops the whole file from being stored.
        var resultado = await ImportarTxt(
            "X|B|01/01/2025|12/31/2025|1||",
            "A|Y|01/01/2025|12/31/2025|1||",
            "A|B|01/01/2025|12/31/2025|1||");

        Assert.Equal(new[]
        {
            "Fila 1: El modelo 'X' no existe en MERCIA.",
            "Fila 2: El componente 'Y' no existe en MERCIA."
        }, resultado.Errores);
        Assert.Equal(0, resultado.Agregados);
        Assert.Empty(Boms());
    }

    [Fact]
    public async Task ImportarDesdeExcel_SaltaElEncabezado_EImporta()
    {
        // Existing row 3 (A,B) becomes an update with Cantidad 4. A,D and B,D are added as Unico 4
        // and 5. The header row is skipped.
        AgregarBoms(Bom(3, "A", "B", 1));
        var ruta = Path.Combine(_carpeta, "boms.xlsx");
        using (var libro = new XLWorkbook())
        {
            var hoja = libro.AddWorksheet("BOMS");
            string[][] filas =
            {
                new[] { "Modelo", "Componente", "Fecha Inicial", "Fecha Final", "Cantidad", "Merma", "Desperdicio" },
                new[] { "A", "B", "01/01/2025", "12/31/2025", "4", "", "" },
                new[] { "A", "D", "'01/01/2025", "12/31/2025", "2.5", "0.1", "" },
                new[] { "B", "D", "", "", "3", "", "" }
            };
            for (int f = 0; f < filas.Length; f++)
                for (int c = 0; c < filas[f].Length; c++)
                    hoja.Cell(f + 1, c + 1).SetValue(filas[f][c]);
            // The last row's dates are real date cells.
            hoja.Cell(4, 3).SetValue(Inicio);
            hoja.Cell(4, 4).SetValue(Fin);
            libro.SaveAs(ruta);
        }

        ResultadoImportacion resultado;
        using (var context = Contexto())
            resultado = await new BomServices(context).ImportarDesdeExcelAsync(ruta);

        Assert.Empty(resultado.Errores);
        // The counts are 2 added (A,D and B,D), 1 updated (A,B) and none unchanged.
        Assert.Equal((2, 1, 0), (resultado.Agregados, resultado.Actualizados, resultado.SinCambios));
        var boms = Boms();
        Assert.Equal(new[] { 3, 4, 5 }, boms.Select(x => x.Unico));
        Assert.Equal(4.0, boms[0].Cantidad);
        Assert.Equal(("D", 2.5, 0.1, Inicio), (boms[1].CodCom, boms[1].Cantidad, boms[1].FactorMerma, boms[1].InicioSqlDateHandle));
        Assert.Equal(("B", 3.0, Inicio, Fin), (boms[2].CodPar, boms[2].Cantidad, boms[2].InicioSqlDateHandle, boms[2].FinSqlDateHandle));
    }

    [Fact]
    public async Task Consultas_DeBomsYMercia()
    {
        AgregarBoms(Bom(1, "A", "B", 1), Bom(2, "A", "C", 2), Bom(3, "B", "C", 3));
        using var context = Contexto();
        var boms = new BomServices(context);
        var mercia = new MerciaServices(context);

        // The order of the components is not asserted, so it is sorted before comparing. An
        // unknown parent gives an empty list rather than null.
        Assert.Equal(new[] { "B", "C" }, (await boms.GetByCodParAsync("A")).Select(x => x.CodCom).OrderBy(x => x));
        Assert.Empty(await boms.GetByCodParAsync("Z"));
        Assert.Equal("Tuerca", (await mercia.GetByCodigoAsync("B"))?.Descripi);
        Assert.Null(await mercia.GetByCodigoAsync("Z"));
        // "Tornillo" matches only "Tornillo largo". An empty search returns A, B and D, leaving
        // out C with its null description.
        Assert.Equal(new[] { "A" }, (await mercia.BuscarPorDescripcionAsync("Tornillo")).Select(x => x.Codigo));
        Assert.Equal(new[] { "A", "B", "D" }, (await mercia.BuscarPorDescripcionAsync("")).Select(x => x.Codigo).OrderBy(x => x));
    }
}
