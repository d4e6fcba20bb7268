// Stand-in (NFS-e): loopback server of the ABRASF SOAP layout (2.0x, one namespace) and of its 1.0 form used by Ginfes (see ServidorGinfes).
// Operations: RecepcionarLoteRps(Sincrono), GerarNfse, ConsultarSituacaoLoteRps, ConsultarLoteRps, ConsultarNfsePorRps,
// ConsultarNfse(Faixa/ServicoPrestado), CancelarNfse, and of ISSNet's padrão nacional v1.01 (sped namespace) RecepcionarLoteDps (each DPS issued
// as a national NFSe with a 50-digit access key), ConsultarLoteDps and CancelarNfse (event e101101 by access key); parameters nfseCabecMsg + nfseDadosMsg (or the data message alone);
// the answer goes back in an unqualified outputXML element ({operação}Result to the .NET-style clients, see ElementoRetorno). The message is chosen by the data message's root element.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace NFSeStub
{
    public class ServidorAbrasf : ServidorSoap
    {
        public const string NsAbrasf = "http://www.abrasf.org.br/nfse.xsd";
        public const string NsDsig = "http://www.w3.org/2000/09/xmldsig#";
        public const string NsWsdlAbrasf = "http://nfse.abrasf.org.br";
        public const string NsNacional = "http://www.sped.fazenda.gov.br/nfse";

        public readonly Armazem Armazem;

        /// <summary>Namespace of the types (Nfse, MensagemRetorno...).</summary>
        protected string NsTipos = NsAbrasf;
        /// <summary>ABRASF 1.0 form (Ginfes): per-message answer namespaces, RPS data inside InfNfse, cancel answered with Sucesso.</summary>
        protected bool Versao1;
        protected string VersaoLayout = "2.02";
        /// <summary>Fixed name of the unqualified return element (Ginfes: return); null chooses by the request (see ElementoRetorno).</summary>
        protected string RetornoFixo;

        public ServidorAbrasf(int porta) : base(porta)
        {
            Armazem = new Armazem(100000000 + porta * 1000);
        }

        /// <summary>
        /// The ABRASF WSDL (operations in http://nfse.abrasf.org.br) answers in an unqualified outputXML; the .NET-hosted
        /// servers (operations in their own namespace: tempuri.org, issnetonline...) in {operação}Result of that namespace;
        /// Ginfes (RetornoFixo set) in an unqualified return.
        /// </summary>
        protected override XName ElementoRetorno(string operacao, XNamespace nsOperacao)
        {
            if (RetornoFixo != null) return RetornoFixo;
            if (nsOperacao == NsNacional) return null;   // padrão nacional (ISSNet): the answer's XML right inside the response
            if (nsOperacao == NsWsdlAbrasf || nsOperacao == XNamespace.None) return "outputXML";
            return nsOperacao + (operacao + "Result");
        }

        /// <summary>Namespace of the answer's root and of its own children, from the request's.</summary>
        protected virtual XNamespace NsResposta(XNamespace nsEnvio)
        {
            return Versao1 ? XNamespace.Get(nsEnvio.NamespaceName.Replace("_envio", "_resposta")) : XNamespace.Get(NsTipos);
        }

        protected override string Operar(string operacao, IList<string> argumentos)
        {
            var dados = argumentos.Count == 0 ? "" : argumentos[argumentos.Count - 1];
            XElement raiz;
            try { raiz = XDocument.Parse(dados).Root; }
            catch (Exception ex)
            {
                var nomeResposta = operacao.Replace("Recepcionar", "Enviar").Replace("V3", "") + "Resposta";
                return Erro(XNamespace.Get(NsTipos), nomeResposta, new Mensagem("E160", "Arquivo em desacordo com o XML Schema: " + ex.Message, "Envie a mensagem XML do serviço em nfseDadosMsg"));
            }

            var ns = raiz.Name.Namespace;
            switch (raiz.Name.LocalName)
            {
                case "EnviarLoteRpsEnvio": return Recepcionar(raiz, dados, false);
                case "EnviarLoteRpsSincronoEnvio": return Recepcionar(raiz, dados, true);
                case "GerarNfseEnvio": return Gerar(raiz, dados);
                case "ConsultarSituacaoLoteRpsEnvio": return ConsultarSituacao(raiz);
                case "ConsultarLoteRpsEnvio": return ConsultarLote(raiz);
                case "ConsultarNfseRpsEnvio": return ConsultarRps(raiz);
                case "ConsultarNfseEnvio":
                case "ConsultarNfseFaixaEnvio":
                case "ConsultarNfseServicoPrestadoEnvio": return ConsultarNfse(raiz);
                case "CancelarNfseEnvio": return ns == NsNacional ? CancelarDps(raiz, dados) : Cancelar(raiz, dados);
                case "EnviarLoteDpsEnvio": return RecepcionarDps(raiz, dados);
                case "ConsultarLoteDpsEnvio": return ConsultarLoteDps(raiz);
            }
            throw new FalhaSoap("Mensagem não reconhecida pelo serviço " + operacao + ": " + raiz.Name);
        }

        // ---------- recepção ----------

        private string Recepcionar(XElement raiz, string dados, bool sincrono)
        {
            var nsR = NsResposta(raiz.Name.Namespace);
            var nomeResposta = sincrono ? "EnviarLoteRpsSincronoResposta" : "EnviarLoteRpsResposta";
            var elLote = raiz.Descendente("LoteRps");
            var numeroLote = elLote.Filho("NumeroLote").Texto();
            var cnpj = Cnpj(elLote.Filho("Cnpj") ?? elLote.Filho("CpfCnpj"));
            var listaRps = elLote.Filho("ListaRps").Filhos("Rps").ToList();

            // This stub checks only that the message parses and that these few fields are present.
            // A real ABRASF service validates the whole message against its XML schema and answers
            // E160 for any departure from it.
            var erros = new List<Mensagem>();
            if (elLote == null) erros.Add(new Mensagem("E160", "Arquivo em desacordo com o XML Schema: LoteRps não informado"));
            if (string.IsNullOrEmpty(numeroLote)) erros.Add(new Mensagem("E88", "Número do lote não informado", "Informe o número do lote"));
            if (string.IsNullOrEmpty(cnpj)) erros.Add(new Mensagem("E46", "CNPJ do prestador não informado", "Informe o CNPJ do prestador no lote"));
            if (listaRps.Count == 0) erros.Add(new Mensagem("E160", "Lote sem RPS", "Informe ao menos um RPS em ListaRps"));
            if (erros.Count == 0 && Armazem.Lotes.Any(l => l.Cnpj == cnpj && l.NumeroLote == numeroLote))
                erros.Add(new Mensagem("E10", "Lote " + numeroLote + " já enviado por este prestador", "Informe um número de lote ainda não utilizado"));
            if (erros.Count == 0)
                VerificarAssinatura(dados, erros);
            if (erros.Count > 0)
                return Erro(nsR, nomeResposta, erros.ToArray());

            var lote = new LoteArmazenado { Protocolo = Armazem.NovoProtocolo(), NumeroLote = numeroLote, Cnpj = cnpj, DataRecebimento = DateTime.Now };
            Armazem.Lotes.Add(lote);

            int quantidade;
            if (!int.TryParse(elLote.Filho("QuantidadeRps").Texto(), out quantidade) || quantidade != listaRps.Count)
                lote.Erros.Add(new Mensagem("E69", "Quantidade de RPS do lote (" + elLote.Filho("QuantidadeRps").Texto() + ") diferente da quantidade enviada (" + listaRps.Count + ")", "Corrija QuantidadeRps"));
            // The batch is processed inside the reception call, so ConsultarSituacaoLoteRps
            // already answers 3 or 4. A real asynchronous ABRASF service may first answer 1 (not
            // received) or 2 (not processed).
            Processar(lote, listaRps, elLote.Filho("InscricaoMunicipal").Texto());
            Log(string.Format("lote {0} do CNPJ {1}: protocolo {2}, situação {3}, {4} nota(s)", numeroLote, cnpj, lote.Protocolo, lote.Situacao, lote.Notas.Count));

            var resposta = new XElement(nsR + nomeResposta,
                new XElement(nsR + "NumeroLote", numeroLote),
                new XElement(nsR + "DataRecebimento", lote.DataRecebimento.ToString("yyyy-MM-ddTHH:mm:ss")),
                new XElement(nsR + "Protocolo", lote.Protocolo));
            if (sincrono)
                resposta.Add(lote.Situacao == 4
                    ? new XElement(nsR + "ListaNfse", lote.Notas.Select(n => CompNfse(nsR, n)))
                    : ListaMensagens(nsR, lote.Erros));
            return resposta.ToString(SaveOptions.DisableFormatting);
        }

        /// <summary>
        /// ISSNet padrão nacional v1.01: a batch of signed DPS gets a protocol; each DPS is checked and, when none has an error, becomes a note
        /// with the national NFSe XML (else the batch stays unissued, situação 3). Each DPS is logged with its provider, taker, service and values.
        /// </summary>
        private string RecepcionarDps(XElement raiz, string dados)
        {
            XNamespace ns = NsNacional;
            var elLote = raiz.Filho("LoteDps");
            var numeroLote = elLote.Filho("NumeroLote").Texto();
            var cnpj = elLote.Filho("Prestador").Filho("CNPJ").Texto();
            var listaDps = elLote.Filho("ListaDps").Filhos("DPS").Select(d => d.Filho("infDPS")).ToList();

            var erros = new List<Mensagem>();
            if (string.IsNullOrEmpty(numeroLote)) erros.Add(new Mensagem("E88", "Número do lote não informado", "Informe o número do lote"));
            if (string.IsNullOrEmpty(cnpj)) erros.Add(new Mensagem("E46", "CNPJ do prestador não informado", "Informe o CNPJ do prestador no lote"));
            if (listaDps.Count == 0 || listaDps.Contains(null) || elLote.Filho("QuantidadeDps").Texto() != listaDps.Count.ToString())
                erros.Add(new Mensagem("E69", "Quantidade de DPS do lote diferente da quantidade enviada (" + listaDps.Count + ")", "Corrija QuantidadeDps"));
            if (erros.Count == 0 && Armazem.Lotes.Any(l => l.Cnpj == cnpj && l.NumeroLote == numeroLote))
                erros.Add(new Mensagem("E10", "Lote " + numeroLote + " já enviado por este prestador", "Informe um número de lote ainda não utilizado"));
            if (erros.Count == 0)
                VerificarAssinatura(dados, erros);
            if (erros.Count > 0)
                return new XElement(ns + "EnviarLoteDpsResposta", ListaMensagens(ns, erros, ns)).ToString(SaveOptions.DisableFormatting);

            var lote = new LoteArmazenado { Protocolo = Armazem.NovoProtocolo(), NumeroLote = numeroLote, Cnpj = cnpj, DataRecebimento = DateTime.Now };
            Armazem.Lotes.Add(lote);
            var lidas = new List<NotaArmazenada>();
            foreach (var inf in listaDps)
            {
                var idDps = (string)inf.Attribute("Id");
                var nota = new NotaArmazenada
                {
                    Cnpj = inf.Filho("prest").Filho("CNPJ").Texto() ?? cnpj,
                    InscricaoMunicipal = inf.Filho("prest").Filho("IM").Texto(),
                    SerieRps = inf.Filho("serie").Texto(),
                    ValorServicos = Xml.Decimal(inf.Filho("valores").Filho("vServPrest").Filho("vServ").Texto()),
                    Discriminacao = inf.Descendente("xDescServ").Texto(),
                    CodigoMunicipio = inf.Filho("cLocEmi").Texto(),
                    Protocolo = lote.Protocolo,
                    NumeroLote = numeroLote,
                    Rps = inf
                };
                var rotulo = idDps + ": ";
                if (!int.TryParse(inf.Filho("nDPS").Texto(), out nota.NumeroRps))
                    lote.Erros.Add(new Mensagem("E11", rotulo + "número da DPS (nDPS) não informado ou inválido", "Informe nDPS"));
                if (!Xml.TentarLerData(inf.Filho("dhEmi").Texto(), out nota.DataEmissaoRps))
                    lote.Erros.Add(new Mensagem("E14", rotulo + "data de emissão da DPS (dhEmi) não informada ou inválida", "Informe dhEmi"));
                if (nota.ValorServicos <= 0)
                    lote.Erros.Add(new Mensagem("E28", rotulo + "valor do serviço não informado", "Informe valores/vServPrest/vServ maior que zero"));
                if (Armazem.Notas.Where(n => n.ChaveAcesso != null).Concat(lidas).Any(n => (string)n.Rps.Attribute("Id") == idDps))
                    lote.Erros.Add(new Mensagem("E10", rotulo + "DPS já convertida em NFS-e", "Informe uma DPS ainda não convertida em NFS-e"));
                lidas.Add(nota);
            }
            lote.Situacao = lote.Erros.Count > 0 ? 3 : 4;
            foreach (var nota in lidas)
            {
                var inf = nota.Rps;
                if (lote.Situacao == 4)
                {
                    lote.Notas.Add(Armazem.Emitir(nota));
                    ServidorNacional.Autorizar(nota, inf.Parent);
                }
                Log(string.Format("lote {0}, protocolo {1}: DPS {2} série {3}, prestador {4}, tomador {5} {6}, serviço {7} \"{8}\", vServ {9}, cClassTrib {10}: {11}",
                    numeroLote, lote.Protocolo, inf.Filho("nDPS").Texto(), inf.Filho("serie").Texto(), inf.Filho("prest").Filho("CNPJ").Texto(),
                    (inf.Filho("toma").Filho("CNPJ") ?? inf.Filho("toma").Filho("CPF")).Texto(), inf.Filho("toma").Filho("xNome").Texto(),
                    inf.Descendente("cTribNac").Texto(), inf.Descendente("xDescServ").Texto(), inf.Descendente("vServ").Texto(), inf.Descendente("cClassTrib").Texto(),
                    lote.Situacao == 4 ? "NFS-e " + nota.Numero + ", chave " + nota.ChaveAcesso : "não emitida (" + string.Join("; ", lote.Erros) + ")"));
            }
            return new XElement(ns + "EnviarLoteDpsResposta",
                new XElement(ns + "NumeroLote", numeroLote),
                new XElement(ns + "DataRecebimento", lote.DataRecebimento.ToString("yyyy-MM-ddTHH:mm:ss")),
                new XElement(ns + "Protocolo", lote.Protocolo)).ToString(SaveOptions.DisableFormatting);
        }

        private string Gerar(XElement raiz, string dados)
        {
            var nsR = NsResposta(raiz.Name.Namespace);
            var rps = raiz.Filho("Rps") ?? raiz.Descendente("Rps");
            var erros = new List<Mensagem>();
            if (rps == null) erros.Add(new Mensagem("E160", "Arquivo em desacordo com o XML Schema: Rps não informado"));
            else VerificarAssinatura(dados, erros);
            if (erros.Count > 0)
                return Erro(nsR, "GerarNfseResposta", erros.ToArray());

            var inf = Inf(rps);
            var cnpj = Cnpj(inf.Filho("Prestador"));
            var lote = new LoteArmazenado { Protocolo = Armazem.NovoProtocolo(), NumeroLote = "", Cnpj = cnpj, DataRecebimento = DateTime.Now };
            Armazem.Lotes.Add(lote);
            Processar(lote, new List<XElement> { rps }, inf.Filho("Prestador").Descendente("InscricaoMunicipal").Texto());
            if (lote.Situacao != 4)
                return Erro(nsR, "GerarNfseResposta", lote.Erros.ToArray());
            return new XElement(nsR + "GerarNfseResposta",
                new XElement(nsR + "ListaNfse", lote.Notas.Select(n => CompNfse(nsR, n)))).ToString(SaveOptions.DisableFormatting);
        }

        /// <summary>Checks every RPS; with any error the whole batch stays unissued (situação 3), else each RPS becomes a note.</summary>
        private void Processar(LoteArmazenado lote, List<XElement> listaRps, string inscricaoLote)
        {
            var lidos = new List<NotaArmazenada>();
            foreach (var rps in listaRps)
            {
                var inf = Inf(rps);
                var id = inf.Descendente("IdentificacaoRps");
                var nota = new NotaArmazenada
                {
                    Cnpj = Cnpj(inf.Filho("Prestador")) ?? lote.Cnpj,
                    InscricaoMunicipal = inf.Filho("Prestador").Descendente("InscricaoMunicipal").Texto() ?? inscricaoLote,
                    SerieRps = id.Filho("Serie").Texto(),
                    TipoRps = id.Filho("Tipo").Texto(),
                    ValorServicos = Xml.Decimal(inf.Descendente("ValorServicos").Texto()),
                    Aliquota = Xml.Decimal(inf.Descendente("Aliquota").Texto()),
                    Discriminacao = inf.Descendente("Discriminacao").Texto(),
                    CodigoMunicipio = inf.Filho("Servico").Descendente("CodigoMunicipio").Texto() ?? inf.Descendente("CodigoMunicipio").Texto(),
                    Protocolo = lote.Protocolo,
                    NumeroLote = lote.NumeroLote,
                    Rps = inf
                };
                var rotulo = "RPS " + id.Filho("Numero").Texto() + "/" + nota.SerieRps + ": ";
                if (id == null || !int.TryParse(id.Filho("Numero").Texto(), out nota.NumeroRps))
                    lote.Erros.Add(new Mensagem("E11", rotulo + "número do RPS não informado ou inválido", "Informe IdentificacaoRps/Numero"));
                if (!Xml.TentarLerData((inf.Filho("DataEmissao") ?? inf.Descendente("DataEmissao")).Texto(), out nota.DataEmissaoRps))
                    lote.Erros.Add(new Mensagem("E14", rotulo + "data de emissão do RPS não informada ou inválida", "Informe DataEmissao"));
                if (nota.ValorServicos <= 0)
                    lote.Erros.Add(new Mensagem("E28", rotulo + "valor dos serviços não informado", "Informe Servico/Valores/ValorServicos maior que zero"));
                if (nota.Cnpj != lote.Cnpj)
                    lote.Erros.Add(new Mensagem("E45", rotulo + "CNPJ do prestador (" + nota.Cnpj + ") diferente do CNPJ do lote (" + lote.Cnpj + ")", "Use o mesmo prestador no lote e nos RPS"));
                if (Armazem.NotaPorRps(nota.Cnpj, nota.NumeroRps, nota.SerieRps) != null || lidos.Any(n => n.NumeroRps == nota.NumeroRps && n.SerieRps == nota.SerieRps))
                    lote.Erros.Add(new Mensagem("E10", rotulo + "RPS já informado", "Informe um número de RPS ainda não convertido em NFS-e"));
                lidos.Add(nota);
            }
            if (lote.Erros.Count > 0)
            {
                lote.Situacao = 3;
                return;
            }
            foreach (var nota in lidos)
                lote.Notas.Add(Armazem.Emitir(nota));
            lote.Situacao = 4;
        }

        // ---------- consultas ----------

        private string ConsultarSituacao(XElement raiz)
        {
            var nsR = NsResposta(raiz.Name.Namespace);
            var lote = LoteDoPrestador(raiz);
            if (lote == null)
                return Erro(nsR, "ConsultarSituacaoLoteRpsResposta", ProtocoloInexistente(raiz));
            return new XElement(nsR + "ConsultarSituacaoLoteRpsResposta",
                new XElement(nsR + "NumeroLote", lote.NumeroLote),
                new XElement(nsR + "Situacao", lote.Situacao)).ToString(SaveOptions.DisableFormatting);
        }

        private string ConsultarLote(XElement raiz)
        {
            var nsR = NsResposta(raiz.Name.Namespace);
            var lote = LoteDoPrestador(raiz);
            if (lote == null)
                return Erro(nsR, "ConsultarLoteRpsResposta", ProtocoloInexistente(raiz));
            if (lote.Situacao != 4)
                return Erro(nsR, "ConsultarLoteRpsResposta", lote.Erros.ToArray());
            var resposta = new XElement(nsR + "ConsultarLoteRpsResposta");
            if (!Versao1) resposta.Add(new XElement(nsR + "Situacao", lote.Situacao));
            resposta.Add(new XElement(nsR + "ListaNfse", lote.Notas.Select(n => CompNfse(nsR, n))));
            return resposta.ToString(SaveOptions.DisableFormatting);
        }

        /// <summary>ISSNet padrão nacional v1.01: the batch's notes (each CompNfse with its NFSe, and a cancelled one's event) or its errors.</summary>
        private string ConsultarLoteDps(XElement raiz)
        {
            XNamespace ns = NsNacional;
            var lote = Armazem.Lote(raiz.Filho("Protocolo").Texto());
            if (lote == null || lote.Cnpj != raiz.Filho("Prestador").Filho("CNPJ").Texto())
                return new XElement(ns + "ConsultarLoteDpsResposta", ListaMensagens(ns, new[] { ProtocoloInexistente(raiz) }, ns)).ToString(SaveOptions.DisableFormatting);
            if (lote.Situacao != 4)
                return new XElement(ns + "ConsultarLoteDpsResposta", ListaMensagens(ns, lote.Erros, ns)).ToString(SaveOptions.DisableFormatting);
            return new XElement(ns + "ConsultarLoteDpsResposta", new XElement(ns + "ListaNfse", lote.Notas.Select(n =>
                new XElement(ns + "CompNfse", XElement.Parse(n.Xml), n.Evento == null ? null : new XElement(ns + "ListaEvento", n.Evento))))).ToString(SaveOptions.DisableFormatting);
        }

        private string ConsultarRps(XElement raiz)
        {
            var nsR = NsResposta(raiz.Name.Namespace);
            var id = raiz.Descendente("IdentificacaoRps");
            var cnpj = Cnpj(raiz.Descendente("Prestador"));
            int numero;
            int.TryParse(id.Filho("Numero").Texto(), out numero);
            var nota = Armazem.NotaPorRps(cnpj, numero, id.Filho("Serie").Texto());
            if (nota == null)
                return Erro(nsR, "ConsultarNfseRpsResposta", new Mensagem("E92", "RPS " + id.Filho("Numero").Texto() + "/" + id.Filho("Serie").Texto() + " não encontrado para o prestador " + cnpj, "Confira número, série e prestador do RPS"));
            return new XElement(nsR + "ConsultarNfseRpsResposta", CompNfse(nsR, nota)).ToString(SaveOptions.DisableFormatting);
        }

        private string ConsultarNfse(XElement raiz)
        {
            var nsR = NsResposta(raiz.Name.Namespace);
            var nomeResposta = raiz.Name.LocalName.Replace("Envio", "Resposta");
            var cnpj = Cnpj(raiz.Descendente("Prestador"));
            IEnumerable<NotaArmazenada> notas = Armazem.Notas.Where(n => n.Cnpj == cnpj);
            var numero = raiz.Descendente("NumeroNfse").Texto();
            var inicial = raiz.Descendente("NumeroNfseInicial").Texto();
            var final = raiz.Descendente("NumeroNfseFinal").Texto();
            DateTime de, ate;
            if (!string.IsNullOrEmpty(numero))
                notas = notas.Where(n => n.Numero == NumeroNota(numero));
            else if (!string.IsNullOrEmpty(inicial))
                notas = notas.Where(n => n.Numero >= NumeroNota(inicial) && n.Numero <= (string.IsNullOrEmpty(final) ? NumeroNota(inicial) : NumeroNota(final)));
            if (Xml.TentarLerData(raiz.Descendente("DataInicial").Texto(), out de) && Xml.TentarLerData(raiz.Descendente("DataFinal").Texto(), out ate))
                notas = notas.Where(n => n.DataEmissao.Date >= de.Date && n.DataEmissao.Date <= ate.Date);
            var lista = notas.ToList();
            if (lista.Count == 0)
                return Erro(nsR, nomeResposta, new Mensagem("E78", "Não existe NFS-e para os parâmetros informados (prestador " + cnpj + (numero != null ? ", número " + numero : "") + ")", "Confira o número da NFS-e e o prestador"));
            return new XElement(nsR + nomeResposta, new XElement(nsR + "ListaNfse", lista.Select(n => CompNfse(nsR, n)))).ToString(SaveOptions.DisableFormatting);
        }

        // ---------- cancelamento ----------

        private string Cancelar(XElement raiz, string dados)
        {
            var nsR = NsResposta(raiz.Name.Namespace);
            var inf = raiz.Descendente("InfPedidoCancelamento") ?? raiz;
            var idNfse = inf.Descendente("IdentificacaoNfse") ?? inf;
            var numeroTexto = idNfse.Filho("Numero").Texto() ?? inf.Descendente("NumeroNfse").Texto();
            var cnpj = Cnpj(idNfse) ?? Cnpj(raiz.Descendente("Prestador"));
            var erros = new List<Mensagem>();
            if (string.IsNullOrEmpty(numeroTexto)) erros.Add(new Mensagem("E77", "Número da NFS-e não informado", "Informe IdentificacaoNfse/Numero"));
            else VerificarAssinatura(dados, erros);
            var nota = erros.Count == 0 ? Armazem.NotaPorNumero(cnpj, NumeroNota(numeroTexto)) : null;
            if (erros.Count == 0 && nota == null)
                erros.Add(new Mensagem("E78", "Número da NFS-e " + numeroTexto + " inexistente na base de dados para o prestador " + cnpj, "Confira o número da NFS-e"));
            if (nota != null && nota.Cancelada)
                erros.Add(new Mensagem("E79", "Essa NFS-e já está cancelada", "Confira o número da NFS-e"));
            if (erros.Count > 0)
                return Erro(nsR, "CancelarNfseResposta", erros.ToArray());

            nota.Cancelada = true;
            nota.DataCancelamento = DateTime.Now;
            nota.CodigoCancelamento = inf.Descendente("CodigoCancelamento").Texto();
            Log("NFS-e " + nota.Numero + " do CNPJ " + nota.Cnpj + " cancelada");
            if (Versao1)
                return new XElement(nsR + "CancelarNfseResposta",
                    new XElement(nsR + "Sucesso", "true"),
                    new XElement(nsR + "DataHora", nota.DataCancelamento.ToString("yyyy-MM-ddTHH:mm:ss"))).ToString(SaveOptions.DisableFormatting);
            return new XElement(nsR + "CancelarNfseResposta",
                new XElement(nsR + "RetCancelamento", Cancelamento(nota))).ToString(SaveOptions.DisableFormatting);
        }

        /// <summary>ISSNet padrão nacional v1.01: the signed cancel event (pedRegEvento with e101101) of a note issued from a DPS, found by its access key.</summary>
        private string CancelarDps(XElement raiz, string dados)
        {
            XNamespace ns = NsNacional;
            var pedido = raiz.Filho("pedRegEvento");
            var inf = pedido.Filho("infPedReg");
            var chave = inf.Filho("chNFSe").Texto();
            var erros = new List<Mensagem>();
            VerificarAssinatura(dados, erros);
            var nota = erros.Count == 0 && chave != null ? Armazem.NotaPorChave(chave) : null;
            if (erros.Count == 0 && nota == null)
                erros.Add(new Mensagem("E78", "NFS-e de chave de acesso " + chave + " inexistente na base de dados", "Confira a chave de acesso (chNFSe)"));
            else if (nota != null && inf.Filho("CNPJAutor").Texto() != nota.Cnpj)
                erros.Add(new Mensagem("E45", "Autor do evento (CNPJAutor " + inf.Filho("CNPJAutor").Texto() + ") não é o emitente da NFS-e", "Informe o CNPJ do prestador em CNPJAutor"));
            else if (nota != null && inf.Filho("e101101") == null)
                erros.Add(new Mensagem("E160", "Evento de cancelamento (e101101) não informado", "Informe infPedReg/e101101"));
            else if (nota != null && nota.Cancelada)
                erros.Add(new Mensagem("E79", "Essa NFS-e já está cancelada", "Confira a chave de acesso (chNFSe)"));
            if (erros.Count > 0)
                return new XElement(ns + "CancelarNfseResposta", ListaMensagens(ns, erros, ns)).ToString(SaveOptions.DisableFormatting);

            nota.Cancelada = true;
            nota.DataCancelamento = DateTime.Now;
            nota.CodigoCancelamento = inf.Filho("e101101").Filho("cMotivo").Texto();
            nota.Evento = new XElement(ns + "Evento", ServidorNacional.InfEvento(nota, pedido, nota.DataCancelamento));
            Log("NFS-e " + nota.Numero + " do CNPJ " + nota.Cnpj + " (chave " + chave + ") cancelada, motivo " + nota.CodigoCancelamento);
            return new XElement(ns + "CancelarNfseResposta", new XElement(ns + "ListaEvento", nota.Evento)).ToString(SaveOptions.DisableFormatting);
        }

        // ---------- montagem ----------

        protected XElement CompNfse(XNamespace nsR, NotaArmazenada n)
        {
            XNamespace t = NsTipos;
            var inf = new XElement(t + "InfNfse", new XAttribute("Id", "nfse" + n.Numero),
                new XElement(t + "Numero", NumeroFormatado(n)),
                new XElement(t + "CodigoVerificacao", n.CodigoVerificacao),
                new XElement(t + "DataEmissao", n.DataEmissao.ToString("yyyy-MM-ddTHH:mm:ss")),
                new XElement(t + "IdentificacaoRps",
                    new XElement(t + "Numero", n.NumeroRps),
                    new XElement(t + "Serie", n.SerieRps),
                    new XElement(t + "Tipo", n.TipoRps)),
                new XElement(t + "DataEmissaoRps", n.DataEmissaoRps.ToString("yyyy-MM-dd")));
            if (Versao1)
            {
                inf.Add(Copia(n.Rps.Filho("Servico"), t),
                    new XElement(t + "ValorCredito", "0.00"),
                    new XElement(t + "PrestadorServico",
                        new XElement(t + "IdentificacaoPrestador", new XElement(t + "Cnpj", n.Cnpj), new XElement(t + "InscricaoMunicipal", n.InscricaoMunicipal))),
                    Copia(n.Rps.Filho("Tomador"), t, "TomadorServico"),
                    new XElement(t + "OrgaoGerador", new XElement(t + "CodigoMunicipio", n.CodigoMunicipio)));
            }
            else
            {
                var iss = Math.Round(n.ValorServicos * (n.Aliquota > 1 ? n.Aliquota / 100 : n.Aliquota), 2);
                // In this stub, BaseCalculo and ValorLiquidoNfse are both the plain service value.
                // ABRASF derives them by subtracting deductions and unconditional discounts, and
                // for the net value also the retained taxes, none of which are read here.
                inf.Add(new XElement(t + "ValoresNfse",
                        new XElement(t + "BaseCalculo", Xml.Valor(n.ValorServicos)),
                        new XElement(t + "Aliquota", n.Aliquota.ToString(System.Globalization.CultureInfo.InvariantCulture)),
                        new XElement(t + "ValorIss", Xml.Valor(iss)),
                        new XElement(t + "ValorLiquidoNfse", Xml.Valor(n.ValorServicos))),
                    new XElement(t + "PrestadorServico",
                        new XElement(t + "IdentificacaoPrestador",
                            new XElement(t + "CpfCnpj", new XElement(t + "Cnpj", n.Cnpj)),
                            new XElement(t + "InscricaoMunicipal", n.InscricaoMunicipal))),
                    new XElement(t + "OrgaoGerador", new XElement(t + "CodigoMunicipio", n.CodigoMunicipio)),
                    new XElement(t + "DeclaracaoPrestacaoServico", Copia(n.Rps, t, "InfDeclaracaoPrestacaoServico")));
            }
            var comp = new XElement(nsR + "CompNfse", new XElement(t + "Nfse", new XAttribute("versao", VersaoLayout), inf));
            if (n.Cancelada)
                comp.Add(Cancelamento(n));
            return comp;
        }

        private XElement Cancelamento(NotaArmazenada n)
        {
            XNamespace t = NsTipos;
            var pedido = new XElement(t + "Pedido",
                new XElement(t + "InfPedidoCancelamento",
                    new XElement(t + "IdentificacaoNfse",
                        new XElement(t + "Numero", NumeroFormatado(n)),
                        Versao1 ? new XElement(t + "Cnpj", n.Cnpj) : new XElement(t + "CpfCnpj", new XElement(t + "Cnpj", n.Cnpj)),
                        new XElement(t + "InscricaoMunicipal", n.InscricaoMunicipal),
                        new XElement(t + "CodigoMunicipio", n.CodigoMunicipio)),
                    new XElement(t + "CodigoCancelamento", n.CodigoCancelamento)));
            var dataHora = n.DataCancelamento.ToString("yyyy-MM-ddTHH:mm:ss");
            var id = new XAttribute("Id", "canc" + n.Numero);
            var confirmacao = Versao1
                ? new XElement(t + "Confirmacao", id, pedido, new XElement(t + "InfConfirmacaoCancelamento", new XElement(t + "Sucesso", "true"), new XElement(t + "DataHora", dataHora)))
                : new XElement(t + "Confirmacao", id, pedido, new XElement(t + "DataHora", dataHora));
            return new XElement(t + "NfseCancelamento", confirmacao);
        }

        protected string Erro(XNamespace nsR, string nomeResposta, params Mensagem[] mensagens)
        {
            return new XElement(nsR + nomeResposta, ListaMensagens(nsR, mensagens)).ToString(SaveOptions.DisableFormatting);
        }

        /// <summary>The message list in nsR; each message's fields in nsTipos (default: the types namespace, NsTipos).</summary>
        protected virtual XElement ListaMensagens(XNamespace nsR, IEnumerable<Mensagem> mensagens, XNamespace nsTipos = null)
        {
            XNamespace t = nsTipos ?? NsTipos;
            return new XElement(nsR + "ListaMensagemRetorno", mensagens.Select(m =>
                new XElement(t + "MensagemRetorno",
                    new XElement(t + "Codigo", m.Codigo),
                    new XElement(t + "Mensagem", m.Texto),
                    new XElement(t + "Correcao", m.Correcao))));
        }

        /// <summary>
        /// ABRASF 2.0x: year and 11 digits (15 in all), e.g. 202600000000001 (the MelleVik.Aplicacao.NFSe readers drop the first 4 or 6
        /// characters); 1.0: the plain number.
        /// </summary>
        protected string NumeroFormatado(NotaArmazenada n)
        {
            return Versao1 ? n.Numero.ToString() : n.DataEmissao.Year + n.Numero.ToString("00000000000");
        }

        protected int NumeroNota(string texto)
        {
            var digitos = Xml.SoDigitos(texto) ?? "";
            if (!Versao1 && digitos.Length >= 10) digitos = digitos.Substring(4);
            int numero;
            return int.TryParse(digitos, out numero) ? numero : -1;
        }

        private LoteArmazenado LoteDoPrestador(XElement raiz)
        {
            var lote = Armazem.Lote(raiz.Descendente("Protocolo").Texto());
            var cnpj = Cnpj(raiz.Descendente("Prestador"));
            return lote != null && (cnpj == null || cnpj == lote.Cnpj) ? lote : null;
        }

        private static Mensagem ProtocoloInexistente(XElement raiz)
        {
            return new Mensagem("E86", "Número do protocolo de recebimento " + raiz.Descendente("Protocolo").Texto() + " inexistente para o prestador", "Confira o protocolo devolvido na recepção do lote");
        }

        private static void VerificarAssinatura(string dados, List<Mensagem> erros)
        {
            System.Security.Cryptography.X509Certificates.X509Certificate2 cert;
            var falha = Assinatura.Verificar(dados, out cert);
            if (falha != null)
                erros.Add(new Mensagem("E1", falha, "Assine a mensagem com o certificado do prestador"));
        }

        protected static XElement Inf(XElement rps)
        {
            return rps.Filho("InfRps") ?? rps.Filho("InfDeclaracaoPrestacaoServico") ?? rps;
        }

        /// <summary>CNPJ (or CPF) held directly in el or in its CpfCnpj/IdentificacaoPrestador child.</summary>
        protected static string Cnpj(XElement el)
        {
            if (el == null) return null;
            if (el.Name.LocalName == "Cnpj" || el.Name.LocalName == "Cpf") return Xml.SoDigitos(el.Value);
            var achado = el.Filho("Cnpj") ?? el.Filho("Cpf") ?? el.Filho("CpfCnpj").Filho("Cnpj") ?? el.Filho("CpfCnpj").Filho("Cpf")
                         ?? el.Descendente("Cnpj") ?? el.Descendente("Cpf");
            return achado == null ? null : Xml.SoDigitos(achado.Value);
        }

        /// <summary>Copy of a received element in the answer's types namespace, without its signatures.</summary>
        protected static XElement Copia(XElement el, XNamespace ns, string nome = null)
        {
            if (el == null) return null;
            return new XElement(ns + (nome ?? el.Name.LocalName),
                el.Attributes().Where(a => !a.IsNamespaceDeclaration),
                el.Nodes().Select(n =>
                {
                    var filho = n as XElement;
                    if (filho == null) return (object)(n is XText ? new XText(((XText)n).Value) : null);
                    return filho.Name.LocalName == "Signature" ? null : Copia(filho, ns);
                }));
        }
    }
}
