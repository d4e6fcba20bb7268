using System;

namespace MelleVik.Modelo.Entidades
{
    /// <summary>
    /// Entidade que armazena informações da nota para envio da informação de DownloadNota
    /// </summary>

    public class DownloadNota : EntidadeBase
    {
       #region Properties

        /// <summary>
        /// Nullable, so a record can exist without a time. Members are virtual so NHibernate can
        /// build proxies.
        /// </summary>
        public virtual System.Nullable<DateTime> DataHora { get; set; }

        public virtual String Ip { get; set; }
        
        public virtual String EnderecoWeb { get; set; }

        public virtual NotaFiscal NotaFiscal { get; set; }
        
        #endregion
    }
}
