/*
 * Wraps a supplied EF Core context to read, add, update and delete VUC_ERRORES rows, saving to the
 * database at the end of each write method. Add assigns the next key itself as the current maximum
 * plus one.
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
    public class VucErroresService
    {
        private readonly MillenniumContext _context;

        // Constructor que recibe el contexto ya inicializado
        internal VucErroresService(MillenniumContext context)
        {
            _context = context;
        }

        // === CONSULTAS ===
        public async Task<VUC_ERRORES> GetByIdAsync(int unico)
        {
            return await _context.VUC_ERRORES
                .FirstOrDefaultAsync(x => x.UNICO == unico);
        }

        public async Task<List<VUC_ERRORES>> GetAllAsync()
        {
            return await _context.VUC_ERRORES.ToListAsync();
        }

        // === INSERCIÓN ===
        public async Task<VUC_ERRORES> AddAsync(VUC_ERRORES item)
        {
            // Casting to decimal? makes MaxAsync return null on an empty table instead of
            // throwing. For example, an empty table gives 0 + 1 = 1, and a maximum of 41 gives 42.
            var maxUnico = await _context.VUC_ERRORES
                .Select(x => (decimal?)x.UNICO)
                .MaxAsync();

            item.UNICO = (maxUnico ?? 0) + 1;

            await _context.VUC_ERRORES.AddAsync(item);
            await _context.SaveChangesAsync();
            return item;
        }

        // === ACTUALIZACIÓN ===
        public bool UpdateAsync(VUC_ERRORES item)
        {
            // Runs synchronously despite its name, blocking on both the query and SaveChanges.
            var existing = _context.VUC_ERRORES
                .FirstOrDefault(x => x.UNICO == item.UNICO);
            if (existing == null) return false;

            // SetValues copies the scalar values of item onto the tracked row, so only properties
            // that differ are marked modified.
            _context.Entry(existing).CurrentValues.SetValues(item);
            _context.SaveChanges();
            return true;
        }

        // === ELIMINACIÓN ===
        public async Task<bool> DeleteAsync(int unico)
        {
            var existing = await _context.VUC_ERRORES
                .FirstOrDefaultAsync(x => x.UNICO == unico);
            if (existing == null) return false;

            _context.VUC_ERRORES.Remove(existing);
            await _context.SaveChangesAsync();
            return true;
        }
    }
}
