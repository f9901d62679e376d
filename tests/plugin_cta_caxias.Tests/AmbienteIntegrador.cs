using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Xml.Linq;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace plugin_cta_caxias.Tests
{
    /// <summary>
    /// O serviço de NFS-e (stand-in) numa porta livre do loopback, aberto uma vez para os testes
    /// </summary>
    public class ServicoCtaFixture : IDisposable
    {
        public readonly string Url;
        private readonly CtaWebservice.ServicoCta servico;

        public ServicoCtaFixture()
        {
            // Port 0 makes the OS choose a free port. The listener is stopped again right away so
            // that HttpListener can bind to that port.
            TcpListener livre = new TcpListener(IPAddress.Loopback, 0);
            livre.Start();
            int porta = ((IPEndPoint)livre.LocalEndpoint).Port;
            livre.Stop();

            Url = "http://127.0.0.1:" + porta + "/wsnfselote/";
            servico = new CtaWebservice.ServicoCta(Url);
            servico.Inicia();
        }

        public void Dispose()
        {
            servico.Para();
        }
    }

    /// <summary>
    /// xUnit creates ServicoCtaFixture once for every class marked [Collection("Integrador")] and
    /// disposes it after the last of those classes.
    /// </summary>
    [CollectionDefinition("Integrador")]
    public class ColecaoIntegrador : ICollectionFixture<ServicoCtaFixture>
    {
    }

    /// <summary>
    /// Chama o plugin como o Integrador: cultura pt-BR, pasta de trabalho com os arquivos do plugin
    /// </summary>
    [Collection("Integrador")]
    public abstract class TesteIntegrador
    {
        /// <summary>
        /// The tests build file names in the lotes folder from this value, so it has to be the
        /// provider's CNPJ in exemplos/enviar.xml.
        /// </summary>
        protected const string CNPJ = "11222333000181";
        protected readonly plugins.plugin_cta_caxias plugin = new plugins.plugin_cta_caxias();
        /// <summary>
        /// This is the same instance as plugin, typed as the interface so that calls go through
        /// IPluginSolucao as the host makes them.
        /// </summary>
        protected readonly nfsecomum.IPluginSolucao integrador;
        protected readonly string url;

        protected TesteIntegrador(ServicoCtaFixture servico)
        {
            integrador = plugin;
            url = servico.Url;
            Thread.CurrentThread.CurrentCulture = new CultureInfo("pt-BR");
            // Relative paths such as exemplos and lotes resolve against the test output folder.
            Directory.SetCurrentDirectory(AppDomain.CurrentDomain.BaseDirectory);
        }

        protected static T Exemplo<T>(string nome)
        {
            return Integrador.Program.Le<T>(Path.Combine("exemplos", nome));
        }

        /// <summary>
        /// O lote de exemplo com outro número de RPS
        /// </summary>
        protected static nfsetipos.BeltaroEnviarLoteRpsEnvio Lote(string numeroRps)
        {
            // Each call reads a fresh copy of the example. The RPS number is changed in the lot
            // and in both complements that identify that RPS. Each test passes its own number (101
            // to 105), so lookups by RPS find that test's note even though the service and the
            // lotes folder are shared.
            nfsetipos.BeltaroEnviarLoteRpsEnvio envio = Exemplo<nfsetipos.BeltaroEnviarLoteRpsEnvio>("enviar.xml");
            envio.EnviarLoteRpsEnvio.LoteRps.ListaRps[0].InfDeclaracaoPrestacaoServico.Rps.IdentificacaoRps.Numero = numeroRps;
            envio.ComplementoRps[0].IdentificacaoRps.Numero = numeroRps;
            envio.ComplementoServicos[0].IdentificacaoRps.Numero = numeroRps;
            return envio;
        }

        protected string Envia(nfsetipos.BeltaroEnviarLoteRpsEnvio envio)
        {
            string resposta = "";
            integrador.BeltaroEnviarLoteRps(envio, url, null, ref resposta);
            return resposta;
        }

        protected static string Valor(string resposta, string elemento)
        {
            // Returns the first element in document order whose local name matches, ignoring
            // namespaces, and throws if there is none. For example, when a query answer holds the
            // note's Numero before the RPS's Numero, the note number is the one returned.
            return XDocument.Parse(resposta).Descendants().First(e => e.Name.LocalName == elemento).Value;
        }
    }
}
