/*
 * Connects one municipal NFS-e web service to the integrator through nfsecomum.IPluginSolucao. Lot
 * submission and cancellation call the remote SOAP proxies, while every query is answered from
 * text files the plugin writes itself. BeltaroEnviarLoteRps converts the integrator's ABRASF-style
 * request into an nfse_cta.nfseLote, serializes it with a header and calls RecepcaoNFSeService. On
 * success it writes three seven-line records under the relative folder lotes, keyed by protocol,
 * by RPS number and series, and by note number. The Consultar methods and
 * ConverteCancelarNfseEnvio read those records back, so a query or cancellation works only after a
 * successful send from the same working directory. A failed send instead stores a ready
 * ConsultarLoteRpsResposta under a dotted protocol, and BeltaroConsultarLoteRps recognises it by
 * the dot.
 */
using System;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using nfsecomum;
using System.Net;
using System.Xml;
using System.Net.Security;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using proxy_can;
using proxy_cta;
using nfse_cta;

namespace plugins
{
    /// <summary>
    /// Destinado a conter a implementação de meios para a comunicação com
    /// Webservices
    /// <remarks>Todos os métodos e propriedades deverão ser documentados</remarks>
    /// </summary>
    public class plugin_cta_caxias : nfsecomum.IPluginSolucao
    {
        #region ========== Métodos Utilitários da Solução ==============
        // ***************
        //  - Todo método entre as marcações 'Região' e 'Fim Região' que começa com beltaro_ não deverá ser alterado, exceto pelos comandos de LOG na ABA Operação
        //    Existem métodos introduzidos dentro dessa região por liberdade na implementação e do desejo que deverão ser aos poucos encontrados alternativas 
        //    para remover esses métodos dessa região
        // ***************
        const string VERSAONOVA = "2";
        /// <summary>
        /// Text written to the log at the start of several operations; the integrator receives
        /// VERSAONOVA from Versao instead.
        /// </summary>
        private const string VERSAO = "v2 20/07/2018";
        /// <summary>
        /// Namespace passed to ValidadorXml.ValidaXML together with the header XSD file names when
        /// the send and cancel headers are checked.
        /// </summary>
        private const string NAMESPACE = "http://www.ctaconsult.com/nfse";

        #region ======= beltaroRetornaURLs ================
        /// <summary>
        /// Método obrigatório que fornece URLs iniciais de Homogolocação e Produção dos 
        /// Webservices da prefeitura
        /// </summary>
        /// <remarks>
        /// Se o programador/administrador da prefeitura desejar ele tem alternativa de retornar
        /// nos próximos métodos outra URL não está informada na ABA Operação. Mas é importante
        /// restornar nessa camada uma URL default em caso de impossibilidade de controle fino da camada superior
        /// </remarks>
        public void RetornaURLs(ref string producao, ref string homologacao)
        {
            // Production and homologation get the same endpoint; it ends in RecepcaoNFSePort?wsdl,
            // which configuraUrl strips before appending the operation, so the cancel call can
            // reuse this base address.
            producao = "http://stm.caxias.d2ti.com.br/wsnfselote/RecepcaoNFSePort?wsdl";
            homologacao = "http://stm.caxias.d2ti.com.br/wsnfselote/RecepcaoNFSePort?wsdl";
        }
        #endregion

        #region ======= beltaroVersao ==========

        /// <summary>
        /// Método obrigatório que permite o retorno da versão do plugin
        /// Desde a Versão 32 do Integrador, a '1' tem sido usada para indicar que o Integrador
        /// está trabalhando na versão 1 do plugin
        /// </summary>
        public void Versao(ref string versao)
        {
            // Reports VERSAONOVA, not the longer VERSAO text, as the plugin version.
            versao = VERSAONOVA;
        }
        #endregion

