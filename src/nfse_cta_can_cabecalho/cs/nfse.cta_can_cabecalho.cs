/*
 * Declares the header sent with a cancellation batch: a free-text versao string and an ambiente
 * value whose TAmb members serialize as "1" or "2".
 */
using System.Xml.Serialization;
using nfse_cta_can_cabecalho.cs;

namespace nfse_cta_can_cabecalho.cs
{

    [System.Xml.Serialization.XmlRootAttribute(Namespace = "http://www.ctaconsult.com/nfse", IsNullable = false)]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://www.ctaconsult.com/nfse")]
    public class cabecalhoCancelamentoNfseLote
    {

        public string versao;

        /// <summary>
        /// An enum with no Specified flag, so it writes "1" when left unset.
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
