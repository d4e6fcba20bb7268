/*
 * Lote groups NotaFiscal records for one submission, together with the issuer, certificate, web
 * service, status and receipt number. Notes go in through IncluirNotaFiscal, which sets each
 * note's Lote back-reference. SetXmlLoteGerado and SetXmlRetEvento first store their XML, then
 * check the lot's size and note count, throwing ApplicationException when a limit is exceeded.
 * Notes should be added before the XML is set, since the count is checked only at that point.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace MelleVik.Modelo.Entidades
{
	public class Lote : EntidadeBase
	{
		/* TAMANHO MÁXIMO EM BYTES DO XML DE SOLICITAÇÃO DO LOTE */
		private const int TamanhoMaximoXmlEmBytes = 512000;

		/* QUANTIDADE MÁXIMA DE NOTAS FISCAIS EM UM LOTE*/
		private const int TamanhoMaximoDeNotas = 50;

		public virtual Emitente Emitente { get; set; }
		public virtual Certificado Certificado { get; set; }
		public virtual WebService WebService { get; set; }
		public virtual long Sequencia { get; set; }
		public virtual StatusLote StatusLote { get; set; }
		public virtual string NumeroRecibo { get; set; }
		protected virtual IList<NotaFiscal> NotasFiscais { get; set; }
		public virtual string XmlLoteGerado { get; protected set; }
		public virtual string MensagemErro { get; set; }
		public virtual TipoAmbiente TipoAmbiente { get; set; }
		public virtual TipoServico TipoServico { get; set; }
		public virtual TipoWebService TipoWebService { get; set; }
		public virtual string XmlRetEvento { get; protected set; }
		public virtual DateTime? DataHora { get; set; }
		public virtual string TempoMedioResposta { get; set; }

		public Lote()
		{
			NotasFiscais = new List<NotaFiscal>();
		}

		public virtual IEnumerable<NotaFiscal> ListaDeNotasFiscais
		{
			get { return this.NotasFiscais; }
		}

		public virtual void IncluirNotaFiscal(NotaFiscal notaFiscal)
		{
			// Contains uses NotaFiscal.Equals, which compares NumeroDocumento only, so a note with
			// the same number but another Serie is treated as already present.
			if (NotasFiscais.Contains(notaFiscal))
				return;

			notaFiscal.Lote = this;
			NotasFiscais.Add(notaFiscal);
		}

		public virtual void ExcluirNotaFiscal(NotaFiscal notaFiscal)
		{
			if (!NotasFiscais.Contains(notaFiscal))
				return;

			// The note's Lote property is left pointing at this lot.
			NotasFiscais.Remove(notaFiscal);
		}

		public virtual void SetXmlLoteGerado(string xmlLoteGerado)
		{
			this.XmlLoteGerado = xmlLoteGerado;

			// The XML is assigned before validating, so after an exception the property still
			// holds the rejected value.
			this.ValidarTamanhoXmlLote();
			this.ValidarQuantidadeMaximaNotas();
		}

		public virtual void SetXmlRetEvento(string xmlRetEvento)
		{
			this.XmlRetEvento = xmlRetEvento;

			this.ValidarTamanhoXmlLote();
			this.ValidarQuantidadeMaximaNotas();
		}
		public virtual void SetMensagemValidacao(string erro)
        {
			this.MensagemErro = erro;
        }

		protected virtual void ValidarTamanhoXmlLote()
		{
			int tamanhoEmByte = 0;

			try
			{
				// ASCII encodes one byte per char, so this is the string's length; a null
				// XmlLoteGerado throws and is rewrapped here.
				tamanhoEmByte = System.Text.Encoding.ASCII.GetByteCount(this.XmlLoteGerado);
			}
			catch (Exception ex)
			{
				throw new ApplicationException(String.Format("Erro ao obter o tamanho em bytes do loteXml. {0}", ex.Message));
			}

			//Se o tamanho estiver maior que o permitido, lançar uma exceção para tratamento
			if (tamanhoEmByte > TamanhoMaximoXmlEmBytes)
			{
				// The limit 512000 is 500 × 1024; integer division truncates, so 600000 bytes
				// reports 585 Kb.
				var tamanhoKb = tamanhoEmByte / 1024;

				throw new ApplicationException(String.Format("O lote excedeu o tamanho maximo permitido de 500Kb. Diminuir o numero de notas enviadas. Tamanho atual: {0} Kb", tamanhoKb));
			}
		}

		protected virtual void ValidarQuantidadeMaximaNotas()
		{
			var quantidadeNotasLote = NotasFiscais.Count;

			// Strictly greater, so exactly 50 notes pass.
			if (quantidadeNotasLote > TamanhoMaximoDeNotas)
			{
				throw new ApplicationException(String.Format("O lote excedeu o tamanho máximo de 50 notas. Diminuir a quantidade de notas enviadas. Tamanho atual: {0}", quantidadeNotasLote));
			}
		}
	}
}
