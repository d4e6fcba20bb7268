namespace MelleVik.Modelo.Entidades.NFSe
{
    /// <summary>
    /// Endpoint URL for one system, environment and operation combination.
    /// </summary>
    public class WebServiceNFSe : EntidadeBase
    {
        public virtual EnumTipoSistema TipoSistema { get; set; }
        public virtual string URL { get; set; }
        public virtual TipoAmbiente TipoAmbiente { get; set; }
        public virtual TipoWebServiceNFSe TipoWebService { get; set; }
    }
}
