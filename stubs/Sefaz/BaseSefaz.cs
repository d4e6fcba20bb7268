// Stand-in for the SEFAZ web services: the authoriser's state (notes, batches, events, voided ranges, DF-e) and the NF-e operations.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Xml;

namespace SefazStub
{
    public class NotaRegistrada
    {
        public string Chave, NFeXml, ProtNFeXml, NProt, CnpjEmit, CnpjDest, Modelo, Serie, Ano;
        public int Numero, CStat;
        public string XMotivo;
        public List<string> ProcEventos = new List<string>();
        public HashSet<string> Eventos = new HashSet<string>();
    }

    public class DocumentoDFe
    {
        public long Nsu;
        public string Schema, Xml, Chave;
        public List<string> Interessados = new List<string>();
    }

    /// <summary>
    /// In-memory state of the stand-in. Every answer is computed from what was received before:
    /// notes authorised by enviNFe, their protocols, events and voided ranges, and the documents
    /// offered to DF-e distribution. Taxpayers and CT-e come from the data folder.
    /// </summary>
    public partial class BaseSefaz
    {
        public const string NsNFe = "http://www.portalfiscal.inf.br/nfe";
        public const string NsCTe = "http://www.portalfiscal.inf.br/cte";
        public const string NsGnre = "http://www.gnre.pe.gov.br";
        public const string VerAplic = "SefazStub_1.0";

        private readonly object trava = new object();
        /// <summary>
        /// Notes, batches, voided ranges and DF-e documents live only in memory and are lost when
        /// the process ends, unlike the real authoriser's base.
        /// </summary>
        private readonly Dictionary<string, NotaRegistrada> notas = new Dictionary<string, NotaRegistrada>();
        private readonly Dictionary<string, List<string>> lotes = new Dictionary<string, List<string>>();
        private readonly List<string[]> inutilizacoes = new List<string[]>();
        private readonly List<DocumentoDFe> documentos = new List<DocumentoDFe>();
        private readonly XmlDocument contribuintes = new XmlDocument();
        private long sequencia = (DateTime.UtcNow.Ticks - new DateTime(2020, 1, 1).Ticks) / TimeSpan.TicksPerSecond * 10;

        public BaseSefaz(string pastaDados)
        {
            string arquivo = Path.Combine(pastaDados, "contribuintes.xml");
            if (File.Exists(arquivo)) contribuintes.Load(arquivo); else contribuintes.LoadXml("<contribuintes/>");
            CarregarCTe(Path.Combine(pastaDados, "cte.xml"));
        }

        public string Processar(XmlElement msg, string caminho, string cUFCabecalho)
        {
            lock (trava)
            {
                if (msg.NamespaceURI == NsNFe)
                {
                    switch (msg.LocalName)
                    {
                        case "consStatServ": return StatusServico(msg, cUFCabecalho);
                        case "enviNFe": return Autorizacao(msg);
                        case "consReciNFe": return RetornoAutorizacao(msg);
                        case "consSitNFe": return ConsultaProtocolo(msg);
                        case "envEvento": return RecepcaoEvento(msg);
                        case "inutNFe": return Inutilizacao(msg);
                        case "ConsCad": return ConsultaCadastro(msg);
                        case "distDFeInt": return Distribuicao(msg, NsNFe);
                        case "downloadNFe": return Download(msg);
                    }
                }
                else if (msg.NamespaceURI == NsCTe)
                {
                    switch (msg.LocalName)
                    {
                        case "consSitCTe": return ConsultaCTe(msg);
                        case "eventoCTe": return EventoCTe(msg);
                        case "distDFeInt": return Distribuicao(msg, NsCTe);
                    }
                }
                else if (msg.NamespaceURI == NsGnre)
                {
                    switch (msg.LocalName)
                    {
                        case "TLote_GNRE": return GnreLote(msg);
                        case "TConsLote_GNRE": return GnreConsultaLote(msg);
                        case "TConsultaConfigUf": return GnreConfigUf(msg);
                    }
                }
                throw new InvalidOperationException("Mensagem nao atendida: {" + msg.NamespaceURI + "}" + msg.LocalName + " em " + caminho);
            }
        }

