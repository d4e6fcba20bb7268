// Stand-in (NFS-e): loopback server of the national NFS-e REST API (Sefin Nacional) as the MelleVik.Aplicacao.NFSe Nacional clients call it:
// POST {base}/nfse {dpsXmlGZipB64}, GET {base}/nfse/{chave}, POST {base}/nfse/{chave}/eventos {pedidoRegistroEventoXmlGZipB64},
// plus GET {base}/nfse/{chave}/eventos and GET {base}/dps/{id}. JSON bodies, XML gzip+base64.
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Text;
using System.Xml.Linq;
using Newtonsoft.Json.Linq;

namespace NFSeStub
{
    /// <summary>
    /// Imitates the national NFS-e REST API on loopback, keeping issued notes in its own Armazem.
    /// Atender routes by HTTP method and the trailing path segments. Emitir unpacks the gzip+base64
    /// DPS from the JSON body and checks its shape, signature, provider, number, date, value and
    /// whether its Id was already used. It then stores the note, gives it a 50-digit key and NFSe
    /// XML through Autorizar, and answers 201 with the compressed XML. Queries and cancel events
    /// find notes by that key, and a cancel marks the note and answers with an evento that wraps
    /// InfEvento. Autorizar and InfEvento are internal static so the ABRASF stub can reuse them.
    /// </summary>
    public class ServidorNacional : ServidorHttp
    {
        public const string NsNacional = "http://www.sped.fazenda.gov.br/nfse";
        private static readonly XNamespace N = NsNacional;

        public readonly Armazem Armazem;

        public ServidorNacional(int porta) : base(porta)
        {
            Armazem = new Armazem(0);
        }

        protected override Resposta Atender(HttpListenerRequest requisicao, string corpo)
        {
            var seg = requisicao.Url.AbsolutePath.Trim('/').Split('/');
            var n = seg.Length;
            Log(requisicao.HttpMethod + " " + requisicao.Url.AbsolutePath);
            if (requisicao.HttpMethod == "POST" && seg[n - 1] == "nfse")
                return Emitir(corpo);
            if (requisicao.HttpMethod == "GET" && n >= 2 && seg[n - 2] == "nfse")
                return Consultar(seg[n - 1]);
            if (n >= 3 && seg[n - 3] == "nfse" && seg[n - 1] == "eventos")
                return requisicao.HttpMethod == "POST" ? RegistrarEvento(seg[n - 2], corpo) : ListarEventos(seg[n - 2]);
            if (requisicao.HttpMethod == "GET" && n >= 2 && seg[n - 2] == "dps")
                return ConsultarDps(seg[n - 1]);
            return Json(404, new JObject { ["erro"] = Erros("E0404", "Recurso não encontrado", requisicao.Url.AbsolutePath) });
        }

