/*
 * EntidadeBase gives persisted entities an Id and a Versao, and identity-based equality. Equals
 * needs the exact same runtime type, then either the same reference or the same non-zero Id. The
 * hash follows Id, or object identity while Id is 0.
 */
using System;

namespace MelleVik.Modelo.Entidades
{
    public abstract class EntidadeBase
    {
        public virtual int Id { get; set; }
        public virtual int Versao { get; set; }

        public override bool Equals(object obj)
        {
            if (obj == null)
                return false;

            var tipoO = obj.GetType();
            var tipoEsteObjeto = Activator.CreateInstance(this.GetType());

            if (tipoEsteObjeto.GetType() != tipoO)
                return false;

            var outro = obj as EntidadeBase;

            if (outro == null) return false;
            if (ReferenceEquals(this, obj)) return true;
            // Runs after the reference check, so an unsaved entity with Id 0 equals only itself.
            if (Id == 0 || !Id.Equals(outro.Id)) return false;

            return true;
        }

        public override int GetHashCode()
        {
            return Id == 0 ? base.GetHashCode() : Id.GetHashCode();
        }
    }
}
