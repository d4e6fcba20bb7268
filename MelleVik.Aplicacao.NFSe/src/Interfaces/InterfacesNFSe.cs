/*
 * Declares the contracts that NFSe web-service clients implement: sending batches, querying,
 * cancelling, updating stored notes and printing. The generic interfaces carry the operations. The
 * provider-named ones add the setup data that a provider needs, such as credentials, tokens,
 * Emitente or Certificado, as separate void calls, so an implementation keeps that data between
 * the setter and the operation. Several operations take no argument at all and can only work on
 * state already held by the instance.
 */
using System.Xml.Linq;
using MelleVik.Modelo.Entidades;
using MelleVik.Modelo.Entidades.NFSe;
using MelleVik.Aplicacao.NFSe.WSSiappaGerarNFSe;

namespace MelleVik.Aplicacao.NFSe.Interfaces
{
    /// <summary>
    /// Two transmission paths for a LoteNFSe, both answered with RetornoEnvioLoteNFSe:
    /// TransmitirEnviarLote also takes a TipoProcessamento, while TransmitirGerarNota takes only
    /// the lote.
    /// </summary>
    public interface IEnvioLote
    {
        RetornoEnvioLoteNFSe TransmitirEnviarLote(TipoProcessamento tipoProcessamento, LoteNFSe lote);
        RetornoEnvioLoteNFSe TransmitirGerarNota(LoteNFSe lote);
    }

    public interface ICancelamentoNFSe
    {
        /// <summary>
        /// Takes no parameters, so the note to cancel must already be held by the implementing
        /// instance.
        /// </summary>
        RetornoCancelamentoNFSe CancelarNFse();
    }

    public interface IConverteXmlCancelaNFSeXmlPadrao
    {
        /// <summary>
        /// Returns nothing, so any converted result stays inside the implementation; anoEmissao is
        /// an extra input beside the XML.
        /// </summary>
        void ConverteXmlCancelaNFSePadrao(string xmlCancelamento, int anoEmissao);
    }

    public interface IConsultaNotaRpsNFSe
    {
        /// <summary>
        /// Queries by RPS number and series, or by a complete request XML.
        /// </summary>
        RetornoConsultaNFSe ConsultarNFseRps(int numeroRps, string serie);
        RetornoConsultaNFSe ConsultarNFseRpsXml(string xmlConsulta);
    }

    public interface IConverteXmlNFSePadrao
    {
        /// <summary>
        /// Converts a query XML and returns the result as text; SetarNotaFiscal hands over a note
        /// and returns nothing.
        /// </summary>
        string ConverteXmlConsultaNFSePorRps(string xmlConsulta);
        void SetarNotaFiscal(NotaFiscalServico notaFiscal);
    }

    public interface IConsultaLote
    {
        /// <summary>
        /// Queries a batch by receipt number; IConsultaLoteXML below takes a ready request XML
        /// instead.
        /// </summary>
        RetornoConsultaLoteNFSe ConsultarLote(string numeroRecibo);
    }

    public interface IConsultaLoteXML
    {
        RetornoConsultaLoteNFSe ConsultarLoteXML(string xmlConsultaLote);
    }

    public interface IConsultaNotaPorNumeroNFSe
    {
        /// <summary>
        /// Queries a note by number; IConsultaNotaPorNumeroNFSeXML is the XML variant.
        /// </summary>
        RetornoConsultaNFSe ConsultarNFsePorNumero(int numeroNota);
    }

    public interface IConsultaNotaPorNumeroNFSeXML
    {
        RetornoConsultaNFSe ConsultarNFsePorNumeroXML(string xmlConsulta);
    }

    public interface IConsultaNotasPorPeriodoNFSeXML
    {
        RetornoConsultaNotasPorPeriodo ConsultarNotasPorPeriodoNFSe(string xmlConsulta);
    }

    public interface IConsultaSeqRpsNFSeXml
    {
        RetornoConsultaSeqRPS ConsultarSeqRpsXml(string xmlConsulta);
    }

