/*
 * Looks up a published NFS-e by its RPS on the publica.inf.br service. A ConsultarNfseRpsEnvio
 * query is either built from an RPS number or rewritten from an ixvinia-namespace query, and in
 * both cases the Prestador block is taken from the emitter. ConsultarNfseRpsXml signs the query
 * with AssinadorXMLAbrasf, sends it through ServicesService.ConsultarNfsePorRps and stores the
 * reply in _xmlRetornoConsulta, which ObterRetornoConsulta then parses. That field is the only
 * link between the two steps, so sending must come before parsing. The parse either collects the
 * service messages as an error or extracts the note XML.
 */
using System;
using System.Linq;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using System.Xml.Linq;
using MelleVik.Aplicacao.NFSe.Interfaces;
using MelleVik.Aplicacao.NFSe.Schema;
using MelleVik.Aplicacao.NFSe.WSPublicaItajai;
using MelleVik.Modelo.Entidades;
using MelleVik.Modelo.Entidades.NFSe;

namespace MelleVik.Aplicacao.NFSe.Publica
{
    public class ConsultaNotaRpsNFSePublica : IConsultaNotaRpsNFSe, IConverteXmlNFSePadrao
    {
        private readonly string _urlWebService;
        private readonly X509Certificate2 _certificateX509;
        /// <summary>
        /// Raw reply of the latest ConsultarNfsePorRps call; each call on this instance replaces
        /// it.
        /// </summary>
        private string _xmlRetornoConsulta;
        private readonly int _tipoAmbiente;
        private readonly Emitente _emitente;
        private readonly ConfiguracaoProxy _configProxy;
        private NotaFiscalServico _notaFiscal;

        public ConsultaNotaRpsNFSePublica(Emitente emitente, int tipoAmbiente, string urlWebService, X509Certificate2 certificateX509, ConfiguracaoProxy configProxy)
        {
            _emitente = emitente;
            _tipoAmbiente = tipoAmbiente;
            _urlWebService = urlWebService;
            _configProxy = configProxy;
            _certificateX509 = certificateX509;
        }

        public RetornoConsultaNFSe ConsultarNFseRps(int numeroRps, string serie)
        {
            // Only the number reaches the query; series and type are fixed inside the generator.
            string xmlConsulta = GerarXmlConsultaNFSePorRps(numeroRps);
            return ConsultarNFseRpsXml(xmlConsulta);
        }

