// Stand-in for the CT-e and GNRE web services: CT-e query/events over the CT-e of the data folder, GNRE batches and UF settings.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;

namespace SefazStub
{
    public class CTeRegistrado
    {
        public string Chave, NProt, Tomador, Emitente, CteProcXml;
        public int CStat = 100;
        public string XMotivo = "Autorizado o uso do CT-e";
        public List<string> ProcEventos = new List<string>();
        public HashSet<string> Eventos = new HashSet<string>();
    }

    public partial class BaseSefaz
    {
        private readonly Dictionary<string, CTeRegistrado> ctes = new Dictionary<string, CTeRegistrado>();
        private readonly Dictionary<string, List<XmlElement>> lotesGnre = new Dictionary<string, List<XmlElement>>();

        /// <summary>dados/cte.xml: &lt;cte chCTe="..." emit="CNPJ" tomador="CNPJ" vTPrest="..."/&gt; entries, authorised at start.</summary>
        private void CarregarCTe(string arquivo)
        {
            if (!File.Exists(arquivo)) return;
            var doc = new XmlDocument();
            doc.Load(arquivo);
            // Every CT-e listed in the data file is taken as authorised at start, with a new
            // protocol; no call can send a CT-e to be authorised, rejected or denied here.
            foreach (XmlElement c in doc.DocumentElement.ChildNodes.OfType<XmlElement>())
            {
                string chave = c.GetAttribute("chCTe");
                var cte = new CTeRegistrado { Chave = chave, Tomador = c.GetAttribute("tomador"), Emitente = c.GetAttribute("emit"), NProt = NovoProtocolo(chave.Substring(0, 2)) };
                string prot = "<protCTe versao=\"4.00\"><infProt>" + Tag("tpAmb", "2") + Tag("verAplic", VerAplic) + Tag("chCTe", chave) + Tag("dhRecbto", Agora()) + Tag("nProt", cte.NProt)
                    + Tag("cStat", "100") + Tag("xMotivo", cte.XMotivo) + "</infProt></protCTe>";
                // The cteProc built here holds only a few ide, emit and vPrest fields and no
                // signature, far less than a real authorised CT-e carries.
                cte.CteProcXml = "<cteProc versao=\"4.00\" xmlns=\"" + NsCTe + "\"><CTe><infCte Id=\"CTe" + chave + "\" versao=\"4.00\"><ide>" + Tag("cUF", chave.Substring(0, 2)) + Tag("mod", "57")
                    + Tag("serie", chave.Substring(22, 3).TrimStart('0')) + Tag("nCT", chave.Substring(25, 9).TrimStart('0')) + "</ide><emit>" + Tag("CNPJ", cte.Emitente) + "</emit><vPrest>"
                    + Tag("vTPrest", c.GetAttribute("vTPrest")) + "</vPrest></infCte></CTe>" + prot + "</cteProc>";
                ctes[chave] = cte;
                Publicar(chave, "procCTe_v4.00.xsd", cte.CteProcXml, cte.Emitente, cte.Tomador);
            }
        }

        private string ConsultaCTe(XmlElement msg)
        {
            string chave = Valor(msg, "chCTe");
            CTeRegistrado cte;
            string inicio = "<retConsSitCTe versao=\"" + msg.GetAttribute("versao") + "\" xmlns=\"" + NsCTe + "\">" + Tag("tpAmb", Valor(msg, "tpAmb")) + Tag("verAplic", VerAplic);
            if (!ctes.TryGetValue(chave, out cte))
                return inicio + Tag("cStat", "217") + Tag("xMotivo", "Rejeicao: CT-e nao consta na base de dados da SEFAZ") + Tag("cUF", chave.Length > 2 ? chave.Substring(0, 2) : string.Empty) + "</retConsSitCTe>";
            string prot = cte.CteProcXml.Substring(cte.CteProcXml.IndexOf("<protCTe"));
            prot = prot.Substring(0, prot.IndexOf("</cteProc>"));
            return inicio + Tag("cStat", cte.CStat.ToString()) + Tag("xMotivo", cte.XMotivo) + Tag("cUF", chave.Substring(0, 2)) + prot + string.Concat(cte.ProcEventos) + "</retConsSitCTe>";
        }

