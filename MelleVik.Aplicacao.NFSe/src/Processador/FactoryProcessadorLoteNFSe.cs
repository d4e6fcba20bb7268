/*
 * Picks which lot processor class to create from the issuer's municipal system and returns a new
 * instance behind IProcessadorLoteNFSe. Systems that share a layout fall into one case and get the
 * same class. Every processor except the national one receives the processing type unchanged.
 * Nothing is cached, so each call yields a fresh object that shares no state with other callers.
 */
using System;
using MelleVik.Aplicacao.NFSe.Processador.Abrasf;
using MelleVik.Aplicacao.NFSe.Processador.Betha;
using MelleVik.Aplicacao.NFSe.Processador.DSF;
using MelleVik.Aplicacao.NFSe.Processador.EddyData;
using MelleVik.Aplicacao.NFSe.Processador.FGMais;
using MelleVik.Aplicacao.NFSe.Processador.Fiorilli;
using MelleVik.Aplicacao.NFSe.Processador.Giap;
using MelleVik.Aplicacao.NFSe.Processador.Ginfes;
using MelleVik.Aplicacao.NFSe.Processador.GovDigital;
using MelleVik.Aplicacao.NFSe.Processador.IssIntegra;
using MelleVik.Aplicacao.NFSe.Processador.Nacional;
using MelleVik.Aplicacao.NFSe.Processador.NFSeSaoPaulo;
using MelleVik.Aplicacao.NFSe.Processador.Publica;
using MelleVik.Aplicacao.NFSe.Processador.Siappa;
using MelleVik.Aplicacao.NFSe.Processador.SilTecnologia;
using MelleVik.Aplicacao.NFSe.Processador.SmarAPD;
using MelleVik.Aplicacao.NFSe.Processador.Transparencia;
using MelleVik.Modelo.Entidades;

namespace MelleVik.Aplicacao.NFSe.Processador
{
    /// <summary>
    /// Maps each municipal system to the processor that turns the host's unified XML into the
    /// city's layout and builds the lot. It either returns a processor or throws.
    /// </summary>
    public static class FactoryProcessadorLoteNFSe
    {
        /// <summary>
        /// Example: GinfessPrestaNota falls through to the Ginfes case and yields
        /// ProcessadorLoteNFSeGinfes with tipoProcessamento as given. Nacional yields
        /// ProcessadorLoteNFSeNacional, and the tipoProcessamento argument has no effect on it.
        /// </summary>
        public static IProcessadorLoteNFSe NewProcessadorLoteNFSe(EnumTipoSistema tipoSistema, TipoProcessamento tipoProcessamento)
        {
            // Declared without a value, so the compiler's definite-assignment check forces every
            // case to assign it or throw. A new case that forgets to set it fails to build instead
            // of returning null.
            IProcessadorLoteNFSe processador;
            switch (tipoSistema)
            {
                // Both Ginfes variants share one processor class, and which of the two was chosen
                // is not passed on; only tipoProcessamento is.
                case EnumTipoSistema.Ginfes:
                case EnumTipoSistema.GinfessPrestaNota:
                    processador = new ProcessadorLoteNFSeGinfes(tipoProcessamento);
                    break;
                case EnumTipoSistema.GovDigital:
                    processador = new ProcessadorLoteNFSeGovDigital(tipoProcessamento);
                    break;
                case EnumTipoSistema.DSF:
                    processador = new ProcessadorLoteNFSeDSF(tipoProcessamento);
                    break;
                // The ABRASF standards share one processor; it picks the layout by the issuer's
                // system and schema version.
                case EnumTipoSistema.Abrasf202:
                case EnumTipoSistema.Abrasf203:
                case EnumTipoSistema.Abrasf204:
                case EnumTipoSistema.Abaco:
                case EnumTipoSistema.ABRASF:
                case EnumTipoSistema.ABRASFV2:
                case EnumTipoSistema.CDATAV2:
                case EnumTipoSistema.NotaBlu:
                case EnumTipoSistema.webiss_cep:
                case EnumTipoSistema.IssNet:
                case EnumTipoSistema.pjbank:
                case EnumTipoSistema.vevd_abrasf:
                    processador = new ProcessadorLoteNFSeAbrasf(tipoProcessamento);
                    break;
                case EnumTipoSistema.SmarAPD:
                    processador = new ProcessadorLoteNFSeSmarAPD(tipoProcessamento);
                    break;
                case EnumTipoSistema.Betha:
                    processador = new ProcessadorLoteNFSeBetha(tipoProcessamento);
                    break;
                case EnumTipoSistema.eTransparencia:
                    processador = new ProcessadorLoteNFSeTransparencia(tipoProcessamento);
                    break;
                case EnumTipoSistema.Fiorilli:
                    processador = new ProcessadorLoteNFSeFiorilli(tipoProcessamento);
                    break;
                case EnumTipoSistema.SaoPaulo:
                    processador = new ProcessadorLoteNFSeSaoPaulo(tipoProcessamento);
                    break;
                case EnumTipoSistema.EddyData:
                    processador = new ProcessadorLoteEddyData(tipoProcessamento);
                    break;
                case EnumTipoSistema.SilTecnologia:
                    processador = new ProcessadorLoteNFseSilTecnologia(tipoProcessamento);
                    break;
                case EnumTipoSistema.Siappa:
                    processador = new ProcessadorLoteSiappa(tipoProcessamento);
                    break;
                case EnumTipoSistema.Publica:
                    processador = new ProcessadorLoteNFSePublica(tipoProcessamento);
                    break;
                case EnumTipoSistema.IssIntegra:
                    processador = new ProcessadorLoteNFSeIssIntegra(tipoProcessamento);
                    break;
                case EnumTipoSistema.FGMais:
                    processador = new ProcessadorNFSeFGMais(tipoProcessamento);
                    break;
                case EnumTipoSistema.Giap:
                    processador = new ProcessadorNFSeGiap(tipoProcessamento);
                    break;
                // The national processor takes no processing type: it always builds one DPS.
                case EnumTipoSistema.Nacional:
                    processador = new ProcessadorLoteNFSeNacional();
                    break;
                // Any enum value without a case ends here. The caller gets an ArgumentException
                // rather than a null processor, so supporting another system needs its own case
                // above.
                default:
                    throw new ArgumentException("Não foi informado o tipo de sistema FactoryProcessadorLoteNFSe.NewProcessadorLoteNFSe");
            }
            // Reached only through a break, so processador is never null here.
            return processador;
        }
    }
}
