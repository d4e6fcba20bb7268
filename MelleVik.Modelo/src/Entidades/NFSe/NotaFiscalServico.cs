/*
 * NotaFiscalServico records one service invoice: its RPS and note numbers, XML before and after
 * authorization, protocol, verification code and owning LoteNFSe. Equals and GetHashCode are
 * overridden, so its identity is NumeroRps alone rather than Id. This is what LoteNFSe relies on
 * to reject duplicates.
 */
using System;

namespace MelleVik.Modelo.Entidades.NFSe
{
	public class NotaFiscalServico : EntidadeBase
	{
		public virtual string Serie { get; set; }
		public virtual StatusNota StatusNota { get; set; }
		public virtual LoteNFSe Lote { get; set; }
		public virtual string NotaXmlAutorizado { get; set; }
		public virtual string NotaXml { get; set; }
		public virtual string NumeroProtocolo { get; set; }
		public virtual int NumeroRps { get; set; }
		public virtual int NumeroNota { get; set; }
		public virtual int IdEmitente { get; set; }
		public virtual string CodVerificacao { get; set; }
		public virtual DateTime? DataHora { get; set; }
		public virtual string MensagemNota { get; set; }
		public virtual string RetNotaXmlAutorizado { get; set; }

		public override bool Equals(object obj)
		{
			// Equality depends only on NumeroRps. A null or foreign obj is not equal.
			NotaFiscalServico obj2 = obj as NotaFiscalServico;
			// Id and IdEmitente are ignored, so two notes from different issuers with equal
			// NumeroRps compare equal, as do two new notes both left at 0.
			if (obj2 != null && this.NumeroRps == obj2.NumeroRps)
			{
				return true;
			}

			return false;
		}

		public override int GetHashCode()
		{
			// Hash comes from NumeroRps, matching Equals.
			return this.NumeroRps.GetHashCode();
		}

        public NotaFiscalServico()
        {
        }
    }
}
