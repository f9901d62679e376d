using System.IO;
using Xunit;

namespace plugin_cta_caxias.Tests
{
    /// <summary>
    /// Uma chamada por operação do plugin, como o Integrador a faz
    /// </summary>
    public class OperacoesTests : TesteIntegrador
    {
        public OperacoesTests(ServicoCtaFixture servico) : base(servico)
        {
        }

        [Fact]
        public void RetornaURLs_DaOsEnderecosPadrao()
        {
            string producao = "", homologacao = "";
            integrador.RetornaURLs(ref producao, ref homologacao);
            Assert.Equal("http://stm.caxias.d2ti.com.br/wsnfselote/RecepcaoNFSePort?wsdl", producao);
            Assert.Equal("http://stm.caxias.d2ti.com.br/wsnfselote/RecepcaoNFSePort?wsdl", homologacao);
        }

        [Fact]
        public void Versao_E2()
        {
            string versao = "";
            integrador.Versao(ref versao);
            Assert.Equal("2", versao);
        }

        [Fact]
        public void EnviarLoteRpsSincrono_NaoImplementado()
        {
            string resposta = "";
            // Zero attempts and zero interval are passed, as the host stub does. The answer is
            // expected to carry the not-implemented text in a Mensagem element.
            integrador.BeltaroEnviarLoteRpsSincrono(Lote("1"), url, null, 0, 0, ref resposta);
            Assert.Contains("EnviarLoteRpsSincrono não implementada", Valor(resposta, "Mensagem"));
        }

        [Fact]
        public void EnviarLoteRps_DaNumeroEProtocoloEGravaOsLotes()
        {
            string resposta = Envia(Lote("101"));

            string numero = Valor(resposta, "NumeroLote");
            string protocolo = Valor(resposta, "Protocolo");
            Assert.NotEqual(numero, protocolo);
            Assert.True(File.Exists(Path.Combine("lotes", CNPJ + "." + protocolo)));
            // This file is named by the RPS number and its series A from the example lot.
            Assert.True(File.Exists(Path.Combine("lotes", CNPJ + ".101.A")));
            Assert.True(File.Exists(Path.Combine("lotes", CNPJ + "." + numero)));
        }

        [Fact]
        public void ConsultarLoteRps_PeloProtocolo()
        {
            string enviada = Envia(Lote("102"));
            nfsetipos.BeltaroConsultarLoteRpsEnvio envio = Exemplo<nfsetipos.BeltaroConsultarLoteRpsEnvio>("consultarlote.xml");
            // The lot is found by the protocol from the send answer. Its note number is expected
            // back as the first Numero element.
            envio.ConsultarLoteRpsEnvio.Protocolo = Valor(enviada, "Protocolo");

            string resposta = "";
            integrador.BeltaroConsultarLoteRps(envio, url, null, ref resposta);

            Assert.Equal("4", Valor(resposta, "Situacao"));
            Assert.Equal(Valor(enviada, "NumeroLote"), Valor(resposta, "Numero"));
        }

        [Fact]
        public void ConsultarNfseRps_PeloNumeroESerie()
        {
            string enviada = Envia(Lote("103"));
            nfsetipos.BeltaroConsultarNfseRpsEnvio envio = Exemplo<nfsetipos.BeltaroConsultarNfseRpsEnvio>("consultarnfserps.xml");
            // Only the RPS number is replaced; the series and the provider come from the example
            // file.
            envio.ConsultarNfseRpsEnvio.IdentificacaoRps.Numero = "103";

            string resposta = "";
            integrador.BeltaroConsultarNfseRps(envio, url, null, ref resposta);

            Assert.Equal(Valor(enviada, "NumeroLote"), Valor(resposta, "Numero"));
            Assert.Contains("<Numero>103</Numero><Serie>A</Serie>", resposta);
        }

        [Fact]
        public void ConsultarNfse_PeloNumeroTambemComOAnoNaFrente()
        {
            string numero = Valor(Envia(Lote("104")), "NumeroLote");
            nfsetipos.BeltaroConsultarNfseEnvio envio = Exemplo<nfsetipos.BeltaroConsultarNfseEnvio>("consultarnfse.xml");

            // The second request puts 2026 in front of the number padded to 11 digits. For
            // example, note 7 becomes 202600000000007 (4 + 11 characters), and both forms must
            // find note 7.
            foreach (string pedido in new[] { numero, "2026" + numero.PadLeft(11, '0') })
            {
                envio.ConsultarNfseFaixaEnvio.Faixa.NumeroNfseInicial = pedido;
                string resposta = "";
                integrador.BeltaroConsultarNfse(envio, url, null, ref resposta);
                Assert.Equal(numero, Valor(resposta, "Numero"));
                Assert.Contains("<Numero>104</Numero>", resposta);
            }
        }

        [Fact]
        public void CancelarNfse_ConfirmaOCancelamento()
        {
            string numero = Valor(Envia(Lote("105")), "NumeroLote");
            nfsetipos.BeltaroCancelarNfseEnvio envio = Exemplo<nfsetipos.BeltaroCancelarNfseEnvio>("cancelar.xml");
            // The note comes from a lot sent by this test alone, so it has not been cancelled
            // before this request.
            envio.CancelarNfseEnvio.Pedido.InfPedidoCancelamento.IdentificacaoNfse.Numero = numero;

            string resposta = "";
            integrador.BeltaroCancelarNfse(envio, url, null, ref resposta);

            Assert.Contains("<Confirmacao>", resposta);
            // The cancelled note's number is expected as the first Numero element in the
            // confirmation.
            Assert.Equal(numero, Valor(resposta, "Numero"));
        }
    }
}