        private string EventoCTe(XmlElement evento)
        {
            XmlElement inf = Filho(evento, "infEvento");
            string chave = inf == null ? string.Empty : Valor(inf, "chCTe");
            string tpEvento = inf == null ? string.Empty : Valor(inf, "tpEvento");
            string nSeq = inf == null ? string.Empty : Valor(inf, "nSeqEvento");
            string autor = inf == null ? string.Empty : Valor(inf, "CNPJ") + Valor(inf, "CPF");
            CTeRegistrado cte;
            ctes.TryGetValue(chave, out cte);

            string cStat = "135", xMotivo = "Evento registrado e vinculado a CT-e";
            string erroAssinatura = inf == null ? "infEvento ausente" : Assinatura.Verificar(evento, inf);
            int seq = 0;
            // Only the Id, signature, key, duplicity, author and the CT-e's status are checked; no
            // deadline and no content of the particular event type is checked, whereas the real
            // service checks both.
            if (inf == null || !int.TryParse(nSeq, out seq) || inf.GetAttribute("Id") != "ID" + tpEvento + chave + seq.ToString("000"))
            {
                cStat = "225"; xMotivo = "Rejeicao: Falha no Schema XML do evento (Id)";
            }
            else if (erroAssinatura != null)
            {
                cStat = "297"; xMotivo = "Rejeicao: Assinatura difere do calculado (" + erroAssinatura + ")";
            }
            else if (cte == null)
            {
                cStat = "217"; xMotivo = "Rejeicao: CT-e nao consta na base de dados da SEFAZ";
            }
            else if (cte.Eventos.Contains(tpEvento + "/" + seq))
            {
                cStat = "631"; xMotivo = "Rejeicao: Duplicidade de evento";
            }
            else if (autor != cte.Tomador && autor != cte.Emitente)
            {
                cStat = "574"; xMotivo = "Rejeicao: O autor do evento diverge do emissor ou tomador do CT-e";
            }
            else if (cte.CStat != 100)
            {
                cStat = "580"; xMotivo = "Rejeicao: O evento exige um CT-e autorizado";
            }

            string nProt = cStat == "135" ? NovoProtocolo(chave.Substring(0, 2)) : null;
            string ret = "<retEventoCTe versao=\"" + evento.GetAttribute("versao") + "\" xmlns=\"" + NsCTe + "\"><infEvento>" + Tag("tpAmb", inf == null ? string.Empty : Valor(inf, "tpAmb")) + Tag("verAplic", VerAplic)
                + Tag("cOrgao", inf == null ? string.Empty : Valor(inf, "cOrgao")) + Tag("cStat", cStat) + Tag("xMotivo", xMotivo) + Tag("chCTe", chave) + Tag("tpEvento", tpEvento)
                + Tag("xEvento", inf == null ? string.Empty : Valor(inf, "descEvento")) + Tag("nSeqEvento", nSeq) + Tag("dhRegEvento", Agora()) + (nProt != null ? Tag("nProt", nProt) : string.Empty) + "</infEvento></retEventoCTe>";
            if (nProt != null)
            {
                string proc = "<procEventoCTe versao=\"" + evento.GetAttribute("versao") + "\" xmlns=\"" + NsCTe + "\">" + evento.OuterXml + ret + "</procEventoCTe>";
                cte.Eventos.Add(tpEvento + "/" + seq);
                cte.ProcEventos.Add(proc);
                if (tpEvento == "110111")
                {
                    cte.CStat = 101;
                    cte.XMotivo = "Cancelamento de CT-e homologado";
                }
                Publicar(chave, "procEventoCTe_v4.00.xsd", proc, cte.Emitente, cte.Tomador);
            }
            return ret;
        }

        #region GNRE

        private static string TagGnre(string nome, string valor)
        {
            return "<ns1:" + nome + ">" + ServidorSefaz.Escapar(valor) + "</ns1:" + nome + ">";
        }

        /// <summary>UF initials and their IBGE codes: the agency field of the GNRE barcode.</summary>
        private const string UfsGnre = "RO11AC12AM13RR14PA15AP16TO17MA21PI22CE23RN24PB25PE26AL27SE28BA29MG31ES32RJ33SP35PR41SC42RS43MS50MT51GO52DF53";

        /// <summary>44-digit collection barcode: 8 (collection), 5 (government), 8 (value in reais, check digit by module 11, as the
        /// guia's linha digitavel checks each field), the check digit, then the 40 digits given (value in cents, agency, free field).</summary>
        private static string CodigoBarrasGnre(string campos)
        {
            string codigo = "858" + campos;
            int soma = 0, peso = 2;
            for (int i = codigo.Length - 1; i >= 0; i--, peso = peso == 9 ? 2 : peso + 1)
                soma += (codigo[i] - '0') * peso;
            return "858" + (soma % 11 < 2 ? 0 : 11 - soma % 11) + campos;
        }

