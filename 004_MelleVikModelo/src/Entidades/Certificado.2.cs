namespace MelleVik.Modelo.Entidades
{
    public class Certificado : EntidadeBase
    {
        /// <summary>
        /// The numeric values 0 and 1 may be stored, so changing them would remap persisted
        /// records.
        /// </summary>
        public enum Local
        {
            LocalMachine = 0,
            CurrentUser = 1
        }

        /// <summary>
        /// Contem o nome do certificado a ser utilizado
        /// </summary>
        public virtual string Nome { get; set; }

        /// <summary>
        /// Emitente ao qual o certificado pertence
        /// </summary>
        public virtual Emitente Emitente { get; set; }

        /// <summary>
        /// Tipo de local que sera carregado
        /// </summary>
        public virtual Local TipoLocal { get; set; }
    }
}
