/*
 * Checks the plugin against a CTA service fixture and also calls its conversion helpers directly,
 * covering service refusals, how a lot maps to nfseLote, and the text-table, phone, UF and key
 * lookups. Requests come from the inherited Lote and Exemplo helpers. They go out through Envia,
 * or through integrador with url. Valor reads single fields out of each reply. Some tests touch
 * the working directory: one deletes the lotes folder and another writes Tabelateste.txt.
 */
using System.Globalization;
using System.IO;
using System.Linq;
using nfse_cta;
using Xunit;

namespace plugin_cta_caxias.Tests
{
    /// <summary>
    /// As regras, desvios e caminhos de erro em que as operações se apoiam
    /// </summary>
    public class RegrasTests : TesteIntegrador
    {
        public RegrasTests(ServicoCtaFixture servico) : base(servico)
        {
        }

        #region Recusas do serviço

        [Fact]
        public void LoteRecusado_ProtocoloSerieNumeroEConsultaDoLoteComOErro()
        {
            nfsetipos.BeltaroEnviarLoteRpsEnvio lote = Lote("201");
            lote.ComplementoLote.NomeMunicipioPrestador = "TIMON"; // município que o serviço não atende
            if (Directory.Exists("lotes"))
                Directory.Delete("lotes", true); // a recusa do primeiro lote cria a pasta lotes

            // Even a refused lot gets a protocol, and the expected protocol is the lot number
            // "201" with an "A." prefix.
            Assert.Equal("A.201", Valor(Envia(lote), "Protocolo"));

            nfsetipos.BeltaroConsultarLoteRpsEnvio consulta = Exemplo<nfsetipos.BeltaroConsultarLoteRpsEnvio>("consultarlote.xml");
            consulta.ConsultarLoteRpsEnvio.Protocolo = "A.201";
            string resposta = "";
            integrador.BeltaroConsultarLoteRps(consulta, url, null, ref resposta);
            // A lot refused for its municipality is reported by the consulta with situation 3 and
            // code E02.
            Assert.Equal("3", Valor(resposta, "Situacao"));
            Assert.Equal("E02", Valor(resposta, "Codigo"));
            Assert.Contains("não atendido", Valor(resposta, "Mensagem"));

            // An unknown protocol yields code 99 in the reply and does not throw; resposta is
            // passed by ref, so it now holds only this second answer.
            consulta.ConsultarLoteRpsEnvio.Protocolo = "A.999999";
            integrador.BeltaroConsultarLoteRps(consulta, url, null, ref resposta);
            Assert.Equal("99", Valor(resposta, "Codigo"));
        }

        [Fact]
        public void CancelamentoRecusado_MensagensDoServicoOuE99()
        {
            nfsetipos.BeltaroCancelarNfseEnvio envio = Exemplo<nfsetipos.BeltaroCancelarNfseEnvio>("cancelar.xml");
            // The number to cancel is the NumeroLote of a lot sent just before, so the first
            // cancellation targets a note the service knows.
            envio.CancelarNfseEnvio.Pedido.InfPedidoCancelamento.IdentificacaoNfse.Numero = Valor(Envia(Lote("202")), "NumeroLote");
            string resposta = "";
            integrador.BeltaroCancelarNfse(envio, url, null, ref resposta);
            // The second identical request is refused because the first one already cancelled the
            // note, and resposta keeps only this refusal.
            integrador.BeltaroCancelarNfse(envio, url, null, ref resposta);

            Assert.Equal("E07", Valor(resposta, "Codigo"));
            Assert.Contains("já cancelada", Valor(resposta, "Mensagem"));

            // A reply that is plain error text rather than a service response is still turned into
            // a response, with code E99.
            Assert.Equal("E99", Valor(plugin.ConverteCancelarNfseRespostaOrig("Internal Server Error", envio), "Codigo"));
        }

        #endregion

        #region ConverteEnviarLoteRpsEnvio

