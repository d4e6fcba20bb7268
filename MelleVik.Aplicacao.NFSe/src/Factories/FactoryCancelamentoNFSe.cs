/*
 * Picks and constructs the ICancelamentoNFSe implementation for the emitter's NFSe system. The
 * emitter, environment type, web-service URL, X509 certificate, proxy settings and cancellation
 * XML go straight into the chosen constructor. Only emitente.TipoSistema drives the choice, and
 * none of the other arguments is checked here. The Ginfes and ABRASF families share classes,
 * SilTecnologia and Nacional each get their own, and DesenhoProprioPublica and any unlisted value
 * raise ArgumentException. Each call returns a new object, so nothing is shared between calls.
 */
using MelleVik.Aplicacao.NFSe.Abrasf;
using MelleVik.Aplicacao.NFSe.Betha;
using MelleVik.Aplicacao.NFSe.DSF;
using MelleVik.Aplicacao.NFSe.EddyData;
using MelleVik.Aplicacao.NFSe.eTransparencia;
using MelleVik.Aplicacao.NFSe.Fiorilli;
using MelleVik.Aplicacao.NFSe.Ginfes;
using MelleVik.Aplicacao.NFSe.GovDigital;
using MelleVik.Aplicacao.NFSe.Interfaces;
using MelleVik.Aplicacao.NFSe.Nacional;
using MelleVik.Aplicacao.NFSe.NFSeSaoPaulo;
using MelleVik.Aplicacao.NFSe.Publica;
using MelleVik.Aplicacao.NFSe.SigISS;
using MelleVik.Aplicacao.NFSe.Siappa;
using MelleVik.Aplicacao.NFSe.SilTecnologia;
using MelleVik.Aplicacao.NFSe.SmarAPD;
using MelleVik.Aplicacao.NFSe.SigIssWeb;
using MelleVik.Modelo.Entidades;
using System;
using MelleVik.Aplicacao.NFSe.IssIntegra;
using MelleVik.Aplicacao.NFSe.FGMais;
using MelleVik.Aplicacao.NFSe.Giap;

