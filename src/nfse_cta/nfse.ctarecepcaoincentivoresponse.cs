/*
 * Defines the nested element types that make up an invoice batch: the token, the three parties
 * with their address, the executed activity and place of service, the deduction block, and the
 * detail with service items, totals and federal taxes. Each class is also marked as a possible XML
 * root, so XmlSerializer can write any of them alone as well as inside nfseLote. Array fields get
 * a wrapper element named after the field through XmlArrayItem, while the three wrapper classes at
 * the end repeat their entries directly under their own element.
 */
using System.Xml.Serialization;
using nfse_cta;

namespace nfse_cta
{

    /// <summary>
    /// Carries only the token. If the token is null, that element is omitted and autenticacao is
    /// written empty.
    /// </summary>
    [System.Xml.Serialization.XmlRootAttribute(Namespace = "http://www.ctaconsult.com/nfse", IsNullable = false)]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://www.ctaconsult.com/nfse")]
    public class autenticacao
    {
        public string token;
    }

    [System.Xml.Serialization.XmlRootAttribute(Namespace = "http://www.ctaconsult.com/nfse", IsNullable = false)]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://www.ctaconsult.com/nfse")]
    public class imposto
    {

        public string codigoImposto;

        public string descricaoImposto;

        public string aliquota;

        public decimal valorImposto;

        /// <summary>
        /// Written as an nItem attribute on the imposto element rather than as a child element.
        /// </summary>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string nItem;
    }

    [System.Xml.Serialization.XmlRootAttribute(Namespace = "http://www.ctaconsult.com/nfse", IsNullable = false)]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://www.ctaconsult.com/nfse")]
    public class totais
    {

        /// <summary>
        /// The element name is taken verbatim from the field. Every totals field is a decimal with
        /// no Specified flag, so each is always written, as 0 when left unset.
        /// </summary>
        public decimal valotTotalNota;

        public decimal valorTotalServico;

        public decimal valorTotalDeducao;

        public decimal valorTotalISS;

        public decimal valorReducaoBC;
    }

    [System.Xml.Serialization.XmlRootAttribute(Namespace = "http://www.ctaconsult.com/nfse", IsNullable = false)]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://www.ctaconsult.com/nfse")]
    public class item
    {
        public TBoolean tributavel;

        public string descricao;

        public string quantidade;

        public decimal valorUnitario;

        public decimal valorTotal;

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string nItem;
    }

    [System.Xml.Serialization.XmlRootAttribute(Namespace = "http://www.ctaconsult.com/nfse", IsNullable = false)]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://www.ctaconsult.com/nfse")]
    public class detalhamentoNota
    {

        public string descricaoNota;

        /// <summary>
        /// Serialized as an itensServico wrapper with one item element per entry. IsNullable =
        /// false keeps null entries from being emitted as nil elements.
        /// </summary>
        [System.Xml.Serialization.XmlArrayItemAttribute(IsNullable = false)]
        public item[] itensServico;

        public totais totais;

        [System.Xml.Serialization.XmlArrayItemAttribute(IsNullable = false)]
        public imposto[] impostosFederais;
    }
    /// <summary>
    /// One entry of the deduction map. numeroNota, codigoTipo and tipoValor use single-member
    /// enums, so each of these elements can only carry "1".
    /// </summary>
    [System.Xml.Serialization.XmlRootAttribute(Namespace = "http://www.ctaconsult.com/nfse", IsNullable = false)]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://www.ctaconsult.com/nfse")]
    public class itemMapa
    {

        public TTipoPessoa tipoPessoa;

        public string cpf;

        public string cnpj;

        public TNota numeroNota;

        public TTipoItemDeducao codigoTipo;

        public string descricaoTipo;

        public TTipoValorDeducao tipoValor;

        public decimal valorNota;

        public decimal valorDecucao;

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string nItem;
    }

    [System.Xml.Serialization.XmlRootAttribute(Namespace = "http://www.ctaconsult.com/nfse", IsNullable = false)]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://www.ctaconsult.com/nfse")]
    public class deducoes
    {
        /// <summary>
        /// tipo is always written. The mapa array becomes a mapa wrapper of itemMapa elements,
        /// built from these attributes rather than from the separate mapa class.
        /// </summary>
        public TTipoDeducao tipo;

        [System.Xml.Serialization.XmlArrayItemAttribute(IsNullable = false)]
        public itemMapa[] mapa;

        public string percentual;

        public decimal valor;

        /// <summary>
        /// XmlSerializer checks this flag before writing valor. If it is false, the valor element
        /// is omitted even when valor holds a number. When reading, it is set to true if the
        /// element is present.
        /// </summary>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool valorSpecified;
    }

    [System.Xml.Serialization.XmlRootAttribute(Namespace = "http://www.ctaconsult.com/nfse", IsNullable = false)]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://www.ctaconsult.com/nfse")]
    public class localPrestacao
    {

