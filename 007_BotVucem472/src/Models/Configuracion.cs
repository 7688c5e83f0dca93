/*
 * Holds the settings: a server, user and password, plus a list of company entries that each carry
 * a database name, two paths, an active flag, an RFC and a notification address.
 */
using System.Collections.Generic;



namespace Bot_Vucem_472.Models
{
    public class Configuracion
    {
        public string Servidor { get; set; }
        public string Usuario { get; set; }
        public string Password { get; set; }
        public List<Empresa> EmpresasBot { get; set; }
    }

    public class Empresa
    {
        public string Nombre { get; set; }
        public string BaseDatos { get; set; }
        public string PathRefere { get; set; }
        public string PathConsolid { get; set; }
        public bool Activo { get; set; }
        public string RfcConsulta { get; set; }
        public string CorreoNotificacion {  get; set; }
    }

  
}
