/*
 * Keeps the web service type and maps a schema version to the number sent to the service: 2 for
 * v2, 1 for any other value.
 */
using MelleVik.Modelo.Entidades;

namespace MelleVik.Aplicacao.NFSe.NFSeSaoPaulo
{
    public class CabecalhoNFSeSaoPaulo
    {
        private readonly TipoWebServiceNFSeSP tipoWebService;

        public CabecalhoNFSeSaoPaulo(TipoWebServiceNFSeSP tipoWebService)
        {
            this.tipoWebService = tipoWebService;
        }

        public static int VersaoSchema(VersaoSchemaNfse versaoNFse)
        {
            int schemaversao = 1;
            if (versaoNFse == VersaoSchemaNfse.v2) schemaversao = 2;
            return schemaversao;
        }
    }
}