        #region auxiliares

        protected static string Valor(XmlElement pai, string nome)
        {
            foreach (XmlNode no in pai.GetElementsByTagName(nome, pai.NamespaceURI))
                return no.InnerText;
            return string.Empty;
        }

        protected static XmlElement Filho(XmlElement pai, string nome)
        {
            foreach (XmlNode no in pai.ChildNodes)
                if (no is XmlElement && no.LocalName == nome) return (XmlElement)no;
            return null;
        }

        protected static string Tag(string nome, string valor)
        {
            return "<" + nome + ">" + ServidorSefaz.Escapar(valor) + "</" + nome + ">";
        }

        protected static string Agora()
        {
            return DateTime.Now.ToString("yyyy-MM-ddTHH:mm:sszzz");
        }

        /// <summary>15-digit protocol: type 1, cUF, year, sequence.</summary>
        protected string NovoProtocolo(string cUF)
        {
            return "1" + (cUF ?? "00").PadLeft(2, '0') + DateTime.Now.ToString("yy") + (++sequencia).ToString().PadLeft(10, '0');
        }

        /// <summary>Check digit of an access key: modulus 11, weights 2 to 9 from the right.</summary>
        public static int DigitoChave(string chave43)
        {
            int soma = 0, peso = 2;
            for (int i = chave43.Length - 1; i >= 0; i--)
            {
                soma += (chave43[i] - '0') * peso;
                peso = peso == 9 ? 2 : peso + 1;
            }
            int resto = soma % 11;
            return resto < 2 ? 0 : 11 - resto;
        }

        protected static string Zip(string xml)
        {
            using (var saida = new MemoryStream())
            {
                using (var gz = new GZipStream(saida, CompressionMode.Compress))
                {
                    var bytes = Encoding.UTF8.GetBytes(xml);
                    gz.Write(bytes, 0, bytes.Length);
                }
                return Convert.ToBase64String(saida.ToArray());
            }
        }

        protected void Publicar(string chave, string schema, string xml, params string[] interessados)
        {
            var doc = new DocumentoDFe { Nsu = ++sequencia, Schema = schema, Xml = xml, Chave = chave };
            doc.Interessados.AddRange(interessados.Where(i => !string.IsNullOrEmpty(i)));
            documentos.Add(doc);
        }

        #endregion

        #region status

        private string StatusServico(XmlElement msg, string cUFCabecalho)
        {
            string cUF = Valor(msg, "cUF");
            if (cUF.Length == 0) cUF = cUFCabecalho ?? string.Empty;
            // Always answers 107, in operation, with tMed 1, whereas the real service can report
            // itself out of operation and gives a measured mean time.
            return "<retConsStatServ versao=\"" + msg.GetAttribute("versao") + "\" xmlns=\"" + NsNFe + "\">" + Tag("tpAmb", Valor(msg, "tpAmb")) + Tag("verAplic", VerAplic)
                + Tag("cStat", "107") + Tag("xMotivo", "Servico em Operacao") + Tag("cUF", cUF) + Tag("dhRecbto", Agora()) + Tag("tMed", "1") + "</retConsStatServ>";
        }

        #endregion

        #region autorizacao