        #region ====== beltaroValidaCertificado ========
        /// <summary>
        /// Método privado que permite validar um determinado certificado.
        /// Este método é privado pois não há a necessidade de invocação pela camada superior (integrador) 
        /// uma vez que o mesmo será chamado posteriormente por um proxy (Especialização da classe SOAPHttpClientProtocol).
        /// </summary>
        /// <returns>True/False</returns>
        /// <remarks>
        /// Há possibilidade desse parâmetro ser utilizado futuramente caso seja
        /// removida alguma formatação de certificado por problemas de assinatura no XML por parte do SEFAZ
        /// </remarks>
        private static bool ValidaCertificado(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
        {
            // Logs the certificate name and accepts the server certificate only when the TLS
            // handshake reported no policy errors; the parameter list matches
            // RemoteCertificateValidationCallback.
            Log.WriteLine("Validando certificado: " + certificate.GetName());
            return sslPolicyErrors == SslPolicyErrors.None;
        }
        #endregion

        #region ======= beltaroEnviarLoteRps =========
        /// <summary>
        /// Método obrigatório que define a forma e o tipo de comunicação com o Webservice
        /// de recebimento de Lotes de RPS
        /// </summary>
        public void BeltaroEnviarLoteRps(
            nfsetipos.BeltaroEnviarLoteRpsEnvio envio,
            string url,
            X509Certificate2 certificado,
            ref string resposta)
        {
            // Only the first RPS of ListaRps is read here and in ConverteEnviarLoteRpsEnvio, so a
            // lot is handled as a single note.
            Log.WriteLine("plugin_cta_caxias BeltaroEnviarLoteRps " + VERSAO);

            #region Convertendo envio da nossa versão para a versão CTA

            // converte o enviar lote da nossa versão para a versão CTA
            nfse_cta.nfseLote dEnvio = ConverteEnviarLoteRpsEnvio(envio);

            // Serializes the converted lot into memory and decodes the bytes as UTF-8 to get the
            // body string sent to the service; 512000 is only the stream's starting capacity, not
            // a limit.
            Stream ms = new System.IO.MemoryStream(512000);
            XmlSerializer serializer = new XmlSerializer(typeof(nfse_cta.nfseLote));
            serializer.Serialize(ms, dEnvio);
            ms.Seek(0, SeekOrigin.Begin);
            byte[] tempBuffer = new byte[ms.Length];
            ms.Read(tempBuffer, 0, (int)ms.Length);
            string vEnvioString = Encoding.UTF8.GetString(tempBuffer);

            Log.WriteLine("ENVIO convertido\r\n" + vEnvioString);

            // cabecalho
 
            nfse_cta_rec_cabecalho.cs.cabecalhoNfseLote cabecalho =
                criaCabecalho(envio.Ambiente);

            // The header is serialized the same way, with ambiente chosen by criaCabecalho from
            // envio.Ambiente.
            Stream ms2 = new System.IO.MemoryStream(512000);
            XmlSerializer serializer2 = new XmlSerializer(typeof(nfse_cta_rec_cabecalho.cs.cabecalhoNfseLote));
            serializer2.Serialize(ms2, cabecalho);
            ms2.Seek(0, SeekOrigin.Begin);
            byte[] tempBuffer2 = new byte[ms2.Length];
            ms2.Read(tempBuffer2, 0, (int)ms2.Length);
            string cabecalhoXML = Encoding.UTF8.GetString(tempBuffer2);

            Log.WriteLine("ENVIO CABECALHO convertido\r\n" + cabecalhoXML);

            // Parses the body and takes OuterXml back, so a malformed body throws here before any
            // network call; the logged and sent text is this re-emitted form.
            XmlDocument docxassinar = new XmlDocument();
            docxassinar.LoadXml(vEnvioString);

            vEnvioString = docxassinar.OuterXml;
            Log.WriteLine("ENVIO assinado\r\n" + vEnvioString);

            XmlDocument docxmlCabec = new XmlDocument();
            docxmlCabec.LoadXml(cabecalhoXML);
            // Only the header is checked against an XSD before sending; what a schema failure does
            // is decided inside ValidadorXml.
            ValidadorXml.ValidaXML(NAMESPACE, "CabecalhoRecepcaoNFSe_v1.00_caxias.xsd", docxmlCabec);


            #endregion

            #region Chamada do Webservice, e retorno da msg

            proxy_cta.RecepcaoNFSeService servico = new proxy_cta.RecepcaoNFSeService();

            // configuraUrl strips RecepcaoNFSePort?wsdl from the configured address and appends it
            // again, so a bare base address and a full WSDL address reach the same endpoint; for
            // example, base/ becomes base/RecepcaoNFSePort?wsdl.
            servico.Url = configuraUrl(url, "RecepcaoNFSePort?wsdl");
            Log.WriteLine("url = " + servico.Url);

            // ServicePointManager settings are process-wide, so they also apply to other
            // HttpWebRequest-based calls in the process; the 100-continue handshake is turned off
            // and TLS 1.0 to 1.2 are allowed.
            ServicePointManager.Expect100Continue = false;
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12 | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls;

            // The client certificate is attached only when the address begins with lowercase
            // https; StartsWith is case-sensitive here, so an address in capitals sends no
            // certificate.
            if (url.StartsWith("https"))
            {
                servico.ClientCertificates.Add(certificado);
            }

            // The proxy takes the header and the body as two XML strings and returns the service's
            // reply as a string, which is parsed below.
            var retorno = servico.executar(cabecalhoXML, vEnvioString);

            Log.WriteLine("RESPOSTA\r\n" + retorno);

            #endregion




            #region Montando a resposta...

            XmlDocument xd = new XmlDocument();
            xd.LoadXml(retorno);

            string respostalinx = "";

            // A chaveSeguranca element anywhere in the reply, in any namespace, is the only
            // success test. The reply must then also contain protocolo and numeroNota; if either
            // is missing, the [0] lookups below return null and throw NullReferenceException.
            var listaChavesSeguranca = xd.GetElementsByTagName("chaveSeguranca", "*");
            if (listaChavesSeguranca != null && listaChavesSeguranca.Count > 0)
            {

                Log.WriteLine("Nota efetivada - número verificação = " + listaChavesSeguranca[0].InnerText);

                var listaNumeroNota = xd.GetElementsByTagName("numeroNota", "*");

                var listaProtocol = xd.GetElementsByTagName("protocolo", "*");

                // The lotes folder is relative to the current directory; every file-backed query
                // method below reads from the same place.
                if (!Directory.Exists("lotes"))
                    Directory.CreateDirectory("lotes");

                // salvando os dados do envio
                string arqlote = envio.EnviarLoteRpsEnvio.LoteRps.CpfCnpj.Item + "." + listaProtocol[0].InnerText;
                // dtaux is taken once so all three records store the same send time. The first
                // record is keyed CpfCnpj.protocolo, which BeltaroConsultarLoteRps opens when the
                // integrator queries with the protocol returned below.
                DateTime dtaux = DateTime.Now;
                // A StreamWriter opened on a path overwrites an existing file, so a resend with
                // the same key replaces the earlier record.
                StreamWriter arqlinx = new StreamWriter("lotes\\" + arqlote);

                // The line order is the record format read back by the Consultar methods and
                // ConverteCancelarNfseEnvio: RPS number, series, type, RPS issue date, send time,
                // note number, security key. Int64.Parse drops leading zeros, so 000123 is written
                // as 123, and a non-numeric number throws after the service has already answered.
                arqlinx.WriteLine(Int64.Parse(envio.EnviarLoteRpsEnvio.LoteRps.ListaRps[0].InfDeclaracaoPrestacaoServico.Rps.IdentificacaoRps.Numero));
                arqlinx.WriteLine(envio.EnviarLoteRpsEnvio.LoteRps.ListaRps[0].InfDeclaracaoPrestacaoServico.Rps.IdentificacaoRps.Serie);
                arqlinx.WriteLine(envio.EnviarLoteRpsEnvio.LoteRps.ListaRps[0].InfDeclaracaoPrestacaoServico.Rps.IdentificacaoRps.Tipo);
                arqlinx.WriteLine(envio.EnviarLoteRpsEnvio.LoteRps.ListaRps[0].InfDeclaracaoPrestacaoServico.Rps.DataEmissao.ToString("yyyy-MM-ddTHH:mm:ss"));

                arqlinx.WriteLine(dtaux.ToString("yyyy-MM-ddTHH:mm:ss"));  // data de envio no formato anterior
                arqlinx.WriteLine(listaNumeroNota[0].InnerText);
                arqlinx.WriteLine(listaChavesSeguranca[0].InnerText);

                arqlinx.Close();


                // The second key is CpfCnpj.numero.serie, with the number passed through
                // long.Parse, so RPS 00045 in series A gives CNPJ.45.A. BeltaroConsultarNfseRps
                // rebuilds this name from the Numero it receives, so that value must match without
                // leading zeros.
                arqlote = envio.EnviarLoteRpsEnvio.LoteRps.CpfCnpj.Item + "." + long.Parse(envio.EnviarLoteRpsEnvio.LoteRps.ListaRps[0].InfDeclaracaoPrestacaoServico.Rps.IdentificacaoRps.Numero).ToString() + "." + envio.EnviarLoteRpsEnvio.LoteRps.ListaRps[0].InfDeclaracaoPrestacaoServico.Rps.IdentificacaoRps.Serie;
                arqlinx = new StreamWriter("lotes\\" + arqlote);

                arqlinx.WriteLine(Int64.Parse(envio.EnviarLoteRpsEnvio.LoteRps.ListaRps[0].InfDeclaracaoPrestacaoServico.Rps.IdentificacaoRps.Numero));
                arqlinx.WriteLine(envio.EnviarLoteRpsEnvio.LoteRps.ListaRps[0].InfDeclaracaoPrestacaoServico.Rps.IdentificacaoRps.Serie);
                arqlinx.WriteLine(envio.EnviarLoteRpsEnvio.LoteRps.ListaRps[0].InfDeclaracaoPrestacaoServico.Rps.IdentificacaoRps.Tipo);
                arqlinx.WriteLine(envio.EnviarLoteRpsEnvio.LoteRps.ListaRps[0].InfDeclaracaoPrestacaoServico.Rps.DataEmissao.ToString("yyyy-MM-ddTHH:mm:ss"));

                arqlinx.WriteLine(dtaux.ToString("yyyy-MM-ddTHH:mm:ss"));  // data de envio no formato anterior
                arqlinx.WriteLine(listaNumeroNota[0].InnerText);
                arqlinx.WriteLine(listaChavesSeguranca[0].InnerText);

                arqlinx.Close();
                // The third key is CpfCnpj.numeroNota, used by BeltaroConsultarNfse and
                // ConverteCancelarNfseEnvio; both reduce the requested note number with int.Parse
                // before building the name.
                arqlote = envio.EnviarLoteRpsEnvio.LoteRps.CpfCnpj.Item + "." + listaNumeroNota[0].InnerText;
                arqlinx = new StreamWriter("lotes\\" + arqlote);
                arqlinx.WriteLine(Int64.Parse(envio.EnviarLoteRpsEnvio.LoteRps.ListaRps[0].InfDeclaracaoPrestacaoServico.Rps.IdentificacaoRps.Numero));
                arqlinx.WriteLine(envio.EnviarLoteRpsEnvio.LoteRps.ListaRps[0].InfDeclaracaoPrestacaoServico.Rps.IdentificacaoRps.Serie);
                arqlinx.WriteLine(envio.EnviarLoteRpsEnvio.LoteRps.ListaRps[0].InfDeclaracaoPrestacaoServico.Rps.IdentificacaoRps.Tipo);
                arqlinx.WriteLine(envio.EnviarLoteRpsEnvio.LoteRps.ListaRps[0].InfDeclaracaoPrestacaoServico.Rps.DataEmissao.ToString("yyyy-MM-ddTHH:mm:ss"));


                arqlinx.WriteLine(dtaux.ToString("yyyy-MM-ddTHH:mm:ss"));  // data de envio no formato anterior
                arqlinx.WriteLine(listaNumeroNota[0].InnerText);
                arqlinx.WriteLine(listaChavesSeguranca[0].InnerText);
                arqlinx.Close();

                // The synthetic ABRASF answer puts the service's note number in NumeroLote and the
                // RPS issue date, not the receipt time, in DataRecebimento. Protocolo is the
                // service's protocol, which later lot queries use to find the seven-line record.
                resposta = @"<EnviarLoteRpsResposta xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance"" xmlns:xsd=""http://www.w3.org/2001/XMLSchema"" xmlns=""http://www.abrasf.org.br/nfse.xsd"">" +
                    "<NumeroLote>" + listaNumeroNota[0].InnerText +
                    "</NumeroLote><DataRecebimento>" + envio.EnviarLoteRpsEnvio.LoteRps.ListaRps[0].InfDeclaracaoPrestacaoServico.Rps.DataEmissao.ToString("yyyy-MM-ddTHH:mm:ss") +
                    "</DataRecebimento>" +
                    "<Protocolo>" + listaProtocol[0].InnerText +
                    "</Protocolo></EnviarLoteRpsResposta>";
            }
            else
            {
                // On the failure path, every erro element in the reply becomes one
                // MensagemRetorno. Code and text are taken from children named codigo and
                // descricao by local name, so their order does not matter and a missing one stays
                // empty.
                var listaErros = xd.GetElementsByTagName("erro", "*");
                Log.WriteLine("Lista erros : " + listaErros.Count + "|" + (listaErros.Count > 0 ? listaErros[0].InnerText : ""));

                if (listaErros != null && listaErros.Count > 0)
                {
                    for (int i = 0; i < listaErros.Count; i++)
                    {
                        var nodoerro = listaErros[i];

                        Log.WriteLine("erro: " + nodoerro.InnerText);
                        string coderro = "";
                        string descerro = "";
                        foreach (var filhosErro in nodoerro.ChildNodes)
                        {
                            var ndfilhos = (XmlNode)filhosErro;
                            if (ndfilhos.LocalName.Equals("codigo"))
                                coderro = ndfilhos.InnerText;
                            else
                                if (ndfilhos.LocalName.Equals("descricao"))
                                descerro = ndfilhos.InnerText;
                        }

                        // SecurityElement.Escape turns characters such as < and & into entities,
                        // so the service's texts cannot break the XML built here.
                        respostalinx = respostalinx +
                        "<MensagemRetorno>" +
                        "<Codigo>" + System.Security.SecurityElement.Escape(coderro) +
                        "</Codigo>" +
                        "<Mensagem>" + System.Security.SecurityElement.Escape(descerro) +
                        "</Mensagem>" +
                        "</MensagemRetorno>";
                    }
                }




                // 2017/03/02 - Evitar que número RPS seja duplicado caso a prefeitura caia no rollback interno e não gravar o lote
                //              simular que deu certo o envio o que gravará os arquivos RPS e consequentemente não duplicará os RPS quando a prefeitura voltar a funcionar
                nfsetipos.tcIdentificacaoRps idchave = envio.ComplementoRps != null ? envio.ComplementoRps[0].IdentificacaoRps : envio.EnviarLoteRpsEnvio.LoteRps.ListaRps[0].InfDeclaracaoPrestacaoServico.Rps.IdentificacaoRps;
                // Even on failure the integrator gets an EnviarLoteRpsResposta, with Protocolo set
                // to serie.numero. The pair comes from the first ComplementoRps entry, or from the
                // RPS when there is none; series A number 12 gives A.12. The dot makes
                // BeltaroConsultarLoteRps read the error file stored below instead of a seven-line
                // record.
                string chavescta = idchave.Serie + "." + idchave.Numero;
                // NumeroLote here is the integrator's own lot number, because the service issued
                // no note number.
                resposta = @"<EnviarLoteRpsResposta xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance"" xmlns:xsd=""http://www.w3.org/2001/XMLSchema"" xmlns=""http://www.abrasf.org.br/nfse.xsd"">" +
                    "<NumeroLote>" + envio.EnviarLoteRpsEnvio.LoteRps.NumeroLote +
                    "</NumeroLote><DataRecebimento>" + envio.EnviarLoteRpsEnvio.LoteRps.ListaRps[0].InfDeclaracaoPrestacaoServico.Rps.DataEmissao.ToString("yyyy-MM-ddTHH:mm:ss") +
                    "</DataRecebimento>" +
                    "<Protocolo>" + chavescta +
                    "</Protocolo></EnviarLoteRpsResposta>";

                // The stored query answer carries Situacao 3 and the collected messages; with no
                // erro elements the ListaMensagemRetorno is empty.
                string respostaloteerro = "<ConsultarLoteRpsResposta xmlns=\"http://www.abrasf.org.br/nfse.xsd\">" +
                                            "<Situacao>3</Situacao><ListaMensagemRetorno>" +
                                            respostalinx +
                                            "</ListaMensagemRetorno></ConsultarLoteRpsResposta>";

                // The file is stored as CpfCnpj.serie.numero, the same name that
                // LeArquivoConsultarloteRpsResposta rebuilds from the prestador CNPJ and the
                // dotted protocol.
                string arqloteerro = envio.EnviarLoteRpsEnvio.LoteRps.CpfCnpj.Item + "." + chavescta;
                GravaRetornoConsultarLote(respostaloteerro, arqloteerro);
            }
            #endregion

        }
        #endregion

        #region ======= beltaroEnviarLoteRpsSincrono ======
        /// <summary>
        /// Método não obrigatório que define a forma e o tipo de comunicação com o Webservice
        /// de recebimento de Lote de RPS síncrono
        /// </summary>
        public void BeltaroEnviarLoteRpsSincrono(
            nfsetipos.BeltaroEnviarLoteRpsEnvio envio,
            string url,
            X509Certificate2 certificado,
            int tentativas,
            int intervalo,
            ref string resposta)
        {
            // tentativas and intervalo are ignored; the synchronous send is reported as not
            // implemented, with the response text from Rotinas.OperacaoNaoImplementada.
            Log.WriteLine("plugin_cta_caxias BeltaroEnviarLoteRpsSincrono " + VERSAO);

            resposta = Rotinas.OperacaoNaoImplementada("EnviarLoteRpsSincrono");
        }
        #endregion

        #region ======= beltaroConsultarLoteRps ===========
        /// <summary>
        /// Método obrigatório que define a forma e o tipo de comunicação com o Webservice
        /// de consulta de lote
        /// </summary>
        public void BeltaroConsultarLoteRps(
            nfsetipos.BeltaroConsultarLoteRpsEnvio envio,
            string url,
            X509Certificate2 certificado,
            ref string resposta)
        {
            Log.WriteLine("plugin_cta_caxias BeltaroConsultarLoteRps " + VERSAO);

            // A protocol without a dot comes from a successful send and names a seven-line record.
            // A dotted protocol is the serie.numero key of a failed send, and its stored
            // ConsultarLoteRpsResposta is returned as it is.
            if (!envio.ConsultarLoteRpsEnvio.Protocolo.Contains("."))
            {
                string arqlote = envio.ConsultarLoteRpsEnvio.Prestador.CpfCnpj.Item + "." + envio.ConsultarLoteRpsEnvio.Protocolo;
                // A missing record throws an IOException here, whereas the dotted branch turns a
                // missing file into a Situacao 3 message.
                StreamReader arqlinx = new StreamReader("lotes\\" + arqlote);

                // Reads the seven lines in the order BeltaroEnviarLoteRps wrote them; a shorter
                // file yields null for the missing lines, which concatenate as empty text.
                string numrps = arqlinx.ReadLine();
                string serier = arqlinx.ReadLine();
                string tiporps = arqlinx.ReadLine();
                string dtlote = arqlinx.ReadLine();

                string dtretorno = arqlinx.ReadLine();
                string numero = arqlinx.ReadLine();
                string chave = arqlinx.ReadLine();


                arqlinx.Close();

                // Rebuilds a Situacao 4 answer with one CompNfse. The note's DataEmissao is the
                // send time recorded by this plugin, the RPS DataEmissao is the original RPS date,
                // and Status is fixed at 0.
                resposta = "<ConsultarLoteRpsResposta xmlns=\"http://www.abrasf.org.br/nfse.xsd\">"
                    + "<Situacao>4</Situacao><ListaNfse><CompNfse><Nfse><InfNfse><Numero>" + numero + "</Numero>"
                    + "<CodigoVerificacao>" + chave + "</CodigoVerificacao>" +
                    "<DataEmissao>" + dtretorno + "</DataEmissao>" +
                    "<DeclaracaoPrestacaoServico><InfDeclaracaoPrestacaoServico><Rps><IdentificacaoRps><Numero>" + numrps + "</Numero>" +
                    "<Serie>" + serier + "</Serie>" +
                    "<Tipo>" + tiporps + "</Tipo></IdentificacaoRps>" +
                    "<DataEmissao>" + dtlote + "</DataEmissao>" +
                    " <Status>0</Status></Rps></InfDeclaracaoPrestacaoServico></DeclaracaoPrestacaoServico></InfNfse></Nfse></CompNfse></ListaNfse></ConsultarLoteRpsResposta>";
            }
            else
            {
                // Returns the single line stored by GravaRetornoConsultarLote, or a generated
                // error answer if it cannot be read.
                resposta = LeArquivoConsultarloteRpsResposta(envio.ConsultarLoteRpsEnvio.Prestador.CpfCnpj.Item, envio.ConsultarLoteRpsEnvio.Protocolo);
            }
        }
        #endregion

        #region ======= beltaroConsultarNfseRps ===========
        /// <summary>
        /// Método obrigatório que define a forma e o tipo de comunicação com o Webservice
        /// de Consulta de uma Nfse à partir do Recibo Provisório de Serviços
        /// </summary>
        public void BeltaroConsultarNfseRps(
            nfsetipos.BeltaroConsultarNfseRpsEnvio envio,
            string url,
            X509Certificate2 certificado,
            ref string resposta)
        {
            // Opens the CpfCnpj.numero.serie record written at send time. Numero is used as
            // received, so it must equal the long.Parse result stored in the file name, without
            // leading zeros. A missing record throws an IOException.
            string arqlote = envio.ConsultarNfseRpsEnvio.Prestador.CpfCnpj.Item + "." + envio.ConsultarNfseRpsEnvio.IdentificacaoRps.Numero + "." + envio.ConsultarNfseRpsEnvio.IdentificacaoRps.Serie;
            StreamReader arqlinx = new StreamReader("lotes\\" + arqlote);

            string numrps = arqlinx.ReadLine();
            string serier = arqlinx.ReadLine();
            string tiporps = arqlinx.ReadLine();
            string dtlote = arqlinx.ReadLine();

            string dtretorno = arqlinx.ReadLine();
            string numero = arqlinx.ReadLine();
            string chave = arqlinx.ReadLine();
            arqlinx.Close();
            // Same XML body as the lot query, wrapped in ConsultarNfseRpsResposta and without
            // Situacao or ListaNfse.
            resposta = "<ConsultarNfseRpsResposta xmlns=\"http://www.abrasf.org.br/nfse.xsd\">"
                    + "<CompNfse><Nfse><InfNfse><Numero>" + numero + "</Numero>"
                    + "<CodigoVerificacao>" + chave + "</CodigoVerificacao>" +
                    "<DataEmissao>" + dtretorno + "</DataEmissao>" +
                    "<DeclaracaoPrestacaoServico><InfDeclaracaoPrestacaoServico><Rps><IdentificacaoRps><Numero>" + numrps + "</Numero>" +
                    "<Serie>" + serier + "</Serie>" +
                    "<Tipo>" + tiporps + "</Tipo></IdentificacaoRps>" +
                    "<DataEmissao>" + dtlote + "</DataEmissao>" +
                    " <Status>0</Status></Rps></InfDeclaracaoPrestacaoServico></DeclaracaoPrestacaoServico></InfNfse></Nfse></CompNfse></ConsultarNfseRpsResposta>";
        }
        #endregion

        #region ======= beltaroConsultarNfse ===========
        /// <summary>
        /// Método obrigatório que define a forma e o tipo de comunicação com o Webservice
        /// de consulta de Nfse
        /// </summary>
        public void BeltaroConsultarNfse(
            nfsetipos.BeltaroConsultarNfseEnvio envio,
            string url,
            X509Certificate2 certificado,
            ref string resposta)
        {
            Log.WriteLine("plugin_giap BeltaroConsultarNfse " + VERSAO);

            // A note number longer than 11 characters after trimming loses its first four
            // characters, then int.Parse drops leading zeros: 123400000057 becomes 00000057, then
            // 57, naming CpfCnpj.57. Values above int.MaxValue throw OverflowException. Only
            // NumeroNfseInicial is read, so the answer holds one note.
            string sNumero = envio.ConsultarNfseFaixaEnvio.Faixa.NumeroNfseInicial.Trim().Length > 11 ? envio.ConsultarNfseFaixaEnvio.Faixa.NumeroNfseInicial.Substring(4) : envio.ConsultarNfseFaixaEnvio.Faixa.NumeroNfseInicial;
            string arqlote = envio.ConsultarNfseFaixaEnvio.Prestador.CpfCnpj.Item + "." + int.Parse(sNumero).ToString();
            // As in the other queries, a missing record throws an IOException.
            StreamReader arqlinx = new StreamReader("lotes\\" + arqlote);


            string numrps = arqlinx.ReadLine();
            string serier = arqlinx.ReadLine();
            string tiporps = arqlinx.ReadLine();
            string dtlote = arqlinx.ReadLine();

            string dtretorno = arqlinx.ReadLine();
            string numero = arqlinx.ReadLine();
            string chave = arqlinx.ReadLine();
            arqlinx.Close();

            // Same body as BeltaroConsultarNfseRps, wrapped in ConsultarNfseFaixaResposta.
            resposta = "<ConsultarNfseFaixaResposta xmlns=\"http://www.abrasf.org.br/nfse.xsd\">"
                    + "<CompNfse><Nfse><InfNfse><Numero>" + numero + "</Numero>"
                    + "<CodigoVerificacao>" + chave + "</CodigoVerificacao>" +
                    "<DataEmissao>" + dtretorno + "</DataEmissao>" +
                    "<DeclaracaoPrestacaoServico><InfDeclaracaoPrestacaoServico><Rps><IdentificacaoRps><Numero>" + numrps + "</Numero>" +
                    "<Serie>" + serier + "</Serie>" +
                    "<Tipo>" + tiporps + "</Tipo></IdentificacaoRps>" +
                    "<DataEmissao>" + dtlote + "</DataEmissao>" +
                    " <Status>0</Status></Rps></InfDeclaracaoPrestacaoServico></DeclaracaoPrestacaoServico></InfNfse></Nfse></CompNfse></ConsultarNfseFaixaResposta>";
        }
        #endregion

        #region ======= beltaroCancelarNfse ==========
        /// <summary>
        ///  Método obrigatório que define a forma e o tipo de comunicação com o Webservice
        ///  de Cancelamento de Nfse
        /// </summary>
        public void BeltaroCancelarNfse(
            nfsetipos.BeltaroCancelarNfseEnvio envio,
            string url,
            X509Certificate2 certificado,
            ref string resposta)
        {
            // Only logs the cancellation address; the same configuraUrl call is repeated before
            // the request.
            Log.WriteLine("aki url = " + configuraUrl(url, "CancelamentoNFSePort?wsdl"));

            #region Convertendo envio da nossa versão para a versão CTA

            // converte o enviar lote da nossa versão para a versão CTA
            nfse_cta_can.cs.cancelamentoNfseLote dEnvio = ConverteCancelarNfseEnvio(envio);

            // The cancel request is serialized like the send body; ConverteCancelarNfseEnvio has
            // already read the CpfCnpj.numero record for the security key and RPS date.
            Stream ms = new System.IO.MemoryStream(512000);
            XmlSerializer serializer = new XmlSerializer(typeof(nfse_cta_can.cs.cancelamentoNfseLote));
            serializer.Serialize(ms, dEnvio);
            ms.Seek(0, SeekOrigin.Begin);
            byte[] tempBuffer = new byte[ms.Length];
            ms.Read(tempBuffer, 0, (int)ms.Length);
            string vEnvioString = Encoding.UTF8.GetString(tempBuffer);

            Log.WriteLine("ENVIO convertido\r\n" + vEnvioString);

            // workaround para o erro de validação
            string numNota;
            // ConverteCancelarNfseEnvio sets numeroNota to the TNota.Item1 placeholder. When the
            // serialized text contains <numeroNota>1</numeroNota>, it is replaced by the real note
            // number, reduced the same way as in ConverteCancelarNfseEnvio; 123400000057 gives
            // <numeroNota>57</numeroNota>.
            if (vEnvioString.Contains("<numeroNota>1</numeroNota>"))
            {
                numNota = envio.CancelarNfseEnvio.Pedido.InfPedidoCancelamento.IdentificacaoNfse.Numero.Trim().Length > 11 ? envio.CancelarNfseEnvio.Pedido.InfPedidoCancelamento.IdentificacaoNfse.Numero.Substring(4) : envio.CancelarNfseEnvio.Pedido.InfPedidoCancelamento.IdentificacaoNfse.Numero;
                numNota = int.Parse(numNota).ToString();
                vEnvioString = vEnvioString.Replace("<numeroNota>1</numeroNota>", "<numeroNota>" + numNota + "</numeroNota>");

            }
            // cabecalho

            nfse_cta_can_cabecalho.cs.cabecalhoCancelamentoNfseLote cabecalho =
                criaCabecalhoCancelamento(envio.Ambiente);

            // The cancellation header has its own types and XSD but is built and checked the same
            // way as the send header.
            Stream ms2 = new System.IO.MemoryStream(512000);
            XmlSerializer serializer2 = new XmlSerializer(typeof(nfse_cta_can_cabecalho.cs.cabecalhoCancelamentoNfseLote));
            serializer2.Serialize(ms2, cabecalho);
            ms2.Seek(0, SeekOrigin.Begin);
            byte[] tempBuffer2 = new byte[ms2.Length];
            ms2.Read(tempBuffer2, 0, (int)ms2.Length);
            string cabecalhoXML = Encoding.UTF8.GetString(tempBuffer2);
            Log.WriteLine("ENVIO CABECALHO convertido\r\n" + cabecalhoXML);
            XmlDocument docxassinar = new XmlDocument();
            docxassinar.LoadXml(vEnvioString);

            vEnvioString = docxassinar.OuterXml;

            Log.WriteLine("ENVIO assinado\r\n" + vEnvioString);

            XmlDocument docxmlCabec = new XmlDocument();
            docxmlCabec.LoadXml(cabecalhoXML);
            ValidadorXml.ValidaXML(NAMESPACE, "CabecalhoCancelamentoNFSe_v1.00_caxias.xsd", docxmlCabec);


            #endregion

            #region Chamada do Webservice, e retorno da msg

            // Cancellation goes to CancelamentoNFSeService; configuraUrl turns the configured
            // reception address into the cancellation one, so base/RecepcaoNFSePort?wsdl becomes
            // base/CancelamentoNFSePort?wsdl.
            proxy_can.CancelamentoNFSeService servico = new proxy_can.CancelamentoNFSeService();

            servico.Url = configuraUrl(url, "CancelamentoNFSePort?wsdl");
            Log.WriteLine("url = " + servico.Url);

            // Same process-wide settings as in BeltaroEnviarLoteRps; each call sets them again
            // before its request.
            ServicePointManager.Expect100Continue = false;
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12 | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls;

            if (url.StartsWith("https"))
            {
                servico.ClientCertificates.Add(certificado);
            }

            var retorno = servico.executar(cabecalhoXML, vEnvioString);

            Log.WriteLine("RESPOSTA\r\n" + retorno);


            #endregion


            #region Montando a resposta...

            // ConverteCancelarNfseRespostaOrig turns any problem in the reply into an E99 message,
            // so a bad reply does not throw at this step; the request steps above still can.
            resposta = ConverteCancelarNfseRespostaOrig(retorno, envio);

            Log.WriteLine("RESPOSTA convertida\r\n" + resposta);

            #endregion
        }
        #endregion
        #endregion

        #region
        // ***************
        #region Funções de Conversao para EnvioLoteRps
        // ***************
        // Funções de conversão, e outras que já estiverem prontas, não irão normalmente sofrer alterações, exceto se encontrar algum erro

        #region ======= ConverteCancelarNfseEnvio ============
        public nfse_cta_can.cs.cancelamentoNfseLote ConverteCancelarNfseEnvio(nfsetipos.BeltaroCancelarNfseEnvio orig)
        {
            // Builds the cancellation request from the note record stored at send time; the
            // municipality code is a fixed literal rather than a lookup.
            nfse_cta_can.cs.cancelamentoNfseLote dest = new nfse_cta_can.cs.cancelamentoNfseLote();

            // alimentar nos locais que cabem de acordo com a o modelo de mensagem

            dest.codigoMunicipio = "0757";

            dest.autenticacao = new nfse_cta_can.cs.autenticacao();
            // The token comes from integrador_nfse.xml, matched on the note's CpfCnpj by
            // BuscaChaveConfigurador; an unmatched CNPJ gives an empty token.
            dest.autenticacao.token = BuscaChaveConfigurador(orig.CancelarNfseEnvio.Pedido.InfPedidoCancelamento.IdentificacaoNfse.CpfCnpj.Item);

            // Same reduction as BeltaroConsultarNfse, so 123400000057 reads CpfCnpj.57. A note
            // that was not sent successfully by this plugin from this working directory has no
            // record, and the StreamReader constructor throws an IOException.
            string numNota = orig.CancelarNfseEnvio.Pedido.InfPedidoCancelamento.IdentificacaoNfse.Numero.Trim().Length > 11 ? orig.CancelarNfseEnvio.Pedido.InfPedidoCancelamento.IdentificacaoNfse.Numero.Substring(4) : orig.CancelarNfseEnvio.Pedido.InfPedidoCancelamento.IdentificacaoNfse.Numero;
            string arqlote = orig.CancelarNfseEnvio.Pedido.InfPedidoCancelamento.IdentificacaoNfse.CpfCnpj.Item + "." + int.Parse(numNota).ToString();
            StreamReader arqlinx = new StreamReader("lotes\\" + arqlote);

            string numrps = arqlinx.ReadLine();
            string serier = arqlinx.ReadLine();
            string tiporps = arqlinx.ReadLine();
            string dtlote = arqlinx.ReadLine();

            string dtretorno = arqlinx.ReadLine();
            string numero = arqlinx.ReadLine();
            string chave = arqlinx.ReadLine();
            arqlinx.Close();


            // The security key is the seventh line of the record, the chaveSeguranca the service
            // returned on the successful send.
            dest.chaveSeguranca = chave;


            // dtEmissao is the RPS issue date from the fourth line of the record, already written
            // as yyyy-MM-ddTHH:mm:ss.
            string dtXML = dtlote;
            if (dtXML.Contains("aaaa"))
            {
                dtXML = DateTime.Now.ToString("yyyy") + "-" + DateTime.Now.ToString("MM") + "-" + DateTime.Now.ToString("dd") + "T" +
                    DateTime.Now.ToString("hh") + ":" + DateTime.Now.ToString("mm") + ":" + DateTime.Now.ToString("ss");
            }
            // senão a data do RPS já foi gravada em lotes como yyyy-MM-ddTHH:mm:ss
            dest.dtEmissao = dtXML;

            // Placeholder value; BeltaroCancelarNfse replaces its serialized form with the real
            // note number.
            dest.numeroNota = nfse_cta_can.cs.TNota.Item1;

            return dest;
        }
        #endregion

        #region ======= ConverteEnviarLoteRpsEnvio ============
        /// <summary>
        /// Maps the first RPS of the integrator's lot, plus the ComplementoLote, ComplementoRps and
        /// ComplementoServicos extras, onto nfseLote. Municipality, service and activity
        /// descriptions come from the text lookup tables, and UF codes from RetornaItemUF.
        /// </summary>
        public nfseLote ConverteEnviarLoteRpsEnvio(nfsetipos.BeltaroEnviarLoteRpsEnvio orig)
        {
            // espera a nova versão 
            nfseLote dest = new nfseLote();


            /// ************** Precisa dos mapas abaixo************/
            // Deixei todos aqui pq há conflito de nomes com TBoolean
            TTipoPessoa destTTipoPessoa1 = TTipoPessoa.Item1;
            TTipoPessoa destTTipoPessoa2 = TTipoPessoa.Item2;
            TBoolean destTBoolean1 = TBoolean.Item1;
            TBoolean destTBoolean2 = TBoolean.Item2;

            TTipoTributacao destTTipoTributacao1 = TTipoTributacao.Item1;
            TTipoTributacao destTTipoTributacao4 = TTipoTributacao.Item4;
            TTipoTributacao destTTipoTributacao5 = TTipoTributacao.Item5;
            TTipoTributacao destTTipoTributacao6 = TTipoTributacao.Item6;
            TTipoRecolhimento destTTipoRecolhimento1 = TTipoRecolhimento.Item1;
            TTipoRecolhimento destTTipoRecolhimento2 = TTipoRecolhimento.Item2;
            TTipoRecolhimento destTTipoRecolhimento3 = TTipoRecolhimento.Item3;
            TTipoDeducao destTTipoDeducao1 = TTipoDeducao.Item1;
            TTipoDeducao destTTipoDeducao4 = TTipoDeducao.Item4; // desconto incondicionado

            // Shortcuts into the first RPS and the lot complement; ComplementoLote with
            // DadosPrestador, Contato and Endereco must be present, because their fields are read
            // without null checks.
            nfsetipos.tcDadosPrestador prest = orig.ComplementoLote.DadosPrestador;
            nfsetipos.tcDadosServico origDadosServico = orig.EnviarLoteRpsEnvio.LoteRps.ListaRps[0].InfDeclaracaoPrestacaoServico.Servico;
            nfsetipos.tcInfRps rps = orig.EnviarLoteRpsEnvio.LoteRps.ListaRps[0].InfDeclaracaoPrestacaoServico.Rps;
            nfsetipos.tcValoresDeclaracaoServico vlr = origDadosServico.Valores;
            nfsetipos.tcComplementoLote cmpLote = orig.ComplementoLote;
            nfsetipos.tcComplementoRps[] cmpRps = orig.ComplementoRps;


            #region converte dados

            // The prestador's municipality name is looked up in Municipioscta.txt, and the second
            // field of the matching line is used as the code.
            dest.codigoMunicipio = RetornaDescTXT(orig.ComplementoLote.NomeMunicipioPrestador, "Municipioscta.txt");

            // Invariant culture keeps / and : literal in the formatted date, so the fixed
            // positions used below hold.
            string dtTemp = orig.EnviarLoteRpsEnvio.LoteRps.ListaRps[0].InfDeclaracaoPrestacaoServico.Rps.DataEmissao.ToString("dd/MM/yyyy HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture);

            if (dtTemp.Contains("aaaa"))
            {
                dtTemp = DateTime.Now.ToString("yyyy") + "-" + DateTime.Now.ToString("MM") + "-" + DateTime.Now.ToString("dd") + "T" +
                    DateTime.Now.ToString("hh") + ":" + DateTime.Now.ToString("mm") + ":" + DateTime.Now.ToString("ss");
            }
            else
            {
                // Reorders dd/MM/yyyy HH:mm:ss into yyyy-MM-ddTHH:mm:ss by position: characters 6
                // to 9 give the year, 3 to 4 the month, 0 to 1 the day, and everything from 11 the
                // time.
                dtTemp = dtTemp.Substring(6, 4) + "-" + dtTemp.Substring(3, 2) + "-" + dtTemp.Substring(0, 2) + "T" +
                    dtTemp.Substring(11);
            }

            dest.dtEmissao = dtTemp;

            dest.autenticacao = new autenticacao();

            // The lot token comes from Funcoes.FunGenericas.BuscaChaveConfigurador called with the
            // whole request, not from this class's BuscaChaveConfigurador(string), which the
            // cancellation uses.
            dest.autenticacao.token = Funcoes.FunGenericas.BuscaChaveConfigurador(orig);

            dest.prestador = new prestador();
            // A CpfCnpj tagged Cnpj maps to Item2 and anything else to Item1; exactly one of cnpj
            // and cpf is filled and the other is set to null.
            dest.prestador.tipoPessoa = prest.IdentificacaoPrestador.CpfCnpj.ItemElementName == nfsetipos.ItemChoiceType.Cnpj ? destTTipoPessoa2 : destTTipoPessoa1;

            if (dest.prestador.tipoPessoa == destTTipoPessoa1)
            {
                dest.prestador.cnpj = null;
                dest.prestador.cpf = prest.IdentificacaoPrestador.CpfCnpj.Item;

            }
            else
            {
                dest.prestador.cnpj = prest.IdentificacaoPrestador.CpfCnpj.Item;
                dest.prestador.cpf = null;
            }


            dest.prestador.inscricaoMunicipal = prest.IdentificacaoPrestador.InscricaoMunicipal;
            dest.prestador.razaoSocial = prest.RazaoSocial;
            dest.prestador.email = prest.Contato.Email;

            // Splits the contact phone into area code and number through ref fields; a null phone
            // leaves both fields at their defaults.
            Monta_DDD_Telefone(prest.Contato.Telefone, ref dest.prestador.telefoneDdd, ref dest.prestador.telefoneNumero);

            dest.prestador.endereco = new endereco();
            dest.prestador.endereco.logradouro = prest.Endereco.Endereco;
            // A null or empty complement is sent as three spaces instead of being left empty.
            dest.prestador.endereco.complemento = prest.Endereco.Complemento != null && !prest.Endereco.Complemento.Equals("") ? prest.Endereco.Complemento : "   ";
            dest.prestador.endereco.bairro = prest.Endereco.Bairro;
            // Convert.ToInt32 needs a CEP of digits only: 95020000 converts, 95020-000 throws
            // FormatException, and a null CEP becomes 0.
            dest.prestador.endereco.cep = Convert.ToInt32(prest.Endereco.Cep);

            string desc = "";
            dest.prestador.endereco.codigoMunipio = RetornaDescTXT(orig.ComplementoLote.NomeMunicipioPrestador, "Municipioscta.txt");
            dest.prestador.endereco.descricaoMunicipio = orig.ComplementoLote.NomeMunicipioPrestador;
            // desc is shared by every RetornaItemUF call in this method and is overwritten only
            // for a recognised UF, so an unrecognised code keeps the previous state name.
            dest.prestador.endereco.codigoEstado = RetornaItemUF(prest.Endereco.Uf, ref desc);
            dest.prestador.endereco.descricaoEstado = desc;

            #endregion

            #region === Identifica se existe tomador na nota atual
            // Tomador
            if (orig.EnviarLoteRpsEnvio.LoteRps.ListaRps[0].InfDeclaracaoPrestacaoServico.Tomador != null)
            {
                var origTomador = orig.EnviarLoteRpsEnvio.LoteRps.ListaRps[0].InfDeclaracaoPrestacaoServico.Tomador;

                dest.tomador = new tomador();

                dest.tomador.tomadorIdentificado = destTBoolean1; // 1=Tomador Identificado,2=Tomador Anonimo
                // tipoPessoaSpecified must be true or XmlSerializer leaves tipoPessoa out; the
                // CPF/CNPJ split then follows the same rule as for the prestador.
                dest.tomador.tipoPessoa = origTomador.IdentificacaoTomador.CpfCnpj.ItemElementName == nfsetipos.ItemChoiceType.Cnpj ? destTTipoPessoa2 : destTTipoPessoa1;
                dest.tomador.tipoPessoaSpecified = true;

                if (dest.tomador.tipoPessoa == destTTipoPessoa1)
                {
                    dest.tomador.cnpj = null;
                    dest.tomador.cpf = origTomador.IdentificacaoTomador.CpfCnpj.Item;
                }
                else
                {
                    dest.tomador.cnpj = origTomador.IdentificacaoTomador.CpfCnpj.Item;
                    dest.tomador.cpf = null;
                }



                dest.tomador.inscricaoMunicipal = origTomador.IdentificacaoTomador.InscricaoMunicipal;
                dest.tomador.razaoSocial = origTomador.RazaoSocial;

                // For any tomador present, exterior is always Item2 and apelido is empty.
                dest.tomador.exterior = destTBoolean2;
                dest.tomador.email = origTomador.Contato.Email;
                dest.tomador.apelido = "";

                Monta_DDD_Telefone(origTomador.Contato.Telefone, ref dest.tomador.telefoneDdd, ref dest.tomador.telefoneNumero);

                dest.tomador.endereco = new endereco();
                dest.tomador.endereco.logradouro = origTomador.Endereco.Endereco;
                dest.tomador.endereco.complemento = origTomador.Endereco.Complemento != null && !origTomador.Endereco.Complemento.Equals("") ? origTomador.Endereco.Complemento : "   ";
                dest.tomador.endereco.bairro = origTomador.Endereco.Bairro;
                // Same CEP rules as for the prestador: digits only, null becomes 0.
                dest.tomador.endereco.cep = Convert.ToInt32(origTomador.Endereco.Cep);

                string sCodMunTomador = ""; // Campo incluído para buscar na tag <ComplementoRps> 
                // The tomador's municipality name exists only in ComplementoRps, in the entry
                // matching this RPS's Numero, Serie and Tipo, and the last match wins. Without one
                // the name stays empty, which RetornaDescTXT matches only against a line whose
                // first field is empty.
                if (orig.ComplementoRps == null) { Log.WriteLine("ERRO: xml sem tag <ComplementoRps>"); }
                for (int j = 0; orig.ComplementoRps != null && j < orig.ComplementoRps.Length; j++)
                {
                    nfsetipos.tcIdentificacaoRps tcIdpaux = orig.ComplementoRps[j].IdentificacaoRps;
                    if (tcIdpaux.Numero.Equals(rps.IdentificacaoRps.Numero) && tcIdpaux.Serie.Equals(rps.IdentificacaoRps.Serie) && tcIdpaux.Tipo == rps.IdentificacaoRps.Tipo)
                    {
                        sCodMunTomador = orig.ComplementoRps[j].NomeMunicipioTomador;
                    }
                }
                dest.tomador.endereco.codigoMunipio = RetornaDescTXT(sCodMunTomador, "Municipioscta.txt");
                dest.tomador.endereco.descricaoMunicipio = sCodMunTomador;
                // Reuses desc; an unrecognised tomador UF leaves the prestador's state name in
                // descricaoEstado.
                dest.tomador.endereco.codigoEstado = RetornaItemUF(origTomador.Endereco.Uf, ref desc);
                dest.tomador.endereco.descricaoEstado = desc;

            }
            #endregion

            dest.atividadeExecutada = new atividadeExecutada();
            // Dots and commas are removed from ItemListaServico to get the service code (14.01
            // becomes 1401), which is looked up in CodServicocta.txt; the activity code is looked
            // up unchanged in CodAtividadecta.txt.
            dest.atividadeExecutada.codigoServico = origDadosServico.ItemListaServico.Replace(".", "").Replace(",", "");
            dest.atividadeExecutada.descricaoServico = RetornaDescTXT(dest.atividadeExecutada.codigoServico, "CodServicocta.txt");
            dest.atividadeExecutada.codigoAtividade = origDadosServico.CodigoTributacaoMunicipio;
            dest.atividadeExecutada.descricaoAtividade = RetornaDescTXT(dest.atividadeExecutada.codigoAtividade, "CodAtividadecta.txt");
            dest.atividadeExecutada.localPrestacao = new localPrestacao();
            // The place of service is always the prestador's state and municipality.
            dest.atividadeExecutada.localPrestacao.codigoEstado = RetornaItemUF(prest.Endereco.Uf, ref desc);
            dest.atividadeExecutada.localPrestacao.descricaoEstado = desc;
            dest.atividadeExecutada.localPrestacao.codigoMunipio = RetornaDescTXT(orig.ComplementoLote.NomeMunicipioPrestador, "Municipioscta.txt");
            dest.atividadeExecutada.localPrestacao.descricaoMunicipio = orig.ComplementoLote.NomeMunicipioPrestador;

            // With no ISS (zero or negative), tributacao is Item1 and recolhimento Item3. With
            // retained ISS (IssRetido 1), recolhimento is Item2 and tributacao Item5 if the
            // service municipality differs from the prestador's, otherwise Item4. Any other case
            // gets Item4 and Item1. A Simples Nacional option of 1 then replaces tributacao with
            // Item6 and keeps recolhimento.
            if (vlr.ValorIss <= 0)
            {
                dest.atividadeExecutada.tipoTributacao = destTTipoTributacao1;
                dest.atividadeExecutada.tipoRecolhimento = destTTipoRecolhimento3;
            }
            else
            {
                if (origDadosServico.IssRetido == 1)
                {
                    dest.atividadeExecutada.tipoRecolhimento = destTTipoRecolhimento2;

                    if (origDadosServico.CodigoMunicipio != cmpLote.DadosPrestador.Endereco.CodigoMunicipio)
                        dest.atividadeExecutada.tipoTributacao = destTTipoTributacao5;
                    else
                        dest.atividadeExecutada.tipoTributacao = destTTipoTributacao4;
                }
                else
                {
                    dest.atividadeExecutada.tipoTributacao = destTTipoTributacao4;
                    dest.atividadeExecutada.tipoRecolhimento = destTTipoRecolhimento1; // "Normal" (destTTipoRecolhimento1 = "Normal")
                }
            }
            // ANEXO III TABELA 01 - MOVIMENTACOES Simples Nacional
            if (orig.EnviarLoteRpsEnvio.LoteRps.ListaRps[0].InfDeclaracaoPrestacaoServico.OptanteSimplesNacional == 1)
                dest.atividadeExecutada.tipoTributacao = destTTipoTributacao6;



            // The rate is written in the current culture and any comma becomes a dot, so 2,5 under
            // a Brazilian culture becomes 2.5; no rounding happens here.
            dest.atividadeExecutada.aliquota = origDadosServico.Valores.Aliquota.ToString().Replace(",", ".");



            dest.deducoes = new nfse_cta.deducoes();
            // Any nonzero conditional or unconditional discount selects deduction type Item4,
            // otherwise Item1. In both cases valor is 0 with valorSpecified false and percentual
            // null, so no deduction amount is sent in this block.
            if (vlr.DescontoIncondicionado != 0 || vlr.DescontoCondicionado != 0)
                dest.deducoes.tipo = destTTipoDeducao4; // Desconto incondicionado
            else
                dest.deducoes.tipo = destTTipoDeducao1; // 4=Desconto Incondicionado  ou “1” Dedução

            dest.deducoes.percentual = null;
            dest.deducoes.valor = 0.0M;
            dest.deducoes.valorSpecified = false;

            dest.detalhamentoNota = new detalhamentoNota();

            // The note description defaults to three spaces and is replaced by the non-empty
            // Observacao of a ComplementoRps entry matching this RPS; with several matches the
            // last one wins.
            string descNota = "   ";

            nfsetipos.tcIdentificacaoRps tcIdp;
            nfsetipos.tcIdentificacaoRps tcIdr = rps.IdentificacaoRps;

            for (int j = 0; cmpRps != null && j < cmpRps.Length; j++)
            {
                tcIdp = cmpRps[j].IdentificacaoRps;
                if (tcIdp.Numero.Equals(tcIdr.Numero) && tcIdp.Serie.Equals(tcIdr.Serie) && tcIdp.Tipo.Equals(tcIdr.Tipo))
                {
                    if (cmpRps[j].Observacao != null && !cmpRps[j].Observacao.Equals(""))
                        descNota = cmpRps[j].Observacao;
                }
            }

            dest.detalhamentoNota.descricaoNota = descNota;

            nfsetipos.tcComplementoServico[] vserv = orig.ComplementoServicos;
            // ComplementoServicos must not be null. aitens has one slot per entry, but only
            // entries matching this RPS's Numero, Serie and Tipo are filled and the others stay
            // null. nItem follows the position in the whole list, so matches at positions 0 and 2
            // are numbered 1 and 3.
            item[] aitens = new item[vserv.Length];
            decimal valortotal = 0;
            for (int i = 0; i < vserv.Length; i++)
            {
                nfsetipos.tcIdentificacaoRps tcIds = vserv[i].IdentificacaoRps;
                if (tcIds.Numero.Equals(tcIdr.Numero) && tcIds.Serie.Equals(tcIdr.Serie) && tcIds.Tipo.Equals(tcIdr.Tipo))
                {
                    aitens[i] = new item();
                    aitens[i].tributavel = destTBoolean1;

                    aitens[i].descricao = vserv[i].Servico.Discriminacao;
                    // Quantity is formatted with four decimals and comma-to-dot, so 2 gives 2,0000
                    // and then 2.0000 under a comma-decimal culture.
                    aitens[i].quantidade = vserv[i].Quantidade.ToString("N4").Replace(",", ".");
                    // Formatting with N2 and parsing back in the same culture rounds to two
                    // decimals. The total is rounded from the unrounded unit price times quantity:
                    // 10.557 times 3 is 31.671 and becomes 31.67, while the unit price becomes
                    // 10.56.
                    aitens[i].valorUnitario = Convert.ToDecimal(vserv[i].ValorUnitario.ToString("N2"));
                    aitens[i].valorTotal = Convert.ToDecimal((vserv[i].ValorUnitario * vserv[i].Quantidade).ToString("N2"));
                    aitens[i].nItem = (i + 1).ToString();
                    // valortotal adds only the filled items, so it is the service sum for this
                    // RPS.
                    valortotal += aitens[i].valorTotal;
                }
            }
            dest.detalhamentoNota.itensServico = aitens;

            dest.detalhamentoNota.totais = new totais();

            // Deductions and both discounts are added and rounded to two decimals, and the note
            // total is the service total minus that sum. Items of 100.00 and 50.00 with a 15.00
            // discount give valorTotalServico 150.00, valorTotalDeducao 15.00 and valotTotalNota
            // 135.00.
            decimal deducoes = Convert.ToDecimal((vlr.ValorDeducoes + vlr.DescontoCondicionado + vlr.DescontoIncondicionado).ToString("N2"));

            dest.detalhamentoNota.totais.valotTotalNota = Convert.ToDecimal((valortotal - deducoes).ToString("N2"));
            dest.detalhamentoNota.totais.valorTotalServico = Convert.ToDecimal(valortotal.ToString("N2"));
            dest.detalhamentoNota.totais.valorTotalDeducao = deducoes;
            // ISS is taken from the declared value as given, not recomputed from the item totals.
            dest.detalhamentoNota.totais.valorTotalISS = orig.EnviarLoteRpsEnvio.LoteRps.ListaRps[0].InfDeclaracaoPrestacaoServico.Servico.Valores.ValorIss;
            dest.detalhamentoNota.totais.valorReducaoBC = 0.00M;

            /////////////////////////////// Impostos adicionais
            if (vlr.ValorPis > 0 || vlr.ValorCofins > 0 || vlr.ValorInss > 0 || vlr.ValorIr > 0 || vlr.ValorCsll > 0)
            {
                // Runs only when at least one of PIS, COFINS, INSS, IR or CSLL is positive. Only
                // indexes 1 to 5 of the six slots are used, one per tax in that order; slot 0 and
                // every zero tax stay null. codigoImposto and nItem both equal the index, so a
                // positive COFINS alone fills slot 2 with code 2.
                imposto[] tmpimposto = new imposto[6];
                // The rate base is the first filled item's total minus deducoes.valor, which is 0
                // here, not the note total; if no item matches this RPS, First throws
                // InvalidOperationException.
                decimal dValorTot = dest.detalhamentoNota.itensServico.First(it => it != null).valorTotal - dest.deducoes.valor;

                for (int i = 1; i <= 5; i++)
                {

                    string sAux = "";
                    string sAliq = "";
                    decimal dblAuxValor = 0;
                    switch (i)
                    {
                        case 1: //PIS
                            if (vlr.ValorPis > 0)
                            {
                                sAux = "PIS";
                                // calculaAliquota derives each rate from that base and the tax
                                // value; its result gets the same comma-to-dot treatment as the
                                // ISS rate.
                                sAliq = Funcoes.FunGenericas.calculaAliquota(dValorTot, vlr.ValorPis).ToString().Replace(",", ".");
                                dblAuxValor = vlr.ValorPis;
                            }
                            break;

                        case 2: //COFINS
                            if (vlr.ValorCofins > 0)
                            {
                                sAux = "COFINS";
                                sAliq = Funcoes.FunGenericas.calculaAliquota(dValorTot, vlr.ValorCofins).ToString().Replace(",", ".");
                                dblAuxValor = vlr.ValorCofins;
                            }
                            break;

                        case 3: //INSS
                            if (vlr.ValorInss > 0)
                            {
                                sAux = "INSS";
                                sAliq = Funcoes.FunGenericas.calculaAliquota(dValorTot, vlr.ValorInss).ToString().Replace(",", ".");
                                dblAuxValor = vlr.ValorInss;
                            }
                            break;

                        case 4: //IR
                            if (vlr.ValorIr > 0)
                            {
                                sAux = "IR";
                                sAliq = Funcoes.FunGenericas.calculaAliquota(dValorTot, vlr.ValorIr).ToString().Replace(",", ".");
                                dblAuxValor = vlr.ValorIr;
                            }
                            break;

                        case 5: //CSLL
                            if (vlr.ValorCsll > 0)
                            {
                                sAux = "CSLL";
                                sAliq = Funcoes.FunGenericas.calculaAliquota(dValorTot, vlr.ValorCsll).ToString().Replace(",", ".");
                                dblAuxValor = vlr.ValorCsll;
                            }
                            break;
                    }

                    if (dblAuxValor > 0)
                    {
                        tmpimposto[i] = new imposto();
                        tmpimposto[i].codigoImposto = i.ToString();
                        tmpimposto[i].descricaoImposto = sAux;
                        tmpimposto[i].aliquota = sAliq;
                        tmpimposto[i].valorImposto = dblAuxValor;
                        tmpimposto[i].nItem = i.ToString();
                    }
                }
                dest.detalhamentoNota.impostosFederais = tmpimposto;
            }

            return dest;
        }
        #endregion

        #region Conversões de retorno do CancelarNfse
      
        // ConverteListaMensagemRetorno
        private void ConverteListaMensagemRetorno(
           nfsetipos.ListaMensagemRetorno orig,
           nfsetipos.ListaMensagemRetorno dest)
        {
            // Copies code, message and correction of each return message into a new array on dest;
            // a null or empty source list leaves dest untouched, and a null orig throws.
            if ((orig.MensagemRetorno == null) || (orig.MensagemRetorno.Length == 0)) return;

            dest.MensagemRetorno = new nfsetipos.tcMensagemRetorno[orig.MensagemRetorno.Length];
            for (int i = 0; i < orig.MensagemRetorno.Length; i++)
            {
                dest.MensagemRetorno[i] = new nfsetipos.tcMensagemRetorno();
                dest.MensagemRetorno[i].Codigo = orig.MensagemRetorno[i].Codigo;
                dest.MensagemRetorno[i].Mensagem = orig.MensagemRetorno[i].Mensagem;
                dest.MensagemRetorno[i].Correcao = orig.MensagemRetorno[i].Correcao;
            }
        }

        // ConverteListaMensagemRetornoLote        
        private void ConverteListaMensagemRetornoLote(
            nfsetipos.ListaMensagemRetornoLote orig,
            nfsetipos.ListaMensagemRetornoLote dest)
        {
            // Same copy for lot messages, each with a new IdentificacaoRps object holding the
            // copied number, series and type; a message without IdentificacaoRps throws
            // NullReferenceException.
            if ((orig.MensagemRetorno == null) || (orig.MensagemRetorno.Length == 0)) return;

            dest.MensagemRetorno = new nfsetipos.tcMensagemRetornoLote[orig.MensagemRetorno.Length];
            for (int i = 0; i < orig.MensagemRetorno.Length; i++)
            {
                dest.MensagemRetorno[i] = new nfsetipos.tcMensagemRetornoLote();

                dest.MensagemRetorno[i].IdentificacaoRps = new nfsetipos.tcIdentificacaoRps();
                dest.MensagemRetorno[i].IdentificacaoRps.Numero = orig.MensagemRetorno[i].IdentificacaoRps.Numero;
                dest.MensagemRetorno[i].IdentificacaoRps.Serie = orig.MensagemRetorno[i].IdentificacaoRps.Serie;
                dest.MensagemRetorno[i].IdentificacaoRps.Tipo = orig.MensagemRetorno[i].IdentificacaoRps.Tipo;

                dest.MensagemRetorno[i].Codigo = orig.MensagemRetorno[i].Codigo;
                dest.MensagemRetorno[i].Mensagem = orig.MensagemRetorno[i].Mensagem;
            }
        }
        #endregion
        
        #region Conversões da NFSe
        // ConverteNfse
        private void ConverteNfse(nfsetipos.tcInfNfse nfseOrig, nfsetipos.tcInfNfse nfseDest)
        {
            // Copies the note's identity and value fields; NfseSubstituida and OutrasInformacoes
            // are always cleared, and nested objects are rebuilt only when the source has them.
            nfseDest.Id = nfseOrig.Id;
            nfseDest.Numero = nfseOrig.Numero;
            nfseDest.CodigoVerificacao = nfseOrig.CodigoVerificacao;
            nfseDest.DataEmissao = nfseOrig.DataEmissao;
            nfseDest.NfseSubstituida = null;
            nfseDest.OutrasInformacoes = null;

            if (nfseOrig.ValoresNfse != null)
            {
                nfseDest.ValoresNfse = new nfsetipos.tcValoresNfse();
                nfseDest.ValoresNfse.BaseCalculo = nfseOrig.ValoresNfse.BaseCalculo;
                nfseDest.ValoresNfse.BaseCalculoSpecified = nfseOrig.ValoresNfse.BaseCalculoSpecified;
                nfseDest.ValoresNfse.Aliquota = nfseOrig.ValoresNfse.Aliquota;
                nfseDest.ValoresNfse.AliquotaSpecified = nfseOrig.ValoresNfse.AliquotaSpecified;
                nfseDest.ValoresNfse.ValorIss = nfseOrig.ValoresNfse.ValorIss;
                nfseDest.ValoresNfse.ValorIssSpecified = nfseOrig.ValoresNfse.ValorIssSpecified;
                nfseDest.ValoresNfse.ValorLiquidoNfse = nfseOrig.ValoresNfse.ValorLiquidoNfse;
            }

            nfseDest.ValorCredito = nfseOrig.ValorCredito;
            nfseDest.ValorCreditoSpecified = nfseOrig.ValorCreditoSpecified;

            if (nfseOrig.EnderecoPrestadorServico != null)
            {
                nfseDest.EnderecoPrestadorServico = new nfsetipos.tcEndereco();
                nfseDest.EnderecoPrestadorServico.Endereco = nfseOrig.EnderecoPrestadorServico.Endereco;
                nfseDest.EnderecoPrestadorServico.Numero = nfseOrig.EnderecoPrestadorServico.Numero;
                nfseDest.EnderecoPrestadorServico.Complemento = nfseOrig.EnderecoPrestadorServico.Complemento;
                nfseDest.EnderecoPrestadorServico.Bairro = nfseOrig.EnderecoPrestadorServico.Bairro;
                nfseDest.EnderecoPrestadorServico.CodigoMunicipioSpecified = nfseOrig.EnderecoPrestadorServico.CodigoMunicipioSpecified;
                nfseDest.EnderecoPrestadorServico.CodigoMunicipio = nfseOrig.EnderecoPrestadorServico.CodigoMunicipio;
                nfseDest.EnderecoPrestadorServico.Uf = nfseOrig.EnderecoPrestadorServico.Uf;
                nfseDest.EnderecoPrestadorServico.CodigoPais = nfseOrig.EnderecoPrestadorServico.CodigoPais;
                nfseDest.EnderecoPrestadorServico.CodigoPaisSpecified = nfseOrig.EnderecoPrestadorServico.CodigoPaisSpecified;
                nfseDest.EnderecoPrestadorServico.Cep = nfseOrig.EnderecoPrestadorServico.Cep;
            }

            if (nfseOrig.OrgaoGerador != null)
            {
                nfseDest.OrgaoGerador = new nfsetipos.tcIdentificacaoOrgaoGerador();
                nfseDest.OrgaoGerador.CodigoMunicipio = nfseOrig.OrgaoGerador.CodigoMunicipio;
                nfseDest.OrgaoGerador.Uf = nfseOrig.OrgaoGerador.Uf;
            }

            if (nfseOrig.DeclaracaoPrestacaoServico == null) return;

            nfseDest.DeclaracaoPrestacaoServico = new nfsetipos.tcDeclaracaoPrestacaoServico();
            nfseDest.DeclaracaoPrestacaoServico.InfDeclaracaoPrestacaoServico = new nfsetipos.tcInfDeclaracaoPrestacaoServico();
        }

        #endregion

        // 2017/03/02
        // Função que grava o arquivo retorno de consulta lote com erro de envio da nota, após a documentação sair
        private void GravaRetornoConsultarLote(string resposta, string chave)
        {
            // Writes the whole response as one line into lotes under the given key, creating the
            // folder if needed and overwriting any earlier file of that name.
            if (!Directory.Exists("lotes"))
                Directory.CreateDirectory("lotes");

            StreamWriter arqlinx = new StreamWriter("lotes\\" + chave);

            arqlinx.WriteLine(resposta);

            arqlinx.Close();
        }

        // 2015-12-23        
        private string LeArquivoConsultarloteRpsResposta(string cnpj, string protocolo)
        {
            // The file name is cnpj.protocolo, so the failed send of series A number 12 is read
            // from CNPJ.A.12.
            string auxarq = cnpj + "." + protocolo;

            string retorno = "";
            try
            {
                // Only the first line is read, matching the single WriteLine in
                // GravaRetornoConsultarLote.
                StreamReader arqlinx = new StreamReader("lotes\\" + auxarq);
                retorno = arqlinx.ReadLine();
                arqlinx.Close();

                return retorno;
            }
            catch (Exception e)
            {

                // Any read failure, such as a missing file or folder, is answered with a Situacao
                // 3 response carrying code 99, the file name and the exception message, so the
                // query itself does not throw.
                return "<ConsultarLoteRpsResposta xmlns=\"http://www.abrasf.org.br/nfse.xsd\">" +
                    "<Situacao>3</Situacao><ListaMensagemRetorno>" +
                    "<MensagemRetorno><Codigo>99</Codigo><Mensagem>Arquivo " + auxarq +
                    " não encontrado na pasta lotes!</Mensagem><Correcao>" + e.Message + "</Correcao></MensagemRetorno>" +
                   "</ListaMensagemRetorno></ConsultarLoteRpsResposta>";

            }

        }

        #region FUNÇÕES DE <UF>    
        public nfse_cta.TUf RetornaItemUF(string sUf, ref string desc)
        {
            // Maps a two-letter code, case-insensitively, to a TUf value and sets desc to the
            // state name, so rs gives TUf.RS and Rio Grande do Sul. A code outside the 26 cases
            // returns TUf.MA and leaves desc unchanged; a null sUf throws NullReferenceException.
            nfse_cta.TUf itemRetorno = nfse_cta.TUf.MA;

            // 2017/03/02 - Adaptação para Caxias e outras quando a prefeitura solicitar o nome do Estado na tag UF
            switch (sUf.ToUpper())
            {
                case "AC": itemRetorno = nfse_cta.TUf.AC; desc = "Acre";
                    break;
                case "AM": itemRetorno = nfse_cta.TUf.AM; desc = "Amazonas";
                    break;
                case "AP": itemRetorno = nfse_cta.TUf.AP; desc = "Amapá";
                    break;
                case "BA": itemRetorno = nfse_cta.TUf.BA; desc = "Bahia";
                    break;
                case "CE": itemRetorno = nfse_cta.TUf.CE; desc = "Ceará";
                    break;
                case "DF": itemRetorno = nfse_cta.TUf.DF; desc = "Distrito Federal";
                    break;
                case "ES": itemRetorno = nfse_cta.TUf.ES; desc = "Espírito Santo";
                    break;
                case "GO": itemRetorno = nfse_cta.TUf.GO; desc = "Goiás";
                    break;
                case "MA": itemRetorno = nfse_cta.TUf.MA; desc = "Maranhão";
                    break;
                case "MG": itemRetorno = nfse_cta.TUf.MG; desc = "Minas Gerais";
                    break;
                case "MS": itemRetorno = nfse_cta.TUf.MS; desc = "Mato Grosso do Sul";
                    break;
                case "MT": itemRetorno = nfse_cta.TUf.MT; desc = "Mato Grosso";
                    break;
                case "PA": itemRetorno = nfse_cta.TUf.PA; desc = "Pará";
                    break;
                case "PB": itemRetorno = nfse_cta.TUf.PB; desc = "Paraíba";
                    break;
                case "PE": itemRetorno = nfse_cta.TUf.PE; desc = "Pernambuco";
                    break;
                case "PI": itemRetorno = nfse_cta.TUf.PI; desc = "Piauí";
                    break;
                case "PR": itemRetorno = nfse_cta.TUf.PR; desc = "Paraná";
                    break;
                case "RJ": itemRetorno = nfse_cta.TUf.RJ; desc = "Rio de Janeiro";
                    break;
                case "RN": itemRetorno = nfse_cta.TUf.RN; desc = "Rio Grande do Norte";
                    break;
                case "RO": itemRetorno = nfse_cta.TUf.RO; desc = "Rondonia";
                    break;
                case "RR": itemRetorno = nfse_cta.TUf.RR; desc = "Roraima";
                    break;
                case "RS": itemRetorno = nfse_cta.TUf.RS; desc = "Rio Grande do Sul";
                    break;
                case "SC": itemRetorno = nfse_cta.TUf.SC; desc = "Santa Catarina";
                    break;
                case "SE": itemRetorno = nfse_cta.TUf.SE; desc = "Sergipe";
                    break;
                case "SP": itemRetorno = nfse_cta.TUf.SP; desc = "São Paulo";
                    break;
                case "TO": itemRetorno = nfse_cta.TUf.TO; desc = "Tocantins";
                    break;
            }
            return itemRetorno;
        }
        #endregion

        public nfse_cta_can_cabecalho.cs.cabecalhoCancelamentoNfseLote criaCabecalhoCancelamento(string ambienteOrig)
        {
            nfse_cta_can_cabecalho.cs.TAmb tpAmb;
            // Only the exact lowercase h selects TAmb.Item2; any other value, including H or an
            // empty string, gives Item1, and a null ambiente throws.
            if (ambienteOrig.Equals("h"))
                tpAmb = nfse_cta_can_cabecalho.cs.TAmb.Item2;
            else
                tpAmb = nfse_cta_can_cabecalho.cs.TAmb.Item1;

            nfse_cta_can_cabecalho.cs.cabecalhoCancelamentoNfseLote cabecalho =
                new nfse_cta_can_cabecalho.cs.cabecalhoCancelamentoNfseLote();

            // The header version is fixed at 1.00, matching the v1.00 header XSD checked in
            // BeltaroCancelarNfse.
            cabecalho.versao = "1.00";
            cabecalho.ambiente = tpAmb;

            return cabecalho;
        }

        public nfse_cta_rec_cabecalho.cs.cabecalhoNfseLote criaCabecalho(string ambienteOrig)
        {
            nfse_cta_rec_cabecalho.cs.TAmb tpAmb;
            // Same rule as criaCabecalhoCancelamento, applied to the reception header types.
            if (ambienteOrig.Equals("h"))
                tpAmb = nfse_cta_rec_cabecalho.cs.TAmb.Item2;
            else
                tpAmb = nfse_cta_rec_cabecalho.cs.TAmb.Item1;

            nfse_cta_rec_cabecalho.cs.cabecalhoNfseLote cabecalho =
                new nfse_cta_rec_cabecalho.cs.cabecalhoNfseLote();

            cabecalho.versao = "1.00";
            cabecalho.ambiente = tpAmb;

            return cabecalho;
        }

        public void Monta_DDD_Telefone(string valor, ref string ddd, ref string telefone)
        {
            // A null value leaves ddd and telefone as they were.
            if (valor != null)
            {
                // Strips parentheses, hyphens and spaces; Convert.ToInt64 then rejects anything
                // non-numeric and drops leading zeros, so (054) 3222-1234 becomes 5432221234.
                valor = valor.Replace("(", "").Replace(")", "").Replace("-", "").Replace(" ", "");
                try
                {
                    valor = Convert.ToInt64(valor).ToString(); //Verifica se só tem número

                }
                catch
                {
                    // Non-numeric input, an empty string or a number too large for Int64 clears
                    // both outputs and is only logged.
                    ddd = null;
                    telefone = null;
                    Log.WriteLine("Erro na conversão string para número do Telefone! Verificar o campo 'Telefone' do Prestador ou do Tomador");
                    return;
                }

                // Up to 8 digits is taken as a number without area code. Longer values give the
                // first two digits as ddd and the last eight as the number, so 5432221234 gives 54
                // and 32221234, and 11912345678 gives 11 and 12345678.
                if (valor.Length <= 8)
                {
                    ddd = null;
                    telefone = valor;
                }
                else
                {
                    ddd = valor.Substring(0, 2);
                    telefone = valor.Substring(valor.Length - 8);
                }
            }

        }

        /// <summary>
        /// Searches nomeArq line by line, splitting each line on hyphens and comparing the first
        /// field with cod case-insensitively; the result is the second field.
        /// </summary>
        public string RetornaDescTXT(string cod, string nomeArq)
        {
            string codret = "";
            try
            {
                using (StreamReader txtlinx = new StreamReader(nomeArq))
                {
                    string linha = "";
                    while ((linha = txtlinx.ReadLine()) != null)
                    {
                        string[] campos = linha.Split('-');

                        // An exact match returns at once; only the text between the first and
                        // second hyphen is returned, so 1401-Foo-Bar gives Foo.
                        if (campos[0].ToLower() == cod.ToLower())
                        {
                            codret = campos[1];
                            break;
                        }

                        // Situação por TOP quando o código não bate conforme casas decimais por rotina realizada antes
                        // Ex.: código 177050706 Descrição CX SAO CRISTOVAO -> RS
                        if (cod.Length > 0 && campos[0].ToLower().StartsWith(cod.ToLower()))
                        {
                            codret = campos[1];
                        }
                    }
                }
                // An unmatched code is only logged and returns an empty string.
                if (codret.Equals("") || codret == null)
                {
                    Log.WriteLine("Não foi encontrado o Código: " + cod + "  no arquivo " + nomeArq + ".");
                }

            }
            catch (Exception e)
            {
                // IOException (including a missing file) and UnauthorizedAccessException are
                // logged and rethrown. Other exceptions, such as a null cod or a matching line
                // without a hyphen, are logged and the result found so far is returned.
                Log.WriteLine("ERRO: Arquivo não encontrado. " + e.ToString());
                if (e is IOException || e is UnauthorizedAccessException)
                    throw;
            }
            return codret;
        }

        /// <summary>
        /// Reverse lookup: returns the first field of the first line whose second field equals cod
        /// as text. Any exception, including a missing file or a line without a hyphen, is logged
        /// and yields an empty string.
        /// </summary>
        public string RetornaCodTXT(int cod, string nomeArq)
        {
            string codret = "";
            try
            {
                using (StreamReader txtlinx = new StreamReader(nomeArq))
                {
                    string linha = "";
                    while ((linha = txtlinx.ReadLine()) != null)
                    {
                        string[] campos = linha.Split('-');

                        if (campos[1].Equals(cod.ToString()))
                        {
                            codret = campos[0];
                            break;
                        }
                    }
                }
                if (codret.Equals("") || codret == null)
                {
                    Log.WriteLine("Não foi encontrado o Código no arquivo.");
                }
            }
            catch
            {
                Log.WriteLine("Arquivo não encontrado.");
            }
            return codret;
        }

        /// <summary>
        /// Reads integrador_nfse.xml from the working directory and takes the node after the first
        /// child as the root. Under it, each entry whose first child's text equals cnpj has its
        /// later siblings scanned for chave. If several entries match, the last chave found wins;
        /// no match gives an empty string, and a missing file throws from Load.
        /// </summary>
        public static string BuscaChaveConfigurador(string cnpj)
        {
            XmlDocument doc = new XmlDocument();
            doc.Load("integrador_nfse.xml");
            XmlNode root = doc.FirstChild.NextSibling;
            string chave = "";

            foreach (XmlNode item in root)
            {
                XmlNode filha = item.FirstChild;

                if (filha.InnerText.Equals(cnpj))
                {
                    filha = filha.NextSibling;

                    while(filha != null)
                    {
                        if (filha.LocalName.Equals("chave"))
                            chave = filha.InnerText;

                        filha = filha.NextSibling;
                    }
                    
                }

            }

            return chave;
        }

        /// <summary>
        /// Turns the cancellation reply into an ABRASF CancelarNfseResposta: a numeroNota element
        /// anywhere means success and MontaRetCancelamento supplies the body; otherwise each erro
        /// becomes a MensagemRetorno.
        /// </summary>
        public string ConverteCancelarNfseRespostaOrig(string respostaPref, nfsetipos.BeltaroCancelarNfseEnvio envio)
        {
            string respostalinx = "";
            // tratamento e conversão da resposta
            try
            {
                XmlDocument respPrefeitura = new XmlDocument();
                XmlNodeList retorno = null;
                respPrefeitura.LoadXml(respostaPref);

                retorno = respPrefeitura.GetElementsByTagName("numeroNota", "*");

                if (retorno != null && retorno.Count > 0)
                {

                    // Only the success answer starts with an XML declaration.
                    respostalinx = "<?xml version=\"1.0\" encoding=\"UTF-8\"?><CancelarNfseResposta xmlns=\"http://www.abrasf.org.br/nfse.xsd\">" +
                                                                MontaRetCancelamento(respostaPref, envio) +
                                                            "</CancelarNfseResposta>"; // modelo beltaro: pag 21

                }
                else
                {
                    // With no erro elements the answer carries an empty ListaMensagemRetorno.
                    XmlNodeList erros = respPrefeitura.GetElementsByTagName("erro", "*");
                    string msg = "";

                    foreach(XmlNode nod in erros)
                    {
                        // Code and message are taken by position, from the first and second child
                        // of each erro, not by name as in BeltaroEnviarLoteRps; an erro with fewer
                        // than two child nodes throws and ends in the E99 answer.
                        msg = msg + "<MensagemRetorno><Codigo>" + System.Security.SecurityElement.Escape(nod.ChildNodes.Item(0).InnerText) + 
                                "</Codigo><Mensagem>" + System.Security.SecurityElement.Escape(nod.ChildNodes.Item(1).InnerText) + "</Mensagem></MensagemRetorno>";
                    }


                    respostalinx = @"<CancelarNfseResposta xmlns=""http://www.abrasf.org.br/nfse.xsd""><ListaMensagemRetorno>" +
                                                msg +
                                                @"</ListaMensagemRetorno></CancelarNfseResposta>";
                }

            }
            catch (Exception e)
            {

                // Any exception, including unparsable XML or one from MontaRetCancelamento, yields
                // the fixed E99 answer, so reply errors do not propagate to BeltaroCancelarNfse.
                Log.WriteLine("Nota com erro 2: catch " + e.ToString());

                respostalinx = @"<CancelarNfseResposta xmlns=""http://www.abrasf.org.br/nfse.xsd"">" +
                                @"<ListaMensagemRetorno>" +
                                @"<MensagemRetorno>" +
                                @"<Codigo>E99</Codigo>" +
                                @"<Mensagem>Erro de exceção no plugin_cta_caxias</Mensagem>" +
                                @"<Correcao>Verficiar Log do integrador para identificar erro.</Correcao>" +
                                @"</MensagemRetorno>" +
                                @"</ListaMensagemRetorno>" +
                                @"</CancelarNfseResposta>"; // modelo beltaro: pag 21
            }

            return respostalinx;
        }

        // MontaRetCancelamento
        public static string MontaRetCancelamento(string respPrefeitura, nfsetipos.BeltaroCancelarNfseEnvio envio)
        {

            // Parses the reply again and confirms the cancellation with the first numeroNota from
            // the service, the requester's CpfCnpj, municipal registration and municipality code.
            // DataHora is today's local date with the time fixed at 00:00:00.
            XmlDocument xd = new XmlDocument();

            xd.LoadXml(respPrefeitura);
            string cnpj = envio.CancelarNfseEnvio.Pedido.InfPedidoCancelamento.IdentificacaoNfse.CpfCnpj.Item;
            string inscrmun = envio.CancelarNfseEnvio.Pedido.InfPedidoCancelamento.IdentificacaoNfse.InscricaoMunicipal;
            string hoje = DateTime.Now.ToString("yyyy-MM-dd") + "T00:00:00";

            var listaNumeroNota = xd.GetElementsByTagName("numeroNota", "*");
            string ret;

            string codMun = envio.CancelarNfseEnvio.Pedido.InfPedidoCancelamento.IdentificacaoNfse.CodigoMunicipio.ToString();
            // xmlns="" on RetCancelamento takes it and its children out of the default namespace
            // declared on the enclosing CancelarNfseResposta.
            ret = @"<RetCancelamento xmlns=""""><NfseCancelamento versao=""2.01""><Confirmacao><Pedido><InfPedidoCancelamento><IdentificacaoNfse><Numero>" + listaNumeroNota[0].InnerText + "</Numero><CpfCnpj><Cnpj>" + cnpj + @"</Cnpj></CpfCnpj><InscricaoMunicipal>" + inscrmun + @"</InscricaoMunicipal><CodigoMunicipio>" + codMun + @"</CodigoMunicipio></IdentificacaoNfse></InfPedidoCancelamento></Pedido><DataHora>" + hoje + "</DataHora></Confirmacao></NfseCancelamento></RetCancelamento>";


            return ret;

        }


        /// <summary>
        /// Drops RecepcaoNFSePort?wsdl from the address and appends operacao after a slash, unless
        /// the address already contains it. With CancelamentoNFSePort?wsdl,
        /// base/RecepcaoNFSePort?wsdl becomes base/CancelamentoNFSePort?wsdl, and an address
        /// already naming that operation is returned unchanged.
        /// </summary>
        private string configuraUrl(string url, string operacao)
        {
            url = url.Replace("RecepcaoNFSePort?wsdl", "");
            if (!url.Contains(operacao))
            {
                if (!url.EndsWith("/"))
                {
                    url = url + "/";
                }
                return url + operacao;
            }
            else
                return url;
        }


        #endregion
        #endregion
    }
}
