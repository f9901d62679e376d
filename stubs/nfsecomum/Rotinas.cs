// Stand-in of the host's library nfsecomum: the answers shared by every plug-in.
namespace nfsecomum
{
    public static class Rotinas
    {
        /// <summary>
        /// Resposta ABRASF de uma operação que o plugin não implementa
        /// </summary>
        public static string OperacaoNaoImplementada(string operacao)
        {
            return "<" + operacao + "Resposta xmlns=\"http://www.abrasf.org.br/nfse.xsd\"><ListaMensagemRetorno><MensagemRetorno>" +
                "<Codigo>E999</Codigo><Mensagem>Operação " + operacao + " não implementada neste plugin.</Mensagem>" +
                "</MensagemRetorno></ListaMensagemRetorno></" + operacao + "Resposta>";
        }
    }
}