        private string Autorizacao(XmlElement msg)
        {
            string versao = msg.GetAttribute("versao");
            var nfes = msg.ChildNodes.OfType<XmlElement>().Where(e => e.LocalName == "NFe").ToList();
            string tpAmb = nfes.Count > 0 ? Valor(nfes[0], "tpAmb") : string.Empty;
            string cUF = nfes.Count > 0 ? Valor(nfes[0], "cUF") : string.Empty;
            string inicio = "<retEnviNFe versao=\"" + versao + "\" xmlns=\"" + NsNFe + "\">" + Tag("tpAmb", tpAmb) + Tag("verAplic", VerAplic);

            long idLote;
            if (nfes.Count == 0 || nfes.Count > 50 || !long.TryParse(Valor(msg, "idLote"), out idLote))
                return inicio + Tag("cStat", "225") + Tag("xMotivo", "Rejeicao: Falha no Schema XML do lote de NFe") + Tag("cUF", cUF) + Tag("dhRecbto", Agora()) + "</retEnviNFe>";

            var protocolos = nfes.Select(n => AvaliarNota(n, versao)).ToList();

            if (Valor(msg, "indSinc") == "1" && protocolos.Count == 1)
                return inicio + Tag("cStat", "104") + Tag("xMotivo", "Lote processado") + Tag("cUF", cUF) + Tag("dhRecbto", Agora()) + protocolos[0] + "</retEnviNFe>";

            string nRec = cUF.PadLeft(2, '0') + "1" + (++sequencia).ToString().PadLeft(12, '0');
            // The receipt's answer is ready at once, whereas the real service can still report a
            // batch as in processing when it is queried.
            lotes[nRec] = protocolos;
            return inicio + Tag("cStat", "103") + Tag("xMotivo", "Lote recebido com sucesso") + Tag("cUF", cUF) + Tag("dhRecbto", Agora())
                + "<infRec>" + Tag("nRec", nRec) + Tag("tMed", "1") + "</infRec></retEnviNFe>";
        }

        /// <summary>Checks one note and answers its protNFe; an authorised note is stored.</summary>
        private string AvaliarNota(XmlElement nfe, string versao)
        {
            XmlElement inf = Filho(nfe, "infNFe");
            string id = inf == null ? string.Empty : inf.GetAttribute("Id");
            string chave = id.StartsWith("NFe") ? id.Substring(3) : id;
            string tpAmb = Valor(nfe, "tpAmb");

            string cStat = "100", xMotivo = "Autorizado o uso da NF-e";
            XmlElement ide = inf == null ? null : Filho(inf, "ide");
            XmlElement emit = inf == null ? null : Filho(inf, "emit");
            XmlElement dest = inf == null ? null : Filho(inf, "dest");
            string cnpjEmit = emit == null ? string.Empty : Valor(emit, "CNPJ") + (Valor(emit, "CNPJ").Length == 0 ? Valor(emit, "CPF") : string.Empty);
            string cnpjDest = dest == null ? string.Empty : Valor(dest, "CNPJ") + (Valor(dest, "CNPJ").Length == 0 ? Valor(dest, "CPF") : string.Empty);

            string erroAssinatura = inf == null ? "infNFe ausente" : Assinatura.Verificar(nfe, inf);
            // Only the Id, signature, key check digit, key fields, duplicity, voided numbers and
            // the recipient's situation are checked; tpAmb is echoed without being compared with
            // the environment, and the many other rules of the real authoriser, such as dates,
            // totals and taxes, are not applied.
            if (inf == null || ide == null || chave.Length != 44 || !chave.All(char.IsDigit))
            {
                cStat = "225"; xMotivo = "Rejeicao: Falha no Schema XML da NFe";
            }
            else if (erroAssinatura != null)
            {
                cStat = "297"; xMotivo = "Rejeicao: Assinatura difere do calculado (" + erroAssinatura + ")";
            }
            else if (DigitoChave(chave.Substring(0, 43)) != chave[43] - '0')
            {
                cStat = "253"; xMotivo = "Rejeicao: Digito Verificador da chave de acesso composta invalida";
            }
            else if (chave.Substring(0, 2) != Valor(ide, "cUF") || chave.Substring(6, 14) != cnpjEmit.PadLeft(14, '0')
                || chave.Substring(20, 2) != Valor(ide, "mod") || chave.Substring(22, 3) != Valor(ide, "serie").PadLeft(3, '0')
                || chave.Substring(25, 9) != Valor(ide, "nNF").PadLeft(9, '0') || chave.Substring(34, 1) != Valor(ide, "tpEmis")
                || chave.Substring(35, 8) != Valor(ide, "cNF").PadLeft(8, '0'))
            {
                cStat = "502"; xMotivo = "Rejeicao: Erro na Chave de Acesso - Campo Id nao corresponde a concatenacao dos campos correspondentes";
            }
            else if (notas.ContainsKey(chave))
            {
                cStat = "204"; xMotivo = "Rejeicao: Duplicidade de NF-e";
            }
            else if (Inutilizado(cnpjEmit.PadLeft(14, '0'), Valor(ide, "mod"), Valor(ide, "serie"), chave.Substring(2, 2), int.Parse(Valor(ide, "nNF"))))
            {
                cStat = "206"; xMotivo = "Rejeicao: NF-e ja esta inutilizada na Base de dados da SEFAZ";
            }
            else if (contribuintes.DocumentElement.ChildNodes.OfType<XmlElement>().Any(c => c.GetAttribute("CNPJ") == cnpjDest && c.GetAttribute("cSit") == "0"))
            {
                // A recipient not enabled in the taxpayer registry: the note is denied, with a protocol.
                cStat = "302"; xMotivo = "Uso Denegado: Irregularidade fiscal do destinatario";
            }

            string nProt = cStat == "100" || cStat == "302" ? NovoProtocolo(chave.Substring(0, 2)) : null;
            string prot = "<protNFe versao=\"" + versao + "\"><infProt>" + Tag("tpAmb", tpAmb) + Tag("verAplic", VerAplic) + Tag("chNFe", chave) + Tag("dhRecbto", Agora())
                + (nProt != null ? Tag("nProt", nProt) : string.Empty) + Tag("digVal", Assinatura.DigestValue(nfe)) + Tag("cStat", cStat) + Tag("xMotivo", xMotivo) + "</infProt></protNFe>";

            if (nProt != null)
            {
                var nota = new NotaRegistrada
                {
                    Chave = chave, NFeXml = nfe.OuterXml, ProtNFeXml = prot, NProt = nProt, CStat = int.Parse(cStat), XMotivo = xMotivo,
                    CnpjEmit = cnpjEmit, CnpjDest = cnpjDest, Modelo = Valor(ide, "mod"), Serie = Valor(ide, "serie"), Numero = int.Parse(Valor(ide, "nNF")), Ano = chave.Substring(2, 2)
                };
                notas[chave] = nota;
                Publicar(chave, "procNFe_v" + versao + ".xsd", "<nfeProc versao=\"" + versao + "\" xmlns=\"" + NsNFe + "\">" + nota.NFeXml + prot + "</nfeProc>", cnpjEmit, cnpjDest);
            }
            return prot;
        }

