using System.Web.Services;
using System.Web.Services.Protocols;
using System.Xml.Serialization;

namespace proxy_can
{

    /// <summary>
    /// Proxy SOAP do serviço de cancelamento de NFS-e (CancelamentoNFSePort).
    /// </summary>
    [System.Web.Services.WebServiceBindingAttribute(Name = "CancelamentoNFSeServiceSoapBinding", Namespace = "http://www.ctaconsult.com/nfse")]
    public class CancelamentoNFSeService : System.Web.Services.Protocols.SoapHttpClientProtocol
    {

        public CancelamentoNFSeService()
        {
        }

        /// <summary>
        /// An empty action string sends an empty SOAPAction header, so the server can only tell
        /// this port apart from the reception port by the request URL.
        /// </summary>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("", RequestNamespace = "http://www.ctaconsult.com/nfse", ResponseNamespace = "http://www.ctaconsult.com/nfse", Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlElementAttribute("return", Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string executar([System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)] string cabecalho, [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)] string dados)
        {
            // Invoke serializes the arguments in this order and returns the response parts, where
            // index 0 is the return element.
            object[] results = this.Invoke("executar", new object[] { cabecalho, dados });
            return ((string)(results[0]));
        }
    }
}
