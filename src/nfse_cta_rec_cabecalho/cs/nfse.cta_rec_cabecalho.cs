/*
 * Declares the header for a submission batch. It has the same shape as the cancellation header but
 * is rooted at cabecalhoNfseLote and uses its own TAmb type.
 */
using System.Xml.Serialization;
using nfse_cta_rec_cabecalho.cs;

namespace nfse_cta_rec_cabecalho.cs
{

    [System.Xml.Serialization.XmlRootAttribute(Namespace = "http://www.ctaconsult.com/nfse", IsNullable = false)]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://www.ctaconsult.com/nfse")]
    public class cabecalhoNfseLote
    {

        public string versao;

        /// <summary>
        /// Defaults to Item1, written as "1", when not assigned.
        /// </summary>
        public TAmb ambiente;
    }

    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://www.ctaconsult.com/nfse")]
    public enum TAmb
    {

        [System.Xml.Serialization.XmlEnumAttribute("1")]
        Item1,

        [System.Xml.Serialization.XmlEnumAttribute("2")]
        Item2,
    }
}
