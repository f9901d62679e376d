/*
 * Declares the root request document for submitting a service invoice batch and the enumerations
 * its fields use, all mapped for XmlSerializer into one shared XML namespace. The caller fills in
 * an nfseLote, together with the nested party, activity, deduction and detail objects declared in
 * the nfse_cta namespace, and serializes it as a single element tree. Every enum except TUf
 * carries XmlEnum attributes, so its members write their quoted digit rather than their own name.
 */
using System.Xml.Serialization;
using nfse_cta;

namespace nfse_cta
{

    /// <summary>
    /// Root element of the batch. Each public field becomes a child element named exactly like the
    /// field, so renaming a field changes the XML the receiver sees. Reference fields left null are
    /// omitted, while the enum field is always written.
    /// </summary>
    [System.Xml.Serialization.XmlRootAttribute(Namespace = "http://www.ctaconsult.com/nfse", IsNullable = false)]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://www.ctaconsult.com/nfse")]
    public class nfseLote
    {

        public string codigoMunicipio;

        /// <summary>
        /// Held as a string, so the serializer writes whatever text is assigned, with no date
        /// formatting applied.
        /// </summary>
        public string dtEmissao;

        /// <summary>
        /// An enum has no Specified companion here, so an unset value defaults to Item1 and is
        /// written as "1".
        /// </summary>
        public TBoolean notaIntermediada;

        public autenticacao autenticacao;

        public prestador prestador;

        public tomador tomador;

        public intermediador intermediador;

        public atividadeExecutada atividadeExecutada;

        public deducoes deducoes;

        public detalhamentoNota detalhamentoNota;
    }

    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://www.ctaconsult.com/nfse")]
    public enum TBoolean
    {

        [System.Xml.Serialization.XmlEnumAttribute("1")]
        Item1,

        [System.Xml.Serialization.XmlEnumAttribute("2")]
        Item2,
    }

    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://www.ctaconsult.com/nfse")]
    public enum TTipoPessoa
    {

        [System.Xml.Serialization.XmlEnumAttribute("1")]
        Item1,

        [System.Xml.Serialization.XmlEnumAttribute("2")]
        Item2,
    }

    /// <summary>
    /// Member names follow the written digits, not positions: Item4 is the second member yet writes
    /// "4".
    /// </summary>
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://www.ctaconsult.com/nfse")]
    public enum TTipoTributacao
    {

        [System.Xml.Serialization.XmlEnumAttribute("1")]
        Item1,

        [System.Xml.Serialization.XmlEnumAttribute("4")]
        Item4,

        [System.Xml.Serialization.XmlEnumAttribute("5")]
        Item5,

        [System.Xml.Serialization.XmlEnumAttribute("6")]
        Item6,
    }

    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://www.ctaconsult.com/nfse")]
    public enum TTipoRecolhimento
    {

        [System.Xml.Serialization.XmlEnumAttribute("1")]
        Item1,

        [System.Xml.Serialization.XmlEnumAttribute("2")]
        Item2,

        [System.Xml.Serialization.XmlEnumAttribute("3")]
        Item3,
    }

    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://www.ctaconsult.com/nfse")]
    public enum TTipoDeducao
    {

        [System.Xml.Serialization.XmlEnumAttribute("1")]
        Item1,

        [System.Xml.Serialization.XmlEnumAttribute("4")]
        Item4,
    }

    /// <summary>
    /// Has no XmlEnum attributes, so each member serializes as its own name; SP, for example, is
    /// written as "SP".
    /// </summary>
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://www.ctaconsult.com/nfse")]
    public enum TUf
    {

        AC,

        AM,

        AP,

        BA,

        CE,

        DF,

        ES,

        GO,

        MA,

        MG,

        MS,

        MT,

        PA,

        PB,

        PE,

        PI,

        PR,

        RJ,

        RN,

        RO,

        RR,

        RS,

        SC,

        SE,

        SP,

        TO,
    }

    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://www.ctaconsult.com/nfse")]
    public enum TTipoItemDeducao
    {

        [System.Xml.Serialization.XmlEnumAttribute("1")]
        Item1,
    }

    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://www.ctaconsult.com/nfse")]
    public enum TTipoValorDeducao
    {

        [System.Xml.Serialization.XmlEnumAttribute("1")]
        Item1,
    }

    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://www.ctaconsult.com/nfse")]
    public enum TNota
    {

        [System.Xml.Serialization.XmlEnumAttribute("1")]
        Item1,
    }
}
