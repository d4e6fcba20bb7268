// Stand-in (NFS-e): loopback server of São Paulo's NFS-e (LoteNFe): EnvioRPS, EnvioLoteRPS, TesteEnvioLoteRPS, ConsultaNFe
// (by RPS or by note), ConsultaLote, ConsultaInformacoesLote, CancelamentoNFe; parameters VersaoSchema + MensagemXML,
// answer in RetornoXML (qualified); messages in http://www.prefeitura.sp.gov.br/nfe with unqualified children.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace NFSeStub
{
    /// <summary>
    /// Imitates São Paulo's LoteNFe service on loopback, keeping notes and lots in its own Armazem.
    /// Operar parses the last SOAP argument as the MensagemXML and dispatches on the operation
    /// name, and unknown names raise FalhaSoap. Enviar checks the header, the RPS count, the
    /// signature and each RPS. Only when nothing failed and the operation issues does it store
    /// every note under one new protocol, whose digits without leading zeros become the lot number.
    /// TesteEnvioLoteRPS runs the same checks without storing anything. Consultations and
    /// cancellation find notes by CNPJ plus RPS or note number, and cancellation changes nothing
    /// unless every Detalhe passes.
    /// </summary>
    public class ServidorSaoPaulo : ServidorSoap
    {
        public const string NsSp = "http://www.prefeitura.sp.gov.br/nfe";
        private static readonly XNamespace S = NsSp;

        public readonly Armazem Armazem;

        public ServidorSaoPaulo(int porta) : base(porta)
        {
            Armazem = new Armazem(0);
        }

        protected override XName ElementoRetorno(string operacao, XNamespace nsOperacao) { return nsOperacao + "RetornoXML"; }

        protected override string Operar(string operacao, IList<string> argumentos)
        {
            var mensagem = argumentos.Count == 0 ? "" : argumentos[argumentos.Count - 1];
            XElement raiz;
            try { raiz = XDocument.Parse(mensagem).Root; }
            catch (Exception ex)
            {
                return Retorno("RetornoXML", false, new[] { new Mensagem("1001", "MensagemXML mal formada: " + ex.Message) }).ToString(SaveOptions.DisableFormatting);
            }
            XElement r;
            switch (operacao)
            {
                case "EnvioRPS": r = Enviar(raiz, mensagem, true, "RetornoEnvioRPS"); break;
                case "EnvioLoteRPS": r = Enviar(raiz, mensagem, true, "RetornoEnvioLoteRPS"); break;
                case "TesteEnvioLoteRPS": r = Enviar(raiz, mensagem, false, "RetornoEnvioLoteRPS"); break;
                case "ConsultaNFe": r = ConsultarNFe(raiz); break;
                case "ConsultaLote": r = ConsultarLote(raiz, false); break;
                case "ConsultaInformacoesLote": r = ConsultarLote(raiz, true); break;
                case "CancelamentoNFe": r = Cancelar(raiz, mensagem); break;
                default: throw new FalhaSoap("Operação desconhecida do serviço LoteNFe: " + operacao);
            }
            return r.ToString(SaveOptions.DisableFormatting);
        }

        private XElement Enviar(XElement raiz, string mensagem, bool emitir, string nomeRetorno)
        {
            var cab = raiz.Filho("Cabecalho");
            var cnpj = Xml.SoDigitos(cab.Filho("CPFCNPJRemetente").Texto());
            var listaRps = raiz.Filhos("RPS").ToList();
            var erros = new List<Mensagem>();
            if (string.IsNullOrEmpty(cnpj)) erros.Add(new Mensagem("1002", "CPFCNPJRemetente não informado"));
            if (listaRps.Count == 0) erros.Add(new Mensagem("1003", "Nenhum RPS na mensagem"));
            int qtd;
            if (nomeRetorno == "RetornoEnvioLoteRPS" && (!int.TryParse(cab.Filho("QtdRPS").Texto(), out qtd) || qtd != listaRps.Count))
                erros.Add(new Mensagem("1004", "QtdRPS do cabeçalho diferente da quantidade de RPS enviada (" + listaRps.Count + ")"));
            System.Security.Cryptography.X509Certificates.X509Certificate2 cert;
            var falha = Assinatura.Verificar(mensagem, out cert);
            if (falha != null) erros.Add(new Mensagem("1057", falha));

            var notas = new List<NotaArmazenada>();
            foreach (var rps in listaRps)
            {
                var chave = rps.Filho("ChaveRPS");
                var nota = new NotaArmazenada
                {
                    Cnpj = cnpj,
                    InscricaoMunicipal = chave.Filho("InscricaoPrestador").Texto(),
                    SerieRps = chave.Filho("SerieRPS").Texto(),
                    TipoRps = rps.Filho("TipoRPS").Texto(),
                    ValorServicos = Xml.Decimal(rps.Filho("ValorServicos").Texto()),
                    Aliquota = Xml.Decimal(rps.Filho("AliquotaServicos").Texto()),
                    Discriminacao = rps.Filho("Discriminacao").Texto(),
                    CodigoMunicipio = "3550308",
                    Rps = rps
                };
                var rotulo = "RPS " + chave.Filho("NumeroRPS").Texto() + ": ";
                if (!int.TryParse(chave.Filho("NumeroRPS").Texto(), out nota.NumeroRps))
                    erros.Add(new Mensagem("1101", rotulo + "NumeroRPS não informado ou inválido"));
                if (string.IsNullOrEmpty(nota.InscricaoMunicipal))
                    erros.Add(new Mensagem("1102", rotulo + "InscricaoPrestador não informada"));
                if (string.IsNullOrEmpty(rps.Filho("Assinatura").Texto()))
                    erros.Add(new Mensagem("1103", rotulo + "Assinatura do RPS não informada"));
                if (!Xml.TentarLerData(rps.Filho("DataEmissao").Texto(), out nota.DataEmissaoRps))
                    erros.Add(new Mensagem("1104", rotulo + "DataEmissao inválida"));
                if (nota.ValorServicos <= 0)
                    erros.Add(new Mensagem("1105", rotulo + "ValorServicos não informado"));
                if (string.IsNullOrEmpty(rps.Filho("CodigoServico").Texto()))
                    erros.Add(new Mensagem("1106", rotulo + "CodigoServico não informado"));
                if (Armazem.NotaPorRps(cnpj, nota.NumeroRps, nota.SerieRps) != null || notas.Any(n => n.NumeroRps == nota.NumeroRps && n.SerieRps == nota.SerieRps))
                    erros.Add(new Mensagem("1107", rotulo + "RPS já convertido em NFS-e"));
                notas.Add(nota);
            }

            var lote = new LoteArmazenado { Protocolo = Armazem.NovoProtocolo(), NumeroLote = "", Cnpj = cnpj, DataRecebimento = DateTime.Now };
            if (erros.Count == 0 && emitir)
            {
                lote.NumeroLote = lote.Protocolo.TrimStart('0');
                foreach (var n in notas)
                {
                    n.Protocolo = lote.Protocolo;
                    n.NumeroLote = lote.NumeroLote;
                    lote.Notas.Add(Armazem.Emitir(n));
                }
                lote.Situacao = 4;
                Armazem.Lotes.Add(lote);
                Log("lote " + lote.NumeroLote + " do CNPJ " + cnpj + ": " + lote.Notas.Count + " nota(s)");
            }
            var retorno = Retorno(nomeRetorno, erros.Count == 0, erros);
            if (nomeRetorno == "RetornoEnvioLoteRPS")
                retorno.Element("Cabecalho").Add(InformacoesLote(lote, notas));
            foreach (var n in lote.Notas)
                retorno.Add(new XElement("ChaveNFeRPS", ChaveNFe(n), ChaveRps(n)));
            return retorno;
        }

        private XElement ConsultarNFe(XElement raiz)
        {
            var cnpj = Xml.SoDigitos(raiz.Filho("Cabecalho").Filho("CPFCNPJRemetente").Texto());
            var erros = new List<Mensagem>();
            var achadas = new List<NotaArmazenada>();
            foreach (var det in raiz.Filhos("Detalhe"))
            {
                var chRps = det.Filho("ChaveRPS");
                var chNfe = det.Filho("ChaveNFe");
                int numero;
                NotaArmazenada n = null;
                if (chRps != null && int.TryParse(chRps.Filho("NumeroRPS").Texto(), out numero))
                    n = Armazem.NotaPorRps(cnpj, numero, chRps.Filho("SerieRPS").Texto());
                else if (chNfe != null && int.TryParse(chNfe.Filho("NumeroNFe").Texto(), out numero))
                    n = Armazem.NotaPorNumero(cnpj, numero);
                if (n == null)
                    erros.Add(new Mensagem("1201", chRps != null
                        ? "RPS " + chRps.Filho("NumeroRPS").Texto() + "/" + chRps.Filho("SerieRPS").Texto() + " não encontrado para o remetente " + cnpj
                        : "NFS-e " + chNfe.Filho("NumeroNFe").Texto() + " não encontrada para o remetente " + cnpj));
                else achadas.Add(n);
            }
            if (achadas.Count == 0 && erros.Count == 0)
                erros.Add(new Mensagem("1202", "Nenhum Detalhe (ChaveRPS ou ChaveNFe) informado"));
            var retorno = Retorno("RetornoConsulta", erros.Count == 0, erros);
            retorno.Add(achadas.Select(NFe));
            return retorno;
        }

        private XElement ConsultarLote(XElement raiz, bool soInformacoes)
        {
            var cab = raiz.Filho("Cabecalho");
            var cnpj = Xml.SoDigitos(cab.Filho("CPFCNPJRemetente").Texto());
            var numero = cab.Filho("NumeroLote").Texto();
            var lote = Armazem.Lotes.FirstOrDefault(l => l.Cnpj == cnpj && (string.IsNullOrEmpty(numero) || l.NumeroLote == numero.TrimStart('0')));
            if (lote == null)
                return Retorno(soInformacoes ? "RetornoInformacoesLote" : "RetornoConsulta", false, new[] { new Mensagem("1301", "Lote " + numero + " não encontrado para o remetente " + cnpj) });
            if (soInformacoes)
            {
                var r = Retorno("RetornoInformacoesLote", true);
                r.Element("Cabecalho").Add(InformacoesLote(lote, lote.Notas));
                return r;
            }
            var retorno = Retorno("RetornoConsulta", true);
            retorno.Add(lote.Notas.Select(NFe));
            return retorno;
        }

        private XElement Cancelar(XElement raiz, string mensagem)
        {
            var cnpj = Xml.SoDigitos(raiz.Filho("Cabecalho").Filho("CPFCNPJRemetente").Texto());
            var erros = new List<Mensagem>();
            System.Security.Cryptography.X509Certificates.X509Certificate2 cert;
            var falha = Assinatura.Verificar(mensagem, out cert);
            if (falha != null) erros.Add(new Mensagem("1057", falha));
            var canceladas = new List<NotaArmazenada>();
            foreach (var det in raiz.Filhos("Detalhe"))
            {
                var ch = det.Filho("ChaveNFe");
                int numero;
                int.TryParse(ch.Filho("NumeroNFe").Texto(), out numero);
                var n = Armazem.NotaPorNumero(cnpj, numero);
                if (n == null || n.InscricaoMunicipal != ch.Filho("InscricaoPrestador").Texto())
                    erros.Add(new Mensagem("1401", "NFS-e " + ch.Filho("NumeroNFe").Texto() + " não encontrada para o prestador " + ch.Filho("InscricaoPrestador").Texto()));
                else if (n.Cancelada)
                    erros.Add(new Mensagem("1402", "NFS-e " + n.Numero + " já está cancelada"));
                else if (string.IsNullOrEmpty(det.Filho("AssinaturaCancelamento").Texto()))
                    erros.Add(new Mensagem("1403", "AssinaturaCancelamento não informada"));
                else canceladas.Add(n);
            }
            if (canceladas.Count == 0 && erros.Count == 0)
                erros.Add(new Mensagem("1404", "Nenhuma NFS-e informada para cancelamento"));
            if (erros.Count == 0)
                foreach (var n in canceladas)
                {
                    n.Cancelada = true;
                    n.DataCancelamento = DateTime.Now;
                    Log("NFS-e " + n.Numero + " do CNPJ " + cnpj + " cancelada");
                }
            return Retorno("RetornoCancelamentoNFe", erros.Count == 0, erros);
        }

        // ---------- montagem ----------

        private static XElement Retorno(string nome, bool sucesso, IEnumerable<Mensagem> erros = null)
        {
            var el = new XElement(S + nome, new XElement("Cabecalho", new XAttribute("Versao", "1"), new XElement("Sucesso", sucesso ? "true" : "false")));
            if (erros != null)
                el.Add(erros.Select(e => new XElement("Erro", new XElement("Codigo", e.Codigo), new XElement("Descricao", e.Texto))));
            return el;
        }

        private static XElement InformacoesLote(LoteArmazenado lote, List<NotaArmazenada> notas)
        {
            return new XElement("InformacoesLote",
                new XElement("NumeroLote", lote.NumeroLote),
                new XElement("InscricaoPrestador", notas.Select(n => n.InscricaoMunicipal).FirstOrDefault()),
                new XElement("CPFCNPJRemetente", new XElement("CNPJ", lote.Cnpj)),
                new XElement("DataEnvioLote", lote.DataRecebimento.ToString("yyyy-MM-ddTHH:mm:ss")),
                new XElement("QtdNotasProcessadas", lote.Notas.Count),
                new XElement("TempoProcessamento", 0),
                new XElement("ValorTotalServicos", Xml.Valor(notas.Sum(n => n.ValorServicos))));
        }

        private static XElement NFe(NotaArmazenada n)
        {
            var tomador = n.Rps.Filho("CPFCNPJTomador");
            return new XElement("NFe",
                ChaveNFe(n),
                new XElement("DataEmissaoNFe", n.DataEmissao.ToString("yyyy-MM-ddTHH:mm:ss")),
                new XElement("NumeroLote", n.NumeroLote),
                ChaveRps(n),
                new XElement("TipoRPS", n.TipoRps),
                new XElement("DataEmissaoRPS", n.DataEmissaoRps.ToString("yyyy-MM-dd")),
                new XElement("CPFCNPJPrestador", new XElement("CNPJ", n.Cnpj)),
                new XElement("StatusNFe", n.Cancelada ? "C" : "N"),
                n.Cancelada ? new XElement("DataCancelamento", n.DataCancelamento.ToString("yyyy-MM-ddTHH:mm:ss")) : null,
                new XElement("TributacaoNFe", n.Rps.Filho("TributacaoRPS").Texto()),
                new XElement("ValorServicos", Xml.Valor(n.ValorServicos)),
                new XElement("CodigoServico", n.Rps.Filho("CodigoServico").Texto()),
                new XElement("AliquotaServicos", n.Aliquota.ToString(System.Globalization.CultureInfo.InvariantCulture)),
                new XElement("ValorISS", Xml.Valor(Math.Round(n.ValorServicos * n.Aliquota, 2))),
                new XElement("ISSRetido", n.Rps.Filho("ISSRetido").Texto()),
                tomador == null ? null : new XElement("CPFCNPJTomador", tomador.Elements().Select(e => new XElement(e.Name.LocalName, e.Value))),
                new XElement("RazaoSocialTomador", n.Rps.Filho("RazaoSocialTomador").Texto()),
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