        private bool Inutilizado(string cnpj, string mod, string serie, string ano, int numero)
        {
            return inutilizacoes.Any(f => f[0] == cnpj && f[1] == mod && f[2] == serie && f[3] == ano && int.Parse(f[4]) <= numero && numero <= int.Parse(f[5]));
        }

        private string RetornoAutorizacao(XmlElement msg)
        {
            string nRec = Valor(msg, "nRec");
            string inicio = "<retConsReciNFe versao=\"" + msg.GetAttribute("versao") + "\" xmlns=\"" + NsNFe + "\">" + Tag("tpAmb", Valor(msg, "tpAmb")) + Tag("verAplic", VerAplic) + Tag("nRec", nRec);
            List<string> protocolos;
            if (!lotes.TryGetValue(nRec, out protocolos))
                return inicio + Tag("cStat", "106") + Tag("xMotivo", "Lote nao localizado") + Tag("cUF", nRec.Length > 2 ? nRec.Substring(0, 2) : string.Empty) + Tag("dhRecbto", Agora()) + "</retConsReciNFe>";
            return inicio + Tag("cStat", "104") + Tag("xMotivo", "Lote processado") + Tag("cUF", nRec.Substring(0, 2)) + Tag("dhRecbto", Agora()) + string.Concat(protocolos) + "</retConsReciNFe>";
        }

        #endregion

        #region consulta protocolo

