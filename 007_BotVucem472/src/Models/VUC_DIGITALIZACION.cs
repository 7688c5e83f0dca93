/*
 * Row shape for the VUC_DIGITALIZACION table, which MillenniumContext maps with UNICO as its key.
 * No column attributes are given, so each property matches the column of the same name by
 * convention. Forty-one ADICIONAL columns, grouped by CLR type, are followed by the named fields.
 */
using System;
using System.ComponentModel.DataAnnotations.Schema;
using System.ComponentModel.DataAnnotations;

namespace Bot_Vucem_472.Models
{
    public class VUC_DIGITALIZACION
    {
        /// <summary>
        /// Identity means EF Core leaves UNICO out of inserts and reads the database-generated
        /// value back after SaveChanges, so a new row should leave it null.
        /// </summary>
        [System.ComponentModel.DataAnnotations.Key]
        [System.ComponentModel.DataAnnotations.Schema.DatabaseGenerated(System.ComponentModel.DataAnnotations.Schema.DatabaseGeneratedOption.Identity)]
        public Nullable<decimal> UNICO { get; set; }
        public Nullable<decimal> ADICIONAL5 { get; set; }
        public Nullable<decimal> ADICIONAL6 { get; set; }
        /// <summary>
        /// Columns are matched by name, not position, so EDOCUMENT sitting between ADICIONAL6 and
        /// ADICIONAL7 changes nothing in the mapping.
        /// </summary>
        public string EDOCUMENT { get; set; }
        public Nullable<decimal> ADICIONAL7 { get; set; }
        public Nullable<decimal> ADICIONAL8 { get; set; }
        public Nullable<decimal> ADICIONAL9 { get; set; }
        public Nullable<decimal> ADICIONAL10 { get; set; }
        /// <summary>
        /// ADICIONAL11 to ADICIONAL20 are double, so their values are binary floating point rather
        /// than exact decimals like ADICIONAL5 to ADICIONAL10.
        /// </summary>
        public Nullable<double> ADICIONAL11 { get; set; }
        public Nullable<double> ADICIONAL12 { get; set; }
        public Nullable<double> ADICIONAL13 { get; set; }
        public Nullable<double> ADICIONAL14 { get; set; }
        public Nullable<double> ADICIONAL15 { get; set; }
        public Nullable<double> ADICIONAL16 { get; set; }
        public Nullable<double> ADICIONAL17 { get; set; }
        public Nullable<double> ADICIONAL18 { get; set; }
        public Nullable<double> ADICIONAL19 { get; set; }
        public Nullable<double> ADICIONAL20 { get; set; }
        public string ADICIONAL21 { get; set; }
        public string ADICIONAL22 { get; set; }
        public string ADICIONAL23 { get; set; }
        public string ADICIONAL24 { get; set; }
        public string ADICIONAL25 { get; set; }
        public string ADICIONAL26 { get; set; }
        public string ADICIONAL27 { get; set; }
        public string ADICIONAL28 { get; set; }
        public string ADICIONAL29 { get; set; }
        public string ADICIONAL30 { get; set; }
        public Nullable<System.DateTime> ADICIONAL31 { get; set; }
        public Nullable<System.DateTime> ADICIONAL32 { get; set; }
        public Nullable<System.DateTime> ADICIONAL33 { get; set; }
        public Nullable<System.DateTime> ADICIONAL34 { get; set; }
        public Nullable<System.DateTime> ADICIONAL35 { get; set; }
        /// <summary>
        /// ADICIONAL36 to ADICIONAL40 and PRIORIDAD are byte, so each holds null or a value from 0
        /// to 255; a larger number such as 300 cannot be assigned in C# without a cast.
        /// </summary>
        public Nullable<byte> ADICIONAL36 { get; set; }
        public Nullable<byte> ADICIONAL37 { get; set; }
        public Nullable<byte> ADICIONAL38 { get; set; }
        public Nullable<byte> ADICIONAL39 { get; set; }
        public Nullable<byte> ADICIONAL40 { get; set; }
        public string ADICIONAL41 { get; set; }
        public string ADICIONAL42 { get; set; }
        public string ADICIONAL43 { get; set; }
        public string ADICIONAL44 { get; set; }
        public string ADICIONAL45 { get; set; }
        public string USER_MOD { get; set; }
        public Nullable<System.DateTime> FECHA_MOD_SQLDATEHANDLE { get; set; }
        public Nullable<System.DateTime> HORA_MOD_SQLDATEHANDLE { get; set; }
        /// <summary>
        /// FAMILIAID and CATEGORIAID are plain numbers: the context configures no relationship and
        /// the class has no navigation properties, so EF Core does not link them to VUC_CATEGORIAS
        /// or any other entity.
        /// </summary>
        public Nullable<decimal> FAMILIAID { get; set; }
        public Nullable<decimal> CATEGORIAID { get; set; }
        public string TABLA { get; set; }
        public string CODIGO_PADRE { get; set; }
        public string MOD { get; set; }
        public string TIPO { get; set; }
        public string SUBTIPO { get; set; }
        public string FACTURA { get; set; }
        public string TIPO_DOCTO_VUCEM { get; set; }
        /// <summary>
        /// RUTA_BINARIO and NOMBRE_ARCHIVO are the only strings here given a length, 500
        /// characters, in MillenniumContext.
        /// </summary>
        public string RUTA_BINARIO { get; set; }
        public string NOMBRE_ARCHIVO { get; set; }
        public string NO_OPERACION { get; set; }
        public string CORREOELECTRONICO { get; set; }
        public string RFC_CONSULTA { get; set; }
        public string RFC_SOLICITANTE { get; set; }
        public Nullable<byte> PRIORIDAD { get; set; }
        public string ESTATUS { get; set; }
        public string HASH { get; set; }
        public string RESPUESTA { get; set; }
        public string PEDIMENTO { get; set; }
        public Nullable<System.DateTime> FECHA_TRANSMISION { get; set; }
        public Nullable<System.DateTime> FECHA_VENC_SQLDATEHANDLE { get; set; }
    }
}
