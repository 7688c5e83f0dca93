/*
 * Defines the XmlSerializer shapes for a SOAP envelope answering a document digitization request,
 * nested inside one container class. Envelope wraps Body, whose two elements are alternatives: a
 * registration response with a RespuestaBase and an Acuse, or a query response with a
 * numeroDeTramite, eDocument, cadenaOriginal and RespuestaBase. RespuestaBase carries the error
 * flag and message list used by both. Each element is matched by local name and namespace, so a
 * namespace change in the reply leaves the property null rather than raising an error.
 */
using System;
using System.Collections.Generic;

using System.Net.Http.Headers;
using System.Net.Mime;
using System.Xml.Serialization;

namespace Bot_Vucem_472.Models
{
    public class RespuestaVucemDigitalizacionXML
    {
        /// <summary>
        /// The outer class holds no data; it only groups the nested types.
        /// </summary>
        public RespuestaVucemDigitalizacionXML() { }

        [XmlRoot(ElementName = "Envelope", Namespace = "http://schemas.xmlsoap.org/soap/envelope/")]
        public class Envelope
        {
            [XmlElement("Body", Namespace = "http://schemas.xmlsoap.org/soap/envelope/")]
            public Body Body { get; set; }
        }

        // BODY: registroDigitalizarDocumentoServiceResponse y consultaDigitalizarDocumentoServiceResponse
        public class Body
        {
            /// <summary>
            /// Only the element present in a given reply is filled; the other property stays null,
            /// so callers must check which one arrived.
            /// </summary>
            [XmlElement("registroDigitalizarDocumentoServiceResponse", Namespace = "http://www.ventanillaunica.gob.mx/aga/digitalizar/ws/oxml/")]
            public RegistroResponse Registro { get; set; }

            [XmlElement("consultaDigitalizarDocumentoServiceResponse", Namespace = "http://www.ventanillaunica.gob.mx/aga/digitalizar/ws/oxml/")]
            public ConsultaResponse Consulta { get; set; }
        }

        // Respuesta de REGISTRO
        public class RegistroResponse
        {
            /// <summary>
            /// respuestaBase and acuse use the DigitalizarDocumento namespace, while their inner
            /// fields use the common respuesta namespace.
            /// </summary>
            [XmlElement("respuestaBase", Namespace = "http://www.ventanillaunica.gob.mx/aga/digitalizar/ws/oxml/DigitalizarDocumento")]
            public RespuestaBase RespuestaBase { get; set; }

            [XmlElement("acuse", Namespace = "http://www.ventanillaunica.gob.mx/aga/digitalizar/ws/oxml/DigitalizarDocumento")]
            public Acuse Acuse { get; set; }
        }

        // Respuesta de CONSULTA
        public class ConsultaResponse
        {
            [XmlElement("numeroDeTramite", Namespace = "http://www.ventanillaunica.gob.mx/aga/digitalizar/ws/oxml/DigitalizarDocumento")]
            public string NumeroDeTramite { get; set; }

            [XmlElement("eDocument", Namespace = "http://www.ventanillaunica.gob.mx/aga/digitalizar/ws/oxml/DigitalizarDocumento")]
            public string EDocument { get; set; }

            [XmlElement("cadenaOriginal", Namespace = "http://www.ventanillaunica.gob.mx/aga/digitalizar/ws/oxml/DigitalizarDocumento")]
            public string CadenaOriginal { get; set; }

            [XmlElement("respuestaBase", Namespace = "http://www.ventanillaunica.gob.mx/aga/digitalizar/ws/oxml/DigitalizarDocumento")]
            public RespuestaBase RespuestaBase { get; set; }
        }

        // RESPUESTA BASE COMÚN
        public class RespuestaBase
        {
            /// <summary>
            /// XmlSerializer accepts only true, false, 1 or 0 here; other text makes
            /// deserialization throw.
            /// </summary>
            [XmlElement("tieneError", Namespace = "http://www.ventanillaunica.gob.mx/common/ws/oxml/respuesta")]
            public bool TieneError { get; set; }

            [XmlElement("error", Namespace = "http://www.ventanillaunica.gob.mx/common/ws/oxml/respuesta")]
            public ErrorDetalle Error { get; set; }
        }

        // DETALLE DE ERRORES
        public class ErrorDetalle
        {
            /// <summary>
            /// Each repeated mensaje element adds one string to the list, in document order.
            /// </summary>
            [XmlElement("mensaje", Namespace = "http://www.ventanillaunica.gob.mx/common/ws/oxml/respuesta")]
            public List<string> Mensaje { get; set; }
        }

        public class Mensaje
        {
            /// <summary>
            /// Pairs an error code with its description in the common respuesta namespace.
            /// </summary>
            [XmlElement("codigoError", Namespace = "http://www.ventanillaunica.gob.mx/common/ws/oxml/respuesta")]
            public string CodigoError { get; set; }

            [XmlElement("descripcionError", Namespace = "http://www.ventanillaunica.gob.mx/common/ws/oxml/respuesta")]
            public string DescripcionError { get; set; }
        }

        // ACUSE DE REGISTRO
        public class Acuse
        {
            [XmlElement("numeroOperacion", Namespace = "http://www.ventanillaunica.gob.mx/aga/digitalizar/ws/oxml/DigitalizarDocumento")]
            public string NumeroOperacion { get; set; }

            [XmlElement("horaRecepcion", Namespace = "http://www.ventanillaunica.gob.mx/aga/digitalizar/ws/oxml/DigitalizarDocumento")]
            public string HoraRecepcionRaw { get; set; }  // valor en texto, ej. "2025-04-14 10:22:45"

            /// <summary>
            /// Parsed on every read with DateTime.Parse under the current culture; a null raw value
            /// throws ArgumentNullException and unparseable text throws FormatException.
            /// </summary>
            [XmlIgnore]
            public DateTime HoraRecepcion => DateTime.Parse(HoraRecepcionRaw);

            [XmlElement("mensaje", Namespace = "http://www.ventanillaunica.gob.mx/aga/digitalizar/ws/oxml/DigitalizarDocumento")]
            public string Mensaje { get; set; }
        }
    }
}
