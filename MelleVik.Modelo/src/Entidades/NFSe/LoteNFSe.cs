/*
 * LoteNFSe groups NotaFiscalServico records for one NFS-e submission, with issuer, certificate,
 * web service, status, receipt and several message fields. IncluirNotaFiscalServico sets each
 * note's Lote back-reference and skips duplicates. SetXmlLoteGerado stores the XML, then checks
 * the size and note-count limits, throwing ApplicationException on excess. There is no removal
 * method, so the list only grows.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace MelleVik.Modelo.Entidades.NFSe
{
	public class LoteNFSe : EntidadeBase
	{
		/* TAMANHO MÁXIMO EM BYTES DO XML DE SOLICITAÇÃO DO LOTE */
		private const int TamanhoMaximoXmlEmBytes = 512000;

		/* QUANTIDADE MÁXIMA DE NOTAS FISCAIS EM UM LOTE*/
		private const int TamanhoMaximoDeNotas = 50;

		public virtual Emitente Emitente { get; set; }
		public virtual Certificado Certificado { get; set; }
		public virtual WebServiceNFSe WebService { get; set; }
		public virtual int Sequencia { get; set; }
		public virtual StatusLote StatusLote { get; set; }
		public virtual string NumeroRecibo { get; set; }
		public virtual string XmlReciboProtocolo { get; set; }
		protected virtual IList<NotaFiscalServico> NotasFiscaisServico { get; set; }
		public virtual string XmlLoteGerado { get; protected set; }
		public virtual string MensagemErro { get; set; }
		public virtual string MensagemLote { get; set; }
		public virtual string MensagemPreValidacao { get; set; }

		public virtual DateTime? DataHora { get; set; }

		public LoteNFSe()
		{
			NotasFiscaisServico = new List<NotaFiscalServico>();
		}

		public virtual IEnumerable<NotaFiscalServico> ListaDeNotasFiscaisServico
		{
			get { return this.NotasFiscaisServico; }
		}

		public virtual void SetXmlLoteGerado(string xmlLoteGerado)
		{
			this.XmlLoteGerado = xmlLoteGerado;

			// Validation follows assignment, so a rejected XML remains stored after the exception.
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
				// One byte per char under ASCII, so this is the string length; null throws and is
				// rewrapped below.
				tamanhoEmByte = System.Text.Encoding.ASCII.GetByteCount(this.XmlLoteGerado);
			}
			catch (Exception ex)
			{
				throw new ApplicationException(String.Format("Erro ao obter o tamanho em bytes do loteXml. {0}", ex.Message));
			}

			//Se o tamanho estiver maior que o permitido, lançar uma exceção para tratamento
			if (tamanhoEmByte > TamanhoMaximoXmlEmBytes)
			{
				// 512000 bytes is 500 × 1024; for 700000 bytes the truncated report is 683 Kb.
				var tamanhoKb = tamanhoEmByte / 1024;

				throw new ApplicationException(String.Format("O lote excedeu o tamanho maximo permitido de 500Kb. Diminuir o numero de notas enviadas. Tamanho atual: {0} Kb", tamanhoKb));
			}
		}

		protected virtual void ValidarQuantidadeMaximaNotas()
		{
			var quantidadeNotasLote = NotasFiscaisServico.Count;

			// 51 or more notes throw; exactly 50 is accepted.
			if (quantidadeNotasLote > TamanhoMaximoDeNotas)
			{
				throw new ApplicationException(String.Format("O lote excedeu o tamanho máximo de 50 notas. Diminuir a quantidade de notas enviadas. Tamanho atual: {0}", quantidadeNotasLote));
			}
		}
		public virtual void IncluirNotaFiscalServico(NotaFiscalServico notaFiscalServico)
		{
			// Contains uses NotaFiscalServico.Equals, so any note with the same NumeroRps counts
			// as already present.
			if (NotasFiscaisServico.Contains(notaFiscalServico))
				return;

			notaFiscalServico.Lote = this;
			NotasFiscaisServico.Add(notaFiscalServico);
		}
	}
}