        /// <summary>TLote_GNRE: each guia needs the UF it is due to and a value; the batch gets a receipt.</summary>
        private string GnreLote(XmlElement msg)
        {
            var guias = msg.GetElementsByTagName("TDadosGNRE", NsGnre).OfType<XmlElement>().ToList();
            if (guias.Count == 0)
                guias = msg.GetElementsByTagName("dados", NsGnre).OfType<XmlElement>().ToList();
            string ambiente = Valor(msg, "ambiente");
            var sb = new StringBuilder("<ns1:TRetLote_GNRE xmlns:ns1=\"" + NsGnre + "\">" + TagGnre("ambiente", ambiente));
            if (guias.Count == 0 || guias.Count > 50)
                return sb + "<ns1:situacaoRecepcao>" + TagGnre("codigo", "101") + TagGnre("descricao", "Lote rejeitado: nenhuma guia no lote") + "</ns1:situacaoRecepcao></ns1:TRetLote_GNRE>";
            // A batch is answered as processed at its first query and kept only in memory, whereas
            // the real service can still report a batch as in processing.
            string recibo = (++sequencia).ToString().PadLeft(10, '0');
            lotesGnre[recibo] = guias;
            return sb + "<ns1:situacaoRecepcao>" + TagGnre("codigo", "100") + TagGnre("descricao", "Lote recebido com sucesso") + "</ns1:situacaoRecepcao><ns1:recibo>" + TagGnre("numero", recibo)
                + TagGnre("dataHoraRecibo", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")) + TagGnre("tempoEstimadoProc", "1") + "</ns1:recibo></ns1:TRetLote_GNRE>";
        }

        /// <summary>TConsLote_GNRE: the result of each guia of the batch of that receipt.</summary>
        private string GnreConsultaLote(XmlElement msg)
        {
            string recibo = Valor(msg, "numeroRecibo");
            List<XmlElement> guias;
            var sb = new StringBuilder("<ns1:TResultLote_GNRE xmlns:ns1=\"" + NsGnre + "\">" + TagGnre("ambiente", Valor(msg, "ambiente")) + TagGnre("numeroRecibo", recibo));
            if (!lotesGnre.TryGetValue(recibo, out guias))
                return sb + "<ns1:situacaoProcess>" + TagGnre("codigo", "605") + TagGnre("descricao", "Lote nao encontrado") + "</ns1:situacaoProcess></ns1:TResultLote_GNRE>";
            sb.Append("<ns1:situacaoProcess>" + TagGnre("codigo", "402") + TagGnre("descricao", "Lote processado com sucesso") + "</ns1:situacaoProcess><ns1:resultado>");
            int seq = 0;
            foreach (var guia in guias)
            {
                string uf = Valor(guia, "ufFavorecida");
                string valor = Valor(guia, "valor");
                int posicaoUf = UfsGnre.IndexOf(uf);
                decimal v = 0;
                // A guia is checked only for a known UF and a positive value; the receita and the
                // other fields that the real GNRE validates are not looked at.
                bool ok = uf.Length == 2 && posicaoUf % 4 == 0 && decimal.TryParse(valor, System.Globalization.NumberStyles.Number, System.Globalization.CultureInfo.InvariantCulture, out v) && v > 0;
                sb.Append("<ns1:guia>" + TagGnre("situacaoGuia", ok ? "0" : "1") + TagGnre("sequencialGuia", (++seq).ToString()) + TagGnre("ufFavorecida", uf)
                    + (ok ? TagGnre("codigoBarras", CodigoBarrasGnre(((long)(v * 100)).ToString().PadLeft(11, '0') + UfsGnre.Substring(posicaoUf + 2, 2).PadLeft(4, '0') + (recibo + seq.ToString("00")).PadLeft(25, '0'))) : TagGnre("motivosRejeicao", "UF favorecida ou valor invalido")) + "</ns1:guia>");
            }
            sb.Append("</ns1:resultado></ns1:TResultLote_GNRE>");
            return sb.ToString();
        }

        /// <summary>TConsultaConfigUf: the settings of the UF asked, from the taxpayer data file's gnre entries.</summary>
        private string GnreConfigUf(XmlElement msg)
        {
            string uf = Valor(msg, "uf");
            var config = contribuintes.DocumentElement.ChildNodes.OfType<XmlElement>().FirstOrDefault(e => e.LocalName == "gnre" && e.GetAttribute("uf") == uf);
            var sb = new StringBuilder("<ns1:TConfigUf xmlns:ns1=\"" + NsGnre + "\">" + TagGnre("ambiente", Valor(msg, "ambiente")) + TagGnre("uf", uf));
            if (config == null)
                return sb + "<ns1:situacaoConsulta>" + TagGnre("codigo", "451") + TagGnre("descricao", "UF nao habilitada para a GNRE") + "</ns1:situacaoConsulta></ns1:TConfigUf>";
            sb.Append("<ns1:situacaoConsulta>" + TagGnre("codigo", "450") + TagGnre("descricao", "Consulta da configuracao da UF realizada com sucesso") + "</ns1:situacaoConsulta><ns1:receitas>");
            foreach (var r in config.ChildNodes.OfType<XmlElement>())
                sb.Append("<ns1:receita codigo=\"" + r.GetAttribute("codigo") + "\" descricao=\"" + ServidorSefaz.Escapar(r.GetAttribute("descricao")) + "\">" + TagGnre("exigeDetalhamentoReceita", "N") + TagGnre("exigeProduto", "N") + "</ns1:receita>");
            sb.Append("</ns1:receitas></ns1:TConfigUf>");
            return sb.ToString();
        }

        #endregion
    }
}
