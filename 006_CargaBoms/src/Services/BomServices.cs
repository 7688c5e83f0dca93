/*
 * Imports bill-of-materials rows from an Excel workbook or a pipe-separated text file into the
 * Boms table, and offers read-only queries over that table. Each reader turns its rows into seven
 * trimmed text fields and hands them to ValidarYAgregarFila. That method records per-row messages
 * in a shared ResultadoImportacion and collects parsed rows into a list. The four-argument
 * ImportarFilasBomsAsync then checks every model and component code against Mercia, loads the
 * matching Boms rows, and inserts or updates them by a key of parent, component, start date and
 * end date. All work goes through one injected MillenniumContext, and changes are written by a
 * single SaveChangesAsync at the end of a pass.
 */
using CargaBoms.Data;
using CargaBoms.Models;
using ClosedXML.Excel;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.IO;

namespace CargaBoms.Services
{
    public class BomServices
    {
        /// <summary>
        /// Shared by every query and import; entities added or changed during an import stay
        /// tracked here until SaveChangesAsync runs.
        /// </summary>
        private readonly MillenniumContext _context;

        public BomServices(MillenniumContext context)
        {
            _context = context;
        }

        /// <summary>
        /// Reads the first worksheet and treats its first used row as a header, then validates each
        /// remaining used row. The surviving rows, the messages and the data-row count go to the
        /// four-argument ImportarFilasBomsAsync.
        /// </summary>
        public async Task<ResultadoImportacion> ImportarDesdeExcelAsync(string filePath)
        {
            var resultado = new ResultadoImportacion();
            var filasValidas = new List<BomExcelRow>();

            using var workbook = new XLWorkbook(filePath);
            var worksheet = workbook.Worksheet(1);

            // RowsUsed leaves out empty rows, so blank rows between data are neither counted nor
            // reported.
            var dataRows = worksheet.RowsUsed()
                .Skip(1)                 // salta encabezado
                .ToList();

            // Counts only data rows after the header; the final summary compares its totals
            // against this number.
            var totalRegistros = dataRows.Count;

            Console.WriteLine("Archivo Excel: " + filePath);
            Console.WriteLine($"Filas usadas: {worksheet.RowsUsed().Count()}");
            Console.WriteLine($"Filas después del header: {dataRows.Count}");

            foreach (var row in dataRows)
            {
                // The worksheet's own row number, so messages point at the spreadsheet row; with
                // the header on row 1 the first data row reports as Fila 2.
                var rowNumber = row.RowNumber();
                // Columns 1 to 7 are model code, component code, start date, end date, Cantidad,
                // Merma and Desperdicio. Cells typed as dates are rewritten as MM/dd/yyyy in the
                // invariant culture so TryParseFechaExcel's exact format accepts them. Cells
                // holding text are passed as typed and must already be in that layout.
                ValidarYAgregarFila(resultado, filasValidas, rowNumber,
                 row.Cell(1).GetString().Trim(),
                 row.Cell(2).GetString().Trim(),
                 row.Cell(3).DataType == XLDataType.DateTime ? row.Cell(3).GetDateTime().ToString("MM/dd/yyyy", CultureInfo.InvariantCulture) : row.Cell(3).GetString().Trim(),
                 row.Cell(4).DataType == XLDataType.DateTime ? row.Cell(4).GetDateTime().ToString("MM/dd/yyyy", CultureInfo.InvariantCulture) : row.Cell(4).GetString().Trim(),
                 row.Cell(5).GetString().Trim(),
                 row.Cell(6).GetString().Trim(),
                 row.Cell(7).GetString().Trim());
            }

            // Even when every row failed validation, the call still runs; the four-argument pass
            // then returns without saving because messages exist.
            return await ImportarFilasBomsAsync(filePath, filasValidas,resultado, totalRegistros);            
        }

        /// <summary>
        /// Returns untracked entities, so changing them and calling SaveChangesAsync on this
        /// context does not persist anything.
        /// </summary>
        public async Task<List<BomsEntity>> GetAllAsync()
        {
            return await _context.Boms.AsNoTracking().ToListAsync();
        }