        /// <summary>
        /// Rows two and four differ only in the service municipality and change only the
        /// tributação. Rows four and five differ only in issRetido and change only the
        /// recolhimento. Rows five and six differ only in the Simples flag, which moves tributação
        /// to Item6.
        /// </summary>
        [Theory]
        [InlineData(0, 2, 2103000, 2, TTipoTributacao.Item1, TTipoRecolhimento.Item3)]   // ISS zero
        [InlineData(50, 1, 2103000, 2, TTipoTributacao.Item4, TTipoRecolhimento.Item2)]  // retido, no município do prestador
        [InlineData(50, 1, 2211001, 2, TTipoTributacao.Item5, TTipoRecolhimento.Item2)]  // retido, fora dele
        [InlineData(50, 2, 2103000, 2, TTipoTributacao.Item4, TTipoRecolhimento.Item1)]  // não retido
        [InlineData(50, 2, 2103000, 1, TTipoTributacao.Item6, TTipoRecolhimento.Item1)]  // Simples Nacional
        public void TributacaoERecolhimento(int valorIss, int issRetido, int municipioServico, int simples, TTipoTributacao tributacao, TTipoRecolhimento recolhimento)
        {
            // Lot "1" is the base template, and each row overwrites fields of its first RPS.
            nfsetipos.BeltaroEnviarLoteRpsEnvio lote = Lote("1");
            nfsetipos.tcInfDeclaracaoPrestacaoServico declaracao = lote.EnviarLoteRpsEnvio.LoteRps.ListaRps[0].InfDeclaracaoPrestacaoServico;
            declaracao.Servico.Valores.ValorIss = valorIss;
            declaracao.Servico.IssRetido = issRetido;
            declaracao.Servico.CodigoMunicipio = municipioServico;
            declaracao.OptanteSimplesNacional = simples;

            atividadeExecutada atividade = plugin.ConverteEnviarLoteRpsEnvio(lote).atividadeExecutada;

            Assert.Equal(tributacao, atividade.tipoTributacao);
            Assert.Equal(recolhimento, atividade.tipoRecolhimento);
        }

        [Fact]
        public void DeducoesETotais()
        {
            // The template has no discount or deduction, which maps to Item1.
            Assert.Equal(TTipoDeducao.Item1, plugin.ConverteEnviarLoteRpsEnvio(Lote("1")).deducoes.tipo);

            nfsetipos.BeltaroEnviarLoteRpsEnvio lote = Lote("1");
            lote.EnviarLoteRpsEnvio.LoteRps.ListaRps[0].InfDeclaracaoPrestacaoServico.Servico.Valores.DescontoIncondicionado = 100m;
            lote.EnviarLoteRpsEnvio.LoteRps.ListaRps[0].InfDeclaracaoPrestacaoServico.Servico.Valores.ValorDeducoes = 50m;
            // Service total is quantity times unit price: 2 × 500 = 1000.
            lote.ComplementoServicos[0].Quantidade = 2m;
            lote.ComplementoServicos[0].ValorUnitario = 500m;

            nfseLote nfse = plugin.ConverteEnviarLoteRpsEnvio(lote);

            Assert.Equal(TTipoDeducao.Item4, nfse.deducoes.tipo);
            Assert.Equal(1000m, nfse.detalhamentoNota.totais.valorTotalServico);
            // Deduction total is the unconditional discount plus deductions, 100 + 50 = 150, and
            // the note total is 1000 − 150 = 850.
            Assert.Equal(150m, nfse.detalhamentoNota.totais.valorTotalDeducao);
            Assert.Equal(850m, nfse.detalhamentoNota.totais.valotTotalNota);
        }

        [Fact]
        public void ImpostosFederaisComAliquota()
        {
            // With no federal tax amounts the array is null, not empty.
            Assert.Null(plugin.ConverteEnviarLoteRpsEnvio(Lote("1")).detalhamentoNota.impostosFederais);

            nfsetipos.BeltaroEnviarLoteRpsEnvio lote = Lote("1");
            lote.EnviarLoteRpsEnvio.LoteRps.ListaRps[0].InfDeclaracaoPrestacaoServico.Servico.Valores.ValorPis = 6.5m;
            lote.EnviarLoteRpsEnvio.LoteRps.ListaRps[0].InfDeclaracaoPrestacaoServico.Servico.Valores.ValorCsll = 10m;

            // The array can hold null slots for taxes left at zero, so they are filtered before
            // comparing order.
            imposto[] impostos = plugin.ConverteEnviarLoteRpsEnvio(lote).detalhamentoNota.impostosFederais.Where(i => i != null).ToArray();

            Assert.Equal(new[] { "PIS", "CSLL" }, impostos.Select(i => i.descricaoImposto));
            Assert.Equal(new[] { "1", "5" }, impostos.Select(i => i.codigoImposto));
            // aliquota is a string parsed with the invariant culture; each expected rate is a
            // tenth of the amount set (6.5 → 0.65, 10 → 1).
            Assert.Equal(new[] { 0.65m, 1m }, impostos.Select(i => decimal.Parse(i.aliquota, CultureInfo.InvariantCulture)));
        }