namespace MelleVik.Aplicacao.NFSe.Factories
{
    /// <summary>
    /// Classe para instanciar os objetos do Cancelamento de NFSe.
    /// </summary>
    public static class FactoryCancelamentoNFSe
    {
        /// <summary>
        /// Metodo para instanciar um objeto para cancelamento de NFSe.
        /// </summary>
        /// <param name="emitente">Parâmetro que recebe o objeto com dados do Emitente.</param>
        /// <param name="tipoAmbiente">Parâmetro que recebe o tipo do Ambiente.</param>
        /// <param name="urlWebService">Parâmetro que recebe a URL do WebService.</param>
        /// <param name="certificado">Parâmetro que recebe o objeto com os dados do certificado digital a ser utilizado.</param>
        /// <param name="configProxy">Parâmetro com as configurações do server Proxy. (Obrigatório para São Paulo).
        /// Se não utlizar passar null. Quando não passado o SERVICE vai executar sem Proxy.</param>
        /// <returns>retorna o Objeto ICancelarNota</returns>
        public static ICancelamentoNFSe NewCancelamentoNFSe(Emitente emitente,
                                                            int tipoAmbiente,
                                                            string urlWebService,
                                                            System.Security.Cryptography.X509Certificates.X509Certificate2 certificado,
                                                            ConfiguracaoProxy configProxy,
                                                            string xmlCancelamento)
        {
            // The null start is always replaced: every branch that does not throw assigns a newly
            // constructed object, so the method never returns null.
            ICancelamentoNFSe cancelamento = null;

            // Reading TipoSistema dereferences emitente, so a null emitter fails here with
            // NullReferenceException before any branch is chosen, not with the ArgumentException
            // of the default branch.
            switch (emitente.TipoSistema)
            {
                // GinfessPrestaNota falls through, so it shares the Ginfes cancellation class.
                case EnumTipoSistema.GinfessPrestaNota:
                case EnumTipoSistema.Ginfes:
                    cancelamento = new CancelamentoNFSeGinfes(emitente, tipoAmbiente, urlWebService, certificado, configProxy, xmlCancelamento);
                    break;
                // GovDigital has its own cancellation class here, although the lot-update factory
                // sends it to the São Paulo updater.
                case EnumTipoSistema.GovDigital:
                    cancelamento = new CancelamentoNFSeGovDigital(emitente, tipoAmbiente,
                                                                urlWebService, certificado,
                                                                configProxy, xmlCancelamento);
                    break;
                case EnumTipoSistema.DSFSistemas:
                    cancelamento = new CancelamentoNFSeDSF(emitente, tipoAmbiente,
                                                                urlWebService, certificado,
                                                                configProxy, xmlCancelamento);
                    break;
                // The ABRASF system types share one cancellation class, so a change to
                // CancelamentoNFSeAbrasf affects all of them.
                case EnumTipoSistema.ABRASF:
                case EnumTipoSistema.CDATAV2:
                case EnumTipoSistema.ABRASFV2:
                case EnumTipoSistema.NotaBlu:
                case EnumTipoSistema.Abrasf202:
                case EnumTipoSistema.Abrasf203:
                case EnumTipoSistema.Abrasf204:
                case EnumTipoSistema.Abaco:
                case EnumTipoSistema.IssNet:
                    cancelamento = new CancelamentoNFSeAbrasf(emitente, tipoAmbiente,
                                                                urlWebService, certificado,
                                                                configProxy, xmlCancelamento);
                    break;
                case EnumTipoSistema.BethaSistemas:
                    cancelamento = new CancelamentoNFSeBetha(emitente, tipoAmbiente,
                                                                urlWebService, certificado,
                                                                configProxy, xmlCancelamento);
                    break;
                case EnumTipoSistema.eTransparencia:
                    cancelamento = new CancelamentoNFSeTransparencia(emitente, tipoAmbiente,
                                                                urlWebService, certificado,
                                                                configProxy, xmlCancelamento);
                    break;
                case EnumTipoSistema.Fiorilli:
                    cancelamento = new CancelamentoNFSeFiorilli(emitente, tipoAmbiente,
                                                                urlWebService, certificado,
                                                                configProxy, xmlCancelamento);
                    break;
                // configProxy is documented as required for São Paulo, yet it is passed on exactly
                // as received; what a null proxy does is decided inside CancelamentoNFSeSaoPaulo,
                // not here.
                case EnumTipoSistema.SaoPaulo:
                    cancelamento = new CancelamentoNFSeSaoPaulo(emitente, tipoAmbiente,
                                                                urlWebService, certificado,
                                                                configProxy, xmlCancelamento);
                    break;
                case EnumTipoSistema.SigISS:
                    cancelamento = new CancelamentoNFSeSigISS(emitente, tipoAmbiente,
                                                                urlWebService, certificado,
                                                                configProxy, xmlCancelamento);
                    break;
                case EnumTipoSistema.SmarAPD:
                    cancelamento = new CancelamentoNFSeSmarAPD(emitente, tipoAmbiente,
                                                                urlWebService, certificado,
                                                                configProxy, xmlCancelamento);
                    break;
                // EddyData gets the same six arguments as the other branches, only laid out over
                // more lines.
                case EnumTipoSistema.EddyData:
                    cancelamento = new CancelamentoNFSeEddyData(emitente,
                                                                tipoAmbiente,
                                                                urlWebService, certificado,
                                                                configProxy,
                                                                xmlCancelamento);
                    break;
                // Siappa's constructor is called with five arguments, so xmlCancelamento is not
                // handed to it, and any XML a caller supplies has no effect through this branch.
                case EnumTipoSistema.Siappa:
                    cancelamento = new CancelamentoNFSeSiappa(emitente, tipoAmbiente, urlWebService, certificado, configProxy);
                    break;
                // SilTecnologia gets a dedicated class here, unlike the lot-update and RPS query
                // factories, where it shares the Nacional implementation.
                case EnumTipoSistema.SilTecnologia:
                    cancelamento = new CancelamentoNFSeSilTecnologia(emitente, tipoAmbiente, urlWebService, certificado, configProxy, xmlCancelamento);
                    break;

                // DesenhoProprioPublica is known but refused. string.Format inserts the enum name,
                // so the message reads "Cancelamento não implementado ou indisponível para Sistema
                // DesenhoProprioPublica: FactoryCancelamentNFSe.NewCancelamentoNFSe".
                case EnumTipoSistema.DesenhoProprioPublica:
                    throw new ArgumentException("Cancelamento não implementado ou indisponível " +
                                                string.Format("para Sistema {0}: FactoryCancelamentNFSe.NewCancelamentoNFSe", emitente.TipoSistema));
                // Publica has a cancellation class, although DesenhoProprioPublica, just above,
                // throws.
                case EnumTipoSistema.Publica:
                    cancelamento = new CancelamentoNFSePublica(emitente, tipoAmbiente, urlWebService, certificado, configProxy, xmlCancelamento);
                    break;
                // The class names vary by system (CancelarNotaIssIntegra, CancelaNFSeFGMais,
                // CancelarNFSeGiap), but each is assigned to an ICancelamentoNFSe and receives the
                // same six arguments.
                case EnumTipoSistema.IssIntegra:
                    cancelamento = new CancelarNotaIssIntegra(emitente, tipoAmbiente, urlWebService, certificado, configProxy, xmlCancelamento);
                    break;
                case EnumTipoSistema.SigIssWeb:
                    cancelamento = new CancelamentoNFSeSigIssWeb(emitente, tipoAmbiente, urlWebService, certificado, configProxy, xmlCancelamento);
                    break;
                case EnumTipoSistema.FGMais:
                    cancelamento = new CancelaNFSeFGMais(emitente, tipoAmbiente, urlWebService, certificado, configProxy, xmlCancelamento);
                    break;
                case EnumTipoSistema.Giap:
                    cancelamento = new CancelarNFSeGiap(emitente, tipoAmbiente, urlWebService, certificado, configProxy, xmlCancelamento);
                    break;
                // Nacional uses its own class, because SilTecnologia is routed separately above.
                case EnumTipoSistema.Nacional:
                    cancelamento = new CancelamentoNFSeNacional(emitente, tipoAmbiente, urlWebService, certificado, configProxy, xmlCancelamento);
                    break;
                // Any value not listed, Ginfess among them, ends here with ArgumentException.
                default:
                    throw new ArgumentException("Não foi informado o tipo de sistema FactoryCancelamentoNFSe.NewCancelamentoNFSe");
            }

            // Only reached once a branch has assigned a new instance.
            return cancelamento;
        }
    }
}