        /// <summary>
        /// Yields null when no row has that Unico.
        /// </summary>
        public async Task<BomsEntity?> GetByIdAsync(int unico)
        {
            return await _context.Boms.AsNoTracking().FirstOrDefaultAsync(x => x.Unico == unico);
        }

        /// <summary>
        /// Exact match on CodPar; an unknown code gives an empty list, not null.
        /// </summary>
        public async Task<List<BomsEntity>> GetByCodParAsync(string codPar)
        {
            return await _context.Boms.AsNoTracking().Where(x => x.CodPar == codPar).ToListAsync();
        }



        /// <summary>
        /// Accepts only the exact MM/dd/yyyy layout in the invariant culture, so day-first text
        /// whose first part exceeds 12 fails, and so does text with a time part. Blank input
        /// returns false with fecha left at its default.
        /// </summary>
        private static bool TryParseFechaExcel(string texto, out DateTime fecha)
        {
            fecha = default;

            if (string.IsNullOrWhiteSpace(texto))
                return false;

            texto = texto.Trim();

            // A leading apostrophe, which Excel uses to mark a cell as text, is dropped before
            // parsing; only one is removed.
            if (texto.StartsWith("'"))
                texto = texto.Substring(1).Trim();

            return DateTime.TryParseExact(
                texto,
                "MM/dd/yyyy",
                CultureInfo.InvariantCulture,
                DateTimeStyles.None,
                out fecha);
        }