        private string ConsultaProtocolo(XmlElement msg)
        {
            string chave = Valor(msg, "chNFe");
            string inicio = "<retConsSitNFe versao=\"" + msg.GetAttribute("versao") + "\" xmlns=\"" + NsNFe + "\">" + Tag("tpAmb", Valor(msg, "tpAmb")) + Tag("verAplic", VerAplic);
            string cUF = chave.Length > 2 ? chave.Substring(0, 2) : string.Empty;
            NotaRegistrada nota;
            if (!notas.TryGetValue(chave, out nota))
                return inicio + Tag("cStat", "217") + Tag("xMotivo", "Rejeicao: NF-e nao consta na base de dados da SEFAZ") + Tag("cUF", cUF) + Tag("dhRecbto", Agora()) + Tag("chNFe", chave) + "</retConsSitNFe>";
            return inicio + Tag("cStat", nota.CStat.ToString()) + Tag("xMotivo", nota.XMotivo) + Tag("cUF", cUF) + Tag("dhRecbto", Agora()) + Tag("chNFe", chave)
                + nota.ProtNFeXml + string.Concat(nota.ProcEventos) + "</retConsSitNFe>";
        }

        #endregion

        #region eventos

        private string RecepcaoEvento(XmlElement msg)
        {
            var eventos = msg.ChildNodes.OfType<XmlElement>().Where(e => e.LocalName == "evento").ToList();
            string tpAmb = eventos.Count > 0 ? Valor(eventos[0], "tpAmb") : string.Empty;
            string cOrgao = eventos.Count > 0 ? Valor(eventos[0], "cOrgao") : string.Empty;
            string inicio = "<retEnvEvento versao=\"" + msg.GetAttribute("versao") + "\" xmlns=\"" + NsNFe + "\">" + Tag("idLote", Valor(msg, "idLote")) + Tag("tpAmb", tpAmb) + Tag("verAplic", VerAplic) + Tag("cOrgao", cOrgao);
            if (eventos.Count == 0 || eventos.Count > 20)
                return inicio + Tag("cStat", "225") + Tag("xMotivo", "Rejeicao: Falha no Schema XML") + "</retEnvEvento>";
            return inicio + Tag("cStat", "128") + Tag("xMotivo", "Lote de Evento Processado") + string.Concat(eventos.Select(AvaliarEvento)) + "</retEnvEvento>";
        }

        private string AvaliarEvento(XmlElement evento)
        {
            XmlElement inf = Filho(evento, "infEvento");
            string chave = inf == null ? string.Empty : Valor(inf, "chNFe");
            string tpEvento = inf == null ? string.Empty : Valor(inf, "tpEvento");
            string nSeq = inf == null ? string.Empty : Valor(inf, "nSeqEvento");
            string autor = inf == null ? string.Empty : Valor(inf, "CNPJ") + Valor(inf, "CPF");
            string descEvento = inf == null ? string.Empty : Valor(inf, "descEvento");
            NotaRegistrada nota;
            notas.TryGetValue(chave, out nota);

            string cStat = "135", xMotivo = "Evento registrado e vinculado a NF-e";
            string erroAssinatura = inf == null ? "infEvento ausente" : Assinatura.Verificar(evento, inf);
            int seq = 0;
            if (inf == null || !int.TryParse(nSeq, out seq) || inf.GetAttribute("Id") != "ID" + tpEvento + chave + seq.ToString("00"))
            {
                cStat = "225"; xMotivo = "Rejeicao: Falha no Schema XML do evento (Id)";
            }
            else if (erroAssinatura != null)
            {
                cStat = "297"; xMotivo = "Rejeicao: Assinatura difere do calculado (" + erroAssinatura + ")";
            }
            else if (tpEvento == "110140")
            {
                // EPEC: registered before the note exists.
                cStat = "136"; xMotivo = "Evento registrado, mas nao vinculado a NF-e";
            }
            else if (nota == null)
            {
                cStat = "494"; xMotivo = "Rejeicao: Chave de Acesso inexistente";
            }
            else if (nota.Eventos.Contains(tpEvento + "/" + seq))
            {
                cStat = "573"; xMotivo = "Rejeicao: Duplicidade de Evento";
            }
            else if (tpEvento.StartsWith("2102") ? autor != nota.CnpjDest : autor != nota.CnpjEmit)
            {
                cStat = "574"; xMotivo = "Rejeicao: O autor do evento diverge do emissor da NF-e";
            }
            else if ((tpEvento == "110111" || tpEvento == "110110") && nota.CStat != 100)
            {
                cStat = "580"; xMotivo = "Rejeicao: O evento exige uma NF-e autorizada";
            }
            else if (tpEvento == "110111" && Valor(inf, "nProt") != nota.NProt)
            {
                cStat = "222"; xMotivo = "Rejeicao: Protocolo de Autorizacao de Uso difere do cadastrado";
            }

            bool registrado = cStat == "135" || cStat == "136";
            string nProt = registrado ? NovoProtocolo(chave.Length > 2 ? chave.Substring(0, 2) : "91") : null;
            string ret = "<retEvento versao=\"1.00\"><infEvento>" + Tag("tpAmb", inf == null ? string.Empty : Valor(inf, "tpAmb")) + Tag("verAplic", VerAplic) + Tag("cOrgao", inf == null ? string.Empty : Valor(inf, "cOrgao"))
                + Tag("cStat", cStat) + Tag("xMotivo", xMotivo) + Tag("chNFe", chave) + Tag("tpEvento", tpEvento) + Tag("xEvento", descEvento) + Tag("nSeqEvento", nSeq)
                + Tag("dhRegEvento", Agora()) + (nProt != null ? Tag("nProt", nProt) : string.Empty) + "</infEvento></retEvento>";

            if (registrado)
            {
                string proc = "<procEventoNFe versao=\"1.00\" xmlns=\"" + NsNFe + "\">" + evento.OuterXml + ret + "</procEventoNFe>";
                if (nota != null)
                {
                    nota.Eventos.Add(tpEvento + "/" + seq);
                    nota.ProcEventos.Add(proc);
                    if (tpEvento == "110111")
                    {
                        nota.CStat = 101;
                        nota.XMotivo = "Cancelamento de NF-e homologado";
                    }
                }
                Publicar(chave, "procEventoNFe_v1.00.xsd", proc, nota == null ? autor : nota.CnpjEmit, nota == null ? null : nota.CnpjDest);
            }
            return ret;
        }

