/*
 * Downloads NF-e documents from the SEFAZ download service. The constructor binds the generated
 * client to the URL and certificate. RetDownloadNFe fills the SOAP header, parses the stored
 * request XML, applies an optional proxy, calls nfeDownloadNF and passes the reply to LeituraXML.
 * LeituraXML keeps xMotivo and the full reply XML. Failures are rethrown with a message rewritten
 * by TratarMensagensErro.
 */
using System;
using System.Net;
using System.Xml;
using MelleVik.Aplicacao.Sefaz.NFeDownloadNF;
using MelleVik.Modelo.Entidades;
using System.Security.Cryptography.X509Certificates;

namespace MelleVik.Aplicacao.Sefaz
{
    public class DownloadNFe
    {
        private X509Certificate2 certificado;
        private NfeDownloadNF nfeDownloadNF;
        private ConfiguracaoProxy configProxy;
        private readonly string xmlDownloadNFe;

        public DownloadNFe(X509Certificate2 _certificadoX509, string _urlWebService, ConfiguracaoProxy _proxy, string _xmlDownloadNFe)
        {
            certificado = _certificadoX509;
            configProxy = _proxy;
            xmlDownloadNFe = _xmlDownloadNFe;
            nfeDownloadNF = new NfeDownloadNF();
            nfeDownloadNF.Url = _urlWebService;
            nfeDownloadNF.ClientCertificates.Add(certificado);
        }

        public RetornoDownloadNFe RetDownloadNFe()
        {
            try
            {
                // The header is assigned on each call with the fixed values versaoDados "1.00" and
                // cUF "99", whatever the emitter.
                nfeDownloadNF.nfeCabecMsgValue = new nfeCabecMsg() { versaoDados="1.00",cUF="99"};

                var xmlDoc = new XmlDocument();
                xmlDoc.LoadXml(xmlDownloadNFe);

                var nodeNfeDownload = xmlDoc.DocumentElement;

                XmlNode xmlRetorno;

                RetornoDownloadNFe retorno;
                // The proxy is used only when configured and enabled; credentials are attached
                // only when authentication is required and the user name is non-blank.
                if (configProxy != null)
                {
                    if (configProxy.UsaProxy)
                    {
                        var objCredenciaisProxy = new NetworkCredential(configProxy.Usuario, configProxy.Senha);
                        var objProxy = configProxy.UsaPorta ? new WebProxy(configProxy.Endereco.Trim(), configProxy.PortaProxy) : new WebProxy(configProxy.Endereco.Trim(), true);

                        if (configProxy.RequerAutenticacao)
                        {
                            if (!string.IsNullOrEmpty(configProxy.Usuario) && configProxy.Usuario.Trim().Length > 0)
                                objProxy.Credentials = objCredenciaisProxy;
                        }
                        nfeDownloadNF.Proxy = objProxy;
                    }
                }

                // No status code is checked, so a rejection reply returns normally with its
                // xMotivo.
                xmlRetorno = nfeDownloadNF.nfeDownloadNF(nodeNfeDownload);

                retorno = LeituraXML(xmlRetorno);

                return retorno;
            }
            catch (Exception excecao)
            {
                string msg = TratarMensagensErro.TratarExcecoes(excecao);
                throw new Exception(msg, excecao);
            }
        }

        private RetornoDownloadNFe LeituraXML(XmlNode xmlNode)
        {
            try
            {
                var retNode = xmlNode;

                var distRetorno = new RetornoDownloadNFe();

                // Only the root's direct children are scanned; a missing xMotivo leaves Mensagem
                // null, and when it repeats the last one is kept.
                foreach (XmlNode item in retNode.ChildNodes)
                {
                    switch (item.Name)
                    {
                        case "xMotivo":
                            distRetorno.Mensagem = item.InnerText;
                            break;
                    }
                }

                distRetorno.XmlRetorno = xmlNode.OuterXml;
                return distRetorno;
            }
            catch (Exception ex)
            {
                // The original exception is not attached; its message and stack trace are copied
                // into the text, and the outer catch wraps this again.
                throw new Exception(string.Format("Ocorreram problemas durante a verificacao do retorno. Erro: {0} - StackTrace: {1}", ex.Message, ex.StackTrace));
            }
        }
    }

    public class RetornoDownloadNFe
    {
        public string XmlRetorno { get; set; }
        public string Mensagem { get; set; }
    }
}
