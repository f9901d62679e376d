// Stand-in of the host's library nfsetipos: the requests that the Integrador hands to a plug-in
// (ABRASF 2.01 names, plus the Integrador's complements), with only the members the plug-in reads.
using System;

namespace nfsetipos
{
    #region Pedidos do Integrador

    public class BeltaroEnviarLoteRpsEnvio
    {
        public EnviarLoteRpsEnvio EnviarLoteRpsEnvio;

        public tcComplementoLote ComplementoLote;

        [System.Xml.Serialization.XmlElementAttribute("ComplementoRps")]
        public tcComplementoRps[] ComplementoRps;

        [System.Xml.Serialization.XmlElementAttribute("ComplementoServicos")]
        public tcComplementoServico[] ComplementoServicos;

        /// <summary>
        /// "h" homologação, "p" produção
        /// </summary>
        public string Ambiente;
    }

    public class BeltaroConsultarLoteRpsEnvio
    {
        public ConsultarLoteRpsEnvio ConsultarLoteRpsEnvio;
    }

    public class BeltaroConsultarNfseRpsEnvio
    {
        public ConsultarNfseRpsEnvio ConsultarNfseRpsEnvio;
    }

    public class BeltaroConsultarNfseEnvio
    {
        public ConsultarNfseFaixaEnvio ConsultarNfseFaixaEnvio;
    }

    public class BeltaroCancelarNfseEnvio
    {
        public CancelarNfseEnvio CancelarNfseEnvio;

        public string Ambiente;
    }

    #endregion

    #region Mensagens ABRASF

    public class EnviarLoteRpsEnvio
    {
        public tcLoteRps LoteRps;
    }

    public class ConsultarLoteRpsEnvio
    {
        public tcIdentificacaoPrestador Prestador;

        public string Protocolo;
    }

    public class ConsultarNfseRpsEnvio
    {
        public tcIdentificacaoRps IdentificacaoRps;

        public tcIdentificacaoPrestador Prestador;
    }

    public class ConsultarNfseFaixaEnvio
    {
        public tcIdentificacaoPrestador Prestador;

        public ConsultarNfseFaixaEnvioFaixa Faixa;
    }

    public class ConsultarNfseFaixaEnvioFaixa
    {
        public string NumeroNfseInicial;
    }

    public class CancelarNfseEnvio
    {
        public tcPedidoCancelamento Pedido;
    }

    public class ListaMensagemRetorno
    {
        [System.Xml.Serialization.XmlElementAttribute("MensagemRetorno")]
        public tcMensagemRetorno[] MensagemRetorno;
    }

    public class ListaMensagemRetornoLote
    {
        [System.Xml.Serialization.XmlElementAttribute("MensagemRetorno")]
        public tcMensagemRetornoLote[] MensagemRetorno;
    }

    #endregion

    #region Tipos ABRASF

    public enum ItemChoiceType
    {
        Cnpj,

        Cpf,
    }

    public class tcCpfCnpj
    {
        [System.Xml.Serialization.XmlElementAttribute("Cnpj", typeof(string))]
        [System.Xml.Serialization.XmlElementAttribute("Cpf", typeof(string))]
        [System.Xml.Serialization.XmlChoiceIdentifierAttribute("ItemElementName")]
        public string Item;

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public ItemChoiceType ItemElementName;
    }

    public class tcLoteRps
    {
        public string NumeroLote;

        public tcCpfCnpj CpfCnpj;

        [System.Xml.Serialization.XmlArrayItemAttribute("Rps", IsNullable = false)]
        public tcDeclaracaoPrestacaoServico[] ListaRps;
    }

    public class tcDeclaracaoPrestacaoServico
    {
        public tcInfDeclaracaoPrestacaoServico InfDeclaracaoPrestacaoServico;
    }

    public class tcInfDeclaracaoPrestacaoServico
    {
        public tcInfRps Rps;

        public tcDadosServico Servico;

        public tcDadosTomador Tomador;

        public int OptanteSimplesNacional;
    }

    public class tcInfRps
    {
        public tcIdentificacaoRps IdentificacaoRps;

        public DateTime DataEmissao;
    }

