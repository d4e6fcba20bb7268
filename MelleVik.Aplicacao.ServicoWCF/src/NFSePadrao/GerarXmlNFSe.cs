/*
 * Extracts the XML to be processed from the wrapper document for SigISS issuers. Synchronous
 * processing yields the GerarNfseEnvio element, and the asynchronous modes yield an empty string.
 */
using System.Xml.Linq;
using MelleVik.Modelo.Entidades;

namespace MelleVik.Aplicacao.ServicoWCF.NFSePadrao
{
    public class GerarXmlNFSe
    {
        const string xmlns = "www.ixvinia.com.br/HostNFe";
        
        public static string GerarXmlSigISS(string xmlAEnviar, TipoProcessamento tipoProcessamento)
        {
            string xmlGerado = string.Empty;
            
            var document = XDocument.Parse(xmlAEnviar);
            var identificacao = document.Root;
            switch (tipoProcessamento)
            {
                case TipoProcessamento.Assincrono:
                    break;
                case TipoProcessamento.AssincronoLoteUnico:
                    break;
                case TipoProcessamento.Sincrono:
                    // Element returns null when GerarNfseEnvio is absent under the root in the
                    // wrapper namespace, and calling ToString on it then throws.
                    xmlGerado = identificacao.Element(XName.Get("GerarNfseEnvio", xmlns)).ToString();
                    break;
            }
            return xmlGerado;
        }

        public GerarXmlNFSe()
        {
            
        }
    }
}
