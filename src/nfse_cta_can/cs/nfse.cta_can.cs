/*
 * Declares the batch cancellation request. cancelamentoNfseLote carries the municipality code,
 * date, token, note number and security key for XmlSerializer. Its autenticacao and TNota are
 * separate types in this namespace, shaped like the same-named submission types.
 */
using System.Xml.Serialization;
using nfse_cta_can.cs;

namespace nfse_cta_can.cs
{

    [System.Xml.Serialization.XmlRootAttribute(Namespace = "http://www.ctaconsult.com/nfse", IsNullable = false)]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://www.ctaconsult.com/nfse")]
    public class cancelamentoNfseLote
    {

        public string codigoMunicipio;

        public string dtEmissao;

        public autenticacao autenticacao;

        /// <summary>
        /// TNota has a single member, so this element can only carry "1".
        /// </summary>
        public TNota numeroNota;

        public string chaveSeguranca;
    }
}

namespace nfse_cta_can.cs
{

    [System.Xml.Serialization.XmlRootAttribute(Namespace = "http://www.ctaconsult.com/nfse", IsNullable = false)]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://www.ctaconsult.com/nfse")]
    public class autenticacao
    {

        public string token;
    }

    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://www.ctaconsult.com/nfse")]
    public enum TNota
    {

        [System.Xml.Serialization.XmlEnumAttribute("1")]
        Item1,
    }
}