        /// <summary>
        /// Import pass that starts from a fresh result and drops only the rows whose codes are
        /// missing from Mercia. It keeps importing the rest, so one bad code does not block the
        /// other rows, unlike the four-argument overload, which aborts on any message.
        /// </summary>
        private async Task<ResultadoImportacion> ImportarFilasBomsAsync(List<BomExcelRow> filasValidas, string filePath)
        {
            var resultado = new ResultadoImportacion();

            Console.WriteLine("Archivo: " + filePath);
            Console.WriteLine($"Filas válidas recibidas: {filasValidas.Count}");

            if (!filasValidas.Any())
                return resultado;

            // Each row contributes both of its codes, so a single Mercia query checks models and
            // components together.
            var codigos = filasValidas
                .SelectMany(x => new[] { x.CodigoModelo, x.CodigoComponente })
                .Distinct()
                .ToList();

            // Contains on the list becomes an IN filter in the database query. The resulting set
            // holds codes as stored and compares them case-sensitively, so a file code must match
            // its stored spelling exactly.
            var codigosValidos = (await _context.Mercia
                .AsNoTracking()
                .Where(x => x.Codigo != null && codigos.Contains(x.Codigo))
                .Select(x => x.Codigo!)
                .ToListAsync())
                .ToHashSet();

            // Holds row numbers rather than rows, so a row missing both codes gets two messages
            // but is removed once.
            var filasConErrorMercia = new HashSet<int>();

            foreach (var fila in filasValidas)
            {
                if (!codigosValidos.Contains(fila.CodigoModelo))
                {
                    resultado.Errores.Add($"Fila {fila.RowNumber}: El modelo '{fila.CodigoModelo}' no existe en MERCIA.");
                    filasConErrorMercia.Add(fila.RowNumber);
                }

                if (!codigosValidos.Contains(fila.CodigoComponente))
                {
                    resultado.Errores.Add($"Fila {fila.RowNumber}: El componente '{fila.CodigoComponente}' no existe en MERCIA.");
                    filasConErrorMercia.Add(fila.RowNumber);
                }
            }

            // Eliminar del procesamiento solo las filas que tienen problemas con MERCIA
            filasValidas = filasValidas
                .Where(x => !filasConErrorMercia.Contains(x.RowNumber))
                .ToList();

            if (!filasValidas.Any())
                return resultado;

            var modelos = filasValidas.Select(x => x.CodigoModelo).Distinct().ToList();
            var componentes = filasValidas.Select(x => x.CodigoComponente).Distinct().ToList();

            // Loaded with tracking, so assigning to an existing entity below is what
            // SaveChangesAsync writes back. The filter pairs every listed model with every listed
            // component, so it can load pairs the file never mentions; those just sit unused in
            // the dictionary.
            var bomsExistentes = await _context.Boms
                .Where(x => x.CodPar != null && x.CodCom != null
                            && modelos.Contains(x.CodPar)
                            && componentes.Contains(x.CodCom))
                .ToListAsync();

            // The key text is parent, component, and start and end date as yyyyMMdd, joined by
            // pipes; a file row matches only when its Key produces the same text. Database rows
            // sharing a key collapse to the first one, so only that one is ever updated.
            var dicBoms = bomsExistentes
                .GroupBy(x => $"{x.CodPar}|{x.CodCom}|{x.InicioSqlDateHandle:yyyyMMdd}|{x.FinSqlDateHandle:yyyyMMdd}")
                .ToDictionary(g => g.Key, g => g.First());

            // The next identifier is the current maximum plus one, or 1 on an empty table; the
            // nullable cast keeps MaxAsync from throwing when there are no rows. Example: a
            // maximum of 150 gives new rows 151, 152 and so on, in file order.
            int siguienteUnico = (await _context.Boms.MaxAsync(x => (int?)x.Unico) ?? 0) + 1;

            foreach (var fila in filasValidas)
            {
                if (!dicBoms.TryGetValue(fila.Key, out var existente))
                {
                    var nuevo = new BomsEntity
                    {
                        Unico = siguienteUnico,
                        CodPar = fila.CodigoModelo,
                        CodCom = fila.CodigoComponente,
                        Cantidad = fila.Cantidad,
                        InicioSqlDateHandle = fila.FechaInicial,
                        FinSqlDateHandle = fila.FechaFinal,
                        FactorMerma = fila.Merma,
                        FactorDesperdicio = fila.Desperdicio
                    };

                    _context.Boms.Add(nuevo);
                    // Registering the new entity under its key makes a later file row with the
                    // same key update it instead of inserting a second one. Example: two rows with
                    // the same key and Cantidad 2 then 3 give one insert holding 3, counted once
                    // in Agregados and once in Actualizados.
                    dicBoms[fila.Key] = nuevo;
                    siguienteUnico++;
                    resultado.Agregados++;
                }
                else
                {
                    bool hayCambios = false;

                    // Dates are part of the key, so only Cantidad, FactorMerma and
                    // FactorDesperdicio can change. Each comparison is exact, and a blank Merma or
                    // Desperdicio in the file clears a stored value to null.
                    if (existente.Cantidad != fila.Cantidad)
                    {
                        existente.Cantidad = fila.Cantidad;
                        hayCambios = true;
                    }

                    if (existente.FactorMerma != fila.Merma)
                    {
                        existente.FactorMerma = fila.Merma;
                        hayCambios = true;
                    }

                    if (existente.FactorDesperdicio != fila.Desperdicio)
                    {
                        existente.FactorDesperdicio = fila.Desperdicio;
                        hayCambios = true;
                    }

                    // Each surviving row lands in exactly one of Agregados, Actualizados or
                    // SinCambios.
                    if (hayCambios)
                        resultado.Actualizados++;
                    else
                        resultado.SinCambios++;
                }
            }

            // Nothing is written when every matched row was unchanged.
            if (resultado.Agregados > 0 || resultado.Actualizados > 0)
                await _context.SaveChangesAsync();

            return resultado;
        }

