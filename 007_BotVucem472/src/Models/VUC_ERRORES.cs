/*
 * Row shape for the VUC_ERRORES table, which MillenniumContext maps with UNICO as its key;
 * properties match columns by name. It repeats the ADICIONAL5 to ADICIONAL45, USER_MOD,
 * FECHA_MOD_SQLDATEHANDLE, HORA_MOD_SQLDATEHANDLE, FAMILIAID and TABLA columns of
 * VUC_DIGITALIZACION with the same types, and adds ERRORES and ACTIVO.
 */
using System;
using System.ComponentModel.DataAnnotations.Schema;
using System.ComponentModel.DataAnnotations;

namespace Bot_Vucem_472.Models
{
    public class VUC_ERRORES
    {
        /// <summary>
        /// Unlike the nullable key in VUC_DIGITALIZACION, UNICO here is a plain decimal. A new
        /// object holds 0, which EF Core treats as unset, so with Identity the database assigns the
        /// value on insert and EF Core copies it back after SaveChanges.
        /// </summary>
        [System.ComponentModel.DataAnnotations.Key]
        [System.ComponentModel.DataAnnotations.Schema.DatabaseGenerated(System.ComponentModel.DataAnnotations.Schema.DatabaseGeneratedOption.Identity)]
        public decimal UNICO { get; set; }
        public Nullable<decimal> ADICIONAL5 { get; set; }
        public Nullable<decimal> ADICIONAL6 { get; set; }
        public Nullable<decimal> ADICIONAL7 { get; set; }
        public Nullable<decimal> ADICIONAL8 { get; set; }
        public Nullable<decimal> ADICIONAL9 { get; set; }
        public Nullable<decimal> ADICIONAL10 { get; set; }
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
        /// As in VUC_DIGITALIZACION, FAMILIAID is a bare number with no relationship configured in
        /// the context.
        /// </summary>
        public Nullable<decimal> FAMILIAID { get; set; }
        public string TABLA { get; set; }
        /// <summary>
        /// The context configures no length for ERRORES, so it gets EF Core's default string
        /// mapping.
        /// </summary>
        public string ERRORES { get; set; }
        /// <summary>
        /// ACTIVO is a nullable byte, so it holds null or a value from 0 to 255; nothing in the
        /// model limits it to fewer values.
        /// </summary>
        public Nullable<byte> ACTIVO { get; set; }
    }
}