        public RetornoConsultaNFSe ConsultarNFseRpsXml(string xmlConsulta)
        {
            try
            {
                // Only the signed string is sent. Signing names the Prestador and
                // ConsultarNfseRpsEnvio elements, and every query built by this class contains
                // both.
                AssinadorXMLAbrasf ass = new AssinadorXMLAbrasf(_certificateX509, xmlConsulta);
                string assinado = ass.AssinarRpsPublica("Prestador", "ConsultarNfseRpsEnvio");

                ConsumirWebService(assinado);
                return ObterRetornoConsulta();
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        private void ConsumirWebService(string xmlConsulta)
        {
            try
            {
                using (ServicesService ws = new ServicesService())
                {
                    ws.Url = _urlWebService;

                    if (_configProxy != null && _configProxy.UsaProxy)
                    {
                        NetworkCredential credentialCache = new NetworkCredential(_configProxy.Usuario, _configProxy.Senha);

                        // Host plus PortaProxy when UsaPorta is set, otherwise the whole Endereco
                        // as proxy address with local bypass; credentials are then set only for a
                        // non-blank user when RequerAutenticacao is set.
                        System.Net.IWebProxy proxy = ((_configProxy.UsaPorta) ? new System.Net.WebProxy(_configProxy.Endereco.Trim(), _configProxy.PortaProxy) : new System.Net.WebProxy(_configProxy.Endereco.Trim(), true));

                        if (_configProxy.RequerAutenticacao)
                        {
                            if (!string.IsNullOrEmpty(_configProxy.Usuario) && _configProxy.Usuario.Trim().Length > 0)
                                proxy.Credentials = credentialCache;
                        }

                        ws.Proxy = proxy;
                    }

                    ws.ClientCertificates.Add(_certificateX509);

                    // Stored rather than returned, because ObterRetornoConsulta reads this field.
                    _xmlRetornoConsulta = ws.ConsultarNfsePorRps(xmlConsulta);
                }
            }
            catch (Exception ex)
            { 
                throw ex;
            }
        }

        private RetornoConsultaNFSe ObterRetornoConsulta()
        {
            string xmlns = "http://www.publica.inf.br";
            try
            {
                RetornoConsultaNFSe retorno = new RetornoConsultaNFSe();
                // A malformed or empty reply makes Parse throw an XmlException, which reaches the
                // caller.
                XDocument doc = XDocument.Parse(_xmlRetornoConsulta);
                XElement root = doc.Root;

                if (root != null)
                {
                    // A message list decides the outcome on its own: when it is present the result
                    // is an error and no note XML is extracted.
                    if (root.Element(XName.Get("ListaMensagemRetorno", xmlns)) != null)
                    {
                        XElement mensagens = root.Element(XName.Get("ListaMensagemRetorno", xmlns));
                        var mensagensRetorno = mensagens.Elements(XName.Get("MensagemRetorno", xmlns));

                        // Elements never yields null, so this test always passes and even an empty
                        // ListaMensagemRetorno sets Erro to true.
                        if (mensagensRetorno != null)
                        {
                            foreach (XElement mens in mensagensRetorno)
                            {
                                // Entries are appended without separators, and a missing child
                                // leaves only its label. Codigo E1, Mensagem X and no Correcao
                                // give "Código: E1Mensagem: XCorreçao: ".
                                retorno.MensagemRetorno += "Código: " + mens.Element(XName.Get("Codigo", xmlns))?.Value;
                                retorno.MensagemRetorno += "Mensagem: " + mens.Element(XName.Get("Mensagem", xmlns))?.Value;
                                retorno.MensagemRetorno += "Correçao: " + mens.Element(XName.Get("Correcao", xmlns))?.Value;
                            }
                            retorno.Erro = true;
                        }
                    }
                    else
                    {
                        // Each lookup tries the publica namespace first and then the same name
                        // with no namespace, so replies in either form are read.
                        XElement listaNotas = root.Element(XName.Get("ListaNfse", xmlns));

                        if (listaNotas == null)
                            listaNotas = root.Element(XName.Get("ListaNfse"));

                        // Search order is ListaNfse/CompNfse, ListaNfse/Nfse, then CompNfse and
                        // Nfse directly under the root. The first match wins and is serialized
                        // without formatting.
                        if (listaNotas != null)
                        {
                            XElement nfse = listaNotas.Element(XName.Get("CompNfse", xmlns));
                            if (nfse == null)
                                nfse = listaNotas.Element(XName.Get("CompNfse"));

                            if (nfse != null)
                                retorno.XmlNotas = nfse.ToString(SaveOptions.DisableFormatting);
                            else
                            {
                                XElement notaf = listaNotas.Element(XName.Get("Nfse", xmlns));
                                if (notaf == null)
                                    notaf = listaNotas.Element(XName.Get("Nfse"));

                                if (notaf != null)
                                    retorno.XmlNotas = notaf.ToString(SaveOptions.DisableFormatting);
                            }
                        }
                        else
                        {
                            XElement comp = root.Element(XName.Get("CompNfse", xmlns));

                            if (comp == null)
                                comp = root.Element(XName.Get("CompNfse"));

                            if (comp != null)
                                retorno.XmlNotas = comp.ToString(SaveOptions.DisableFormatting);
                            else
                            {
                                XElement notaF = root.Element(XName.Get("Nfse", xmlns));

                                if (notaF == null)
                                    notaF = root.Element(XName.Get("Nfse"));

                                if (notaF != null)
                                    retorno.XmlNotas = notaF.ToString(SaveOptions.DisableFormatting);
                            }
                        }

                        // When none of those elements exists, the whole root is kept as the note
                        // XML, so XmlNotas is never empty on this branch.
                        if (string.IsNullOrEmpty(retorno.XmlNotas))
                            retorno.XmlNotas = root.ToString(SaveOptions.DisableFormatting);

                        // Without a message list the result is always reported as authorised,
                        // including when the root fallback above was used.
                        retorno.Erro = false;
                        retorno.MensagemRetorno = "Nota Fiscal autorizada";
                    }
                }

                return retorno;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        private string GerarXmlConsultaNFSePorRps(int numeroRps)
        {
            System.Text.StringBuilder xml = new System.Text.StringBuilder();

            // The XML declaration is part of the string handed to the signer.
            xml.Append("<?xml version=\"1.0\" encoding=\"UTF-8\"?>");
            xml.Append("<ConsultarNfseRpsEnvio xmlns=\"http://www.publica.inf.br\">");
            xml.Append("<IdentificacaoRps>");
            // numeroRps is written as a plain integer, so 42 becomes <Numero>42</Numero>.
            xml.Append(string.Format("<Numero>{0}</Numero>", numeroRps));
            // Series and type are fixed: every query built here asks for series 5000, type 1, the
            // series ProcessadorLoteNFSePublica sends every RPS with.
            xml.Append("<Serie>5000</Serie>");
            xml.Append("<Tipo>1</Tipo>");
            xml.Append("</IdentificacaoRps>");
            xml.Append(MontaDadosPrestador());
            xml.Append("</ConsultarNfseRpsEnvio>");

            return xml.ToString();
        }

        /// <summary>
        /// Rewrites a ixvinia-namespace query into the publica format. Only Numero and Tipo are
        /// copied, the series becomes 5000, and Prestador is rebuilt from _emitente. The input
        /// Prestador must exist, but its values are not used. A missing root, Prestador or
        /// IdentificacaoRps throws an exception carrying the input XML.
        /// </summary>
        public string ConverteXmlConsultaNFSePorRps(string _xmlConsultaPadrao)
        {
            // Input elements are looked up in this namespace only. A query whose Prestador or
            // IdentificacaoRps is in another namespace, or in none, hits the exceptions below.
            string xmlns = "http://www.ixvinia.com.br/HostNFe";

            // Malformed input throws an XmlException here, before the element checks.
            XDocument doc = XDocument.Parse(_xmlConsultaPadrao);
            XElement root = doc.Root;

            if (root == null)
                throw new ApplicationException("Não foi possível determinar elemento ConsultarNfseRpsEnvio: " + _xmlConsultaPadrao);

            XElement prestador = root.Element(XName.Get("Prestador", xmlns));
            XElement id = root.Element(XName.Get("IdentificacaoRps", xmlns));

            if (prestador == null) throw new ApplicationException("Não foi possível determinar elemento Prestador: " + _xmlConsultaPadrao);
            if (id == null) throw new ApplicationException("Não foi possível determinar elemento IdentificacaoRps: " + _xmlConsultaPadrao);

            System.Text.StringBuilder xml = new System.Text.StringBuilder();

            xml.Append("<?xml version=\"1.0\" encoding=\"UTF-8\"?>");
            xml.Append("<ConsultarNfseRpsEnvio xmlns=\"http://www.publica.inf.br\">");
            xml.Append("<IdentificacaoRps>");
            // A missing Numero or Tipo child yields an empty element rather than an error.
            xml.Append("<Numero>" + id.Element(XName.Get("Numero", xmlns))?.Value + "</Numero>");
            xml.Append("<Serie>5000</Serie>");
            xml.Append("<Tipo>" + id.Element(XName.Get("Tipo", xmlns))?.Value + "</Tipo>");
            xml.Append("</IdentificacaoRps>");
            xml.Append(MontaDadosPrestador());
            xml.Append("</ConsultarNfseRpsEnvio>");

            return xml.ToString();
        }

        private string MontaDadosPrestador()
        {
            System.Text.StringBuilder prestador = new System.Text.StringBuilder();

            // Both query builders use this block, so every query identifies the emitter's CNPJ and
            // InscricaoMunicipal. Values are concatenated as they are, and a null property gives
            // an empty element.
            prestador.Append("<Prestador id=\"1\">");
            prestador.Append("<Cnpj>" + _emitente.CNPJ + "</Cnpj>");
            prestador.Append("<InscricaoMunicipal>" + _emitente.InscricaoMunicipal + "</InscricaoMunicipal>");
            prestador.Append("</Prestador>");

            return prestador.ToString();
        }

        public void SetarNotaFiscal(NotaFiscalServico notaFiscalServico)
        {
            _notaFiscal = notaFiscalServico;
        }
    }
}