        /// <summary>
        /// Reads each non-blank line as one record of seven pipe-separated fields, in the same
        /// order as the Excel columns, then defers to the four-argument ImportarFilasBomsAsync.
        /// Blank lines are removed before numbering, so Fila numbers count non-blank lines: with a
        /// blank second line, the third physical line reports as Fila 2.
        /// </summary>
        public async Task<ResultadoImportacion> ImportarDesdeTxtAsync(string filePath)
        {
            var resultado = new ResultadoImportacion();
            var filasValidas = new List<BomExcelRow>();

            var lineas = File.ReadAllLines(filePath)
                .Where(x => !string.IsNullOrWhiteSpace(x))
                .ToList();

            var totalRegistros = lineas.Count;
            Console.WriteLine("Archivo TXT: " + filePath);
            Console.WriteLine($"Filas detectadas: {totalRegistros}");

            int rowNumber = 0;

            foreach (var linea in lineas)
            {
                rowNumber++;
                var columnas = linea.Split('|');

                // Fields beyond the seventh are ignored; a short line gets one message and skips
                // all field checks.
                if (columnas.Length < 7)
                {
                    resultado.Errores.Add($"Fila {rowNumber}: La línea no tiene las 7 columnas requeridas.");
                    continue;
                }

                // Unlike the Excel path, dates arrive here as plain text and must already be in
                // MM/dd/yyyy form.
                ValidarYAgregarFila(
                    resultado,
                    filasValidas,
                    rowNumber,
                    columnas[0].Trim(),
                    columnas[1].Trim(),
                    columnas[2].Trim(),
                    columnas[3].Trim(),
                    columnas[4].Trim(),
                    columnas[5].Trim(),
                    columnas[6].Trim()
                );
            }

            return await ImportarFilasBomsAsync(filePath, filasValidas, resultado, totalRegistros);
        }

        /// <summary>
        /// Validates one record and appends a BomExcelRow only when every check passes; otherwise
        /// it leaves messages prefixed with Fila and the row number. The required-field checks all
        /// run, so one row can report several missing fields at once. After that, the first failing
        /// check stops the row.
        /// </summary>
        private static void ValidarYAgregarFila(
            ResultadoImportacion resultado,
            List<BomExcelRow> filasValidas,
            int rowNumber,
            string codigoModelo,
            string codigoComponente,
            string fechaInicialTexto,
            string fechaFinalTexto,
            string cantidadTexto,
            string mermaTexto,
            string desperdicioTexto)
        {
            if (string.IsNullOrWhiteSpace(codigoModelo))
                resultado.Errores.Add($"Fila {rowNumber}: CodigoModelo es obligatorio.");

            if (string.IsNullOrWhiteSpace(codigoComponente))
                resultado.Errores.Add($"Fila {rowNumber}: Codigo del Componente es obligatorio.");

            if (string.IsNullOrWhiteSpace(cantidadTexto))
                resultado.Errores.Add($"Fila {rowNumber}: Cantidad es obligatoria.");

            if (string.IsNullOrWhiteSpace(fechaInicialTexto))
                resultado.Errores.Add($"Fila {rowNumber}: Fecha Inicial es obligatoria.");

            if (string.IsNullOrWhiteSpace(fechaFinalTexto))
                resultado.Errores.Add($"Fila {rowNumber}: Fecha Final es obligatoria.");

            // The prefix includes the colon, so messages for Fila 12 are not mistaken for messages
            // about Fila 1.
            if (resultado.Errores.Any(x => x.StartsWith($"Fila {rowNumber}:")))
                return;

            // Compared after trimming and case-sensitively, so codes differing only in case pass
            // this check.
            if (codigoModelo == codigoComponente)
            {
                resultado.Errores.Add($"Fila {rowNumber}: Modelo y Componente no pueden ser iguales.");
                return;
            }

            // double.TryParse without a culture uses the current culture, so whether a comma or a
            // dot is the decimal separator depends on the machine running the import.
            if (!double.TryParse(cantidadTexto, out double cantidad))
            {
                resultado.Errores.Add($"Fila {rowNumber}: Cantidad no es válida.");
                return;
            }

            if (!TryParseFechaExcel(fechaInicialTexto, out DateTime fechaInicial))
            {
                resultado.Errores.Add($"Fila {rowNumber}: Fecha Inicial no es válida.");
                return;
            }

            if (!TryParseFechaExcel(fechaFinalTexto, out DateTime fechaFinal))
            {
                resultado.Errores.Add($"Fila {rowNumber}: Fecha Final no es válida.");
                return;
            }

            // Equal start and end dates are allowed.
            if (fechaInicial > fechaFinal)
            {
                resultado.Errores.Add($"Fila {rowNumber}: Fecha Inicial no puede ser mayor que Fecha Final.");
                return;
            }

            // Merma and Desperdicio are optional: blank text stays null, while non-blank text that
            // does not parse rejects the row.
            double? merma = null;
            if (!string.IsNullOrWhiteSpace(mermaTexto))
            {
                if (double.TryParse(mermaTexto, out double mermaValor))
                    merma = mermaValor;
                else
                {
                    resultado.Errores.Add($"Fila {rowNumber}: Cant. Merma no es válida.");
                    return;
                }
            }

            double? desperdicio = null;
            if (!string.IsNullOrWhiteSpace(desperdicioTexto))
            {
                if (double.TryParse(desperdicioTexto, out double desperdicioValor))
                    desperdicio = desperdicioValor;
                else
                {
                    resultado.Errores.Add($"Fila {rowNumber}: Cant. Desperdicio no es válida.");
                    return;
                }
            }

            filasValidas.Add(new BomExcelRow
            {
                RowNumber = rowNumber,
                CodigoModelo = codigoModelo,
                CodigoComponente = codigoComponente,
                Cantidad = cantidad,
                FechaInicial = fechaInicial,
                FechaFinal = fechaFinal,
                Merma = merma,
                Desperdicio = desperdicio
            });
        }

