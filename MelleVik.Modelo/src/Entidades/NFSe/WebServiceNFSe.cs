/*
 * Persisted NFS-e endpoint: a URL selected by system type, environment and web-service type.
 */
using System;

namespace MelleVik.Modelo.Entidades.NFSe
{
    public class WebServiceNFSe : EntidadeBase
    {
        public virtual EnumTipoSistema TipoSistema { get; set; }
        public virtual String URL { get; set; }
        public virtual TipoAmbiente TipoAmbiente { get; set; }
        public virtual TipoWebServiceNFSe TipoWebService { get; set; }
    }
}
