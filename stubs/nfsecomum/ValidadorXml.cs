// Stand-in of the host's library nfsecomum: validation of an XML document against a schema file.
using System.Xml;

namespace nfsecomum
{
    public static class ValidadorXml
    {
        /// <summary>
        /// Valida o documento com o esquema xsd (arquivo da pasta de trabalho) do namespace ns;
        /// lança XmlSchemaValidationException com a mensagem do esquema quando o documento não confere
        /// </summary>
        public static void ValidaXML(string ns, string xsd, XmlDocument doc)
        {
            doc.Schemas.Add(ns, xsd);
            doc.Validate(null);
        }
    }
}
