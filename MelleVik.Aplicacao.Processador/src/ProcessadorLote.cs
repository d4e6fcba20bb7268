/*
 * Parses a batch XML string in the portalfiscal NFe namespace into a Lote. ObterLote stores the
 * text in a field, and ProcessaLote reads the batch id and timestamp. ProcessarNotas then parses
 * the text again and builds one NotaFiscal per NFe element through the Setar* helpers. Those
 * helpers add missing-tag messages to the shared mensagemErro field instead of throwing, and
 * ProcessarNotas resets it for each note. Most field problems therefore mark the batch as Falha
 * and are recorded in Lote.MensagemErro rather than aborting the whole batch.
 */
using MelleVik.Modelo.Entidades;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Linq;

namespace MelleVik.Aplicacao.Processador
{
    public class ProcessadorLote : IProcessadorLote
    {
        /// <summary>
        /// A processor instance keeps one Lote, so every call fills and returns this same object
        /// and adds its notes to any notes already there.
        /// </summary>
        private readonly Lote loteAProcessar = new Lote();
        /// <summary>
        /// Holds the missing-tag messages for the note currently being read; each helper appends to
        /// it with a leading space.
        /// </summary>
        private string mensagemErro;
        /// <summary>
        /// Kept so that ProcessaLote and ProcessarNotas can each parse the same text independently.
        /// </summary>
        private string xmlLote;
        /// <summary>
        /// Any exception from parsing the header or checking the note list reaches the caller as a
        /// plain Exception. Failures inside individual notes are recorded on the returned Lote
        /// instead.
        /// </summary>
        public Lote ObterLote(string xmlLote)
        {
            this.xmlLote = xmlLote;

            return ProcessaLote();
        }

        private Lote ProcessaLote()
        {
            try
            {
                            XDocument xLote;
            List<XElement> lote;
            string id_lote;
            xLote = XDocument.Parse(xmlLote, LoadOptions.None);
            // An XDocument has a single root, so lote[0] is the root element.
            lote = xLote.Elements().Select(elemento => elemento).ToList();

            // Only direct children of the root are searched. A missing idLote makes idLote[0]
            // throw, and the second catch below wraps that exception.
            List<XElement> idLote = lote[0].Elements(XName.Get("idLote", "http://www.portalfiscal.inf.br/nfe"))
                                           .Select(elemento => elemento).ToList();
            id_lote = idLote[0].Value;
            
            // Set before the notes are processed because each NotaFiscal copies this timestamp.
            loteAProcessar.DataHora = DateTime.Now;
            
            // A non-numeric idLote such as "12a" throws FormatException, which becomes "Não foi
            // possível gerar o lote! " followed by the full exception text.
            loteAProcessar.Sequencia = Convert.ToInt64(id_lote);
            }
            catch(XmlException ex)
            {
                // Malformed XML is rethrown with only its message, which drops the original
                // exception type.
                throw new Exception(ex.Message);
            }
            catch (Exception ex)
            {
                    throw new Exception("Não foi possível gerar o lote! " + ex.ToString());
            }
            ProcessarNotas();

            return loteAProcessar;
        }