    public class tcIdentificacaoRps
    {
        public string Numero;

        public string Serie;

        public int Tipo;
    }

    public class tcDadosServico
    {
        public tcValoresDeclaracaoServico Valores;

        public int IssRetido;

        public string ItemListaServico;

        public string CodigoTributacaoMunicipio;

        public string Discriminacao;

        public int CodigoMunicipio;
    }

    public class tcValoresDeclaracaoServico
    {
        public decimal ValorDeducoes;

        public decimal ValorPis;

        public decimal ValorCofins;

        public decimal ValorInss;

        public decimal ValorIr;

        public decimal ValorCsll;

        public decimal ValorIss;

        public decimal Aliquota;

        public decimal DescontoIncondicionado;

        public decimal DescontoCondicionado;
    }

    public class tcIdentificacaoPrestador
    {
        public tcCpfCnpj CpfCnpj;

        public string InscricaoMunicipal;
    }

    public class tcIdentificacaoTomador
    {
        public tcCpfCnpj CpfCnpj;

        public string InscricaoMunicipal;
    }

    public class tcDadosPrestador
    {
        public tcIdentificacaoPrestador IdentificacaoPrestador;

        public string RazaoSocial;

        public tcEndereco Endereco;

        public tcContato Contato;
    }

    public class tcDadosTomador
    {
        public tcIdentificacaoTomador IdentificacaoTomador;

        public string RazaoSocial;

        public tcEndereco Endereco;

        public tcContato Contato;
    }

    public class tcEndereco
    {
        public string Endereco;

        public string Numero;

        public string Complemento;

        public string Bairro;

        public int CodigoMunicipio;

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool CodigoMunicipioSpecified;

        public string Uf;

        public int CodigoPais;

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool CodigoPaisSpecified;

        public string Cep;
    }

    public class tcContato
    {
        public string Telefone;

        public string Email;
    }

    public class tcPedidoCancelamento
    {
        public tcInfPedidoCancelamento InfPedidoCancelamento;
    }

    public class tcInfPedidoCancelamento
    {
        public tcIdentificacaoNfse IdentificacaoNfse;
    }

    public class tcIdentificacaoNfse
    {
        public string Numero;

        public tcCpfCnpj CpfCnpj;

        public string InscricaoMunicipal;

        public int CodigoMunicipio;
    }

    public class tcMensagemRetorno
    {
        public string Codigo;

        public string Mensagem;

        public string Correcao;
    }

    public class tcMensagemRetornoLote
    {
        public tcIdentificacaoRps IdentificacaoRps;

        public string Codigo;

        public string Mensagem;
    }

    public class tcInfNfse
    {
        public string Id;

        public string Numero;

        public string CodigoVerificacao;

        public DateTime DataEmissao;

        public string NfseSubstituida;

        public string OutrasInformacoes;

        public tcValoresNfse ValoresNfse;

        public decimal ValorCredito;

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ValorCreditoSpecified;

        public tcEndereco EnderecoPrestadorServico;

        public tcIdentificacaoOrgaoGerador OrgaoGerador;

        public tcDeclaracaoPrestacaoServico DeclaracaoPrestacaoServico;
    }

    public class tcValoresNfse
    {
        public decimal BaseCalculo;

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool BaseCalculoSpecified;

        public decimal Aliquota;

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool AliquotaSpecified;

        public decimal ValorIss;

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ValorIssSpecified;

        public decimal ValorLiquidoNfse;
    }

    public class tcIdentificacaoOrgaoGerador
    {
        public int CodigoMunicipio;

        public string Uf;
    }

    #endregion

    #region Complementos do Integrador

    public class tcComplementoLote
    {
        public tcDadosPrestador DadosPrestador;

        public string NomeMunicipioPrestador;
    }

    public class tcComplementoRps
    {
        public tcIdentificacaoRps IdentificacaoRps;

        public string NomeMunicipioTomador;

        public string Observacao;
    }

    public class tcComplementoServico
    {
        public tcIdentificacaoRps IdentificacaoRps;

        public tcDadosServico Servico;

        public decimal Quantidade;

        public decimal ValorUnitario;
    }

    #endregion
}
