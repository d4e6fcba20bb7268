// Stand-in (NFS-e): loopback DSF server (LoteRpsService): enviar, enviarSincrono, testeEnviar, consultarLote, consultarNFSeRps,
// consultarNota (period), consultarSequencialRps, cancelar; messages of the WsNFe2 "lote" layout, answer in an unqualified
// "{operação}Return". The ABRASF 2.04 operations that CallDSFV204 sends to the same address are served by the ABRASF engine.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace NFSeStub
{
    /// <summary>
    /// Serves the lowercase-named operations of the lote layout itself and hands every other
    /// operation, and its reply element, to the ABRASF base. Each call parses the last argument as
    /// the message, dispatches by operation name, and returns a root in the lote namespace whose
    /// header, Alertas and Erros children stay unqualified. Notes and batches live in Armazem, so
    /// enviar or enviarSincrono must run before consultarLote, consultarNFSeRps, consultarNota or
    /// cancelar can find them. enviar stores nothing unless the whole batch passes, testeEnviar
    /// never stores, and cancelar changes notes only when every request in it is valid.
    /// </summary>
    public class ServidorDsf : ServidorAbrasf
    {
        public const string NsLote = "http://localhost:8080/WsNFe2/lote";
        private static readonly XNamespace L = NsLote;

        public ServidorDsf(int porta) : base(porta)
        {
            VersaoLayout = "2.04";
        }

        private static bool OperacaoDsf(string operacao)
        {
            return operacao.Length > 0 && char.IsLower(operacao[0]);
        }

        protected override XName ElementoRetorno(string operacao, XNamespace nsOperacao)
        {
            return OperacaoDsf(operacao) ? XName.Get(operacao + "Return") : base.ElementoRetorno(operacao, nsOperacao);
        }

        protected override string Operar(string operacao, IList<string> argumentos)
        {
            if (!OperacaoDsf(operacao))
                return base.Operar(operacao, argumentos);

            var mensagem = argumentos.Count == 0 ? "" : argumentos[argumentos.Count - 1];
            XElement raiz;
            try { raiz = XDocument.Parse(mensagem).Root; }
            catch (Exception ex)
            {
                return Retorno("RetornoErro", null, new[] { new Mensagem("1", "XML da mensagem mal formado: " + ex.Message) }).ToString(SaveOptions.DisableFormatting);
            }
            XElement resposta;
            switch (operacao)
            {
                case "enviar":
                case "enviarSincrono": resposta = Enviar(raiz, mensagem, true); break;
                case "testeEnviar": resposta = Enviar(raiz, mensagem, false); break;
                case "consultarLote": resposta = ConsultarLote(raiz); break;
                case "consultarNFSeRps": resposta = ConsultarNFSeRps(raiz); break;
                case "consultarNota": resposta = ConsultarNotas(raiz, mensagem); break;
                case "consultarSequencialRps": resposta = ConsultarSequencial(raiz); break;
                case "cancelar": resposta = Cancelar(raiz, mensagem); break;
                default: throw new FalhaSoap("Operação desconhecida do LoteRpsService: " + operacao);
            }
            return resposta.ToString(SaveOptions.DisableFormatting);
        }

        /// <summary>enviar keeps and issues the notes; testeEnviar only checks the batch, as the real service does.</summary>
        private XElement Enviar(XElement raiz, string mensagem, bool emitir)
        {
            var cab = raiz.Filho("Cabecalho");
            var cnpj = Xml.SoDigitos(cab.Filho("CPFCNPJRemetente").Texto());
            var codCidade = cab.Filho("CodCidade").Texto();
            var listaRps = raiz.Filho("Lote").Filhos("RPS").ToList();
            var erros = new List<Mensagem>();
            var alertas = new List<Mensagem>();

            if (cab == null) erros.Add(new Mensagem("1", "Cabecalho não informado"));
            if (string.IsNullOrEmpty(cnpj)) erros.Add(new Mensagem("2", "CPFCNPJRemetente não informado"));
            if (string.IsNullOrEmpty(codCidade)) erros.Add(new Mensagem("3", "CodCidade não informado"));
            if (listaRps.Count == 0) erros.Add(new Mensagem("4", "Lote sem RPS"));
            int qtd;
            if (!int.TryParse(cab.Filho("QtdRPS").Texto(), out qtd) || qtd != listaRps.Count)
                erros.Add(new Mensagem("5", "QtdRPS (" + cab.Filho("QtdRPS").Texto() + ") diferente da quantidade de RPS do lote (" + listaRps.Count + ")"));
            System.Security.Cryptography.X509Certificates.X509Certificate2 cert;
            var falha = Assinatura.Verificar(mensagem, out cert);
            if (falha != null) erros.Add(new Mensagem("6", falha));

            var notas = new List<NotaArmazenada>();
            foreach (var rps in listaRps)
            {
                var itens = rps.Filho("Itens").Filhos("Item").ToList();
                var nota = new NotaArmazenada
                {
                    Cnpj = cnpj,
                    InscricaoMunicipal = rps.Filho("InscricaoMunicipalPrestador").Texto(),
                    SerieRps = rps.Filho("SerieRPS").Texto(),
                    TipoRps = rps.Filho("TipoRPS").Texto(),
                    ValorServicos = itens.Count > 0 ? itens.Sum(i => Xml.Decimal(i.Filho("ValorTotal").Texto())) : Xml.Decimal(rps.Filho("ValorServicos").Texto()),
                    Aliquota = Xml.Decimal(rps.Filho("AliquotaAtividade").Texto()),
                    Discriminacao = string.Join("; ", itens.Select(i => i.Filho("DiscriminacaoServico").Texto())),
                    CodigoMunicipio = codCidade,
                    Rps = rps
                };
                var rotulo = "RPS " + rps.Filho("NumeroRPS").Texto() + ": ";
                if (!int.TryParse(rps.Filho("NumeroRPS").Texto(), out nota.NumeroRps))
                    erros.Add(new Mensagem("10", rotulo + "NumeroRPS não informado ou inválido"));
                if (!Xml.TentarLerData(rps.Filho("DataEmissaoRPS").Texto(), out nota.DataEmissaoRps))
                    erros.Add(new Mensagem("11", rotulo + "DataEmissaoRPS inválida"));
                if (nota.ValorServicos <= 0)
                    erros.Add(new Mensagem("12", rotulo + "valor dos serviços não informado"));
                if (string.IsNullOrEmpty(nota.InscricaoMunicipal))
                    erros.Add(new Mensagem("13", rotulo + "InscricaoMunicipalPrestador não informada"));
                if (Armazem.NotaPorRps(cnpj, nota.NumeroRps, null) != null || notas.Any(n => n.NumeroRps == nota.NumeroRps))
                    erros.Add(new Mensagem("14", rotulo + "RPS já convertido em NFS-e"));
                notas.Add(nota);
            }
            var total = Xml.Decimal(cab.Filho("ValorTotalServicos").Texto());
            if (erros.Count == 0 && total != notas.Sum(n => n.ValorServicos))
                alertas.Add(new Mensagem("203", "ValorTotalServicos do cabeçalho (" + Xml.Valor(total) + ") difere da soma dos RPS (" + Xml.Valor(notas.Sum(n => n.ValorServicos)) + ")"));

            var lote = new LoteArmazenado { Protocolo = Armazem.NovoProtocolo(), NumeroLote = "", Cnpj = cnpj, DataRecebimento = DateTime.Now };
            if (erros.Count == 0 && emitir)
            {
                lote.NumeroLote = lote.Protocolo;
                foreach (var n in notas)
                {
                    n.Protocolo = lote.Protocolo;
                    n.NumeroLote = lote.Protocolo;
                    lote.Notas.Add(Armazem.Emitir(n));
                }
                lote.Situacao = 4;
                Armazem.Lotes.Add(lote);
                Log("lote " + lote.Protocolo + " do CNPJ " + cnpj + ": " + lote.Notas.Count + " nota(s)");
            }

            var cabecalho = new XElement("Cabecalho",
                new XElement("CodCidade", codCidade),
                new XElement("Sucesso", erros.Count == 0 ? "true" : "false"),
                new XElement("NumeroLote", erros.Count == 0 && emitir ? lote.Protocolo : ""),
                new XElement("CPFCNPJRemetente", cnpj),
                new XElement("DataEnvioLote", lote.DataRecebimento.ToString("yyyy-MM-ddTHH:mm:ss")),
                new XElement("QtdNotasProcessadas", lote.Notas.Count),
                new XElement("TempoProcessamento", 0),
                new XElement("ValorTotalServicos", Xml.Valor(notas.Sum(n => n.ValorServicos))));
            var retorno = Retorno("RetornoEnvioLoteRPS", cabecalho, erros, alertas);
            if (lote.Notas.Count > 0)
                retorno.Add(new XElement("ChavesNFeRPS", lote.Notas.Select(n => new XElement("ChaveNFeRPS", ChaveNFe(n), ChaveRps(n)))));
            return retorno;
        }

        private XElement ConsultarLote(XElement raiz)
        {
            var cab = raiz.Filho("Cabecalho");
            var cnpj = Xml.SoDigitos(cab.Filho("CPFCNPJRemetente").Texto());
            var lote = Armazem.Lote(cab.Filho("NumeroLote").Texto());
            var cabecalho = new XElement("Cabecalho",
                new XElement("CodCidade", cab.Filho("CodCidade").Texto()),
                new XElement("Sucesso", lote != null && lote.Cnpj == cnpj ? "true" : "false"),
                new XElement("NumeroLote", cab.Filho("NumeroLote").Texto()),
                new XElement("CPFCNPJRemetente", cnpj));
            if (lote == null || lote.Cnpj != cnpj)
                return Retorno("RetornoConsultaLote", cabecalho, new[] { new Mensagem("20", "Lote " + cab.Filho("NumeroLote").Texto() + " não encontrado para o remetente " + cnpj) });
            cabecalho.Add(new XElement("DataEnvioLote", lote.DataRecebimento.ToString("yyyy-MM-ddTHH:mm:ss")),
                new XElement("QtdNotasProcessadas", lote.Notas.Count),
                new XElement("TempoProcessamento", 0),
                new XElement("ValorTotalServicos", Xml.Valor(lote.Notas.Sum(n => n.ValorServicos))));
            var retorno = Retorno("RetornoConsultaLote", cabecalho);
            retorno.Add(new XElement("ListaNFSe", lote.Notas.Select(n => new XElement("ConsultaNFSe",
                new XElement("InscricaoPrestador", n.InscricaoMunicipal),
                new XElement("NumeroNFe", n.Numero),
                new XElement("CodigoVerificacao", n.CodigoVerificacao),
                new XElement("SerieRPS", n.SerieRps),
                new XElement("NumeroRPS", n.NumeroRps),
                new XElement("DataEmissaoRPS", n.DataEmissaoRps.ToString("yyyy-MM-ddTHH:mm:ss")),
                new XElement("SituacaoRPS", n.Cancelada ? "C" : "N")))));
            return retorno;
        }

        /// <summary>Query by RPS (Lote/RPSConsulta/RPS) or by note (Lote/NotaConsulta/Nota).</summary>
        private XElement ConsultarNFSeRps(XElement raiz)
        {
            var cab = raiz.Filho("Cabecalho");
            var cnpj = Xml.SoDigitos(cab.Filho("CPFCNPJRemetente").Texto());
            var achadas = new List<NotaArmazenada>();
            var erros = new List<Mensagem>();
            foreach (var rps in raiz.Descendente("RPSConsulta").Filhos("RPS"))
            {
                int numero;
                int.TryParse(rps.Filho("NumeroRPS").Texto(), out numero);
                var n = Armazem.NotaPorRps(cnpj, numero, null);
                if (n == null) erros.Add(new Mensagem("30", "RPS " + rps.Filho("NumeroRPS").Texto() + " não encontrado para o remetente " + cnpj));
                else achadas.Add(n);
            }
            foreach (var nota in raiz.Descendente("NotaConsulta").Filhos("Nota"))
            {
                int numero;
                int.TryParse(nota.Filho("NumeroNota").Texto(), out numero);
                var n = Armazem.NotaPorNumero(cnpj, numero);
                var codigo = nota.Filho("CodigoVerificacao").Texto();
                if (n == null || (!string.IsNullOrEmpty(codigo) && codigo != n.CodigoVerificacao))
                    erros.Add(new Mensagem("31", "Nota " + nota.Filho("NumeroNota").Texto() + " não encontrada para o remetente " + cnpj));
                else achadas.Add(n);
            }
            if (achadas.Count == 0 && erros.Count == 0)
                erros.Add(new Mensagem("32", "Nenhum RPS ou nota informado na consulta"));
            var cabecalho = new XElement("Cabecalho",
                new XElement("CodCidade", cab.Filho("CodCidade").Texto()),
                new XElement("Sucesso", erros.Count == 0 ? "true" : "false"),
                new XElement("CPFCNPJRemetente", cnpj));
            var retorno = Retorno("RetornoConsultaNFSeRPS", cabecalho, erros);
            if (achadas.Count > 0)
                retorno.Add(new XElement("NotasConsultadas", achadas.Select(NotaDsf)));
            return retorno;
        }

        /// <summary>consultarNota: the notes of the remetente issued between dtInicio and dtFim, from NotaInicial on.</summary>
        private XElement ConsultarNotas(XElement raiz, string mensagem)
        {
            var cab = raiz.Filho("Cabecalho");
            var cnpj = Xml.SoDigitos(cab.Filho("CPFCNPJRemetente").Texto());
            var inscricao = cab.Filho("InscricaoPrestador").Texto();
            DateTime de, ate;
            var erros = new List<Mensagem>();
            if (!Xml.TentarLerData(cab.Filho("dtInicio").Texto(), out de) || !Xml.TentarLerData(cab.Filho("dtFim").Texto(), out ate))
            {
                erros.Add(new Mensagem("40", "Período (dtInicio/dtFim) não informado ou inválido"));
                de = ate = DateTime.MinValue;
            }
            else if (ate < de)
                erros.Add(new Mensagem("41", "dtFim anterior a dtInicio"));
            System.Security.Cryptography.X509Certificates.X509Certificate2 cert;
            var falha = Assinatura.Verificar(mensagem, out cert);
            if (falha != null) erros.Add(new Mensagem("6", falha));
            int inicial;
            int.TryParse(cab.Filho("NotaInicial").Texto(), out inicial);
            var cabecalho = new XElement("Cabecalho",
                new XElement("CodCidade", cab.Filho("CodCidade").Texto()),
                new XElement("Sucesso", erros.Count == 0 ? "true" : "false"),
                new XElement("CPFCNPJRemetente", cnpj),
                new XElement("InscricaoPrestador", inscricao),
                new XElement("dtInicio", cab.Filho("dtInicio").Texto()),
                new XElement("dtFim", cab.Filho("dtFim").Texto()));
            if (erros.Count > 0)
                return Retorno("RetornoConsultaNotas", cabecalho, erros);
            var notas = Armazem.Notas.Where(n => n.Cnpj == cnpj && (string.IsNullOrEmpty(inscricao) || n.InscricaoMunicipal == inscricao)
                                                && n.DataEmissao.Date >= de.Date && n.DataEmissao.Date <= ate.Date && n.Numero >= inicial)
                                     .OrderBy(n => n.Numero).ToList();
            var retorno = Retorno("RetornoConsultaNotas", cabecalho);
            if (notas.Count > 0)
                retorno.Add(new XElement("Notas", notas.Select(NotaDsf)));
            return retorno;
        }

        private XElement ConsultarSequencial(XElement raiz)
        {
            var cab = raiz.Filho("Cabecalho");
            var cnpj = Xml.SoDigitos(cab.Filho("CPFCNPJRemetente").Texto());
            var inscricao = cab.Filho("IMPrestador").Texto();
            var serie = cab.Filho("SeriePrestacao").Texto() ?? "99";
            if (string.IsNullOrEmpty(cnpj))
                return Retorno("RetornoConsultaSeqRps", null, new[] { new Mensagem("2", "CPFCNPJRemetente não informado") });
            var ultimo = Armazem.Notas.Where(n => n.Cnpj == cnpj && (string.IsNullOrEmpty(inscricao) || n.InscricaoMunicipal == inscricao))
                                      .Select(n => n.NumeroRps).DefaultIfEmpty(0).Max();
            // MelleVik.Aplicacao.NFSe reads NroUltimoRps and SeriePrestacao directly under the root; the header carries them as well.
            var retorno = Retorno("RetornoConsultaSeqRps", new XElement("Cabecalho",
                new XElement("CodCid", cab.Filho("CodCid").Texto() ?? cab.Filho("CodCidade").Texto()),
                new XElement("IMPrestador", inscricao),
                new XElement("CPFCNPJRemetente", cnpj),
                new XElement("SeriePrestacao", serie),
                new XElement("NroUltimoRps", ultimo)));
            retorno.Add(new XElement("NroUltimoRps", ultimo), new XElement("SeriePrestacao", serie));
            return retorno;
        }

        private XElement Cancelar(XElement raiz, string mensagem)
        {
            var cab = raiz.Filho("Cabecalho");
            var cnpj = Xml.SoDigitos(cab.Filho("CPFCNPJRemetente").Texto());
            var erros = new List<Mensagem>();
            var canceladas = new List<NotaArmazenada>();
            System.Security.Cryptography.X509Certificates.X509Certificate2 cert;
            var falha = Assinatura.Verificar(mensagem, out cert);
            if (falha != null) erros.Add(new Mensagem("6", falha));
            var pedidos = raiz.Filho("Lote").Filhos("Nota").ToList();
            if (pedidos.Count == 0) erros.Add(new Mensagem("50", "Nenhuma nota informada para cancelamento"));
            if (erros.Count == 0)
                foreach (var p in pedidos)
                {
                    int numero;
                    int.TryParse(p.Filho("NumeroNota").Texto(), out numero);
                    var n = Armazem.NotaPorNumero(cnpj, numero);
                    var codigo = p.Filho("CodigoVerificacao").Texto();
                    if (n == null || (!string.IsNullOrEmpty(codigo) && codigo != n.CodigoVerificacao))
                        erros.Add(new Mensagem("51", "Nota " + p.Filho("NumeroNota").Texto() + " não encontrada para o remetente " + cnpj + " com o código de verificação informado"));
                    else if (n.Cancelada)
                        erros.Add(new Mensagem("52", "Nota " + n.Numero + " já está cancelada"));
                    else if (string.IsNullOrEmpty(p.Filho("MotivoCancelamento").Texto()))
                        erros.Add(new Mensagem("53", "MotivoCancelamento não informado"));
                    else canceladas.Add(n);
                }
            if (erros.Count == 0)
                foreach (var n in canceladas)
                {
                    n.Cancelada = true;
                    n.DataCancelamento = DateTime.Now;
                    Log("nota " + n.Numero + " do CNPJ " + cnpj + " cancelada");
                }
            var cabecalho = new XElement("Cabecalho",
                new XElement("CodCidade", cab.Filho("CodCidade").Texto()),
                new XElement("Sucesso", erros.Count == 0 ? "true" : "false"),
                new XElement("CPFCNPJRemetente", cnpj));
            var retorno = Retorno("RetornoCancelamentoNFSe", cabecalho, erros);
            if (erros.Count == 0)
                retorno.Add(new XElement("NotasCanceladas", canceladas.Select(n => new XElement("Nota",
                    new XElement("InscricaoMunicipalPrestador", n.InscricaoMunicipal),
                    new XElement("NumeroNota", n.Numero),
                    new XElement("CodigoVerificacao", n.CodigoVerificacao)))));
            return retorno;
        }

        // ---------- montagem ----------

        private static XElement Retorno(string nome, XElement cabecalho, IEnumerable<Mensagem> erros = null, IEnumerable<Mensagem> alertas = null)
        {
            var el = new XElement(L + nome, new XAttribute(XNamespace.Xmlns + "ns1", NsLote));
            if (cabecalho != null) el.Add(cabecalho);
            if (alertas != null && alertas.Any())
                el.Add(new XElement("Alertas", alertas.Select(a => new XElement("Alerta", new XElement("Codigo", a.Codigo), new XElement("Descricao", a.Texto)))));
            if (erros != null && erros.Any())
                el.Add(new XElement("Erros", erros.Select(e => new XElement("Erro", new XElement("Codigo", e.Codigo), new XElement("Descricao", e.Texto)))));
            return el;
        }

        private static XElement NotaDsf(NotaArmazenada n)
        {
            // NumeroNota first: the period query reads the first column of each Nota as the note number.
            return new XElement("Nota",
                new XElement("NumeroNota", n.Numero),
                new XElement("CodigoVerificacao", n.CodigoVerificacao),
                new XElement("InscricaoMunicipalPrestador", n.InscricaoMunicipal),
                new XElement("DataEmissao", n.DataEmissao.ToString("yyyy-MM-ddTHH:mm:ss")),
                new XElement("NumeroRPS", n.NumeroRps),
                new XElement("SerieRPS", n.SerieRps),
                new XElement("SituacaoRPS", n.Cancelada ? "C" : "N"),
                new XElement("ValorServicos", Xml.Valor(n.ValorServicos)),
                new XElement("Discriminacao", n.Discriminacao));
        }

        private static XElement ChaveNFe(NotaArmazenada n)
        {
            return new XElement("ChaveNFe",
                new XElement("InscricaoPrestador", n.InscricaoMunicipal),
                new XElement("NumeroNFe", n.Numero),
                new XElement("CodigoVerificacao", n.CodigoVerificacao));
        }

        private static XElement ChaveRps(NotaArmazenada n)
        {
            return new XElement("ChaveRPS",
                new XElement("InscricaoPrestador", n.InscricaoMunicipal),
                new XElement("SerieRPS", n.SerieRps),
                new XElement("NumeroRPS", n.NumeroRps));
        }
    }
}
