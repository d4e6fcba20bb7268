/*
 * Sends a prepared request XML to a distribution web service and wraps the reply. The constructor
 * stores the certificate, optional proxy settings and request text, creates the service client,
 * points it at the given URL and attaches the certificate as a client certificate.
 * RetDistribuicaoDFe parses the request text, applies a proxy to the client when enabled, posts
 * the root element, and passes the returned node to LeituraXML. LeituraXML copies the reply's
 * xMotivo text and full outer XML into a RetornoDistribuicaoDFe. Any failure is rethrown as a new
 * Exception whose message comes from TratarMensagensErro.TratarExcecoes, with the original as
 * inner exception.
 */
using System;
using System.Xml;
using System.Security.Cryptography.X509Certificates;
using System.Net;


namespace MelleVik.Aplicacao.Sefaz
{
    public class DistribuicaoDFe
    {
        /// <summary>
        /// Read only by the constructor, which registers it on the client.
        /// </summary>
        X509Certificate2 certificado;

        private MelleVik.Aplicacao.Sefaz.NFeDistribuicaoDFe1.NFeDistribuicaoDFe nfeDistribuicaoDFe;

        private Modelo.Entidades.ConfiguracaoProxy configProxy;

        /// <summary>
        /// Raw request text, parsed anew on every RetDistribuicaoDFe call, so malformed XML
        /// surfaces there and not in the constructor.
        /// </summary>
        readonly String xmlDistribuicaoDFe;

        public DistribuicaoDFe(X509Certificate2 _certificadoX509, string _urlWebService, Modelo.Entidades.ConfiguracaoProxy _proxy, string _xmlDistribuicaoDFe)
        {
            this.certificado = _certificadoX509;

            configProxy = _proxy;

            xmlDistribuicaoDFe = _xmlDistribuicaoDFe;

            nfeDistribuicaoDFe = new MelleVik.Aplicacao.Sefaz.NFeDistribuicaoDFe1.NFeDistribuicaoDFe();

            nfeDistribuicaoDFe.Url = _urlWebService;

            nfeDistribuicaoDFe.ClientCertificates.Add(this.certificado);
        }


        public RetornoDistribuicaoDFe RetDistribuicaoDFe()
        {
            try
            {
                XmlDocument doc = new XmlDocument();
                doc.LoadXml(xmlDistribuicaoDFe);

                XmlNode nfeConsultaRecibo = doc.DocumentElement;

                // A null configuration or UsaProxy false leaves the client's proxy as it already
                // is.
                if (configProxy != null)
                {
                    if (configProxy.UsaProxy == true)
                    {
                        NetworkCredential networkCredential = new NetworkCredential(configProxy.Usuario, configProxy.Senha);

                        IWebProxy proxy = null;

                        // With UsaPorta the address and PortaProxy build the proxy; otherwise only
                        // the trimmed address is used, with local addresses bypassed.
                        if (configProxy.UsaPorta)
                        {
                            proxy = new WebProxy(configProxy.Endereco.Trim(), configProxy.PortaProxy);
                        }
                        else
                        {
                            proxy = new WebProxy(configProxy.Endereco.Trim(), true);
                        }

                        if (configProxy.RequerAutenticacao == true)
                        {
                            // Credentials are attached only when authentication is required and
                            // the user name has non-blank text; the password is not checked.
                            if (!String.IsNullOrEmpty(configProxy.Usuario) && configProxy.Usuario.Trim().Length > 0)
                                proxy.Credentials = networkCredential;
                        }

                        nfeDistribuicaoDFe.Proxy = proxy;
                    }
                }

                var xmlRecepcao = nfeDistribuicaoDFe.nfeDistDFeInteresse(nfeConsultaRecibo);

                RetornoDistribuicaoDFe retorno = LeituraXML(xmlRecepcao);

                return retorno;

            }
            catch (Exception ex)
            {
                string strErro = MelleVik.Aplicacao.Sefaz.TratarMensagensErro.TratarExcecoes(ex);

                throw new Exception(strErro, ex);
            }

        }

        RetornoDistribuicaoDFe LeituraXML(XmlNode xmlNode)
        {
            try
            {
                XmlNode doc = xmlNode;

                RetornoDistribuicaoDFe retorno = new RetornoDistribuicaoDFe();

                // Only direct children of the returned node are inspected, so a nested xMotivo is
                // not read, and if none is found Mensagem stays null.
                foreach (XmlNode no in doc.ChildNodes)
                {
                    switch (no.Name)
                    {
                        case "xMotivo":

                            retorno.Mensagem = no.InnerText;

                            break;
                    }
                }

                retorno.XmlRetorno = xmlNode.OuterXml;


                return retorno;
            }
            catch (Exception ex)
            {
                throw new Exception(String.Format("Ocorreram problemas durante a verificacao do retorno. Erro: {0} - StackTrace: {1}",
                                ex.Message, ex.StackTrace));
            }

        }
    }
}