        #endregion

        #region inutilizacao

        private string Inutilizacao(XmlElement msg)
        {
            XmlElement inf = Filho(msg, "infInut");
            Func<string, string> v = n => inf == null ? string.Empty : Valor(inf, n);
            string cnpj = v("CNPJ"), mod = v("mod"), serie = v("serie"), ano = v("ano");
            int ini, fim;
            bool numeros = int.TryParse(v("nNFIni"), out ini) & int.TryParse(v("nNFFin"), out fim);
            string idEsperado = "ID" + v("cUF") + ano + cnpj + mod + serie.PadLeft(3, '0') + v("nNFIni").PadLeft(9, '0') + v("nNFFin").PadLeft(9, '0');

            string cStat = "102", xMotivo = "Inutilizacao de numero homologado";
            string erroAssinatura = inf == null ? "infInut ausente" : Assinatura.Verificar(msg, inf);
            if (inf == null || !numeros || inf.GetAttribute("Id") != idEsperado)
            {
                cStat = "225"; xMotivo = "Rejeicao: Falha no Schema XML (Id da inutilizacao)";
            }
            else if (erroAssinatura != null)
            {
                cStat = "297"; xMotivo = "Rejeicao: Assinatura difere do calculado (" + erroAssinatura + ")";
            }
            else if (ini > fim)
            {
                cStat = "243"; xMotivo = "Rejeicao: Numero inicial maior que o numero final";
            }
            else if (inutilizacoes.Any(f => f[0] == cnpj && f[1] == mod && f[2] == serie && f[3] == ano && int.Parse(f[4]) <= fim && ini <= int.Parse(f[5])))
            {
                cStat = "256"; xMotivo = "Rejeicao: Uma NF-e da faixa ja esta inutilizada na Base de dados da SEFAZ";
            }
            else if (notas.Values.Any(n => n.CnpjEmit.PadLeft(14, '0') == cnpj && n.Modelo == mod && n.Serie == serie && n.Ano == ano && ini <= n.Numero && n.Numero <= fim))
            {
                cStat = "241"; xMotivo = "Rejeicao: Um numero da faixa ja foi utilizado";
            }

            string nProt = null;
            if (cStat == "102")
            {
                inutilizacoes.Add(new[] { cnpj, mod, serie, ano, ini.ToString(), fim.ToString() });
                nProt = NovoProtocolo(v("cUF"));
            }
            return "<retInutNFe versao=\"" + msg.GetAttribute("versao") + "\" xmlns=\"" + NsNFe + "\"><infInut>" + Tag("tpAmb", v("tpAmb")) + Tag("verAplic", VerAplic) + Tag("cStat", cStat) + Tag("xMotivo", xMotivo)
                + Tag("cUF", v("cUF")) + Tag("ano", ano) + Tag("CNPJ", cnpj) + Tag("mod", mod) + Tag("serie", serie) + Tag("nNFIni", v("nNFIni")) + Tag("nNFFin", v("nNFFin"))
                + Tag("dhRecbto", Agora()) + (nProt != null ? Tag("nProt", nProt) : string.Empty) + "</infInut></retInutNFe>";
        }