    public interface IAtualizaLoteNFSe
    {
        /// <summary>
        /// Neither method returns a value: the first takes a LoteNFSe with its query result, and
        /// the second takes a note with its authorised XML.
        /// </summary>
        void RealizaAtualizacaoLote(LoteNFSe lote, RetornoConsultaLoteNFSe retornoConsulta);
        void AtualizaNota(NotaFiscalServico nota, string xmlNotaAutorizada);
    }

    public interface IImprimirNFSe
    {
        /// <summary>
        /// Takes no parameters, like CancelarNFse, so what to print comes from state in the
        /// instance.
        /// </summary>
        RetornoImpressaoNFSe ImprimirNFse();
    }

    public interface IConfiguracaoAdicional
    {
        void SetXmlAdicional(string xmlAdicional);
        void SetXmlAdicionalPadrao(string xmlAdicional);
    }

    // Envio
    public interface IEnvioLoteAbrasf
    {
        /// <summary>
        /// Credentials plus Emitente for the Abrasf sender, supplied in a call separate from the
        /// IEnvioLote methods.
        /// </summary>
        void SetarDadosAcesso(string usuario, string senha, Emitente emitente);
    }

    public interface IEnvioLoteDSF
    {
        /// <summary>
        /// DSF 2.04 counterparts of the two IEnvioLote methods, with the same parameters and return
        /// type.
        /// </summary>
        RetornoEnvioLoteNFSe TransmitirEnviarLoteDSFV204(TipoProcessamento tipoProcessamento, LoteNFSe loteTransmitir);
        RetornoEnvioLoteNFSe TransmitirGerarNotaDSFV204(LoteNFSe loteTransmitir);
    }

    public interface IEnvioLoteEddyData
    {
        void SetarItensNota(XElement itensNota);
    }

    public interface IEnvioLoteSilTecnologia
    {
        /// <summary>
        /// Takes CPF, password, city code, Emitente and Certificado in one call;
        /// ConsultarAtividadesEmitente returns its answer as a string for the given
        /// inscricaoMunicipal.
        /// </summary>
        void SetarDadosAcesso(string cpfUsuario, string senhaAcesso, int codCidade, Emitente emitente, Certificado certificado);
        string ConsultarAtividadesEmitente(string inscricaoMunicipal);
    }

    public interface IEnvioLoteSiappa
    {
        /// <summary>
        /// Receives a request object of the generated WSSiappaGerarNFSe type rather than XML text.
        /// </summary>
        void SetarGerarNFSe(sdt_ws_001_in_gera_nfse_x_pnfse gerarNFSe);
    }

    public interface IEnvioGiap
    {
        /// <summary>
        /// Takes Emitente plus a token; ICancelamentoGiap and IConsultaNfseGiap take the token
        /// alone.
        /// </summary>
        void SetarDadosEnvio(Emitente emitente, string token);
    }

    public interface IEnvioGinfes
    {
        void SetarEmitente(Emitente emitente);
    }

    public interface IEnvioSaoPaulo
    {
        void SetarDados(Emitente emitente, TipoProcessamento tipoProcessamento);
    }

    public interface IEnvioSigIssWeb
    {
        void SetarDadosAcesso(string usuario, string senha);
    }

    public interface IEnvioeTransparencia
    {
        /// <summary>
        /// ObterRetornoLinkImpressao has no parameter, so it can only report what an earlier
        /// EnviarSolicitacaoLinkImpressao call on the same instance left behind.
        /// </summary>
        void EnviarSolicitacaoLinkImpressao(string xmlLinkImpressao);
        RetornoEnvioLoteNFSe ObterRetornoLinkImpressao();
    }

    // Cancelamento
    public interface ICancelamentoGiap
    {
        void SetarDadosAcesso(string token);
    }

    public interface ICancelamentoNFSeFGMais
    {
        /// <summary>
        /// Takes only username and password; the FGMais query interface below adds cnpjPrefeitura.
        /// </summary>
        void SetarDadosAcesso(string usuario, string senha);
    }

