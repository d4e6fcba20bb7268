// Stand-in (NFS-e): the municipal server's state (batches, notes, protocols, numbering), kept in memory per server.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace NFSeStub
{
    public class Mensagem
    {
        public string Codigo;
        public string Texto;
        public string Correcao;

        public Mensagem(string codigo, string texto, string correcao = "")
        {
            Codigo = codigo;
            Texto = texto;
            Correcao = correcao;
        }

        public override string ToString() { return Codigo + " - " + Texto; }
    }

    public class NotaArmazenada
    {
        public int Numero;
        public string CodigoVerificacao;
        public string Cnpj;
        public string InscricaoMunicipal;
        public int NumeroRps;
        public string SerieRps;
        public string TipoRps;
        public DateTime DataEmissaoRps;
        public DateTime DataEmissao;
        public decimal ValorServicos;
        public decimal Aliquota;
        public string Discriminacao;
        public string CodigoMunicipio;
        public string Protocolo;
        public string NumeroLote;
        /// <summary>The RPS as received (its Inf element, or the whole RPS), copied into the note.</summary>
        public XElement Rps;
        public bool Cancelada;
        public DateTime DataCancelamento;
        public string CodigoCancelamento;
        /// <summary>Nacional: access key and the note's XML.</summary>
        public string ChaveAcesso;
        public string Xml;
        /// <summary>ISSNet padrão nacional: the cancel event (Evento/infEvento with the signed pedRegEvento), shown by ConsultarLoteDps.</summary>
        public XElement Evento;
    }

    public class LoteArmazenado
    {
        public string Protocolo;
        public string NumeroLote;
        public string Cnpj;
        public DateTime DataRecebimento;
        /// <summary>ABRASF situation: 1 não recebido, 2 não processado, 3 processado com erro, 4 processado com sucesso.</summary>
        public int Situacao;
        public List<Mensagem> Erros = new List<Mensagem>();
        public List<NotaArmazenada> Notas = new List<NotaArmazenada>();
    }

    public class Armazem
    {
        private readonly Random _sorteio = new Random();
        /// <summary>Where the protocol and note counters start; Program sets it from the clock so that they don't repeat after a restart.</summary>
        public static int Inicio;
        private int _ultimoProtocolo;
        private readonly Dictionary<string, int> _ultimoNumero = new Dictionary<string, int>();

        public readonly List<LoteArmazenado> Lotes = new List<LoteArmazenado>();
        public readonly List<NotaArmazenada> Notas = new List<NotaArmazenada>();

        public Armazem(int primeiroProtocolo)
        {
            _ultimoProtocolo = primeiroProtocolo + Inicio;
        }

        public string NovoProtocolo()
        {
            return (++_ultimoProtocolo).ToString("000000000");
        }

        public string NovoCodigoVerificacao()
        {
            const string letras = "ABCDEFGHJKLMNPQRSTUVWXYZ23456789";
            return new string(Enumerable.Range(0, 9).Select(i => letras[_sorteio.Next(letras.Length)]).ToArray());
        }

        /// <summary>Gives the note the emitter's next number and a verification code, and keeps it.</summary>
        public NotaArmazenada Emitir(NotaArmazenada nota)
        {
            int ultimo;
            if (!_ultimoNumero.TryGetValue(nota.Cnpj, out ultimo)) ultimo = Inicio;
            nota.Numero = ++ultimo;
            _ultimoNumero[nota.Cnpj] = ultimo;
            nota.CodigoVerificacao = NovoCodigoVerificacao();
            nota.DataEmissao = DateTime.Now;
            Notas.Add(nota);
            return nota;
        }

        public LoteArmazenado Lote(string protocolo)
        {
            return Lotes.FirstOrDefault(l => l.Protocolo == protocolo);
        }

        public NotaArmazenada NotaPorRps(string cnpj, int numeroRps, string serie)
        {
            return Notas.FirstOrDefault(n => n.Cnpj == cnpj && n.NumeroRps == numeroRps
                                             && (string.IsNullOrEmpty(serie) || string.Equals(n.SerieRps ?? "", serie, StringComparison.OrdinalIgnoreCase)));
        }

        public NotaArmazenada NotaPorNumero(string cnpj, int numero)
        {
            return Notas.FirstOrDefault(n => (string.IsNullOrEmpty(cnpj) || n.Cnpj == cnpj) && n.Numero == numero);
        }

        public NotaArmazenada NotaPorChave(string chave)
        {
            return Notas.FirstOrDefault(n => n.ChaveAcesso == chave);
        }
    }

    /// <summary>Small LINQ to XML helpers that match by local name, as the layouts mix namespaces.</summary>
    public static class Xml
    {
        public static XElement Filho(this XElement el, string nome)
        {
            return el == null ? null : el.Elements().FirstOrDefault(e => e.Name.LocalName == nome);
        }

        public static XElement Descendente(this XElement el, string nome)
        {
            return el == null ? null : el.Descendants().FirstOrDefault(e => e.Name.LocalName == nome);
        }

        public static IEnumerable<XElement> Filhos(this XElement el, string nome)
        {
            return el == null ? Enumerable.Empty<XElement>() : el.Elements().Where(e => e.Name.LocalName == nome);
        }

        public static string Texto(this XElement el)
        {
            return el == null ? null : el.Value.Trim();
        }

        public static string SoDigitos(string s)
        {
            return s == null ? null : new string(s.Where(char.IsDigit).ToArray());
        }

        public static decimal Decimal(string s)
        {
            decimal d;
            return decimal.TryParse(s, System.Globalization.NumberStyles.Number, System.Globalization.CultureInfo.InvariantCulture, out d) ? d : 0m;
        }

        public static string Valor(decimal d)
        {
            return d.ToString("0.00", System.Globalization.CultureInfo.InvariantCulture);
        }

        public static bool TentarLerData(string s, out DateTime data)
        {
            return DateTime.TryParse(s, System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out data);
        }
    }
}
