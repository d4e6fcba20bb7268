/*
 * Requests CT-e distribution documents of interest from SEFAZ and wraps the reply. The constructor
 * binds the generated client to the URL and client certificate. ObterDistribuicaoDFe parses the
 * stored request XML, applies an optional proxy, calls cteDistDFeInteresse and passes the reply
 * node to LeituraXML. LeituraXML copies out xMotivo and the full reply XML. Failures are rethrown
 * as exceptions rather than returned in the result.
 */
using System;
using System.Net;
using System.Xml;
using MelleVik.Aplicacao.Sefaz.CTeDistribuicaoDFe;
using MelleVik.Modelo.Entidades;
using System.Security.Cryptography.X509Certificates;

namespace MelleVik.Aplicacao.Sefaz
{
    public class CTeDistribuicaoDfe
    {
        private X509Certificate2 certificado;
        private CTeDistribuicaoDFe.CTeDistribuicaoDFe distribuicaoCte;
        private ConfiguracaoProxy configProxy;
        private readonly string xmlDistribuicaoDFe;

        public CTeDistribuicaoDfe(X509Certificate2 _certificadoX509, string _urlWebService, ConfiguracaoProxy _proxy, string _xmlDistribuicaoDFe)
        {
            certificado = _certificadoX509;
            configProxy = _proxy;
            xmlDistribuicaoDFe = _xmlDistribuicaoDFe;
            distribuicaoCte = new CTeDistribuicaoDFe.CTeDistribuicaoDFe();
            distribuicaoCte.Url = _urlWebService;
            distribuicaoCte.ClientCertificates.Add(certificado);
        }

        public RetornoDistribuicaoCTe ObterDistribuicaoDFe()
        {
            try
            {
                var xmlDoc = new XmlDocument();
                xmlDoc.LoadXml(xmlDistribuicaoDFe);

                var nodeDFe = xmlDoc.DocumentElement;

                XmlNode xmlRetorno;

                RetornoDistribuicaoCTe retorno;
                // The proxy is applied only when a configuration exists and UsaProxy is set;
                // credentials are added only when authentication is required and the user name is
                // non-blank.
                if (configProxy != null)
                {
                    if (configProxy.UsaProxy)
                    {
                        var objCredenciaisProxy = new NetworkCredential(configProxy.Usuario, configProxy.Senha);
                        // With UsaPorta the trimmed address and port are used; otherwise the
                        // address alone, with bypass for local addresses turned on.
                        var objProxy = configProxy.UsaPorta ? new WebProxy(configProxy.Endereco.Trim(), configProxy.PortaProxy) : new WebProxy(configProxy.Endereco.Trim(), true);

                        if (configProxy.RequerAutenticacao)
                        {
                            if (!string.IsNullOrEmpty(configProxy.Usuario) && configProxy.Usuario.Trim().Length > 0)
                                objProxy.Credentials = objCredenciaisProxy;
                        }
                        distribuicaoCte.Proxy = objProxy;
                    }
                }

                // The reply goes straight to LeituraXML and no status code is checked, so a
                // rejection reply still returns normally.
                xmlRetorno = distribuicaoCte.cteDistDFeInteresse(nodeDFe);

                retorno = LeituraXML(xmlRetorno);

                return retorno;
            }
            catch (Exception excecao)
            {
                // The message is rewritten by TratarMensagensErro and the original exception is
                // kept as the inner exception.
                string msg = TratarMensagensErro.TratarExcecoes(excecao);
                throw new Exception(msg, excecao);
            }
        }

        private RetornoDistribuicaoCTe LeituraXML(XmlNode xmlNode)
        {
            try
            {
                var retNode = xmlNode;

                var distRetorno = new RetornoDistribuicaoCTe();

                // Only direct children of the reply root are scanned. If xMotivo appears more than
                // once the last one wins, and if it is absent Mensagem stays null.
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
                // Only the message and stack trace text of the original error are carried over;
                // the original is not attached as the inner exception.
                throw new Exception(string.Format("Ocorreram problemas durante a verificacao do retorno. Erro: {0} - StackTrace: {1}", ex.Message, ex.StackTrace));
            }
        }
    }

    /// <summary>
    /// Carries the raw reply XML and its xMotivo text, with no status field.
    /// </summary>
    public class RetornoDistribuicaoCTe
    {
        public string XmlRetorno { get; set; }
        public string Mensagem { get; set; }
    }
}
