// Stand-in of the host's library Funcoes: helpers shared by the plug-ins.
using System;
using System.Xml;

namespace Funcoes
{
    public static class FunGenericas
    {
        /// <summary>
        /// Chave (token) do prestador do lote, lida do integrador_nfse.xml da pasta de trabalho:
        /// um elemento por empresa, o primeiro filho é o CNPJ e um filho posterior é a chave
        /// </summary>
        public static string BuscaChaveConfigurador(nfsetipos.BeltaroEnviarLoteRpsEnvio envio)
        {
            string cnpj = envio.EnviarLoteRpsEnvio.LoteRps.CpfCnpj.Item;
            XmlDocument doc = new XmlDocument();
            doc.Load("integrador_nfse.xml");

            foreach (XmlNode empresa in doc.DocumentElement.ChildNodes)
            {
                if (empresa.FirstChild != null && empresa.FirstChild.InnerText == cnpj && empresa["chave"] != null)
                    return empresa["chave"].InnerText;
            }
            return "";
        }

        /// <summary>
        /// Alíquota do imposto, em percentual da base de cálculo
        /// </summary>
        public static decimal calculaAliquota(decimal valorBase, decimal valorImposto)
        {
            return Math.Round(valorImposto * 100 / valorBase, 2);
        }
    }
}