    public interface ICancelamentoNFSeSilTecnologia
    {
        /// <summary>
        /// Has its own single-argument ConverteXmlCancelaNFSePadrao, unlike
        /// IConverteXmlCancelaNFSeXmlPadrao, which also takes a year.
        /// </summary>
        void SetarDadosUsuario(string usuario, string senha, string ibgePrestador, Certificado certificado);
        void ConverteXmlCancelaNFSePadrao(string xmlAutorizado);
    }

    public interface ICancelamentoSiappa
    {
        void SetarSenhaAcesso(string senha);
    }

    public interface ICancelamentoSigIssWeb
    {
        void SetarDadosAcesso(string usuario, string senha);
    }

    // Consulta
    public interface IConsultaNfseRpsSimpliss
    {
        void SetarDadosAcesso(string usuario, string senha);
    }

    public interface IConsultaNotaRpsNFSeSigIssWeb
    {
        void SetarDadosAcesso(string usuario, string senha);
    }

    public interface IConsultaNotaRpsNFSeFGMais
    {
        void SetarDadosAcesso(string usuario, string senha, string cnpjPrefeitura);
    }

    public interface IConsultaNfseGiap
    {
        void SetarDadosEnvio(string token);
    }

    public interface IConsultaLoteRpsWebIssUberaba
    {
        void SetarCodigoIbgePrestador(string codIbge);
    }

    public interface IConsultaLoteXmlDSF
    {
        /// <summary>
        /// Both return request XML built from an input XML; the second uses the ABRASF 2.04 layout.
        /// </summary>
        string ObterXmlConsultaLoteDSF(string xmlConsultaLote);
        string ObterXmlConsultaLoteDSFAbrasfV204(string xmlConsultaLote);
    }

    public interface IConsultaLoteXmlIssIntegra
    {
        /// <summary>
        /// Builds lot and lot-status request XML from a receipt number and an IBGE code;
        /// ConsultarSituacaoLote takes a status XML and returns a RetornoConsultaLoteNFSe.
        /// </summary>
        string ObterXmlConsultaLote(string numRecibo, string codIbgePrestador);
        string ObterXmlConsultaSituacaoLote(string numRecibo, string codIbgePrestador);
        RetornoConsultaLoteNFSe ConsultarSituacaoLote(string xmlConsulta);
    }

    public interface IConsultaLoteXmlIssNet
    {
        /// <summary>
        /// Two request builders from one receipt number, for the V204 and NacionalV101 layouts.
        /// </summary>
        string ObterXmlConsultaLoteIssNetV204(string numRecibo);
        string ObterXmlConsultaLoteIssNetNacionalV101(string numRecibo);
    }

    public interface IConsultaLoteXmlPadrao
    {
        /// <summary>
        /// Same shape as IConsultaLoteXmlIssIntegra, with the lot builder named for WebIss.
        /// </summary>
        string ObterXmlConsultaLoteWebIss(string numRecibo, string codIbgePrestador);
        string ObterXmlConsultaSituacaoLote(string numRecibo, string codIbgePrestador);
        RetornoConsultaLoteNFSe ConsultarSituacaoLote(string xmlConsulta);
    }

    public interface IConsultaLoteXmlPublica
    {
        string ObterXmlConsultaLote(string numRecibo);
    }

    public interface IConsultaLoteXmlSimpliss
    {
        void SetarDadosAcesso(string usuario, string senha);
        /// <summary>
        /// Combines credentials with a status request builder keyed by protocol.
        /// </summary>
        string ObterXmlConsultaSituacaoLoteSimpliss(string protocolo);
    }

    public interface IConsultaLoteXMLSaoPaulo
    {
        string ObterXmlConsultaSituacaoLote(string numRecibo);
    }