        #endregion

        #region cadastro

        private string ConsultaCadastro(XmlElement msg)
        {
            string uf = Valor(msg, "UF"), cnpj = Valor(msg, "CNPJ"), cpf = Valor(msg, "CPF"), ie = Valor(msg, "IE");
            var achados = contribuintes.DocumentElement.ChildNodes.OfType<XmlElement>().Where(c => c.GetAttribute("UF") == uf
                && ((cnpj.Length > 0 && c.GetAttribute("CNPJ") == cnpj) || (cpf.Length > 0 && c.GetAttribute("CPF") == cpf) || (ie.Length > 0 && c.GetAttribute("IE") == ie))).ToList();

            string cStat, xMotivo;
            if (achados.Count == 0)
            {
                cStat = "259"; xMotivo = "Rejeicao: CNPJ da consulta nao cadastrado como contribuinte na UF";
            }
            else if (achados.Count == 1)
            {
                cStat = "111"; xMotivo = "Consulta cadastro com uma ocorrencia";
            }
            else
            {
                cStat = "112"; xMotivo = "Consulta cadastro com mais de uma ocorrencia";
            }

            var sb = new StringBuilder();
            sb.Append("<retConsCad versao=\"2.00\" xmlns=\"" + NsNFe + "\"><infCons>" + Tag("verAplic", VerAplic) + Tag("cStat", cStat) + Tag("xMotivo", xMotivo) + Tag("UF", uf));
            if (cnpj.Length > 0) sb.Append(Tag("CNPJ", cnpj)); else if (cpf.Length > 0) sb.Append(Tag("CPF", cpf)); else sb.Append(Tag("IE", ie));
            sb.Append(Tag("dhCons", Agora()) + Tag("cUF", achados.Count > 0 ? achados[0].GetAttribute("cUF") : string.Empty));
            foreach (var c in achados)
            {
                sb.Append("<infCad>" + Tag("IE", c.GetAttribute("IE")) + (c.HasAttribute("CNPJ") ? Tag("CNPJ", c.GetAttribute("CNPJ")) : Tag("CPF", c.GetAttribute("CPF")))
                    + Tag("UF", c.GetAttribute("UF")) + Tag("cSit", c.GetAttribute("cSit")) + Tag("indCredNFe", c.GetAttribute("indCredNFe")) + Tag("indCredCTe", c.GetAttribute("indCredCTe"))
                    + Tag("xNome", c.GetAttribute("xNome")) + Tag("CNAE", c.GetAttribute("CNAE")) + "<ender>" + Tag("xLgr", c.GetAttribute("xLgr")) + Tag("nro", c.GetAttribute("nro"))
                    + Tag("xBairro", c.GetAttribute("xBairro")) + Tag("cMun", c.GetAttribute("cMun")) + Tag("xMun", c.GetAttribute("xMun")) + Tag("CEP", c.GetAttribute("CEP")) + "</ender></infCad>");
            }
            sb.Append("</infCons></retConsCad>");
            return sb.ToString();
        }

        #endregion

        #region distribuicao e download

