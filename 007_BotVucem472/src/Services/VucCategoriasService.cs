/*
 * Gives create, read, update and delete access to the VUC_CATEGORIAS set through a
 * MillenniumContext passed in by the caller, plus a filtered list of rows to digitize. Each write
 * method calls SaveChangesAsync right away, so every add, update or delete is committed on its
 * own.
 */
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Bot_Vucem_472.Data;
using Bot_Vucem_472.Models;

namespace Bot_Vucem_472.Services
{
    public class VucCategoriasService
    {
        private readonly MillenniumContext _context;

        internal VucCategoriasService(MillenniumContext context)
        {
            _context = context;
        }

        /// <summary>
        /// Returns null when no row has this Unico.
        /// </summary>
        public async Task<VUC_CATEGORIAS> GetByIdAsync(int unico) =>
            await _context.VUC_CATEGORIAS
                .FirstOrDefaultAsync(x => x.Unico == unico);

        public async Task<List<VUC_CATEGORIAS>> GetAllAsync() =>
            await _context.VUC_CATEGORIAS
                .ToListAsync();

        public async Task<VUC_CATEGORIAS> AddAsync(VUC_CATEGORIAS item)
        {
            // Calcular siguiente Unico
            var last = await _context.VUC_CATEGORIAS.MaxAsync(x => (decimal?)x.Unico) ?? 0m;
            // The new key is the current maximum plus one, computed here rather than by the
            // database; an empty table gives a null maximum, coalesced to 0, so the first key is
            // 1, and a maximum of 41 gives 42.
            item.Unico = last + 1m;

            await _context.VUC_CATEGORIAS.AddAsync(item);
            await _context.SaveChangesAsync();
            return item;
        }

        public async Task<bool> UpdateAsync(VUC_CATEGORIAS item)
        {
            var existing = await _context.VUC_CATEGORIAS
                .FirstOrDefaultAsync(x => x.Unico == item.Unico);

            if (existing == null) return false;

            // SetValues copies the incoming values onto the tracked row, so only properties whose
            // values differ are saved; a missing row returns false without saving.
            _context.Entry(existing).CurrentValues.SetValues(item);
            await _context.SaveChangesAsync();
            return true;
        }

        public async Task<bool> DeleteAsync(int unico)
        {
            var existing = await _context.VUC_CATEGORIAS
                .FirstOrDefaultAsync(x => x.Unico == unico);

            if (existing == null) return false;

            _context.VUC_CATEGORIAS.Remove(existing);
            await _context.SaveChangesAsync();
            return true;
        }

        /// <summary>
        /// Keeps only rows whose Adicional41 is none of the codes C, P, F or E.
        /// </summary>
        public async Task<List<VUC_CATEGORIAS>> GetRegistrosDigitalizar() =>
            await _context.VUC_CATEGORIAS
                .Where(v => v.Adicional41 != "C" && v.Adicional41 != "P" && v.Adicional41 != "F" && v.Adicional41 != "E")
                .ToListAsync();

        /// <summary>
        /// Same query and result as GetAllAsync.
        /// </summary>
        public async Task<List<VUC_CATEGORIAS>> GetAll() =>
            await _context.VUC_CATEGORIAS
                .ToListAsync();

    }
}