        public TUf codigoEstado;

        public string descricaoEstado;

        public string codigoMunipio;

        public string descricaoMunicipio;
    }

    [System.Xml.Serialization.XmlRootAttribute(Namespace = "http://www.ctaconsult.com/nfse", IsNullable = false)]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://www.ctaconsult.com/nfse")]
    public class atividadeExecutada
    {

        public string codigoServico;

        public string descricaoServico;

        public string codigoAtividade;

        public string descricaoAtividade;

        public localPrestacao localPrestacao;

        /// <summary>
        /// Both enums are value types with no Specified flag, so they are always written and
        /// default to "1" when not set.
        /// </summary>
        public TTipoTributacao tipoTributacao;

        public TTipoRecolhimento tipoRecolhimento;

        public string aliquota;
    }

    [System.Xml.Serialization.XmlRootAttribute(Namespace = "http://www.ctaconsult.com/nfse", IsNullable = false)]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://www.ctaconsult.com/nfse")]
    public class intermediador
    {
        /// <summary>
        /// cpf and cnpj are separate strings, and whichever stays null is left out of the XML.
        /// Nothing here ties that choice to tipoPessoa.
        /// </summary>
        public TTipoPessoa tipoPessoa;

        public string cpf;

        public string cnpj;

        public string inscricaoMunicipal;

        public string razaoSocial;

        public endereco endereco;

        public string email;

        public string telefoneDdd;

        public string telefoneNumero;
    }

    [System.Xml.Serialization.XmlRootAttribute(Namespace = "http://www.ctaconsult.com/nfse", IsNullable = false)]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://www.ctaconsult.com/nfse")]
    public class endereco
    {
        public string logradouro;

        public string complemento;

        public string bairro;

        /// <summary>
        /// An int with no Specified flag, so it is always written, as 0 when not assigned.
        /// </summary>
        public int cep;

        public string codigoMunipio;

        public string descricaoMunicipio;

        public TUf codigoEstado;

        public string descricaoEstado;
    }

    [System.Xml.Serialization.XmlRootAttribute(Namespace = "http://www.ctaconsult.com/nfse", IsNullable = false)]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://www.ctaconsult.com/nfse")]
    public class tomador
    {

        public TBoolean tomadorIdentificado;

        public TTipoPessoa tipoPessoa;

        /// <summary>
        /// Unlike in prestador and intermediador, tipoPessoa here is written only when this flag is
        /// true, which lets a taker be sent without a person type.
        /// </summary>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool tipoPessoaSpecified;

        public string cpf;

        public string cnpj;

        public string inscricaoMunicipal;

        public string razaoSocial;

        public TBoolean exterior;

        /// <summary>
        /// Same convention for exterior: if this is false, the element is left out entirely.
        /// </summary>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool exteriorSpecified;

        public endereco endereco;

        public string email;

        public string telefoneDdd;

        public string telefoneNumero;

        public string apelido;
    }

    [System.Xml.Serialization.XmlRootAttribute(Namespace = "http://www.ctaconsult.com/nfse", IsNullable = false)]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://www.ctaconsult.com/nfse")]
    public class prestador
    {
        public TTipoPessoa tipoPessoa;

        public string cpf;

        public string cnpj;

        public string inscricaoMunicipal;

        public string razaoSocial;

        public endereco endereco;

        public string email;

        public string telefoneDdd;

        public string telefoneNumero;
    }

    /// <summary>
    /// Used as a root, this writes itemMapa elements directly under mapa, the same shape the
    /// deducoes.mapa field produces through XmlArrayItem.
    /// </summary>
    [System.Xml.Serialization.XmlRootAttribute(Namespace = "http://www.ctaconsult.com/nfse", IsNullable = false)]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://www.ctaconsult.com/nfse")]
    public class mapa
    {

        [System.Xml.Serialization.XmlElementAttribute("itemMapa")]
        public itemMapa[] itemMapa;
    }

    /// <summary>
    /// Writes each entry as an item element directly under itensServico, matching the wrapper that
    /// detalhamentoNota.itensServico produces.
    /// </summary>
    [System.Xml.Serialization.XmlRootAttribute(Namespace = "http://www.ctaconsult.com/nfse", IsNullable = false)]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://www.ctaconsult.com/nfse")]
    public class itensServico
    {

        [System.Xml.Serialization.XmlElementAttribute("item")]
        public item[] item;
    }

    /// <summary>
    /// Same pattern, with imposto elements directly under impostosFederais.
    /// </summary>
    [System.Xml.Serialization.XmlRootAttribute(Namespace = "http://www.ctaconsult.com/nfse", IsNullable = false)]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://www.ctaconsult.com/nfse")]
    public class impostosFederais
    {

        [System.Xml.Serialization.XmlElementAttribute("imposto")]
        public imposto[] imposto;

    }
}
