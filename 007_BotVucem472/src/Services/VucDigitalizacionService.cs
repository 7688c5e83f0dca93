/*
 * Reads and writes rows of the VUC_DIGITALIZACION table through the injected MillenniumContext
 * with Entity Framework Core. The methods look rows up by UNICO, by the MOD/TIPO/SUBTIPO/FACTURA
 * combination, or by ESTATUS. Each write method calls SaveChangesAsync itself, so every add,
 * update or delete is committed on its own. AddAsync chooses the key itself instead of taking one
 * from the caller.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using Bot_Vucem_472.Data;
using Bot_Vucem_472.Models;

namespace Bot_Vucem_472.Services
{
    public class VucDigitalizacionService
    {
        private readonly MillenniumContext _context;

        internal VucDigitalizacionService(MillenniumContext context)
        {
            _context = context;
        }

        public async Task<VUC_DIGITALIZACION> GetByIdAsync(int unico)
        {
            return await _context.VUC_DIGITALIZACION
                .FirstOrDefaultAsync(x => x.UNICO == unico);
        }
        public async Task<List<VUC_DIGITALIZACION>> GetAllAsync()
        {
            return await _context.VUC_DIGITALIZACION.ToListAsync();
        }

        public async Task<VUC_DIGITALIZACION> AddAsync(VUC_DIGITALIZACION item)
        {
            // Calcular siguiente número UNICO
            decimal maxUnico = await _context.VUC_DIGITALIZACION.MaxAsync(x => (decimal?)x.UNICO) ?? 0;

            // The new key is one above the current maximum, e.g. max 41 gives 42; the nullable
            // cast lets MaxAsync yield null on an empty table, so the first row gets 1.
            item.UNICO = maxUnico + 1;
            await _context.VUC_DIGITALIZACION.AddAsync(item);
            await _context.SaveChangesAsync();
            return item;
        }

        public async Task<bool> UpdateAsync(VUC_DIGITALIZACION item)
        {
            // Returns false without saving when no row has the given UNICO.
            var existing = await _context.VUC_DIGITALIZACION
                .FirstOrDefaultAsync(x => x.UNICO == item.UNICO);

            if (existing == null)
                return false;

            // Copies the incoming values onto the tracked row so that only the changed properties
            // are written by SaveChangesAsync.
            _context.Entry(existing).CurrentValues.SetValues(item);
            await _context.SaveChangesAsync();
            return true;
        }

        public async Task<bool> DeleteAsync(int unico)
        {
            var item = await _context.VUC_DIGITALIZACION
                .FirstOrDefaultAsync(x => x.UNICO == unico);

            if (item == null)
                return false;

            _context.VUC_DIGITALIZACION.Remove(item);
            await _context.SaveChangesAsync();
            return true;
        }

        //Consulta Digitalizacion
        public async Task<List<VUC_DIGITALIZACION>> GetallByModTipoSubtipoFactura(string mod, string tipo, string subtipo, string factura)
        {
            // Rows match only when all four values are equal, with no partial or wildcard
            // matching.
            return await _context.VUC_DIGITALIZACION
                .Where(v => v.MOD == mod && v.TIPO == tipo && v.SUBTIPO == subtipo && v.FACTURA == factura).ToListAsync();
        }

        public async Task<List<VUC_DIGITALIZACION>> GetRegistrosDigitalizar()
        {
            // Returns the rows whose ESTATUS is none of C, P, F or E.
            return await _context.VUC_DIGITALIZACION
                .Where(v => v.ESTATUS != "C" && v.ESTATUS != "P" && v.ESTATUS != "F" && v.ESTATUS != "E")
            .ToListAsync();
        }

    }
}
