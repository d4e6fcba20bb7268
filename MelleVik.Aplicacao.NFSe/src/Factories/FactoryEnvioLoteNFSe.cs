/*
 * Chooses the object that sends an invoice batch for a given municipal system and hands it the
 * environment, web-service URL, client certificate and proxy settings. The query factories make
 * the same kind of choice from an Emitente, but this one receives the system type directly.
 * Several systems share one sender class. Constructor signatures differ by class: some also take
 * tipoSistema, and one takes only the URL and proxy. Systems that have no sender raise an
 * exception, so the caller gets either a sender or an exception.
 */
using MelleVik.Aplicacao.NFSe.Abrasf;
using MelleVik.Aplicacao.NFSe.Betha;
using MelleVik.Aplicacao.NFSe.DSF;
using MelleVik.Aplicacao.NFSe.eTransparencia;
using MelleVik.Aplicacao.NFSe.EddyData;
using MelleVik.Aplicacao.NFSe.Fiorilli;
using MelleVik.Aplicacao.NFSe.FGMais;
using MelleVik.Aplicacao.NFSe.Ginfes;
using MelleVik.Aplicacao.NFSe.Giap;
using MelleVik.Aplicacao.NFSe.GovDigital;
using MelleVik.Aplicacao.NFSe.Interfaces;
using MelleVik.Aplicacao.NFSe.IssIntegra;
using MelleVik.Aplicacao.NFSe.Nacional;
using MelleVik.Aplicacao.NFSe.NFSeSaoPaulo;
using MelleVik.Aplicacao.NFSe.SigISS;
using MelleVik.Aplicacao.NFSe.SigIssWeb;
using MelleVik.Aplicacao.NFSe.Publica;
using MelleVik.Aplicacao.NFSe.Siappa;
using MelleVik.Aplicacao.NFSe.SilTecnologia;
using MelleVik.Aplicacao.NFSe.SmarAPD;
using MelleVik.Modelo.Entidades;
using System;
using System.Security.Cryptography.X509Certificates;

