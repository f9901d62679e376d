// Stand-in of the host program (the Integrador), which can't be had here: it creates the plug-in as
// nfsecomum.IPluginSolucao, reads one request file, calls one operation and prints the answer.
using System;
using System.Globalization;
using System.IO;
using System.Threading;
using System.Xml.Serialization;

namespace Integrador
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            // como nas máquinas do Integrador: datas dd/MM/yyyy HH:mm:ss
            Thread.CurrentThread.CurrentCulture = new CultureInfo("pt-BR");

            nfsecomum.IPluginSolucao plugin = new plugins.plugin_cta_caxias();
            string resposta = "";

            switch (args.Length > 0 ? args[0] : "")
            {
                case "urls":
                    string producao = "", homologacao = "";
                    plugin.RetornaURLs(ref producao, ref homologacao);
                    resposta = producao + Environment.NewLine + homologacao;
                    break;
                case "versao":
                    plugin.Versao(ref resposta);
                    break;
                case "enviar":
                    plugin.BeltaroEnviarLoteRps(Le<nfsetipos.BeltaroEnviarLoteRpsEnvio>(args[1]), args[2], null, ref resposta);
                    break;
                case "enviarsincrono":
                    plugin.BeltaroEnviarLoteRpsSincrono(Le<nfsetipos.BeltaroEnviarLoteRpsEnvio>(args[1]), args[2], null, 0, 0, ref resposta);
                    break;
                case "consultarlote":
                    plugin.BeltaroConsultarLoteRps(Le<nfsetipos.BeltaroConsultarLoteRpsEnvio>(args[1]), args[2], null, ref resposta);
                    break;
                case "consultarnfserps":
                    plugin.BeltaroConsultarNfseRps(Le<nfsetipos.BeltaroConsultarNfseRpsEnvio>(args[1]), args[2], null, ref resposta);
                    break;
                case "consultarnfse":
                    plugin.BeltaroConsultarNfse(Le<nfsetipos.BeltaroConsultarNfseEnvio>(args[1]), args[2], null, ref resposta);
                    break;
                case "cancelar":
                    plugin.BeltaroCancelarNfse(Le<nfsetipos.BeltaroCancelarNfseEnvio>(args[1]), args[2], null, ref resposta);
                    break;
                default:
                    Console.Error.WriteLine("Uso: Integrador.exe urls | versao | OPERACAO PEDIDO.xml URL");
                    Console.Error.WriteLine("OPERACAO: enviar, enviarsincrono, consultarlote, consultarnfserps, consultarnfse, cancelar");
                    return 1;
            }

            Console.WriteLine(resposta);
            return 0;
        }

        /// <summary>
        /// Lê o pedido do Integrador gravado no arquivo
        /// </summary>
        public static T Le<T>(string arquivo)
        {
            using (StreamReader leitor = new StreamReader(arquivo))
            {
                return (T)new XmlSerializer(typeof(T)).Deserialize(leitor);
            }
        }
    }
}
