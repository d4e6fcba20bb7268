using System;
using System.Globalization;
using System.Security.Cryptography;
using System.Text;
using System.Xml;
using MelleVik.Modelo.Entidades;

namespace MelleVik.Aplicacao.Sefaz.ValidadorSchema
{
    /// <summary>
    /// QR Code da NFC-e (versão 2): parâmetros separados por "|" e hash SHA-1 (hexadecimal,
    /// maiúsculo) dos parâmetros seguidos do CSC do emitente. Emissão normal:
    /// chave|2|tpAmb|idToken; contingência off-line (tpEmis 9): chave|2|tpAmb|dia|vNF|digVal|idToken.
    /// </summary>
    public class QRCode
    {
        private const string NamespaceNFe = "http://www.portalfiscal.inf.br/nfe";
        private const string VersaoQRCode = "2";

        private readonly Emitente emitente;
        private readonly string urlChave;
        private string chaveAcesso;
        private string parametros;
        private string linkConsulta;

        public string ArquivoXML { get; private set; }

        public QRCode(string chaveAcesso, Emitente emitente, string urlChave)
        {
            this.chaveAcesso = chaveAcesso;
            this.emitente = emitente;
            this.urlChave = urlChave;
        }

        public QRCode(Emitente emitente, string xmlNota, string urlChave)
        {
            this.emitente = emitente;
            this.ArquivoXML = xmlNota;
            this.urlChave = urlChave;
        }

        /// <summary>
        /// Link da emissão normal: {hash, parâmetros, link de consulta}.
        /// </summary>
        public string[] ObterLinkConsulta(string urlQRCode, string siglaEstado, TipoAmbiente tipoAmbiente)
        {
            parametros = string.Join("|", chaveAcesso, VersaoQRCode, (int)tipoAmbiente, IdToken());
            var hash = Hash(parametros);
            return new[] { hash, parametros, MontarLink(urlQRCode, hash) };
        }

        /// <summary>
        /// Lê a nota; só a NFC-e em contingência off-line (tpEmis 9) precisa de novo QR Code, e para
        /// ela prepara os parâmetros (dia da emissão, vNF e digVal da assinatura).
        /// </summary>
        public bool CalcularLink()
        {
            var documento = new XmlDocument { PreserveWhitespace = true };
            documento.LoadXml(ArquivoXML);

            var infNFe = documento.GetElementsByTagName("infNFe", NamespaceNFe);
            var tpEmis = documento.GetElementsByTagName("tpEmis", NamespaceNFe);
            if (infNFe.Count == 0 || tpEmis.Count == 0 || tpEmis[0].InnerText != "9")
                return false;

            chaveAcesso = ((XmlElement)infNFe[0]).GetAttribute("Id").Replace("NFe", string.Empty);
            var dhEmi = DateTimeOffset.Parse(documento.GetElementsByTagName("dhEmi", NamespaceNFe)[0].InnerText, CultureInfo.InvariantCulture);
            var vNF = documento.GetElementsByTagName("vNF", NamespaceNFe)[0].InnerText;
            var digestValue = documento.GetElementsByTagName("DigestValue", "http://www.w3.org/2000/09/xmldsig#");
            var digVal = digestValue.Count > 0 ? Hexadecimal(Encoding.UTF8.GetBytes(digestValue[0].InnerText)) : string.Empty;

            // tpAmb entra em GerarLinkConsulta; aqui ficam as partes anteriores e posteriores a ele.
            parametros = string.Join("|", dhEmi.Day.ToString("00"), vNF, digVal, IdToken());
            return true;
        }

        public void GerarLinkConsulta(string urlQRCode, string siglaEstado, TipoAmbiente tipoAmbiente)
        {
            parametros = string.Join("|", chaveAcesso, VersaoQRCode, (int)tipoAmbiente, parametros);
            linkConsulta = MontarLink(urlQRCode, Hash(parametros));
        }

        /// <summary>
        /// Grava o link em infNFeSupl (qrCode e urlChave), logo após o infNFe.
        /// </summary>
        public void AddLinkQRCode()
        {
            var documento = new XmlDocument { PreserveWhitespace = true };
            documento.LoadXml(ArquivoXML);

            var infNFe = (XmlElement)documento.GetElementsByTagName("infNFe", NamespaceNFe)[0];
            var nfe = (XmlElement)infNFe.ParentNode;
            foreach (XmlNode no in nfe.SelectNodes("*[local-name()='infNFeSupl']"))
                nfe.RemoveChild(no);

            var infNFeSupl = documento.CreateElement("infNFeSupl", NamespaceNFe);
            var qrCode = documento.CreateElement("qrCode", NamespaceNFe);
            qrCode.AppendChild(documento.CreateCDataSection(linkConsulta));
            infNFeSupl.AppendChild(qrCode);
            var elementoUrlChave = documento.CreateElement("urlChave", NamespaceNFe);
            elementoUrlChave.InnerText = urlChave;
            infNFeSupl.AppendChild(elementoUrlChave);
            nfe.InsertAfter(infNFeSupl, infNFe);

            ArquivoXML = documento.OuterXml;
        }

        private string MontarLink(string urlQRCode, string hash)
        {
            return urlQRCode + "?p=" + parametros + "|" + hash;
        }

        private string IdToken()
        {
            return int.Parse(emitente.IdToken).ToString();
        }

        private string Hash(string texto)
        {
            using (var sha1 = SHA1.Create())
                return Hexadecimal(sha1.ComputeHash(Encoding.UTF8.GetBytes(texto + emitente.CodigoCSC)));
        }

        private static string Hexadecimal(byte[] bytes)
        {
            return BitConverter.ToString(bytes).Replace("-", string.Empty);
        }
    }
}