    public interface IConsultaLoteXMLSilTecnologia
    {
        /// <summary>
        /// ObterXmlConsultaRecibo turns one XML into another; ConsultarNFSeRpsSilTecnologia takes
        /// an RPS query XML and returns a batch result type.
        /// </summary>
        void SetarDadosAcesso(string cpfUsuario, string senhaAcesso, Certificado certificado);
        string ObterXmlConsultaRecibo(string xmlConsultaLote);
        RetornoConsultaLoteNFSe ConsultarNFSeRpsSilTecnologia(string xmlConsultaRps);
    }

    // Atualizacao
    public interface IAtualizaLoteNFSeDSFGinfes
    {
        /// <summary>
        /// Each provider interface in this group pairs a batch update with a single-note update
        /// under its own method names.
        /// </summary>
        void RealizaAtualizacaoLoteDSFGinfes(LoteNFSe lote, RetornoConsultaLoteNFSe retornoConsulta);
        void AtualizaNotaDSFGinfes(NotaFiscalServico nota, string xmlNotaAutorizada);
    }

    public interface IAtualizaLoteNFSeIssNet
    {
        /// <summary>
        /// Covers three IssNet layouts, plain, V204 and Nacional, each with a batch update and a
        /// note update.
        /// </summary>
        void RealizaAtualizacaoLoteIssNet(LoteNFSe lote, RetornoConsultaLoteNFSe retornoConsulta);
        void RealizaAtualizacaoLoteIssNetV204(LoteNFSe lote, RetornoConsultaLoteNFSe retornoConsulta);
        void RealizaAtualizacaoLoteIssNetNacional(LoteNFSe lote, RetornoConsultaLoteNFSe retornoConsulta);
        void AtualizaNotaIssNet(NotaFiscalServico nota, string xmlNotaAutorizada);
        void AtualizaNotaIssNetV204(NotaFiscalServico nota, string xmlNotaAutorizada);
        void AtualizaNotaIssNetNacional(NotaFiscalServico nota, string xmlNotaAutorizada);
    }

    public interface IAtualizaLoteNFSeWebIssUberaba
    {
        void RealizaAtualizacaoLoteWebIssUberaba(LoteNFSe lote, RetornoConsultaLoteNFSe retornoConsulta);
        /// <summary>
        /// The note update here also needs a VersaoSchemaNfse.
        /// </summary>
        void AtualizaNotaWebIssUberaba(NotaFiscalServico nota, string xmlNotaAutorizada, VersaoSchemaNfse versaoNfse);
    }

    public interface IAtualizaLoteNFSeSimpliss
    {
        void RealizaAtualizacaoLoteSimpliss(LoteNFSe lote, RetornoConsultaLoteNFSe retornoConsulta);
        void AtualizaNotaSimpliss(NotaFiscalServico nota, string xmlNotaAutorizada);
    }

    public interface IAtualizaLoteNFSeIssIntegra
    {
        void SetarTipoAmbiente(int tipoAmbiente);
    }

    public interface IAtualizaNotaRpsDSF
    {
        /// <summary>
        /// DSF note updates for the plain and V204 layouts, plus a V204 batch update.
        /// </summary>
        void AtualizaNotaRps(NotaFiscalServico nota, string xmlNotaAutorizada);
        void AtualizaNotaRpsV204(NotaFiscalServico nota, string xmlNotaAutorizada);
        void RealizaAtualizacaoLoteDSFV204(LoteNFSe lote, RetornoConsultaLoteNFSe retornoConsulta);
    }

    public interface IAtualizaLoteNFSePadrao
    {
        /// <summary>
        /// Returns a NotaFiscalServico without taking one, so it exposes a note held by the
        /// instance.
        /// </summary>
        NotaFiscalServico ObterNotaAtualizada();
    }

    public interface IAtualizaLoteNFSeGissOnline
    {
        void AtualizaNotaV204(NotaFiscalServico nota, string xmlNotaAutorizada);
    }

    public interface IAtualizaLoteNFSeSilTecnologia
    {
        void SetarEmitente(Emitente emitente);
    }
}