        /// <summary>
        /// Main import pass. It checks codes against Mercia like the two-argument overload, but
        /// then refuses to touch the database when any message exists, including messages from
        /// reading the file, so an import is all or nothing. Only when the whole file is clean does
        /// it insert or update rows and print a count summary.
        /// </summary>
        private async Task<ResultadoImportacion> ImportarFilasBomsAsync(
    string filePath,
    List<BomExcelRow> filasValidas,
    ResultadoImportacion resultado,
    int totalRegistros)
        {
            Console.WriteLine("===== ETAPA 1 =====");
            Console.WriteLine($"Total archivo: {totalRegistros}");
            Console.WriteLine($"Filas válidas: {filasValidas.Count}");
            Console.WriteLine($"Errores detectados: {resultado.Errores.Count}");

            var codigos = filasValidas
                .SelectMany(x => new[] { x.CodigoModelo, x.CodigoComponente })
                .Distinct()
                .ToList();

            var codigosValidos = (await _context.Mercia
                .AsNoTracking()
                .Where(x => x.Codigo != null && codigos.Contains(x.Codigo))
                .Select(x => x.Codigo!)
                .ToListAsync())
                .ToHashSet();

            var filasConErrorMercia = new HashSet<int>();

            // Row numbers go into a set, so a row missing both codes is excluded once even though
            // it gets two messages.
            foreach (var fila in filasValidas)
            {
                if (!codigosValidos.Contains(fila.CodigoModelo))
                {
                    resultado.Errores.Add($"Fila {fila.RowNumber}: El modelo '{fila.CodigoModelo}' no existe en MERCIA.");
                    filasConErrorMercia.Add(fila.RowNumber);
                }

                if (!codigosValidos.Contains(fila.CodigoComponente))
                {
                    resultado.Errores.Add($"Fila {fila.RowNumber}: El componente '{fila.CodigoComponente}' no existe en MERCIA.");
                    filasConErrorMercia.Add(fila.RowNumber);
                }
            }

            filasValidas = filasValidas
                .Where(x => !filasConErrorMercia.Contains(x.RowNumber))
                .ToList();

            Console.WriteLine("===== ETAPA 2 =====");
            Console.WriteLine($"Filas después MERCIA: {filasValidas.Count}");
            Console.WriteLine($"Errores acumulados: {resultado.Errores.Count}");

            // Stops before loading Boms or assigning identifiers, so Agregados, Actualizados and
            // SinCambios stay zero in the returned result.
            if (resultado.Errores.Any())
            {
                Console.WriteLine("Se encontraron errores. No se realizará la importación.");
                return resultado;
            }

            if (!filasValidas.Any())
                return resultado;

            var modelos = filasValidas.Select(x => x.CodigoModelo).Distinct().ToList();
            var componentes = filasValidas.Select(x => x.CodigoComponente).Distinct().ToList();

            var bomsExistentes = await _context.Boms
                .Where(x => x.CodPar != null && x.CodCom != null
                            && modelos.Contains(x.CodPar)
                            && componentes.Contains(x.CodCom))
                .ToListAsync();

            var dicBoms = bomsExistentes
                .GroupBy(x => $"{x.CodPar}|{x.CodCom}|{x.InicioSqlDateHandle:yyyyMMdd}|{x.FinSqlDateHandle:yyyyMMdd}")
                .ToDictionary(g => g.Key, g => g.First());

            int siguienteUnico = (await _context.Boms.MaxAsync(x => (int?)x.Unico) ?? 0) + 1;

            foreach (var fila in filasValidas)
            {
                if (!dicBoms.TryGetValue(fila.Key, out var existente))
                {
                    var nuevo = new BomsEntity
                    {
                        Unico = siguienteUnico,
                        CodPar = fila.CodigoModelo,
                        CodCom = fila.CodigoComponente,
                        Cantidad = fila.Cantidad,
                        InicioSqlDateHandle = fila.FechaInicial,
                        FinSqlDateHandle = fila.FechaFinal,
                        FactorMerma = fila.Merma,
                        FactorDesperdicio = fila.Desperdicio
                    };

                    _context.Boms.Add(nuevo);
                    // As in the other overload, repeated keys in the file become updates of the
                    // entity just added rather than second inserts.
                    dicBoms[fila.Key] = nuevo;
                    siguienteUnico++;
                    resultado.Agregados++;
                }
                else
                {
                    bool hayCambios = false;

                    if (existente.Cantidad != fila.Cantidad)
                    {
                        existente.Cantidad = fila.Cantidad;
                        hayCambios = true;
                    }

                    if (existente.FactorMerma != fila.Merma)
                    {
                        existente.FactorMerma = fila.Merma;
                        hayCambios = true;
                    }

                    if (existente.FactorDesperdicio != fila.Desperdicio)
                    {
                        existente.FactorDesperdicio = fila.Desperdicio;
                        hayCambios = true;
                    }

                    if (hayCambios)
                        resultado.Actualizados++;
                    else
                        resultado.SinCambios++;
                }
            }

            // Counts distinct row numbers found in messages by matching Fila followed by digits
            // and a colon. Two messages for Fila 7 count once, and messages without that pattern
            // are skipped.
            int filasConError = resultado.Errores
    .Select(e =>
    {
        var m = Regex.Match(e, @"Fila (\d+):");
        return m.Success ? int.Parse(m.Groups[1].Value) : -1;
    })
    .Where(x => x != -1)
    .Distinct()
    .Count();

            // Added to the three counters so the sum can be compared with the file total;
            // Diferencia printed below is totalRegistros minus this value.
            int totalContabilizado = resultado.Agregados + resultado.Actualizados + resultado.SinCambios + filasConError;

            Console.WriteLine("===== RESUMEN FINAL =====");
            Console.WriteLine($"Total archivo: {totalRegistros}");
            Console.WriteLine($"Nuevos: {resultado.Agregados}");
            Console.WriteLine($"Existentes con cambios: {resultado.Actualizados}");
            Console.WriteLine($"Existentes sin cambios: {resultado.SinCambios}");
            Console.WriteLine($"Mensajes de error: {resultado.Errores.Count}");
            Console.WriteLine($"Filas con error: {filasConError}");
            Console.WriteLine($"Total contabilizado: {totalContabilizado}");
            Console.WriteLine($"Diferencia: {totalRegistros - totalContabilizado}");
            

            // The save happens after the summary is printed, so the printed counts describe
            // pending changes, and a failing save throws after they appear.
            if (resultado.Agregados > 0 || resultado.Actualizados > 0)
                await _context.SaveChangesAsync();

            return resultado;
        }

