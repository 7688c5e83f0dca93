/*
 * Maps a digitalization SOAP reply onto nested classes for XmlSerializer: Envelope, then Body,
 * then registroDigitalizarDocumentoServiceResponse, which holds respuestaBase (error flag and
 * messages) and acuse (the receipt). Element names and namespaces must match the reply exactly,
 * because XmlSerializer skips elements it does not know and leaves the matching property unset.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using System;

namespace VucemDLL.Models
{
    public class RespuestaVucemDigitalizacionXML
    {
        [XmlRoot(ElementName = "Envelope", Namespace = "http://schemas.xmlsoap.org/soap/envelope/")]
        public class Envelope
        {
            [XmlElement(ElementName = "Body", Namespace = "http://schemas.xmlsoap.org/soap/envelope/")]
            public Body Body { get; set; }
        }

        public class Body
        {
            [XmlElement(ElementName = "registroDigitalizarDocumentoServiceResponse", Namespace = "http://www.ventanillaunica.gob.mx/aga/digitalizar/ws/oxml/")]
            public RegistroResponse RegistroResponse { get; set; }
        }

        public class RegistroResponse
        {
            [XmlElement(ElementName = "respuestaBase", Namespace = "http://www.ventanillaunica.gob.mx/aga/digitalizar/ws/oxml/DigitalizarDocumento")]
            public RespuestaBase RespuestaBase { get; set; }

            [XmlElement(ElementName = "acuse", Namespace = "http://www.ventanillaunica.gob.mx/aga/digitalizar/ws/oxml/DigitalizarDocumento")]
            public Acuse Acuse { get; set; }
        }

        public class RespuestaBase
        {
            /// <summary>
            /// tieneError and error are read with an empty namespace, so they must be unqualified
            /// in the reply, unlike the qualified children of acuse.
            /// </summary>
            [XmlElement("tieneError", Namespace = "")]
            public bool TieneError { get; set; }

            [XmlElement("error", Namespace = "")]
            public ErrorDetalle Error { get; set; }
            
    }

    public class ErrorDetalle
    {
        [XmlElement("mensaje", Namespace = "")]
        public List<string> Mensajes { get; set; }
    }

    public class Acuse
    {
        [XmlElement("numeroOperacion", Namespace = "http://www.ventanillaunica.gob.mx/aga/digitalizar/ws/oxml/DigitalizarDocumento")]
        public long NumeroOperacion { get; set; }

        [XmlElement("horaRecepcion", Namespace = "http://www.ventanillaunica.gob.mx/aga/digitalizar/ws/oxml/DigitalizarDocumento")]
        public string HoraRecepcionRaw { get; set; }   // 👈 guardamos el texto crudo

        [XmlIgnore] // 👈 que no la serialice directo
        public DateTime HoraRecepcion
        {
            // The raw text is parsed on every read with DateTime.Parse and the current culture; a
            // missing horaRecepcion leaves the text null, and reading this then throws
            // ArgumentNullException.
            get { return DateTime.Parse(HoraRecepcionRaw); }
        }

        [XmlElement("mensaje", Namespace = "http://www.ventanillaunica.gob.mx/aga/digitalizar/ws/oxml/DigitalizarDocumento")]
        public string Mensaje { get; set; }
    }
    }
}