        private void ProcessarNotas()
        {
            XElement infNFe;
            IList<XElement> listaNotas;
            try
            {
                // Parsed again from the stored string rather than reusing the document from
                // ProcessaLote.
                XDocument xLote = XDocument.Parse(xmlLote, LoadOptions.None);
                XElement lote = xLote.Root;
                listaNotas = lote.Elements(XName.Get("NFe", "http://www.portalfiscal.inf.br/nfe"))
                               .Select(elemento => elemento).ToList();
                // Events are collected only for the emptiness check below; the loop handles NFe
                // elements only.
                IList<XElement> listaEventos = lote.Elements(XName.Get("evento", "http://www.portalfiscal.inf.br/nfe"))
                               .Select(elemento => elemento).ToList();

                // A batch with zero NFe and zero evento elements is rejected. A batch that has
                // only events passes and returns a Lote with no notes.
                if (listaNotas.Count == 0)
                {
                    if (listaEventos.Count == 0)
                        throw new Exception("O arquivo informado não contém notas fiscais");
                }
            }
            catch (NullReferenceException)
            {
                throw new Exception("Arquivo informado não é um xml válido");
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }

            foreach (XElement nota in listaNotas)
            {                
                var notaAProcessar = new NotaFiscal();
                var emitente = new Emitente();
                
                // A note without infNFe aborts the whole call, unlike the field-level problems
                // handled below.
                infNFe = nota.Element(XName.Get("infNFe", "http://www.portalfiscal.inf.br/nfe"));

                if (infNFe == null)
                    throw new Exception("A nota informada não contém informações.");

                // Reset per note so messages from an earlier note are not attributed to this one.
                mensagemErro = null;

                string idNota = string.Empty;

                try
                {
                    // idNota changes only if SetarDadosGeraisNota returns normally. If that method
                    // throws, for example on a non-numeric nNF, the message below reads "Nota:
                    // Mensagem: ...", with an empty id.
                    idNota = SetarDadosGeraisNota(infNFe, notaAProcessar, idNota);
                    // The order of these calls matters only for the order of their messages in
                    // mensagemErro.
                    SetarDadosEmitente(infNFe, emitente);
                    SetarDadosDestinatario(infNFe, notaAProcessar);
                    SetarTotaisNota(infNFe, notaAProcessar);

                    if (!string.IsNullOrEmpty(mensagemErro))
                    {
                        loteAProcessar.StatusLote = StatusLote.Falha;
                    }
                }
                catch (Exception ex)
                {
                    loteAProcessar.StatusLote = StatusLote.Falha;
                    mensagemErro = "Nota: " + idNota + " Mensagem: " + ex.Message;
                }

                // Runs even when the data steps failed, so a partially filled note is still added
                // to the batch.
                try
                {
                    // The element is copied into an XmlDocument so that its markup can be stored
                    // as a string on the note.
                    XmlReader notaXml = nota.CreateReader();

                    var xmldoc = new XmlDocument();

                    xmldoc.Load(notaXml);

                    notaAProcessar.NotaXml = xmldoc.InnerXml;
                    // Overwritten for every note, so the batch keeps the emitente of the last note
                    // processed.
                    loteAProcessar.Emitente = emitente;
                    notaAProcessar.Lote = loteAProcessar;
                    notaAProcessar.DataHora = loteAProcessar.DataHora;
                    notaAProcessar.IdEmitente = emitente.Id;

                    loteAProcessar.IncluirNotaFiscal(notaAProcessar);
                    
                    // Appends this note's messages to the batch. A note with no problems adds
                    // null, which leaves the text unchanged.
                    loteAProcessar.MensagemErro += mensagemErro;
                }
                catch (XmlException)
                {
                    // Only XmlException is caught here, and the note is then not added to the
                    // batch.
                    loteAProcessar.MensagemErro += " Erro ao incluir a nota n°: " + idNota + " no lote.";
                }
            }
        }

        /// <summary>
        /// When dest is absent, none of the destinatário fields is assigned. When dest is present,
        /// each missing child becomes an empty string, and CNPJ and CPF are both set if both
        /// appear.
        /// </summary>
        private static void SetarDadosDestinatario(XElement infNFe, NotaFiscal nota)
        {
            XElement destinatario = infNFe.Element(XName.Get("dest", "http://www.portalfiscal.inf.br/nfe"));

            if (destinatario != null)
            {
                string CNPJDestinatario = string.Empty;

                XElement CNPJ = destinatario.Element(XName.Get("CNPJ", "http://www.portalfiscal.inf.br/nfe"));

                if (CNPJ != null)
                {
                    CNPJDestinatario = CNPJ.Value;
                }

                string CPFDestinatario = string.Empty;

                XElement CPF = destinatario.Element(XName.Get("CPF", "http://www.portalfiscal.inf.br/nfe"));

                if (CPF != null)
                {
                    CPFDestinatario = CPF.Value;
                }

                string ufDestinatario = string.Empty;

                XElement enderDestinatario = destinatario.Element(XName.Get("enderDest", "http://www.portalfiscal.inf.br/nfe"));

                if (enderDestinatario != null)
                {
                    XElement ufEnderDestinatarioXML = enderDestinatario.Element(XName.Get("UF", "http://www.portalfiscal.inf.br/nfe"));

                    if (ufEnderDestinatarioXML != null)
                    {
                        ufDestinatario = ufEnderDestinatarioXML.Value;
                    }
                }

                nota.CNPJDestinatario = CNPJDestinatario;
                nota.CPFDestinatario = CPFDestinatario;
                nota.UFDestinatario = ufDestinatario;
            }
        }

