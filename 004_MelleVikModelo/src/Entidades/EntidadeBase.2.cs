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
            {
                return false;
            }

            if (Activator.CreateInstance(GetType()).GetType() != obj.GetType())
            {
                return false;
            }

            var entidade = obj as EntidadeBase;

            if (entidade == null)
            {
                return false;
            }

            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            return Id.Equals(entidade.Id);
        }

        public override int GetHashCode()
        {
            if (Id == 0)
            {
                return base.GetHashCode();
            }

            return Id.GetHashCode();
        }
    }
}