        private Resposta Emitir(string corpo)
        {
            string xml;
            var falha = LerXml(corpo, "dpsXmlGZipB64", out xml);
            if (falha != null)
                return ErroEmissao(400, null, "E0001", falha);

            XElement dps;
            try { dps = XDocument.Parse(xml).Root; }
            catch (Exception ex) { return ErroEmissao(400, null, "E1229", "XML da DPS mal formado: " + ex.Message); }
            var inf = dps.Element(N + "infDPS");
            var idDps = (string)inf?.Attribute("Id");
            if (dps.Name != N + "DPS" || inf == null || string.IsNullOrEmpty(idDps))
                return ErroEmissao(400, idDps, "E1229", "Documento não é uma DPS do leiaute nacional (DPS/infDPS com Id)");

            System.Security.Cryptography.X509Certificates.X509Certificate2 cert;
            var falhaAssinatura = Assinatura.Verificar(xml, out cert);
            if (falhaAssinatura != null)
                return ErroEmissao(400, idDps, "E0714", falhaAssinatura);

            var cnpj = inf.Element(N + "prest")?.Element(N + "CNPJ")?.Value ?? inf.Element(N + "prest")?.Element(N + "CPF")?.Value;
            int nDps;
            DateTime dhEmi;
            var vServ = Xml.Decimal(inf.Element(N + "valores")?.Element(N + "vServPrest")?.Element(N + "vServ")?.Value);
            if (string.IsNullOrEmpty(cnpj))
                return ErroEmissao(400, idDps, "E0120", "Prestador (prest/CNPJ ou prest/CPF) não informado");
            if (!int.TryParse(inf.Element(N + "nDPS")?.Value, out nDps))
                return ErroEmissao(400, idDps, "E0008", "Número da DPS (nDPS) não informado ou inválido");
            if (!Xml.TentarLerData(inf.Element(N + "dhEmi")?.Value, out dhEmi))
                return ErroEmissao(400, idDps, "E0010", "Data e hora de emissão (dhEmi) inválida");
            if (vServ <= 0)
                return ErroEmissao(400, idDps, "E0422", "Valor do serviço (valores/vServPrest/vServ) deve ser maior que zero");
            if (Armazem.Notas.Any(x => x.Rps != null && (string)x.Rps.Attribute("Id") == idDps))
                return ErroEmissao(400, idDps, "E0014", "Conjunto de série e número da DPS já existe para o emitente");

            var tpAmb = inf.Element(N + "tpAmb")?.Value == "1" ? "1" : "2";
            var cLocEmi = inf.Element(N + "cLocEmi")?.Value ?? "0000000";
            var nota = Armazem.Emitir(new NotaArmazenada
            {
                Cnpj = cnpj,
                InscricaoMunicipal = inf.Element(N + "prest")?.Element(N + "IM")?.Value,
                NumeroRps = nDps,
                SerieRps = inf.Element(N + "serie")?.Value,
                DataEmissaoRps = dhEmi,
                ValorServicos = vServ,
                Discriminacao = inf.Element(N + "serv")?.Element(N + "cServ")?.Element(N + "xDescServ")?.Value,
                CodigoMunicipio = cLocEmi,
                Rps = inf
            });
            Autorizar(nota, dps);
            nota.Protocolo = nota.ChaveAcesso;
            Log("DPS " + idDps + " autorizada: NFS-e " + nota.Numero + ", chave " + nota.ChaveAcesso);
            return Json(201, new JObject
            {
                ["tipoAmbiente"] = tpAmb == "1" ? 1 : 2,
                ["versaoAplicativo"] = "NFSeStub 1.0",
                ["dataHoraProcessamento"] = nota.DataEmissao,
                ["idDPS"] = idDps,
                ["chaveAcesso"] = nota.ChaveAcesso,
                ["nfseXmlGZipB64"] = Comprimir(nota.Xml),
                ["alertas"] = null
            });
        }

        private Resposta Consultar(string chave)
        {
            var nota = Armazem.NotaPorChave(chave);
            if (nota == null)
                return Json(404, new JObject { ["erro"] = Erros("E2220", "NFS-e não encontrada", "Chave de acesso " + chave) });
            return Json(200, new JObject
            {
                ["tipoAmbiente"] = 2,
                ["versaoAplicativo"] = "NFSeStub 1.0",
                ["dataHoraProcessamento"] = nota.DataEmissao,
                ["chaveAcesso"] = nota.ChaveAcesso,
                ["nfseXmlGZipB64"] = Comprimir(nota.Xml)
            });
        }

        private Resposta ConsultarDps(string id)
        {
            var nota = Armazem.Notas.FirstOrDefault(x => x.Rps != null && (string)x.Rps.Attribute("Id") == id);
            if (nota == null)
                return Json(404, new JObject { ["erro"] = Erros("E2221", "DPS não encontrada", id) });
            return Json(200, new JObject { ["idDps"] = id, ["chaveAcesso"] = nota.ChaveAcesso });
        }

