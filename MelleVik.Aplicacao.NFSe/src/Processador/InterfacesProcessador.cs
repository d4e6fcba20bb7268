/*
 * Declares the contract every lot processor meets: turning the unified XML of a lot, or of a
 * single generate request, into the city's layout, and reading lot XML into a LoteNFSe. Small side
 * interfaces let a caller pass in or read back data specific to one system, such as IBGE codes,
 * series, signature IDs or a prebuilt SOAP request.
 */
using System.Security.Cryptography.X509Certificates;
using System.Xml.Linq;
using MelleVik.Modelo.Entidades;
using MelleVik.Modelo.Entidades.NFSe;
using MelleVik.Modelo.Repositorios;
using MelleVik.Aplicacao.NFSe.WSSiappaGerarNFSe;

namespace MelleVik.Aplicacao.NFSe.Processador
{
    public interface IProcessadorLoteNFSe
    {
        /// <summary>
        /// Hands in everything a processor works with: the issuer, the stored certificate and its
        /// X509 form, the lot repository, the target web service and any extra XML.
        /// </summary>
        void SetConfiguracao(Emitente emitente, Certificado certificado, X509Certificate2 certificateX509, IRepositorioLoteNFSe repoLoteNFse, WebServiceNFSe webService, string xmlAdicional);
        LoteNFSe ObterLote(string xmlLote);
        string TransformarXmlLotePadraoEmXmlEspecifico(string xmlPadrao);
        string TransformarXmlGerarNFSePadraoEmXmlEspecifico(string xmlPadrao);
    }

    public interface IProcessadorDSF
    {
        void SetarCodIbgePrestador(string codIbgePrestador);
        void SetIdAssinatura(string idAssinatura);
        string GetIdAssinatura();
    }

    public interface IProcessadorGissOnLine
    {
        void SetarCodIbgePrestador(string codIbgePrestador);
    }

    public interface IProcessadorWebIss
    {
        void SetarCodIbge(string codIbge);
    }

    public interface IProcessadorIssIntegra
    {
        void SetarCodIbge(string codIbge);
    }

    public interface IProcessadorPublica
    {
        void SetarSerieNota(string serie);
        string ObterSerieNota();
    }

    /// <summary>
    /// The request type here is the one EnvioLoteSiappa.SetarGerarNFSe accepts, so the object read
    /// back with ObterGerarNFSe can be passed straight to the sender.
    /// </summary>
    public interface IProcessadorSiappa
    {
        void SetarNFSeGerar(sdt_ws_001_in_gera_nfse_x_pnfse nfseGerar);
        sdt_ws_001_in_gera_nfse_x_pnfse ObterGerarNFSe();
    }

    public interface IProcessadorEddyData
    {
        XElement ObterItensNota();
    }

    public interface IProcessadorFiorilli
    {
        string CriarXmlAdicional(string cpfUsuario, string senhaUsuario, int codIbge);
    }

    public interface IProcessadorSilTecnologia
    {
        void SetarDadosSilTecnologia(TipoAmbiente tipoAmbiente);
    }

    public interface IProcessadorETransparencia
    {
        string ObterXmlLinkImpressao(string xmlUnificado);
    }

    public interface IProcessadorSimpliss
    {
        void SetarLoteRpsEnvioSimpliss(WSSimpliss.EnviarLoteRpsEnvio envioLote);
    }
}