        /// <summary>
        /// Totals are copied as raw text without any numeric conversion. A missing vST, vNF or
        /// vICMS becomes an empty string.
        /// </summary>
        private static void SetarTotaisNota(XElement infNFe, NotaFiscal notaAProcessar)
        {
            XElement totalNota = infNFe.Element(XName.Get("total", "http://www.portalfiscal.inf.br/nfe"));

            if (totalNota != null)
            {
                XElement ICMSTot = totalNota.Element(XName.Get("ICMSTot", "http://www.portalfiscal.inf.br/nfe"));

                string strVST = string.Empty;

                XElement vic = ICMSTot.Element(XName.Get("vST", "http://www.portalfiscal.inf.br/nfe"));

                if (vic != null)
                {
                    strVST = vic.Value;
                }

                string strVNF = string.Empty;

                XElement vNF = ICMSTot.Element(XName.Get("vNF", "http://www.portalfiscal.inf.br/nfe"));

                if (vNF != null)
                {
                    strVNF = vNF.Value;
                }

                string strVICMS = string.Empty;

                XElement vICMS = ICMSTot.Element(XName.Get("vICMS", "http://www.portalfiscal.inf.br/nfe"));

                if (vICMS != null)
                {
                    strVICMS = vICMS.Value;
                }

                notaAProcessar.ValorTotal = strVNF;
                notaAProcessar.ValorTotalICMS = strVICMS;
                notaAProcessar.ValorTotalICMSST = strVST;
            }
        }

        /// <summary>
        /// The idNota argument is ignored on entry because it is overwritten from the Id attribute.
        /// Only a missing Id attribute throws here; other missing tags are appended to
        /// mensagemErro.
        /// </summary>
        private string SetarDadosGeraisNota(XElement infNFe, NotaFiscal notaAProcessar, string idNota)
        {
            XAttribute idnota = infNFe.Attribute("Id");
            if (idnota == null)
                throw new Exception(string.Format("{0}, {1}, {2}, {3}, {4}",
                    "O id da nota fiscal não foi encontrado!", Environment.NewLine,
                    string.Empty, Environment.NewLine, string.Empty));

            idNota = idnota.Value;

            string chaveAcesso = string.Empty;

            if (string.IsNullOrEmpty(idNota))
                mensagemErro += (" A chave de acesso da nota fiscal não foi informado.");
            else
            {
                // Replace removes every occurrence of "NFe", so an Id of "NFe123" yields the
                // access key "123".
                chaveAcesso = idNota.Replace("NFe", "");
            }

            List<XElement> infNota = infNFe.Elements(XName.Get("ide", "http://www.portalfiscal.inf.br/nfe")).Select(elemento => elemento).ToList();

            // Without ide, none of the note fields below is assigned, including ChaveAcesso.
            if (infNota.Count == 0)
                mensagemErro += (" Tag ide não foi encontrada.");
            else
            {
                XElement serie = infNota[0].Element(XName.Get("serie", "http://www.portalfiscal.inf.br/nfe"));
                string serieNFXML = string.Empty;

                if (serie == null)
                    mensagemErro += (" Número de série não foi informado.");
                else
                {
                    serieNFXML = serie.Value;
                }

                XElement nNF = infNota[0].Element(XName.Get("nNF", "http://www.portalfiscal.inf.br/nfe"));
                string strNNF = string.Empty;

                if (nNF == null)
                    mensagemErro += (" Número do documento não foi informado.");
                else
                {
                    strNNF = nNF.Value;
                }

                XElement codigoNumerico = infNota[0].Element(XName.Get("cNF", "http://www.portalfiscal.inf.br/nfe"));
                string strCodigoNumerico = string.Empty;
                if (codigoNumerico == null)
                    mensagemErro += (" Código númerico não foi informado.");
                else
                {
                    strCodigoNumerico = codigoNumerico.Value;
                }

                XElement tpEmis = infNota[0].Element(XName.Get("tpEmis", "http://www.portalfiscal.inf.br/nfe"));

                int tipoEmissao = 0;

                // An absent or empty tpEmis leaves TipoEmissao at 0, while a non-numeric value
                // throws back to ProcessarNotas.
                if (tpEmis != null && !string.IsNullOrEmpty(tpEmis.Value))
                {
                    tipoEmissao = Convert.ToInt32(tpEmis.Value);
                }

                notaAProcessar.ChaveAcesso = chaveAcesso;
                notaAProcessar.Serie = serieNFXML;
                // NumeroDocumento and CodigoNumerico keep their prior values when their tags are
                // missing or empty.
                if (!string.IsNullOrEmpty(strNNF))
                    notaAProcessar.NumeroDocumento = Convert.ToInt32(strNNF);
                if (!string.IsNullOrEmpty(strCodigoNumerico))
                    notaAProcessar.CodigoNumerico = Convert.ToInt32(strCodigoNumerico);
                notaAProcessar.TipoEmissao = tipoEmissao;
            }
            return idNota;
        }

