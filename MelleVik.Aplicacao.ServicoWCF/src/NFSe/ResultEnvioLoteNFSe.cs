/*
 * Builds the XML reply for an NFSe batch submission from a status, a message and an optional
 * returned batch. The constructor stores those three values, and callers set NumeroRecibo and
 * MensagemCertificadoExpirado afterwards. ToString then serializes everything into one EnvioLote
 * element and passes the text through the inherited ConvertUTF8.
 */
using System.Linq;
using System.Xml;
using System.Xml.Linq;

namespace MelleVik.Aplicacao.ServicoWCF.NFSe
{
    public class ResultEnvioLoteNFSe : ResultPadrao
    {
        /// <summary>
        /// These three properties have no access modifier, so they are private and filled only
        /// through the constructor; NumeroRecibo and MensagemCertificadoExpirado are the public
        /// ones.
        /// </summary>
        StatusEnvioLote StatusLote { get; set; }
        string MensagemLote { get; set; }
        public string NumeroRecibo { get; set; }
        Modelo.Entidades.NFSe.LoteNFSe LoteRetorno { get; set; }
        /// <summary>
        /// When non-empty, it is joined to MensagemLote with " - ", so "Lote aceito" and "expira em
        /// 5 dias" give "Lote aceito - expira em 5 dias".
        /// </summary>
        public string MensagemCertificadoExpirado { get; set; }

        /// <summary>
        /// lote may be null; ToString then writes empty elements or leaves them out instead of
        /// reading from it.
        /// </summary>
        public ResultEnvioLoteNFSe(StatusEnvioLote statusLote, string mensagemLote, Modelo.Entidades.NFSe.LoteNFSe lote)
        {
            this.StatusLote = statusLote;
            this.MensagemLote = mensagemLote;
            this.LoteRetorno = lote;
        }

