namespace CargaBoms.Procesos
{
    /// <summary>
    /// Clase del módulo de BOMs.
    /// </summary>
    public class Boms
    {
        #region Constructor
        /// <summary>
        /// Constructor de la clase Boms.
        /// </summary>
        public Boms()
        {
        }

        #endregion
    }
}