namespace MelleVik.Aplicacao.NFSe.Factories
{
    /// <summary>
    /// Maps each municipal system to its batch sender. The method either returns a non-null sender
    /// or throws; it never returns null.
    /// </summary>
    public static class FactoryEnvioLoteNFSe
    {
        /// <summary>
        /// The factory passes tipoAmbiente, urlWebService, certificado and configProxy to the
        /// sender unchanged and checks none of them. A null certificate or a wrong URL therefore
        /// only shows up when the sender uses it.
        /// </summary>
        public static IEnvioLote NewEnvioLote(EnumTipoSistema tipoSistema, int tipoAmbiente, string urlWebService, X509Certificate2 certificado, ConfiguracaoProxy configProxy)
        {
            IEnvioLote envioLote = null;
            // The switch has no null case to guard, because tipoSistema is an enum value rather
            // than an object. An integer cast to the enum that matches no member goes to the
            // default branch.
            switch (tipoSistema)
            {
                // Both Ginfes members get the same sender. The two query factories map this same
                // pair to ConsultaLoteGinfes.
                case EnumTipoSistema.Ginfes:
                case EnumTipoSistema.GinfessPrestaNota:
                    envioLote = new EnvioLoteGinfes(tipoAmbiente, urlWebService, certificado, configProxy);
                    break;
                case EnumTipoSistema.GovDigital:
                    envioLote = new EnvioLoteGovDigital(tipoAmbiente, urlWebService, certificado, configProxy);
                    break;
                case EnumTipoSistema.DSF:
                    envioLote = new EnvioLoteDSF(tipoAmbiente, urlWebService, certificado, configProxy);
                    break;
                // The ABRASF standards share one implementation. tipoSistema is passed on so it can
                // tell them apart.
                case EnumTipoSistema.Abrasf202:
                case EnumTipoSistema.Abrasf203:
                case EnumTipoSistema.Abrasf204:
                case EnumTipoSistema.Abaco:
                case EnumTipoSistema.ABRASF:
                case EnumTipoSistema.ABRASFV2:
                case EnumTipoSistema.CDATAV2:
                case EnumTipoSistema.NotaBlu:
                case EnumTipoSistema.IssNet:
                    envioLote = new EnvioLoteAbrasf(tipoAmbiente, urlWebService, certificado, configProxy, tipoSistema);
                    break;
                // SmarAPD, Betha and Transparencia use the four-argument constructor, like Ginfes,
                // GovDigital and DSF. These senders do not receive tipoSistema.
                case EnumTipoSistema.SmarAPD:
                    envioLote = new EnvioLoteSmarAPD(tipoAmbiente, urlWebService, certificado, configProxy);
                    break;
                case EnumTipoSistema.Betha:
                    envioLote = new EnvioLoteBetha(tipoAmbiente, urlWebService, certificado, configProxy);
                    break;
                case EnumTipoSistema.Transparencia:
                    envioLote = new EnvioLoteTransparencia(tipoAmbiente, urlWebService, certificado, configProxy);
                    break;
                case EnumTipoSistema.Fiorilli:
                    // From Fiorilli on, most senders also receive tipoSistema. Changing a
                    // constructor means matching the exact argument order used here.
                    envioLote = new EnvioLoteFiorilli(tipoAmbiente, urlWebService, certificado, configProxy, tipoSistema);
                    break;
                case EnumTipoSistema.SaoPaulo:
                    envioLote = new EnvioLoteNFSeSaoPaulo(tipoAmbiente, urlWebService, certificado, configProxy, tipoSistema);
                    break;
                case EnumTipoSistema.SigISS:
                    envioLote = new EnvioLoteSigISS(tipoAmbiente, urlWebService, certificado, configProxy, tipoSistema);
                    break;
                case EnumTipoSistema.Eddydata:
                    envioLote = new EnvioLoteEddyData(tipoAmbiente, urlWebService, certificado, configProxy, tipoSistema);
                    break;
                case EnumTipoSistema.SilTecnologia:
                    envioLote = new EnvioLoteSilTecnologia(tipoAmbiente, urlWebService, certificado, configProxy, tipoSistema);
                    break;
                case EnumTipoSistema.Siappa:
                    envioLote = new EnvioLoteSiappa(tipoAmbiente, urlWebService, certificado, configProxy, tipoSistema);
                    break;
                // PadraoNacional and Nacional are separate members. Only Nacional has a sender,
                // while PadraoNacional throws NotImplementedException.
                case EnumTipoSistema.PadraoNacional:
                    // A known system without a sender raises NotImplementedException, while the
                    // default branch raises ArgumentException. Callers can therefore catch the two
                    // cases separately. The interpolated message holds the enum name, for example
                    // "PadraoNacional".
                    throw new NotImplementedException($"Emissão de NFSe padrão {tipoSistema} - . FactoryEnvioLoteNFSe.FactoryEnvioLoteNFSe");
                case EnumTipoSistema.Publica:
                    envioLote = new EnvioLotePublica(tipoAmbiente, urlWebService, certificado, configProxy, tipoSistema);
                    break;
                case EnumTipoSistema.IssIntegra:
                    envioLote = new EnvioLoteIssIntegra(tipoAmbiente, urlWebService, certificado, configProxy, tipoSistema);
                    break;
                // This sender receives neither the environment nor the certificate, only the URL
                // and proxy.
                case EnumTipoSistema.SigIssWeb:
                    envioLote = new EnvioLoteSigIssWeb(urlWebService, configProxy);
                    break;
                // For FGMais, tipoAmbiente 2 selects the homologacao service; any other value
                // selects producao.
                case EnumTipoSistema.FGMais:
                    // EnvioNFSeFGMais stores tipoSistema, but it chooses its security protocol
                    // with the FGMais constant directly.
                    envioLote = new EnvioNFSeFGMais(tipoAmbiente, urlWebService, certificado, configProxy, tipoSistema);
                    break;
                // Giap and Nacional also use the four-argument form, without tipoSistema.
                case EnumTipoSistema.Giap:
                    envioLote = new EnviarLoteGiap(tipoAmbiente, urlWebService, certificado, configProxy);
                    break;
                case EnumTipoSistema.Nacional:
                    envioLote = new EnvioLoteNacional(tipoAmbiente, urlWebService, certificado, configProxy);
                    break;
                // Any member without its own case, not only Nenhum, ends here with an
                // ArgumentException.
                case EnumTipoSistema.Nenhum:
                default:
                    throw new ArgumentException("Não foi informado o tipo de sistema FactoryEnvioLoteNFSe.FactoryEnvioLoteNFSe");
            }
            // Control reaches this line only from a case that assigned a sender, because every
            // other path has already thrown.
            return envioLote;
        }
    }
}
