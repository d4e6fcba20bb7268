namespace MelleVik.Modelo.Entidades
{
    public class WebService : EntidadeBase
    {
        public virtual string Estado { get; set; }

        public virtual string URL { get; set; }

        public virtual TipoAmbiente TipoAmbiente { get; set; }

        public virtual TipoServico TipoServico { get; set; }

        public virtual TipoWebService TipoWebService { get; set; }
    }
}