        /// <summary>
        /// Elements follow a fixed order: StatusLote, MensagemStatus, MensagemPreValidacao,
        /// optional MensagemErro and NumeroRecibo, NotasDoLote, XmlEnvioGerado. Whenever
        /// LoteRetorno is non-null, its Emitente must be non-null too, because the XmlEnvioGerado
        /// step reads Emitente.TipoSistema for any status.
        /// </summary>
        public override string ToString()
        {
            System.Text.StringBuilder returnStr = new System.Text.StringBuilder();

            returnStr.Append("<EnvioLote>");
            returnStr.Append(string.Format("<StatusLote>{0}</StatusLote>", (int)this.StatusLote));

            // Only the status message passes through ConverterCaractersEspeciais; the validation,
            // error and note messages below are appended exactly as stored.
            if (!string.IsNullOrEmpty(this.MensagemCertificadoExpirado))
                returnStr.Append("<MensagemStatus>" + ConverterCaractersEspeciais(this.MensagemLote + " - "+ this.MensagemCertificadoExpirado) +"</MensagemStatus>");
            else
                returnStr.Append("<MensagemStatus>" + ConverterCaractersEspeciais(this.MensagemLote) + "</MensagemStatus>");

            // A null batch still yields an empty MensagemPreValidacao element, while MensagemErro
            // below is left out entirely, so the two elements take different shapes.
            if (this.LoteRetorno != null)
                returnStr.Append("<MensagemPreValidacao>" + this.LoteRetorno.MensagemPreValidacao + "</MensagemPreValidacao>");
            else
                returnStr.Append("<MensagemPreValidacao></MensagemPreValidacao>");

            if (this.LoteRetorno != null)
                returnStr.Append("<MensagemErro>" + this.LoteRetorno.MensagemErro + "</MensagemErro>");

            // The receipt appears only for Enviado; if NumeroRecibo was never set, the element is
            // written empty.
            if (this.StatusLote == StatusEnvioLote.Enviado)
                returnStr.Append("<NumeroRecibo>" + NumeroRecibo + "</NumeroRecibo>");

            returnStr.Append("<NotasDoLote>");
            // NotasDoLote is always emitted but filled only when a batch exists and the status is
            // Enviado.
            if (this.LoteRetorno != null && this.StatusLote == StatusEnvioLote.Enviado)
            {
                // ListaDeNotasFiscaisServico must be non-null here, or the loop throws.
                foreach (var nota in this.LoteRetorno.ListaDeNotasFiscaisServico)
                {
                    returnStr.Append("<Nota>");
                    returnStr.Append(string.Format("<NumeroRps>{0}</NumeroRps>", nota.NumeroRps));
                    returnStr.Append(string.Format("<NumeroNota>{0}</NumeroNota>", nota.NumeroNota));
                    // Cast to int so clients receive the numeric code rather than the member name.
                    returnStr.Append(string.Format("<StatusNota>{0}</StatusNota>", (int)nota.StatusNota));
                    returnStr.Append("<MensagemNota>");
                    returnStr.Append(nota.MensagemNota);
                    returnStr.Append("</MensagemNota>");
                    returnStr.Append("<RetNotaXmlAutorizado>");
                    returnStr.Append(nota.RetNotaXmlAutorizado);
                    returnStr.Append("</RetNotaXmlAutorizado>");
                    returnStr.Append("<XmlNota>");
                    // For Ixvinia the note XML is parsed and written back without a declaration
                    // or indentation so it can sit inside XmlNota. Malformed XML makes Parse
                    // throw. NotaXmlAutorizado is preferred over NotaXml when both exist.
                    if (this.LoteRetorno.Emitente.TipoSistema == Modelo.Entidades.EnumTipoSistema.Ixvinia)
                    {
                        var nfeXmlProcessado = nota.NotaXmlAutorizado ?? nota.NotaXml;
                        if (!string.IsNullOrEmpty(nfeXmlProcessado))
                        {
                            var docNfeProc = XDocument.Parse(nfeXmlProcessado);
                            var xwsNewNfeProc = new XmlWriterSettings { OmitXmlDeclaration = true, Indent = false };
                            var sbNewNfeProc = new System.Text.StringBuilder();
                            using (var xw = XmlWriter.Create(sbNewNfeProc, xwsNewNfeProc))
                            {
                                docNfeProc.Save(xw);
                            }
                            returnStr.Append(sbNewNfeProc.ToString());
                        }
                        else
                            returnStr.Append(nfeXmlProcessado);
                    }
                    else
                        returnStr.Append(nota.NotaXmlAutorizado ?? nota.NotaXml);
                    // For non-Ixvinia issuers the note text was appended untouched, so any XML
                    // declaration it carries stays inside XmlNota.
                    returnStr.Append("</XmlNota>");

                    // XmlReciboProtocolo belongs to the batch, so for Ixvinia the same text is
                    // repeated inside every Nota; three notes give three copies.
                    if (this.LoteRetorno.Emitente.TipoSistema == Modelo.Entidades.EnumTipoSistema.Ixvinia)
                    {
                        returnStr.Append("<Ixvinia_ReciboProtocolo>");
                        returnStr.Append(LoteRetorno.XmlReciboProtocolo);
                        returnStr.Append("</Ixvinia_ReciboProtocolo>");
                    }
                    returnStr.Append("</Nota>");
                }
            }
            returnStr.Append("</NotasDoLote>");
            if (this.LoteRetorno != null)
            {
                // The generated batch goes inside CDATA so its markup stays text rather than
                // becoming child elements. For Ixvinia it is first rewritten without a
                // declaration or indentation, as above.
                returnStr.Append("<XmlEnvioGerado><![CDATA[" );
                // Null or empty generated XML skips parsing and goes to the else branch, where ??
                // turns null into an empty CDATA section.
                if (this.LoteRetorno.Emitente.TipoSistema == Modelo.Entidades.EnumTipoSistema.Ixvinia && !string.IsNullOrEmpty(this.LoteRetorno.XmlLoteGerado))
                {
                    var docEnvioGerado = XDocument.Parse(this.LoteRetorno.XmlLoteGerado);
                    var xwsEnvioGerado = new XmlWriterSettings { OmitXmlDeclaration = true, Indent = false };
                    var sbEnvioGerado = new System.Text.StringBuilder();
                    using (var xw = XmlWriter.Create(sbEnvioGerado, xwsEnvioGerado))
                    {
                        docEnvioGerado.Save(xw);
                    }
                    returnStr.Append(sbEnvioGerado.ToString());
                }
                else
                    returnStr.Append(this.LoteRetorno.XmlLoteGerado ?? string.Empty);
                returnStr.Append("]]></XmlEnvioGerado>");
            }
            else
                returnStr.Append("<XmlEnvioGerado><![CDATA[]]></XmlEnvioGerado>");
            returnStr.Append("</EnvioLote>");

            // Callers get the string returned by the inherited ConvertUTF8, not returnStr's text
            // directly.
            var retorno = this.ConvertUTF8(returnStr.ToString());
            return retorno;
        }
    }
}
