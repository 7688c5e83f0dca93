/*
 * Carries four string fields, an optional date and a one-character status, with no behavior of its
 * own.
 */
using System;

namespace Bot_Vucem_472.Models
{
    public class Carpeta
    {

        public string Mod { get; set; }
        public string Tipo { get; set; }
        public string Subtipo { get; set; }
        public string Factura { get; set; }

        public DateTime? Fecha { get; set; }
        public char Status { get; set; }

    }

   
}