        /// <summary>
        /// Each missing emit element or child adds a message instead of throwing.
        /// </summary>
        private void SetarDadosEmitente(XElement infNFe, Emitente emitente)
        {
            List<XElement> emit = infNFe.Elements(XName.Get("emit", "http://www.portalfiscal.inf.br/nfe")).Select(elemento => elemento).ToList();

            if (emit.Count == 0)
                mensagemErro += (" Emitente não foi informado no lote.");
            else
            {
                XElement CNPJ = emit[0].Element(XName.Get("CNPJ", "http://www.portalfiscal.inf.br/nfe"));
                string strCNPJ = string.Empty;

                if (CNPJ == null)
                    mensagemErro += (" CNPJ do emitente não foi informado.");
                else
                {
                    strCNPJ = CNPJ.Value;
                }

                XElement strRazaoSocial = emit[0].Element(XName.Get("xNome", "http://www.portalfiscal.inf.br/nfe"));
                string razaoSocial = string.Empty;

                if (strRazaoSocial == null)
                    mensagemErro += (" Razão Social do emitente não foi informado.");
                else
                {
                    razaoSocial = strRazaoSocial.Value;
                }

                XElement inscricaoEst = emit[0].Element(XName.Get("IE", "http://www.portalfiscal.inf.br/nfe"));

                string IE = string.Empty;

                if (inscricaoEst == null)
                    mensagemErro += (" Inscrição Estadual não foi informada.");
                else
                {
                    IE = inscricaoEst.Value;
                }

                // The emitente fields are assigned only inside the branch where enderEmit exists.
                // Without enderEmit, the CNPJ, name and IE that were read are discarded and the
                // Emitente stays empty.
                var strEnderecEmit = emit[0].Elements(XName.Get("enderEmit", "http://www.portalfiscal.inf.br/nfe")).Select(elemento => elemento).ToList();

                if (strEnderecEmit.Count == 0)
                {
                    mensagemErro += (" Endereço emitente não informado.");
                }
                else
                {
                    XElement ufEmit = strEnderecEmit[0].Element(XName.Get("UF", "http://www.portalfiscal.inf.br/nfe"));
                    string estado = string.Empty;

                    if (ufEmit == null)
                        mensagemErro += (" Estado emitente não informado.");
                    else
                    {
                        estado = ufEmit.Value;
                    }

                    emitente.CNPJ = strCNPJ;
                    emitente.RazaoSocial = razaoSocial;
                    emitente.Estado = estado;
                    emitente.IE = IE;
                }

            }
        }
    }
}
