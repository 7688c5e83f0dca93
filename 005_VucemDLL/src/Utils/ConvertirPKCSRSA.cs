/*
 * Decodes a DER-encoded PKCS#1 RSA private key into RSAParameters. DecodeRSAPrivateKey checks the
 * outer SEQUENCE header and a version INTEGER of 0, then reads eight INTEGERs through ReadInteger
 * in PKCS#1 order: modulus, public exponent, private exponent, the two primes, the two CRT
 * exponents and the CRT coefficient. Input must be raw DER bytes, not PEM text. A header mismatch,
 * or any exception while reading, yields a default RSAParameters with all fields null instead of
 * an exception.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace VucemDLL.Utils
{
    public class ConvertirPKCSRSA
    {

        
        public static RSAParameters DecodeRSAPrivateKey(byte[] privkey)
        {
            ushort dosBytes = 0;
            using (MemoryStream input = new MemoryStream(privkey))
            {
                using (BinaryReader binr = new BinaryReader(input))
                {
                    try
                    {
                        dosBytes = 0;
                        // BinaryReader reads little-endian, so 0x8130 is bytes 0x30 0x81 (SEQUENCE
                        // with a one-byte length) and 0x8230 is 0x30 0x82 (two-byte length); the
                        // length itself is skipped.
                        dosBytes = binr.ReadUInt16();
                        if (dosBytes == 0x8130)
                            binr.ReadByte();
                        else if (dosBytes == 0x8230)
                        {
                            binr.ReadInt16();
                        }
                        else
                            return new RSAParameters();
                        // 0x0102 is bytes 0x02 0x01, an INTEGER of length one; the next byte must be
                        // the version 0.
                        if (binr.ReadUInt16() != 0x0102)
                            return new RSAParameters();
                        if (binr.ReadByte() != 0)
                            return new RSAParameters();
                        // Object initializer assignments run in written order, so each ReadInteger
                        // call consumes the next INTEGER of the sequence.
                        return new RSAParameters()
                        {
                            Modulus = ConvertirPKCSRSA.ReadInteger(binr),
                            Exponent = ConvertirPKCSRSA.ReadInteger(binr),
                            D = ConvertirPKCSRSA.ReadInteger(binr),
                            P = ConvertirPKCSRSA.ReadInteger(binr),
                            Q = ConvertirPKCSRSA.ReadInteger(binr),
                            DP = ConvertirPKCSRSA.ReadInteger(binr),
                            DQ = ConvertirPKCSRSA.ReadInteger(binr),
                            InverseQ = ConvertirPKCSRSA.ReadInteger(binr)
                        };
                    }
                    catch
                    {
                        return new RSAParameters();
                    }
                }
            }
        }

        /// <summary>
        /// Reads one DER INTEGER at the reader's position and returns its content bytes without
        /// leading zero bytes. Returns null when the tag is not 2; the tag byte is consumed either
        /// way.
        /// </summary>
        private static byte[] ReadInteger(BinaryReader binr)
        {
            byte tipo = binr.ReadByte();
            if (tipo != 2)
                return null;
            byte byteLongitud = binr.ReadByte();
            int longitud = 0;
            // 0x81 and 0x82 mark long-form DER lengths held in one or two following bytes.
            if (byteLongitud == 0x81)
                longitud = binr.ReadByte();
            else if (byteLongitud == 0x82)
            {
                byte byteAlto = binr.ReadByte();
                byte byteBajo = binr.ReadByte();
                // For length bytes 0x82 0x01 0x00, byteAlto is 1 and byteBajo is 0, and on a
                // little-endian machine BitConverter gives 256.
                longitud = BitConverter.ToUInt16(new byte[2]
                {
          byteBajo,
          byteAlto
                }, 0);
            }
            else
                longitud = byteLongitud;
            // The zero sign byte in front of a value with its high bit set is dropped, so a
            // modulus of length 257 with one leading 0x00 reads as 256 bytes. The loop also
            // consumes the first non-zero byte, which the Seek below puts back.
            while (binr.ReadByte() == 0)
            {
                longitud--;
            }
            binr.BaseStream.Seek(-1L, SeekOrigin.Current);
            return binr.ReadBytes(longitud);
        }
    }
}