        private Resposta RegistrarEvento(string chave, string corpo)
        {
            var agora = DateTime.Now;
            string xml;
            var falha = LerXml(corpo, "pedidoRegistroEventoXmlGZipB64", out xml);
            if (falha != null)
                return ErroEvento(400, agora, "E0001", "Pedido de registro de evento ilegível", falha);
            var nota = Armazem.NotaPorChave(chave);
            if (nota == null)
                return ErroEvento(404, agora, "E2220", "NFS-e não encontrada", "Chave de acesso " + chave);

            XElement ped;
            try { ped = XDocument.Parse(xml).Root; }
            catch (Exception ex) { return ErroEvento(400, agora, "E1229", "XML do pedido mal formado", ex.Message); }
            var inf = ped.Element(N + "infPedReg");
            System.Security.Cryptography.X509Certificates.X509Certificate2 cert;
            var falhaAssinatura = Assinatura.Verificar(xml, out cert);
            if (ped.Name != N + "pedRegEvento" || inf == null)
                return ErroEvento(400, agora, "E1229", "Documento não é um pedRegEvento do leiaute nacional", ped.Name.ToString());
            if (falhaAssinatura != null)
                return ErroEvento(400, agora, "E0714", "Assinatura do pedido inválida", falhaAssinatura);
            if (inf.Element(N + "chNFSe")?.Value != chave)
                return ErroEvento(400, agora, "E1800", "Chave da NFS-e do pedido diferente da chave do recurso", inf.Element(N + "chNFSe")?.Value);
            if (inf.Element(N + "CNPJAutor")?.Value != nota.Cnpj)
                return ErroEvento(400, agora, "E1810", "Autor do evento não é o emitente da NFS-e", inf.Element(N + "CNPJAutor")?.Value);
            // Only the cancel event e101101 is registered here. The national API also takes other
            // event types, which this stub rejects with E1820.
            if (inf.Element(N + "e101101") == null)
                return ErroEvento(400, agora, "E1820", "Tipo de evento não aceito por este serviço", "Somente cancelamento (e101101)");
            if (nota.Cancelada)
                return ErroEvento(400, agora, "E0840", "Evento de cancelamento já registrado para esta NFS-e", chave);

            nota.Cancelada = true;
            nota.DataCancelamento = agora;
            nota.CodigoCancelamento = inf.Element(N + "e101101").Element(N + "cMotivo")?.Value;
            var evento = new XElement(N + "evento", new XAttribute("versao", "1.00"), InfEvento(nota, XElement.Parse(xml), agora));
            Log("NFS-e " + chave + " cancelada");
            return Json(201, new JObject
            {
                ["tipoAmbiente"] = 2,
                ["versaoAplicativo"] = "NFSeStub 1.0",
                ["dataHoraProcessamento"] = agora,
                ["eventoXmlGZipB64"] = Comprimir(evento.ToString(SaveOptions.DisableFormatting))
            });
        }

        private Resposta ListarEventos(string chave)
        {
            var nota = Armazem.NotaPorChave(chave);
            if (nota == null)
                return Json(404, new JObject { ["erro"] = Erros("E2220", "NFS-e não encontrada", chave) });
            var eventos = new JArray();
            if (nota.Cancelada)
                eventos.Add(new JObject { ["tipoEvento"] = 101101, ["dataHoraRecebimento"] = nota.DataCancelamento, ["chaveAcesso"] = chave });
            return Json(200, new JObject { ["eventos"] = eventos });
        }

        // ---------- helpers ----------

        private static string LerXml(string corpo, string campo, out string xml)
        {
            xml = null;
            try
            {
                var b64 = (string)JObject.Parse(corpo)[campo];
                if (string.IsNullOrEmpty(b64))
                    return "Campo " + campo + " não informado";
                using (var gz = new GZipStream(new MemoryStream(Convert.FromBase64String(b64)), CompressionMode.Decompress))
                using (var leitor = new StreamReader(gz, Encoding.UTF8))
                    xml = leitor.ReadToEnd();
                return null;
            }
            catch (Exception ex)
            {
                return "Conteúdo inválido em " + campo + ": " + ex.Message;
            }
        }

        public static string Comprimir(string xml)
        {
            var bytes = Encoding.UTF8.GetBytes(xml);
            using (var saida = new MemoryStream())
            {
                using (var gz = new GZipStream(saida, CompressionMode.Compress, true))
                    gz.Write(bytes, 0, bytes.Length);
                return Convert.ToBase64String(saida.ToArray());
            }
        }

