/*
 * Runs read-only queries against the Mercia set of the injected MillenniumContext, by key, by code
 * or by description text. Each query uses AsNoTracking, so the context does not track returned
 * entities and saving the context does not persist edits to them.
 */
using Microsoft.EntityFrameworkCore;
using CargaBoms.Models;
using CargaBoms.Data;

namespace CargaBoms.Services
{
    public class MerciaServices
    {
        private readonly MillenniumContext _context;

        public MerciaServices(MillenniumContext context)
        {
            _context = context;
        }

        public async Task<List<MerciaEntity>> GetAllAsync()
        {
            return await _context.Mercia
                .AsNoTracking()
                .ToListAsync();
        }

        public async Task<MerciaEntity?> GetByIdAsync(int unico)
        {
            return await _context.Mercia
                .AsNoTracking()
                .FirstOrDefaultAsync(x => x.Unico == unico);
        }

        /// <summary>
        /// Returns null when no row matches; with duplicate Codigo values and no ordering, which
        /// row returns is not fixed.
        /// </summary>
        public async Task<MerciaEntity?> GetByCodigoAsync(string codigo)
        {
            return await _context.Mercia
                .AsNoTracking()
                .FirstOrDefaultAsync(x => x.Codigo == codigo);
        }

        /// <summary>
        /// The null check drops rows lacking Descripi before Contains is applied.
        /// </summary>
        public async Task<List<MerciaEntity>> BuscarPorDescripcionAsync(string texto)
        {
            return await _context.Mercia
                .AsNoTracking()
                .Where(x => x.Descripi != null && x.Descripi.Contains(texto))
                .ToListAsync();
        }
    }
}
