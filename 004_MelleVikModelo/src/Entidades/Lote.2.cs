using System;
using System.Collections.Generic;
using System.Text;

namespace MelleVik.Modelo.Entidades
{
    /// <summary>
    /// Batch of goods invoices, limited to 50 notes and 512000 bytes of generated XML.
    /// </summary>
    public class Lote : EntidadeBase
    {
        /// <summary>
        /// 512000 bytes is 500 KB (500 × 1024), which matches the figure in the error message.
        /// </summary>
        private const int TamanhoMaximoXmlEmBytes = 512000;

        private const int TamanhoMaximoDeNotas = 50;

        public Lote()
        {
            this.NotasFiscais = new List<NotaFiscal>();
        }

        /// <summary>
        /// Emitente da nota fiscal
        /// </summary>
        public virtual Emitente Emitente { get; set; }

        /// <summary>
        /// Certificado utilizado
        /// </summary>
        public virtual Certificado Certificado { get; set; }

        /// <summary>
        /// WebService no qual o lote foi enviado. 
        /// </summary>
        public virtual WebService WebService { get; set; }

        ///// <summary>
        ///// Numero de sequencial das notas
        ///// </summary>
        public virtual int Sequencia { get; set; }

        /// <summary>
        /// Status do lote
        /// </summary>
        public virtual StatusLote StatusLote { get; set; }

        /// <summary>
        /// Recibo do lote envidado
        /// </summary>
        public virtual string NumeroRecibo { get; set; }

        /// <summary>
        /// Coleção de notas fiscais do lote
        /// </summary>
        protected virtual IList<NotaFiscal> NotasFiscais { get; set; }

        /// <summary>
        /// Xml do lote gerado
        /// </summary>
        public virtual string XmlLoteGerado { get; private set; }

        /// <summary>
        /// Mensagem de erro caso de alguma validação
        /// </summary>
        public virtual string MensagemErro { get; set; }

        public virtual TipoAmbiente TipoAmbiente { get; set; }

        public virtual TipoServico TipoServico { get; set; }

        public virtual string XmlRetEvento { get; private set; }

        /// <summary>
        /// Tempo que o WS levou para responder
        /// </summary>
        public virtual string TempoMedioResposta { get; set; }

        /// <summary>
        /// Retorna as notas do lote.
        /// </summary>
        public virtual IEnumerable<NotaFiscal> ListaDeNotasFiscais
        {
            get { return this.NotasFiscais; }
        }

        /// <summary>
        /// Inclui uma nota na lista de notas enviadas.
        /// </summary>
        /// <param name="notaFiscal"></param>
        public virtual void IncluirNotaFiscal(NotaFiscal notaFiscal)
        {
            // Duplicates are ignored, so adding the same note twice leaves the count unchanged.
            // Contains relies on NotaFiscal equality.
            if (NotasFiscais.Contains(notaFiscal))
                return;

            // The back-reference is set before the note is added, so the note always points to the
            // batch that holds it.
            notaFiscal.Lote = this;
            // No limit is checked here. The 50-note limit is enforced only when the XML is set.
            NotasFiscais.Add(notaFiscal);
        }

        /// <summary>
        /// Remove uma nota na lista de notas enviadas, caso ela exista.
        /// </summary>
        /// <param name="notaFiscal"></param>
        public virtual void ExcluirNotaFiscal(NotaFiscal notaFiscal)
        {
            if (!NotasFiscais.Contains(notaFiscal))
                return;

            NotasFiscais.Remove(notaFiscal);
        }

        /// <summary>
        /// Define o xml do lote que foi gerado. Apenas o repositorio tem acesso.
        /// As validações de tamanho e quantidade de notas são feitas aqui.
        /// </summary>
        /// <param name="xmlLoteGerado"></param>
        public virtual void SetXmlLoteGerado(string xmlLoteGerado)
        {
            // The XML is stored before validation runs, so it stays assigned even if a check then
            // throws.
            XmlLoteGerado = xmlLoteGerado;
            ValidarTamanhoXmlLote();
            ValidarQuantidadeMaximaNotas();
        }

        public virtual void SetXmlRetEvento(string xmlRetEvento)
        {
            XmlRetEvento = xmlRetEvento;
            // This re-checks the batch XML and the note count, not the event XML.
            ValidarTamanhoXmlLote();
            ValidarQuantidadeMaximaNotas();
        }

        /// <summary>
        /// Depois do envio da nota a aplicação pode verificar se existem
        /// erros de schema, validação, etc. Elas devem ser adicionada a nota
        /// para possibilitar uma mensagem mais especifica de erro
        /// </summary>
        /// <param name="erro"></param>
        public virtual void SetMensagemValidacao(string erro)
        {
            MensagemErro = erro;
        }

        protected virtual void ValidarTamanhoXmlLote()
        {
            // Counting uses ASCII, so each character is one byte. Multi-byte characters are
            // counted as a single byte each.
            Int32 tamanhoLoteEmBytes = 0;
            try
            {
                tamanhoLoteEmBytes = Encoding.ASCII.GetByteCount(XmlLoteGerado);
            }
            catch (Exception erro)
            {
                // A null XmlLoteGerado makes GetByteCount throw, and that error surfaces here as
                // an ApplicationException.
                throw new ApplicationException(string.Format("Erro ao obter o tamanho em bytes do loteXml. {0}", erro.Message));
            }

            if (tamanhoLoteEmBytes > TamanhoMaximoXmlEmBytes)
            {
                // Integer division truncates the size: 600000 bytes is reported as 585 Kb.
                Int32 tamanhoEmKb = tamanhoLoteEmBytes / 1024;
                throw new ApplicationException(string.Format("O lote excedeu o tamanho maximo permitido de 500Kb. Diminuir o numero de notas enviadas. Tamanho atual: {0} Kb", tamanhoEmKb));
            }
        }

        protected virtual void ValidarQuantidadeMaximaNotas()
        {
            Int32 quantidadeNotas = NotasFiscais.Count;
            // Exactly 50 notes is allowed. 51 throws.
            if (quantidadeNotas > TamanhoMaximoDeNotas)
            {
                throw new ApplicationException(string.Format("O lote excedeu o tamanho máximo de 50 notas. Diminuir a quantidade de notas enviadas. Tamanho atual: {0}",
                    quantidadeNotas));
            }
        }

    }
}
