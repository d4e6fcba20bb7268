using System;

namespace MelleVik.Modelo.Entidades
{
    /// <summary>
    /// One log message, grouped by year, week and issuer code. EnumTipoLog has a single member,
    /// AvisoCertificado.
    /// </summary>
    public class Log : EntidadeBase
    {
        /// <summary>
        /// Ano que a mensagem foi gerada
        /// </summary>
        public virtual int Ano { get; set; }

        /// <summary>
        /// Semana que a mensagem foi gerada
        /// </summary>
        public virtual int Semana { get; set; }

        /// <summary>
        /// Código do emitente
        /// </summary>
        public virtual int CodEmitente { get; set; }

        /// <summary>
        /// Enum que informa o tipo de problema da mensagem
        /// </summary>
        public virtual EnumTipoLog TipoLog { get; set; }

        /// <summary>
        /// Mensagem
        /// </summary>
        public virtual String Mensagem { get; set; }
    }
}
