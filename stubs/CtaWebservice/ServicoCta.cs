// Stand-in of the city's NFS-e web service, which can't be reached here: answers the plug-in proxies'
// SOAP executar on RecepcaoNFSePort and CancelamentoNFSePort under a loopback prefix, issuing and
// cancelling notes in memory for the companies and tokens of empresas.xml.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Xml.Linq;

namespace CtaWebservice
{
    public class ServicoCta
    {
        private const string MUNICIPIO = "0757";
        private static readonly XNamespace NS = "http://www.ctaconsult.com/nfse";
        private static readonly XNamespace SOAP = "http://schemas.xmlsoap.org/soap/envelope/";

        private class Nota
        {
            public string chaveSeguranca;
            public bool cancelada;
        }

        private readonly HttpListener listener = new HttpListener();
        private readonly Dictionary<string, string> tokens = new Dictionary<string, string>();
        private readonly Dictionary<string, int> ultimaNota = new Dictionary<string, int>();
        private readonly Dictionary<string, Nota> notas = new Dictionary<string, Nota>();
        private int ultimoProtocolo = 100000;

        #region ======= Início e atendimento ==========
        public ServicoCta(string prefixo)
        {
            XDocument empresas = XDocument.Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "empresas.xml"));
            foreach (XElement empresa in empresas.Root.Elements("empresa"))
                tokens[(string)empresa.Attribute("cnpj")] = (string)empresa.Attribute("token");

            listener.Prefixes.Add(prefixo);
        }

        public void Inicia()
        {
            listener.Start();
            new Thread(Atende) { IsBackground = true }.Start();
        }

        public void Para()
        {
            listener.Close();
        }

        private void Atende()
        {
            while (true)
            {
                HttpListenerContext contexto;
                try
                {
                    contexto = listener.GetContext();
                }
                catch (Exception)
                {
                    return; // serviço parado
                }

                string porta = contexto.Request.Url.AbsolutePath;
                XDocument pedido = XDocument.Load(contexto.Request.InputStream);
                string cabecalho = pedido.Descendants("cabecalho").First().Value;
                string dados = pedido.Descendants("dados").First().Value;

                string retorno;
                lock (notas)
                {
                    if (porta.EndsWith("/RecepcaoNFSePort"))
                        retorno = Recepcao(cabecalho, dados);
                    else if (porta.EndsWith("/CancelamentoNFSePort"))
                        retorno = Cancelamento(cabecalho, dados);
                    else
                        retorno = null;
                }

                if (retorno == null)
                {
                    contexto.Response.StatusCode = 404;
                    contexto.Response.Close();
                    continue;
                }

                XElement envelope = new XElement(SOAP + "Envelope", new XAttribute(XNamespace.Xmlns + "soap", SOAP),
                    new XElement(SOAP + "Body", new XElement(NS + "executarResponse", new XElement("return", retorno))));
                byte[] corpo = Encoding.UTF8.GetBytes(envelope.ToString(SaveOptions.DisableFormatting));
                contexto.Response.ContentType = "text/xml; charset=utf-8";
                contexto.Response.ContentLength64 = corpo.Length;
                contexto.Response.OutputStream.Write(corpo, 0, corpo.Length);
                contexto.Response.Close();
            }
        }
        #endregion

        #region ======= Recepção ==========
        private string Recepcao(string cabecalho, string dados)
        {
            XDocument.Parse(cabecalho);
            XElement lote = XDocument.Parse(dados).Root;
            XElement prestador = lote.Element(NS + "prestador");
            string documento = (string)prestador.Element(NS + "cnpj") ?? (string)prestador.Element(NS + "cpf");
            string token = (string)lote.Element(NS + "autenticacao").Element(NS + "token");
            string municipio = (string)lote.Element(NS + "codigoMunicipio");

            List<string[]> erros = new List<string[]>();
            string tokenEmpresa;
            if (documento == null || !tokens.TryGetValue(documento, out tokenEmpresa) || tokenEmpresa != token)
                erros.Add(new[] { "E01", "Token de autenticação inválido para o prestador " + documento });
            if (municipio != MUNICIPIO)
                erros.Add(new[] { "E02", "Município " + municipio + " não atendido por este serviço" });
            if (!DataValida((string)lote.Element(NS + "dtEmissao")))
                erros.Add(new[] { "E03", "Data de emissão inválida: " + (string)lote.Element(NS + "dtEmissao") });
            if (!lote.Descendants(NS + "itensServico").Elements(NS + "item").Any())
                erros.Add(new[] { "E04", "Lote sem itens de serviço" });
            if (erros.Count > 0)
                return Erros("retornoNfseLote", erros);

            int numero;
            ultimaNota.TryGetValue(documento, out numero);
            ultimaNota[documento] = ++numero;
            Nota nota = new Nota { chaveSeguranca = Guid.NewGuid().ToString("N").Substring(0, 10).ToUpper() };
            notas[documento + "." + numero] = nota;

            return new XElement(NS + "retornoNfseLote",
                new XElement(NS + "numeroNota", numero),
                new XElement(NS + "chaveSeguranca", nota.chaveSeguranca),
                new XElement(NS + "protocolo", ++ultimoProtocolo)).ToString(SaveOptions.DisableFormatting);
        }
        #endregion

        #region ======= Cancelamento ==========
        private string Cancelamento(string cabecalho, string dados)
        {
            XDocument.Parse(cabecalho);
            XElement pedido = XDocument.Parse(dados).Root;
            string token = (string)pedido.Element(NS + "autenticacao").Element(NS + "token");
            string documento = tokens.Where(t => t.Value == token).Select(t => t.Key).FirstOrDefault();
            string numero = (string)pedido.Element(NS + "numeroNota");

            List<string[]> erros = new List<string[]>();
            if (!DataValida((string)pedido.Element(NS + "dtEmissao")))
                erros.Add(new[] { "E03", "Data de emissão inválida: " + (string)pedido.Element(NS + "dtEmissao") });

            Nota nota = null;
            if (documento == null || !notas.TryGetValue(documento + "." + numero, out nota))
                erros.Add(new[] { "E05", "NFS-e " + numero + " não encontrada" });
            else if (nota.chaveSeguranca != (string)pedido.Element(NS + "chaveSeguranca"))
                erros.Add(new[] { "E06", "Chave de segurança inválida para a NFS-e " + numero });
            else if (nota.cancelada)
                erros.Add(new[] { "E07", "NFS-e " + numero + " já cancelada" });
            if (erros.Count > 0)
                return Erros("retornoCancelamentoNfseLote", erros);

            nota.cancelada = true;
            return new XElement(NS + "retornoCancelamentoNfseLote",
                new XElement(NS + "numeroNota", numero)).ToString(SaveOptions.DisableFormatting);
        }
        #endregion

        private static bool DataValida(string data)
        {
            DateTime dt;
            return DateTime.TryParseExact(data, "yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture, DateTimeStyles.None, out dt);
        }

        private static string Erros(string raiz, List<string[]> erros)
        {
            return new XElement(NS + raiz, erros.Select(e =>
                new XElement(NS + "erro", new XElement(NS + "codigo", e[0]), new XElement(NS + "descricao", e[1])))).ToString(SaveOptions.DisableFormatting);
        }

        public static void Main(string[] args)
        {
            new ServicoCta(args[0]).Inicia();
            Console.WriteLine("Serviço de NFS-e (stand-in) atendendo em " + args[0]);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
