using System.Xml.Serialization;
using nfse_cta;

namespace nfse_cta
{

    /// <summary>
    /// Root of an invoice submission; field order here is the element order the serializer writes.
    /// </summary>
    [System.Xml.Serialization.XmlRootAttribute(Namespace = "http://www.ctaconsult.com/nfse", IsNullable = false)]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://www.ctaconsult.com/nfse")]
    public class nfseLote
    {

        public string codigoMunicipio;

        public string dtEmissao;

        public TBoolean notaIntermediada;

        public autenticacao autenticacao;

        public prestador prestador;

        public tomador tomador;

        public intermediador intermediador;

        public atividadeExecutada atividadeExecutada;

        public deducoes deducoes;

        public detalhamentoNota detalhamentoNota;
    }
}