        /// <summary>distNSU/ultNSU, consNSU/NSU or consChNFe/consChCTe; the documents of interest to the CNPJ/CPF, zipped.</summary>
        private string Distribuicao(XmlElement msg, string ns)
        {
            string interessado = Valor(msg, "CNPJ") + Valor(msg, "CPF");
            string ultNSU = Valor(msg, "ultNSU"), nsu = Valor(msg, "NSU"), chave = Valor(msg, "chNFe") + Valor(msg, "chCTe");
            bool cte = ns == NsCTe;
            // A recipient gets the full procNFe here as soon as the note is authorised, whereas
            // the real distribution gives a recipient only a summary until the recipient has sent
            // a manifestation.
            var meus = documentos.Where(d => d.Interessados.Contains(interessado) && (d.Schema.StartsWith("procCTe") || d.Schema.StartsWith("procEventoCTe")) == cte).ToList();
            List<DocumentoDFe> lote;
            if (nsu.Length > 0)
                lote = meus.Where(d => d.Nsu == long.Parse(nsu)).ToList();
            else if (chave.Length > 0)
                lote = meus.Where(d => d.Chave == chave).ToList();
            else
                lote = meus.Where(d => d.Nsu > (ultNSU.Length > 0 ? long.Parse(ultNSU) : 0)).Take(50).ToList();

            long max = meus.Count > 0 ? meus.Max(d => d.Nsu) : 0;
            long ult = lote.Count > 0 ? lote.Max(d => d.Nsu) : (ultNSU.Length > 0 ? long.Parse(ultNSU) : max);
            var sb = new StringBuilder("<retDistDFeInt versao=\"" + msg.GetAttribute("versao") + "\" xmlns=\"" + ns + "\">" + Tag("tpAmb", Valor(msg, "tpAmb")) + Tag("verAplic", VerAplic));
            if (lote.Count == 0)
                sb.Append(Tag("cStat", "137") + Tag("xMotivo", "Nenhum documento localizado"));
            else
                sb.Append(Tag("cStat", "138") + Tag("xMotivo", "Documento localizado"));
            sb.Append(Tag("dhResp", Agora()) + Tag("ultNSU", ult.ToString().PadLeft(15, '0')) + Tag("maxNSU", max.ToString().PadLeft(15, '0')));
            if (lote.Count > 0)
            {
                sb.Append("<loteDistDFeInt>");
                foreach (var d in lote)
                    sb.Append("<docZip NSU=\"" + d.Nsu.ToString().PadLeft(15, '0') + "\" schema=\"" + d.Schema + "\">" + Zip(d.Xml) + "</docZip>");
                sb.Append("</loteDistDFeInt>");
            }
            sb.Append("</retDistDFeInt>");
            return sb.ToString();
        }

        private string Download(XmlElement msg)
        {
            string solicitante = Valor(msg, "CNPJ");
            var sb = new StringBuilder("<retDownloadNFe versao=\"" + msg.GetAttribute("versao") + "\" xmlns=\"" + NsNFe + "\">" + Tag("tpAmb", Valor(msg, "tpAmb")) + Tag("verAplic", VerAplic)
                + Tag("cStat", "139") + Tag("xMotivo", "Pedido de Download processado") + Tag("dhResp", Agora()));
            foreach (XmlNode ch in msg.GetElementsByTagName("chNFe", NsNFe))
            {
                NotaRegistrada nota;
                sb.Append("<retNFe>" + Tag("chNFe", ch.InnerText));
                if (!notas.TryGetValue(ch.InnerText, out nota))
                    sb.Append(Tag("cStat", "217") + Tag("xMotivo", "Rejeicao: NF-e nao consta na base de dados da SEFAZ"));
                else if (solicitante != nota.CnpjDest)
                    sb.Append(Tag("cStat", "641") + Tag("xMotivo", "Rejeicao: Solicitante nao e destinatario da NF-e"));
                else
                    sb.Append(Tag("cStat", "140") + Tag("xMotivo", "Download disponibilizado")
                        + "<procNFeGrupoZip>" + Tag("NFeZip", Zip(nota.NFeXml)) + Tag("protNFeZip", Zip(nota.ProtNFeXml)) + "</procNFeGrupoZip>");
                sb.Append("</retNFe>");
            }
            sb.Append("</retDownloadNFe>");
            return sb.ToString();
        }

        #endregion
    }
}
