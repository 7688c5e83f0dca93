using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using Bot_Vucem_472.Data;
using Bot_Vucem_472.Models;

namespace Bot_Vucem_472.Services
{
    public class GloUnicoRefereService
    {
        private readonly MillenniumContext _context;

        internal GloUnicoRefereService(MillenniumContext context)
        {
            _context = context;
        }

        /// <summary>
        /// Invoices whose folder is not made yet (ADICIONAL37 is not 1).
        /// </summary>
        public async Task<List<GLO_REFERE_UNICO>> GetAllWithoutFolder()
        {
            return await _context.GLO_REFERE_UNICO
                .Where(g => g.ADICIONAL37 == null || g.ADICIONAL37 != 1)
                .ToListAsync();
        }

        public async Task<bool> UpdateAsync(GLO_REFERE_UNICO item)
        {
            var existing = await _context.GLO_REFERE_UNICO
                .FirstOrDefaultAsync(x => x.UNICO == item.UNICO);
            if (existing == null) return false;

            _context.Entry(existing).CurrentValues.SetValues(item);
            await _context.SaveChangesAsync();
            return true;
        }

        /// <summary>
        /// The invoice as it goes into a folder name: trimmed, without the characters a file name
        /// can't hold and without '_', which separates the folder name's fields.
        /// </summary>
        public static string ExtraerFactura(string factura)
        {
            return new string((factura ?? "").Trim().Where(c => c != '_' && "\\/:*?\"<>|".IndexOf(c) < 0 && !char.IsControl(c)).ToArray());
        }

        /// <summary>
        /// True when the invoice named by a folder (its ExtraerFactura form) is marked processed
        /// (ADICIONAL38 = 1).
        /// </summary>
        public async Task<bool> FacturaProcesada(string mod, string tipo, string subtipo, string factura)
        {
            var procesadas = await _context.GLO_REFERE_UNICO
                .Where(g => g.MOD == mod && g.TIPO == tipo && g.SUBTIPO == subtipo && g.ADICIONAL38 == 1)
                .ToListAsync();
            return procesadas.Any(g => ExtraerFactura(g.FACTURA) == factura);
        }
    }
}
