/*
 * Holds one service invoice with its RPS and note numbers, series, status, lot, XML payloads,
 * protocol and verification code. Equality and hashing use only NumeroRps, so notes that differ in
 * every other field still count as the same note.
 */
namespace MelleVik.Modelo.Entidades.NFSe
{
    public class NotaFiscalServico : EntidadeBase
    {
        public virtual string Serie { get; set; }
        public virtual int NumeroRps { get; set; }
        public virtual int NumeroNota { get; set; }
        public virtual StatusNota StatusNota { get; set; }
        public virtual LoteNFSe Lote { get; set; }

        public virtual string NotaXml { get; set; }

        public virtual string NotaXmlAutorizado { get; set; }

        public virtual string MensagemNota { get; set; }

        public virtual long NumeroProtocolo { get; set; }

        public virtual string RetNotaXmlAutorizado { get; set; }

        public virtual string CodigoVerificacao { get; set; }

        /// <summary>
        ///     Dois objetos do tipo NotaFiscalServico são iguais quando
        ///     o número do RPS é o mesmo.
        /// </summary>
        public override bool Equals(object obj)
        {
            NotaFiscalServico obj2 = obj as NotaFiscalServico;
            // Null or another type gives false; RPS 15 with series "A" and RPS 15 with series "B"
            // are equal.
            if (obj2 != null && this.NumeroRps == obj2.NumeroRps)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Changing NumeroRps after adding the note to a hash-based set or dictionary makes it
        /// unfindable.
        /// </summary>
        public override int GetHashCode()
        {
            // Hash comes from NumeroRps, matching Equals.
            return this.NumeroRps.GetHashCode();
        }

    }
}
