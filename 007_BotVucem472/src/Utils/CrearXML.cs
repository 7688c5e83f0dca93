using System.Threading.Tasks;
using Bot_Vucem_472.Data;
using Bot_Vucem_472.Models;

namespace Bot_Vucem_472.Utils
{
    /// <summary>
    /// Builds the registration envelope for a VUC_DIGITALIZACION row: the one Worker.CrearXMLOperacion
    /// builds for VUC_CATEGORIAS, from the row's document type, file name, file and hash.
    /// </summary>
    internal class CrearXML
    {
        public Task<string> Valor(MillenniumContext db, VUC_DIGITALIZACION registro, DatosEmisor datosEmisor, Empresa empresa)
        {
            var operacion = new VUC_CATEGORIAS
            {
                Adicional22 = registro.TIPO_DOCTO_VUCEM,
                Descripcion = registro.NOMBRE_ARCHIVO,
                Adicional25 = registro.HASH,
                Adicional26 = registro.RUTA_BINARIO
            };
            return new Worker().CrearXMLOperacion(db, operacion, datosEmisor, empresa);
        }
    }
}