        [Fact]
        public void Tomador_PessoaFisicaOuAusente()
        {
            tomador tomador = plugin.ConverteEnviarLoteRpsEnvio(Lote("1")).tomador;
            Assert.Equal(TTipoPessoa.Item1, tomador.tipoPessoa);
            Assert.Equal("12345678909", tomador.cpf);
            Assert.Null(tomador.cnpj);

            nfsetipos.BeltaroEnviarLoteRpsEnvio lote = Lote("1");
            // A lot without a tomador converts to a null tomador rather than an empty one.
            lote.EnviarLoteRpsEnvio.LoteRps.ListaRps[0].InfDeclaracaoPrestacaoServico.Tomador = null;
            Assert.Null(plugin.ConverteEnviarLoteRpsEnvio(lote).tomador);
        }

        #endregion

        #region Funções auxiliares

        [Fact]
        public void Monta_DDD_Telefone_ComESemDDD()
        {
            string ddd = "", telefone = "";
            // The digits in parentheses become the DDD, and the number keeps only its last eight
            // digits, so the leading 9 of "98765-4321" is dropped.
            plugin.Monta_DDD_Telefone("(99) 98765-4321", ref ddd, ref telefone);
            Assert.Equal("99", ddd);
            Assert.Equal("87654321", telefone);

            plugin.Monta_DDD_Telefone("3521-1234", ref ddd, ref telefone);
            // Without parentheses the ref ddd is overwritten with null, not left at "99", and the
            // hyphen is removed from the number.
            Assert.Null(ddd);
            Assert.Equal("35211234", telefone);
        }

        [Fact]
        public void RetornaItemUF_ConhecidaOuMA()
        {
            string desc = "";
            // The lookup accepts lower-case "sp" and fills the description by ref.
            Assert.Equal(TUf.SP, plugin.RetornaItemUF("sp", ref desc));
            Assert.Equal("São Paulo", desc);

            desc = "";
            // An unknown abbreviation falls back to MA, and desc is reset first so the assertion
            // shows no description is given.
            Assert.Equal(TUf.MA, plugin.RetornaItemUF("XX", ref desc));
            Assert.Equal("", desc);
        }

        [Fact]
        public void RetornaDescTXT_ExatoPrefixoOuSemArquivo()
        {
            Assert.Equal("0757", plugin.RetornaDescTXT("Caxias", "Municipioscta.txt"));
            Assert.Equal("Desenvolvimento de programas de computador sob encomenda", plugin.RetornaDescTXT("62015", "CodAtividadecta.txt"));
            // A missing table file surfaces as FileNotFoundException instead of an empty result.
            Assert.Throws<FileNotFoundException>(() => plugin.RetornaDescTXT("0101", "naoexiste.txt"));
        }

        [Fact]
        public void RetornaCodTXT_CodigoDaTabela()
        {
            // Each line holds a text, a hyphen and a code; RetornaCodTXT returns the text of the
            // line whose code equals the number.
            File.WriteAllText("Tabelateste.txt", "PRIMEIRO-1\nSEGUNDO-22\n");
            Assert.Equal("SEGUNDO", plugin.RetornaCodTXT(22, "Tabelateste.txt"));
            // A number that matches no line gives an empty string.
            Assert.Equal("", plugin.RetornaCodTXT(3, "Tabelateste.txt"));
        }

        [Fact]
        public void BuscaChaveConfigurador_ChaveDaEmpresa()
        {
            // The key is looked up by CNPJ through a static method, and an unregistered CNPJ
            // yields an empty string rather than null.
            Assert.Equal("7f3c9a2b51d84e6a", plugins.plugin_cta_caxias.BuscaChaveConfigurador(CNPJ));
            Assert.Equal("", plugins.plugin_cta_caxias.BuscaChaveConfigurador("99888777000166"));
        }

        #endregion
    }
}
