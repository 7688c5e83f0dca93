/*
 * Mirrors one table row as plain properties: an id, four string codes, and forty-one numbered
 * extra slots grouped by type. The slots hold decimals in 5–10, doubles in 11–20, strings in 21–30
 * and 41–45, dates in 31–35 and bytes in 36–40, followed by a modification date and time.
 */
using System;


namespace Bot_Vucem_472.Models
{
    public class GLO_REFERE_UNICO
    {
        /// <summary>
        /// The id is a nullable decimal and carries no key attribute here.
        /// </summary>
        public decimal? UNICO { get; set; }
        public string MOD { get; set; }
        public string SUBTIPO { get; set; }
        public string TIPO { get; set; }
        public string FACTURA { get; set; }
        public decimal? ADICIONAL5 { get; set; }
        public decimal? ADICIONAL6 { get; set; }
        public decimal? ADICIONAL7 { get; set; }
        public decimal? ADICIONAL8 { get; set; }
        public decimal? ADICIONAL9 { get; set; }
        public decimal? ADICIONAL10 { get; set; }
        public double? ADICIONAL11 { get; set; }
        public double? ADICIONAL12 { get; set; }
        public double? ADICIONAL13 { get; set; }
        public double? ADICIONAL14 { get; set; }
        public double? ADICIONAL15 { get; set; }
        public double? ADICIONAL16 { get; set; }
        public double? ADICIONAL17 { get; set; }
        public double? ADICIONAL18 { get; set; }
        public double? ADICIONAL19 { get; set; }
        public double? ADICIONAL20 { get;set; }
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
        /// <summary>
        /// Unlike 32 to 35, slot 31 is a non-nullable DateTime. A new instance therefore holds
        /// DateTime.MinValue there until it is set, and a null column cannot be represented.
        /// </summary>
        public DateTime ADICIONAL31 { get; set; }
        public DateTime? ADICIONAL32 { get; set; }
        public DateTime? ADICIONAL33 { get; set; }
        public DateTime? ADICIONAL34 { get; set; }
        public DateTime? ADICIONAL35 { get; set; }
        public byte? ADICIONAL36 { get; set; }
        public byte? ADICIONAL37 { get; set; }
        public byte? ADICIONAL38 { get; set; }
        public byte? ADICIONAL39 { get; set; }
        public byte? ADICIONAL40 { get; set; }
        public string ADICIONAL41 { get; set; }
        public string ADICIONAL42 { get; set; }
        public string ADICIONAL43 { get; set; }
        public string ADICIONAL44 { get; set; }
        public string ADICIONAL45 { get; set; }
        /// <summary>
        /// The date and time of the last change are kept as two separate nullable DateTime values.
        /// </summary>
        public DateTime? FECHA_MOD_SQLDATEHANDLE { get; set; }
        public DateTime? HORA_MOD_SQLDATEHANDLE { get; set; }


    }
}