        /// <summary>
        /// Gives an issued note its access key and its NFSe XML (infNFSe with the received DPS copied in); also used by
        /// ServidorAbrasf for ISSNet's padrão nacional lots.
        /// </summary>
        internal static void Autorizar(NotaArmazenada nota, XElement dps)
        {
            var inf = dps.Element(N + "infDPS");
            var cLocEmi = nota.CodigoMunicipio;
            nota.ChaveAcesso = Chave(cLocEmi, inf.Element(N + "tpAmb")?.Value == "1" ? "1" : "2", nota.Cnpj, nota);
            var nfse = new XElement(N + "NFSe", new XAttribute("versao", "1.00"),
                new XElement(N + "infNFSe", new XAttribute("Id", "NFS" + nota.ChaveAcesso),
                    new XElement(N + "xLocEmi", cLocEmi),
                    new XElement(N + "nNFSe", nota.Numero),
                    new XElement(N + "cLocIncid", inf.Element(N + "serv")?.Element(N + "locPrest")?.Element(N + "cLocPrestacao")?.Value ?? cLocEmi),
                    new XElement(N + "verAplic", "NFSeStub 1.0"),
                    new XElement(N + "ambGer", "2"),
                    new XElement(N + "tpEmis", "1"),
                    new XElement(N + "cStat", "100"),
                    new XElement(N + "dhProc", nota.DataEmissao.ToString("yyyy-MM-ddTHH:mm:sszzz")),
                    new XElement(N + "nDFSe", nota.Numero),
                    new XElement(N + "emit", new XElement(N + "CNPJ", nota.Cnpj)),
                    new XElement(N + "valores", new XElement(N + "vBC", Xml.Valor(nota.ValorServicos)), new XElement(N + "vLiq", Xml.Valor(nota.ValorServicos))),
                    new XElement(dps)));
            nota.Xml = nfse.ToString(SaveOptions.DisableFormatting);
        }

        /// <summary>The registered cancel event (infEvento holding the received pedRegEvento); also used by ServidorAbrasf.</summary>
        internal static XElement InfEvento(NotaArmazenada nota, XElement pedRegEvento, DateTime agora)
        {
            return new XElement(N + "infEvento", new XAttribute("Id", "EVT" + nota.ChaveAcesso + "101101001"),
                new XElement(N + "verAplic", "NFSeStub 1.0"),
                new XElement(N + "ambGer", "2"),
                new XElement(N + "nSeqEvento", "1"),
                new XElement(N + "dhProc", agora.ToString("yyyy-MM-ddTHH:mm:sszzz")),
                new XElement(N + "nDFe", nota.Numero),
                pedRegEvento);
        }

        /// <summary>50 digits: municipality 7, environment 1, registration type 1, CNPJ 14, number 13, year-month 4, code 9, check digit 1.</summary>
        private static string Chave(string cLocEmi, string tpAmb, string cnpj, NotaArmazenada nota)
        {
            var codigo = Math.Abs(nota.CodigoVerificacao.GetHashCode() % 1000000000).ToString("000000000");
            var corpo = cLocEmi.PadLeft(7, '0').Substring(0, 7) + tpAmb.Substring(0, 1) + (cnpj.Length == 11 ? "1" : "2")
                        + cnpj.PadLeft(14, '0') + nota.Numero.ToString("0000000000000") + nota.DataEmissao.ToString("yyMM") + codigo;
            int soma = 0, peso = 2;
            for (var i = corpo.Length - 1; i >= 0; i--)
            {
                soma += (corpo[i] - '0') * peso;
                peso = peso == 9 ? 2 : peso + 1;
            }
            var dv = 11 - soma % 11;
            return corpo + (dv >= 10 ? 0 : dv);
        }

        private static JArray Erros(string codigo, string descricao, string complemento)
        {
            return new JArray(new JObject { ["codigo"] = codigo, ["descricao"] = descricao, ["complemento"] = complemento });
        }

        private static Resposta ErroEmissao(int status, string idDps, string codigo, string descricao)
        {
            return Json(status, new JObject
            {
                ["tipoAmbiente"] = 2,
                ["versaoAplicativo"] = "NFSeStub 1.0",
                ["dataHoraProcessamento"] = DateTime.Now,
                ["idDPS"] = idDps,
                ["erros"] = new JArray(new JObject { ["Codigo"] = codigo, ["Descricao"] = descricao, ["Complemento"] = null })
            });
        }

        private static Resposta ErroEvento(int status, DateTime agora, string codigo, string descricao, string complemento)
        {
            return Json(status, new JObject { ["dataHoraProcessamento"] = agora, ["erro"] = Erros(codigo, descricao, complemento) });
        }

        private static Resposta Json(int status, JObject corpo)
        {
            return new Resposta(status, "application/json; charset=utf-8", corpo.ToString(Newtonsoft.Json.Formatting.None));
        }
    }
}
