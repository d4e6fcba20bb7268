/*
 * Wraps an already-built document XML and its protocol or event-response XML in an outer envelope
 * element by plain string concatenation. The constructor stores both fragments and turns the
 * schema enum into the versao attribute, which only GerarXmlProcNFe writes; the three event
 * methods write versao 1.00 on a procEventoNFe element instead. The fragments are inserted as
 * given, document first and protocol second, so neither may carry its own XML declaration if the
 * result is to parse.
 */
using System;
using System.Linq;
using System.Text;
using System.Security.Cryptography.X509Certificates;
using MelleVik.Modelo.Entidades;

namespace MelleVik.Aplicacao.Sefaz
{
    public class GeraXmlProcNFe
    {
        private string XmlProtocoloNFe;
        private string xmlNFe;
        private string versao;

        public GeraXmlProcNFe(string xmlProtocoloNFe, string xmlNFe, Modelo.Entidades.VersaoSchema versaoNfe)
        {
            XmlProtocoloNFe = xmlProtocoloNFe;
            this.xmlNFe = xmlNFe;

            // Example: VersaoSchema.v_4_0 yields versao "4.00", v_3_10 yields "3.10" and v_3_0
            // yields "2.00".
            switch (versaoNfe)
            {
                case VersaoSchema.v_3_0:
                    versao = "2.00";
                    break;
                case VersaoSchema.v_3_10:
                    versao = "3.10";
                    break;
                case VersaoSchema.v_4_0:
                    versao = "4.00";
                    break;
            }
        }

        public string GerarXmlProcNFe()
        {
            StringBuilder xml = new StringBuilder();

            try
            {
                // Runs before anything is appended, so a missing fragment raises an
                // ApplicationException with its specific message instead of returning a partial
                // envelope.
                VerificaXml();

                xml.Append(String.Format("<nfeProc xmlns=\"http://www.portalfiscal.inf.br/nfe\" versao=\"{0}\">", versao));
                xml.Append(xmlNFe);
                xml.Append(XmlProtocoloNFe);
                xml.Append("</nfeProc>");

                return xml.ToString();
            }
            catch (ApplicationException ex)
            {
                throw new ApplicationException(ex.Message);
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }

        /// <summary>
        /// Produces the same output as GeraXmlProcNFeCartaCorrecao and GeraXmlProcNFeEnvioEvento;
        /// none of the three calls VerificaXml, so a null fragment is appended as an empty string.
        /// </summary>
        public string GeraXmlProcNFeCancelada()
        {
            try
            {
                StringBuilder xml = new StringBuilder();

                xml.Append(String.Format("<procEventoNFe versao=\"{0}\" xmlns=\"http://www.portalfiscal.inf.br/nfe\">", "1.00"));
                xml.Append(xmlNFe);
                xml.Append(XmlProtocoloNFe);
                xml.Append("</procEventoNFe>");

                return xml.ToString();
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }

        public string GeraXmlProcNFeCartaCorrecao()
        {
            try
            {
                StringBuilder xml = new StringBuilder();

                xml.Append(String.Format("<procEventoNFe versao=\"{0}\" xmlns=\"http://www.portalfiscal.inf.br/nfe\">", "1.00"));
                xml.Append(xmlNFe);
                xml.Append(XmlProtocoloNFe);
                xml.Append("</procEventoNFe>");

                return xml.ToString();
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }

        /// <summary>
        /// Unlike the other two event methods it has no try/catch, so exceptions reach the caller
        /// unchanged.
        /// </summary>
        public string GeraXmlProcNFeEnvioEvento()
        {
            StringBuilder xml = new StringBuilder();

            xml.Append("<procEventoNFe versao=\"1.00\" xmlns=\"http://www.portalfiscal.inf.br/nfe\">");
            xml.Append(xmlNFe);
            xml.Append(XmlProtocoloNFe);
            xml.Append("</procEventoNFe>");

            return xml.ToString();
        }

        /// <summary>
        /// Metodo verificador de parametros obrigatorios. 
        /// </summary>
        private void VerificaXml()
        {
            // Only null is rejected; an empty string passes and leaves nothing in that position of
            // the envelope.
            if (xmlNFe == null)
                throw new ApplicationException("Nao foi possivel gerar o Documento de distribuicao, xml da NFe nao foi encontrado");

            if (XmlProtocoloNFe == null)
                throw new ApplicationException("Nao foi possivel gerar o Documento de distribuicao, xml do protocolo NFe nao foi encontrado");
        }
    }
}
