/*
 * Maps one row of certificate data: the bytes of a .cer and a .key file, their paths, the key
 * password, a certificate number and a user and password pair. Each property is bound to a
 * lowercase-initial column, and string lengths are capped by MaxLength.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Bot_Vucem_472.Models
{

    public class DatosEmisor
    {
        [Column("archivoCer")]
        public byte[] ArchivoCer { get; set; }

        [Column("passLlavePriv")]
        [MaxLength(50)]
        public string PassLlavePriv { get; set; }

        [Column("archivoKey")]
        public byte[] ArchivoKey { get; set; }

        /// <summary>
        /// The company code is limited to three characters.
        /// </summary>
        [Column("codigoEmpresa")]
        [MaxLength(3)]
        public string CodigoEmpresa { get; set; }

        [Column("rutaArchivoCer")]
        [MaxLength(255)]
        public string RutaArchivoCer { get; set; }

        [Column("rutaArchivoKey")]
        [MaxLength(255)]
        public string RutaArchivoKey { get; set; }

        [Column("numeroCertificado")]
        [MaxLength(100)]
        public string NumeroCertificado { get; set; }

        [Column("userCove")]
        [MaxLength(50)]
        public string UserCove { get; set; }

        [Column("pwdCove")]
        [MaxLength(100)]
        public string PwdCove { get; set; }
    }
}
