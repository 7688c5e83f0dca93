using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using Bot_Vucem_472.Data;
using Bot_Vucem_472.Models;

namespace Bot_Vucem_472.Services
{
    public class DatosEmisorService
    {
        private readonly MillenniumContext _context;

        internal DatosEmisorService(MillenniumContext context)
        {
            _context = context;
        }

        /// <summary>
        /// The issuer the bot signs with: DatosEmisor has no key, so the first row; null when empty.
        /// </summary>
        public async Task<DatosEmisor> GetSecundario()
        {
            return await _context.DatosEmisor.FirstOrDefaultAsync();
        }
    }
}
