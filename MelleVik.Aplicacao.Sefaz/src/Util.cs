using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using System.Xml;
using MelleVik.Modelo.Entidades;

namespace MelleVik.Aplicacao.Sefaz
{
    /// <summary>
    /// Rotinas comuns das chamadas à Sefaz: códigos IBGE das UF, montagem do lote enviNFe,
    /// protocolo de segurança e conversão de texto XML para XmlNode.
    /// </summary>
    public static class Util
    {
        private const string NamespaceNFe = "http://www.portalfiscal.inf.br/nfe";

        // Códigos IBGE das UF; AN (Ambiente Nacional) responde pelo órgão 91.
        private static readonly Dictionary<string, int> CodigosIbge = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase)
        {
            { "RO", 11 }, { "AC", 12 }, { "AM", 13 }, { "RR", 14 }, { "PA", 15 }, { "AP", 16 }, { "TO", 17 },
            { "MA", 21 }, { "PI", 22 }, { "CE", 23 }, { "RN", 24 }, { "PB", 25 }, { "PE", 26 }, { "AL", 27 }, { "SE", 28 }, { "BA", 29 },
            { "MG", 31 }, { "ES", 32 }, { "RJ", 33 }, { "SP", 35 },
            { "PR", 41 }, { "SC", 42 }, { "RS", 43 },
            { "MS", 50 }, { "MT", 51 }, { "GO", 52 }, { "DF", 53 },
            { "AN", 91 }
        };

        public static int ObtemCodEstadoIbge(string siglaEstado)
        {
            int codigo;
            if (siglaEstado == null || !CodigosIbge.TryGetValue(siglaEstado.Trim(), out codigo))
                throw new ApplicationException("Estado não reconhecido: " + siglaEstado);
            return codigo;
        }

        public static string ObtemSiglaEstado(string codigoEstado)
        {
            int codigo;
            if (codigoEstado == null || !int.TryParse(codigoEstado.Trim(), out codigo) || !CodigosIbge.ContainsValue(codigo))
                throw new ApplicationException("Código de estado não reconhecido: " + codigoEstado);
            return CodigosIbge.First(x => x.Value == codigo).Key;
        }

        /// <summary>
        /// Os web services da Sefaz, do AN e da GNRE aceitam TLS 1.0 a 1.2.
        /// </summary>
        public static SecurityProtocolType DefinirProtocoloSeguranca(Emitente emitente, TipoWebService tipoWebService)
        {
            return SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
        }

        /// <summary>
        /// Carrega o texto e devolve o elemento raiz, sem a declaração XML.
        /// </summary>
        public static XmlNode GetXmlStringAs_XmlNode(string xml)
        {
            var documento = new XmlDocument { PreserveWhitespace = true };
            documento.LoadXml(xml);
            return documento.DocumentElement;
        }

        /// <summary>
        /// Hora local acrescida da diferença de fuso configurada para o emitente.
        /// </summary>
        public static DateTime GetDateTime(TimeSpan diferencaHora)
        {
            return DateTime.Now.Add(diferencaHora);
        }

        /// <summary>
        /// Monta o enviNFe com as notas do lote (já assinadas). A versão do lote é a do infNFe das
        /// notas; NFC-e vai em modo síncrono (indSinc 1), NF-e em modo assíncrono.
        /// </summary>
        public static string ObterXMLLote(Lote lote, TipoModeloNF tipoModeloNF)
        {
            var notas = new StringBuilder();
            var versao = string.Empty;

            foreach (var notaFiscal in lote.ListaDeNotasFiscais)
            {
                var nfe = (XmlElement)GetXmlStringAs_XmlNode(notaFiscal.NotaXml);
                if (string.IsNullOrEmpty(versao))
                {
                    var infNFe = nfe.GetElementsByTagName("infNFe", NamespaceNFe);
                    if (infNFe.Count > 0)
                        versao = ((XmlElement)infNFe[0]).GetAttribute("versao");
                }
                notas.Append(nfe.OuterXml);
            }

            var xml = new StringBuilder();
            xml.Append("<?xml version=\"1.0\" encoding=\"UTF-8\"?>");
            xml.Append("<enviNFe xmlns=\"" + NamespaceNFe + "\" versao=\"" + versao + "\">");
            xml.Append("<idLote>" + lote.Id + "</idLote>");
            xml.Append("<indSinc>" + (tipoModeloNF == TipoModeloNF.NFCe ? "1" : "0") + "</indSinc>");
            xml.Append(notas);
            xml.Append("</enviNFe>");

            return xml.ToString();
        }
    }
}
