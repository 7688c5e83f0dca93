/*
 * Mirrors one category row: a key, a description, a byte flag, a family id and the same typed run
 * of numbered extra slots, 5 through 45. These are followed by a modifying user and a separate
 * modification date and time.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace Bot_Vucem_472.Models
{
    public class VUC_CATEGORIAS
    {
        /// <summary>
        /// The [Key] attribute marks the nullable decimal Unico as the entity's primary key.
        /// </summary>
        [Key]
        public decimal? Unico { get; set; }
        public string Descripcion { get; set; }
        /// <summary>
        /// Es_Usuario is a nullable byte rather than a bool, so it holds any value from 0 to 255 or
        /// null.
        /// </summary>
        public byte? Es_Usuario { get; set; }
        public decimal? FamiliaId { get; set; }
        public decimal? Adicional5 { get; set; }
        public decimal? Adicional6 { get; set; }
        public decimal? Adicional7 { get; set; }
        public decimal? Adicional8 { get; set; }
        public decimal? Adicional9 { get; set; }
        public decimal? Adicional10 { get; set; }
        public double? Adicional11 { get; set; }
        public double? Adicional12 { get; set; }
        public double? Adicional13 { get; set; }
        public double? Adicional14 { get; set; }
        public double? Adicional15 { get; set; }
        public double? Adicional16 { get; set; }
        public double? Adicional17 { get; set; }
        public double? Adicional18 { get; set; }
        public double? Adicional19 { get; set; }
        public double? Adicional20 { get; set; }
        public string Adicional21 { get; set; }
        public string Adicional22 { get; set; }
        public string Adicional23 { get; set; }
        public string Adicional24 { get; set; }
        public string Adicional25 { get; set; }
        public string Adicional26 { get; set; }
        public string Adicional27 { get; set; }
        public string Adicional28 { get; set; }
        public string Adicional29 { get; set; }
        public string Adicional30 { get; set; }
        /// <summary>
        /// Here slot 31 is nullable, unlike the same slot in the GLO_REFERE_UNICO model, so every
        /// date slot can be null.
        /// </summary>
        public DateTime? Adicional31 { get; set; }
        public DateTime? Adicional32 { get; set; }
        public DateTime? Adicional33 { get; set; }
        public DateTime? Adicional34 { get; set; }
        public DateTime? Adicional35 { get; set; }
        public byte? Adicional36 { get; set; }
        public byte? Adicional37 { get; set; }
        public byte? Adicional38 { get; set; }
        public byte? Adicional39 { get; set; }
        public byte? Adicional40 { get; set; }
        public string Adicional41 { get; set; }
        public string Adicional42 { get; set; }
        public string Adicional43 { get; set; }
        public string Adicional44 { get; set; }
        public string Adicional45 { get; set; }
        /// <summary>
        /// The user of the last change sits alongside the modification date and time.
        /// </summary>
        public string User_Mod { get; set; }
        public DateTime? Fecha_Mod_Sqldatehandle { get; set; }
        public DateTime? Hora_Mod_Sqldatehandle { get; set; }

    }
}
