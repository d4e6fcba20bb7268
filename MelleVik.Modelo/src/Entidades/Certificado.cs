/*
 * Certificado is a persisted entity that ties a named certificate to an Emitente and a store
 * location. Each of its two Local values can be written under either of two names.
 */
namespace MelleVik.Modelo.Entidades
{
    public class Certificado : EntidadeBase
    {
        public enum Local
        {
            LocalMachine = 0,
            CurrentUser = 1,
            // Sinônimos (mesmo valor) dos nomes que as outras partes usam.
            MaquinaLocal = LocalMachine,
            USUARIO = CurrentUser
        }

        public virtual string Nome { get; set; }

        public virtual Emitente Emitente { get; set; }

        public virtual Local TipoLocal { get; set; }

        public Certificado()
        {
        }
    }
}
