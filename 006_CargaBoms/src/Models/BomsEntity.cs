using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace CargaBoms.Models
{
    /// <summary>
    /// Entidad que representa un registro de la tabla BOMS en SQL Server.
    /// </summary>
    public class BomsEntity
    {
        /// <summary>
        /// Clave única del registro en la tabla BOMS.
        /// </summary>
        [Key]
        [Column("UNICO")]
        public int Unico { get; set; }

        /// <summary>
        /// Código del parte que compone el BOM.
        /// </summary>
        [Column("COD_PAR")]
        [StringLength(32)]
        public string? CodPar { get; set; }

        /// <summary>
        /// Tipo de costo asociado al BOM.
        /// </summary>
        [Column("TIPO_COSTO")]
        [StringLength(5)]
        public string? TipoCosto { get; set; }

        /// <summary>
        /// Código del componente.
        /// </summary>
        [Column("COD_COM")]
        [StringLength(32)]
        public string? CodCom { get; set; }

        /// <summary>
        /// Cantidad requerida del componente.
        /// </summary>
        [Column("CANTIDAD")]
        public double? Cantidad { get; set; }

        /// <summary>
        /// Factor de consumo del componente.
        /// </summary>
        [Column("FACTOR_CONSUMO")]
        public double? FactorConsumo { get; set; }

        /// <summary>
        /// Factor de merma del componente.
        /// </summary>
        [Column("FACTOR_MERMA")]
        public double? FactorMerma { get; set; }

        /// <summary>
        /// Factor de desperdicio del componente.
        /// </summary>
        [Column("FACTOR_DESPERDICIO")]
        public double? FactorDesperdicio { get; set; }

        /// <summary>
        /// Fecha inicial de vigencia del BOM.
        /// </summary>
        [Column("INICIO_SQLDATEHANDLE")]
        public DateTime? InicioSqlDateHandle { get; set; }

        /// <summary>
        /// Fecha final de vigencia del BOM.
        /// </summary>
        [Column("FIN_SQLDATEHANDLE")]
        public DateTime? FinSqlDateHandle { get; set; }

        /// <summary>
        /// Indicador de validación del número de parte.
        /// </summary>
        [Column("CHK_NUMPARTE")]
        public byte? ChkNumParte { get; set; }

        /// <summary>
        /// Indicador general del registro.
        /// </summary>
        [Column("INDICADOR")]
        [StringLength(1)]
        public string? Indicador { get; set; }

        /// <summary>
        /// Campo identificador del registro.
        /// </summary>
        [Column("IDENT")]
        [StringLength(1)]
        public string? Ident { get; set; }

        /// <summary>
        /// Campo auxiliar del sistema.
        /// </summary>
        [Column("ID_COMP")]
        [StringLength(1)]
        public string? IdComp { get; set; }

        /// <summary>
        /// Fecha de última modificación del registro.
        /// </summary>
        [Column("FECHA_MOD_SQLDATEHANDLE")]
        public DateTime? FechaModSqlDateHandle { get; set; }

        /// <summary>
        /// Hora de última modificación del registro.
        /// </summary>
        [Column("HORA_MOD_SQLDATEHANDLE")]
        public DateTime? HoraModSqlDateHandle { get; set; }

        /// <summary>
        /// Usuario que modificó el registro.
        /// </summary>
        [Column("USER_MOD")]
        [StringLength(2)]
        public string? UserMod { get; set; }

        /// <summary>
        /// Hora interna del sistema.
        /// </summary>
        [Column("HORA_MODX")]
        public byte? HoraModX { get; set; }

        /// <summary>
        /// Minuto interno del sistema.
        /// </summary>
        [Column("MIN_MODX")]
        public byte? MinModX { get; set; }
    }
}