        /// <summary>
        /// Reads a pipe-separated file into validated rows and messages without touching the
        /// database, returning the rows through the out parameter. It repeats the checks of
        /// ValidarYAgregarFila inline, with continue in place of return.
        /// </summary>
        private ResultadoImportacion LeerTxtBoms(string filePath, out List<BomExcelRow> filasValidas)
        {
            var resultado = new ResultadoImportacion();
            filasValidas = new List<BomExcelRow>();

            var lineas = File.ReadAllLines(filePath);
            int rowNumber = 0;

            foreach (var linea in lineas)
            {
                // Incremented before blank lines are skipped, so Fila numbers here are physical
                // line numbers, unlike in ImportarDesdeTxtAsync.
                rowNumber++;

                if (string.IsNullOrWhiteSpace(linea))
                    continue;

                var columnas = linea.Split('|');

                if (columnas.Length < 7)
                {
                    resultado.Errores.Add($"Fila {rowNumber}: La línea no tiene las 7 columnas requeridas.");
                    continue;
                }

                string codigoModelo = columnas[0].Trim();
                string codigoComponente = columnas[1].Trim();
                string fechaInicialTexto = columnas[2].Trim();
                string fechaFinalTexto = columnas[3].Trim();
                string cantidadTexto = columnas[4].Trim();
                string mermaTexto = columnas[5].Trim();
                string desperdicioTexto = columnas[6].Trim();

                if (string.IsNullOrWhiteSpace(codigoModelo))
                    resultado.Errores.Add($"Fila {rowNumber}: CodigoModelo es obligatorio.");

                if (string.IsNullOrWhiteSpace(codigoComponente))
                    resultado.Errores.Add($"Fila {rowNumber}: Codigo del Componente es obligatorio.");

                if (string.IsNullOrWhiteSpace(cantidadTexto))
                    resultado.Errores.Add($"Fila {rowNumber}: Cantidad es obligatoria.");

                if (string.IsNullOrWhiteSpace(fechaInicialTexto))
                    resultado.Errores.Add($"Fila {rowNumber}: Fecha Inicial es obligatoria.");

                if (string.IsNullOrWhiteSpace(fechaFinalTexto))
                    resultado.Errores.Add($"Fila {rowNumber}: Fecha Final es obligatoria.");

                // Each call builds a fresh result, so only this line's own required-field messages
                // can match the prefix.
                if (resultado.Errores.Any(x => x.StartsWith($"Fila {rowNumber}:")))
                    continue;

                if (codigoModelo == codigoComponente)
                {
                    resultado.Errores.Add($"Fila {rowNumber}: Modelo y Componente no pueden ser iguales.");
                    continue;
                }

                if (!double.TryParse(cantidadTexto, out double cantidad))
                {
                    resultado.Errores.Add($"Fila {rowNumber}: Cantidad no es válida.");
                    continue;
                }

                if (!TryParseFechaExcel(fechaInicialTexto, out DateTime fechaInicial))
                {
                    resultado.Errores.Add($"Fila {rowNumber}: Fecha Inicial no es válida.");
                    continue;
                }

                if (!TryParseFechaExcel(fechaFinalTexto, out DateTime fechaFinal))
                {
                    resultado.Errores.Add($"Fila {rowNumber}: Fecha Final no es válida.");
                    continue;
                }

                if (fechaInicial > fechaFinal)
                {
                    resultado.Errores.Add($"Fila {rowNumber}: Fecha Inicial no puede ser mayor que Fecha Final.");
                    continue;
                }

                double? merma = null;
                if (!string.IsNullOrWhiteSpace(mermaTexto))
                {
                    if (double.TryParse(mermaTexto, out double mermaValor))
                        merma = mermaValor;
                    else
                    {
                        resultado.Errores.Add($"Fila {rowNumber}: Cant. Merma no es válida.");
                        continue;
                    }
                }

                double? desperdicio = null;
                if (!string.IsNullOrWhiteSpace(desperdicioTexto))
                {
                    if (double.TryParse(desperdicioTexto, out double desperdicioValor))
                        desperdicio = desperdicioValor;
                    else
                    {
                        resultado.Errores.Add($"Fila {rowNumber}: Cant. Desperdicio no es válida.");
                        continue;
                    }
                }

                filasValidas.Add(new BomExcelRow
                {
                    RowNumber = rowNumber,
                    CodigoModelo = codigoModelo,
                    CodigoComponente = codigoComponente,
                    FechaInicial = fechaInicial,
                    FechaFinal = fechaFinal,
                    Cantidad = cantidad,
                    Merma = merma,
                    Desperdicio = desperdicio
                });
            }

            return resultado;
        }


    }
}
