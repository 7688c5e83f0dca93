using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace CargaBoms.Models
{
    /// <summary>
    /// Entidad que representa un registro de la tabla MERCIA en SQL Server.
    /// </summary>
    public class MerciaEntity
    {
        /// <summary>
        /// Clave única del registro en la tabla MERCIA.
        /// </summary>
        [Key]
        [Column("UNICO")]
        public int Unico { get; set; }

        /// <summary>
        /// Código de la mercancía o parte.
        /// </summary>
        [Column("CODIGO")]
        [StringLength(32)]
        public string? Codigo { get; set; }

        /// <summary>
        /// Tipo de artículo o mercancía.
        /// </summary>
        [Column("TIPO")]
        [StringLength(1)]
        public string? Tipo { get; set; }

        /// <summary>
        /// Subtipo del artículo.
        /// </summary>
        [Column("SUBTIPO")]
        public byte? Subtipo { get; set; }

        /// <summary>
        /// Descripción principal del artículo.
        /// </summary>
        [Column("DESCRIPI")]
        [StringLength(100)]
        public string? Descripi { get; set; }

        /// <summary>
        /// Descripción alterna del artículo.
        /// </summary>
        [Column("DESCRIPE")]
        [StringLength(100)]
        public string? Descripe { get; set; }

        /// <summary>
        /// Descripción adicional 3.
        /// </summary>
        [Column("DESCRIPI3")]
        [StringLength(100)]
        public string? Descripi3 { get; set; }

        /// <summary>
        /// Descripción adicional 4.
        /// </summary>
        [Column("DESCRIPI4")]
        [StringLength(100)]
        public string? Descripi4 { get; set; }

        /// <summary>
        /// Descripción adicional 5.
        /// </summary>
        [Column("DESCRIPI5")]
        [StringLength(100)]
        public string? Descripi5 { get; set; }

        /// <summary>
        /// Presentación AGR del artículo.
        /// </summary>
        [Column("AGR_PRESENTACION")]
        [StringLength(30)]
        public string? AgrPresentacion { get; set; }

        /// <summary>
        /// Etiqueta AGR del artículo.
        /// </summary>
        [Column("AGR_ETIQUETA")]
        [StringLength(30)]
        public string? AgrEtiqueta { get; set; }

        /// <summary>
        /// Código de unidad asignado.
        /// </summary>
        [Column("UNIDAD")]
        [StringLength(4)]
        public string? Unidad { get; set; }

        /// <summary>
        /// Método de valoración del artículo.
        /// </summary>
        [Column("VALORACION")]
        [StringLength(3)]
        public string? Valoracion { get; set; }

        /// <summary>
        /// Indica si la parte está marcada como obsoleta.
        /// </summary>
        [Column("CHK_PARTE_OBSOLETA")]
        public byte? ChkParteObsoleta { get; set; }

        /// <summary>
        /// Indica si la mercancía es de origen nacional.
        /// </summary>
        [Column("CHK_MERCANCIA_NACIONAL")]
        public byte? ChkMercanciaNacional { get; set; }

        /// <summary>
        /// Indicador de exención 303.
        /// </summary>
        [Column("CHK_MCIA_EXTENTA_303")]
        public byte? ChkMciaExtenta303 { get; set; }

        /// <summary>
        /// Regla de empaque requerida.
        /// </summary>
        [Column("CHK_REGLA_EMPAQUE")]
        [StringLength(20)]
        public string? ChkReglaEmpaque { get; set; }

        /// <summary>
        /// Código de uso de la mercancía.
        /// </summary>
        [Column("USO_DE_LA_MERCANCIA")]
        public byte? UsoDeLaMercancia { get; set; }

        /// <summary>
        /// Código del estado de la mercancía.
        /// </summary>
        [Column("EDO_DE_LA_MERCANCIA")]
        public byte? EdoDeLaMercancia { get; set; }

        /// <summary>
        /// Método de entrada asociado en pedimentos.
        /// </summary>
        [Column("PT_METODO_ENTRADA")]
        [StringLength(3)]
        public string? PtMetodoEntrada { get; set; }

        /// <summary>
        /// Indica si la parte es prototipo.
        /// </summary>
        [Column("CHK_PROTOTIPO")]
        public byte? ChkPrototipo { get; set; }

        /// <summary>
        /// Sector asociado en pedimentos.
        /// </summary>
        [Column("PT_SECTOR_PPS")]
        [StringLength(8)]
        public string? PtSectorPps { get; set; }

        /// <summary>
        /// Conteo de piezas sugerido.
        /// </summary>
        [Column("PIEZAS")]
        public double? Piezas { get; set; }

        /// <summary>
        /// Clase general del artículo.
        /// </summary>
        [Column("CLASE")]
        [StringLength(15)]
        public string? Clase { get; set; }

        /// <summary>
        /// Clase usada en costeo.
        /// </summary>
        [Column("CLASE_USA")]
        [StringLength(15)]
        public string? ClaseUsa { get; set; }

        /// <summary>
        /// Familia del artículo.
        /// </summary>
        [Column("FAMILIA")]
        [StringLength(32)]
        public string? Familia { get; set; }

        /// <summary>
        /// Tipo de tasa asociado al artículo.
        /// </summary>
        [Column("TIPO_TASA")]
        [StringLength(2)]
        public string? TipoTasa { get; set; }

        /// <summary>
        /// Peso base del artículo.
        /// </summary>
        [Column("PESO")]
        public double? Peso { get; set; }

        /// <summary>
        /// Existencia global.
        /// </summary>
        [Column("EXIST")]
        public double? Exist { get; set; }

        /// <summary>
        /// Fecha de actualización de existencias.
        /// </summary>
        [Column("FE_EXIST_SQLDATEHANDLE")]
        public DateTime? FeExistSqlDateHandle { get; set; }

        /// <summary>
        /// Fecha de último cambio en artículo.
        /// </summary>
        [Column("FE_CAMBIO_SQLDATEHANDLE")]
        public DateTime? FeCambioSqlDateHandle { get; set; }

        /// <summary>
        /// Factor SECOFI del artículo.
        /// </summary>
        [Column("FAC_SECOFI")]
        public double? FacSecofi { get; set; }

        /// <summary>
        /// Factor ADMEX del artículo.
        /// </summary>
        [Column("FACT_ADMEX")]
        public double? FactAdmex { get; set; }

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
