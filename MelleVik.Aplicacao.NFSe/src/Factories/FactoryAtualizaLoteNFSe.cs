/*
 * Maps an EnumTipoSistema value to a new IAtualizaLoteNFSe implementation for that NFSe system.
 * The enum is the only input, and every constructor used here takes no arguments. Several system
 * types fall through to one shared class. Siappa, and any value not listed, raise
 * ArgumentException instead of returning an object. Each call creates a fresh instance and the
 * static class holds no state, so callers need no particular call order.
 */
using System;
using MelleVik.Aplicacao.NFSe.Abrasf;
using MelleVik.Aplicacao.NFSe.Betha;
using MelleVik.Aplicacao.NFSe.DSF;
using MelleVik.Aplicacao.NFSe.EddyData;
using MelleVik.Aplicacao.NFSe.eTransparencia;
using MelleVik.Aplicacao.NFSe.Fiorilli;
using MelleVik.Aplicacao.NFSe.Ginfes;
using MelleVik.Aplicacao.NFSe.Interfaces;
using MelleVik.Aplicacao.NFSe.NFSeSaoPaulo;
using MelleVik.Aplicacao.NFSe.Publica;
using MelleVik.Aplicacao.NFSe.SigISS;
using MelleVik.Aplicacao.NFSe.SmarAPD;
using MelleVik.Aplicacao.NFSe.SigIssWeb;
using MelleVik.Modelo.Entidades;
using MelleVik.Aplicacao.NFSe.IssIntegra;
using MelleVik.Aplicacao.NFSe.FGMais;
using MelleVik.Aplicacao.NFSe.Nacional;
using MelleVik.Aplicacao.NFSe.Giap;

namespace MelleVik.Aplicacao.NFSe.Factories
{
    /// <summary>
    /// classe para gerar objetos referentent a atualização de lote de NFSe
    /// </summary>
    public static class FactoryAtualizaLoteNFSe
    {
        /// <summary>
        /// método para gerar objetos referentent a atualização de lote de NFSe
        /// </summary>
        /// <param name="tipoSistema">parametro que recebe o tipo de sistema da NFSe</param>
        /// <returns>retorna o objeto IAtualizaLoteNFSe com os dados informados</returns>
        public static IAtualizaLoteNFSe NewAtualizaLoteNFSe(EnumTipoSistema tipoSistema)
        {
            // Left unassigned because every branch below either assigns it and breaks or throws,
            // so the compiler's definite-assignment check passes and the returned value is never
            // null.
            IAtualizaLoteNFSe atualiza;

            switch (tipoSistema)
            {
                // GinfessPrestaNota falls through to the Ginfes label, so both systems get the
                // same Ginfes updater.
                case EnumTipoSistema.GinfessPrestaNota:
                case EnumTipoSistema.Ginfes:
                    atualiza = new AtualizaLoteNFSeGinfes();
                    break;
                // GovDigital and DesenhoProprioPublica reuse the São Paulo updater here, while the
                // cancellation factory gives them different handling, so a system's mapping has to
                // be checked in each factory separately.
                case EnumTipoSistema.GovDigital:
                case EnumTipoSistema.SaoPaulo:
                case EnumTipoSistema.DesenhoProprioPublica:
                    atualiza = new AtualizaLoteNFSeSaoPaulo();
                    break;
                // DSFSistemas is the only label for its updater class.
                case EnumTipoSistema.DSFSistemas:
                    atualiza = new AtualizaLoteNFSeDSF();
                    break;
                // The ABRASF system types share one updater, so a change to AtualizaLoteNFSeAbrasf
                // affects all of them.
                case EnumTipoSistema.ABRASF:
                case EnumTipoSistema.NotaBlu:
                case EnumTipoSistema.CDATAV2:
                case EnumTipoSistema.ABRASFV2:
                case EnumTipoSistema.Abrasf202:
                case EnumTipoSistema.Abrasf203:
                case EnumTipoSistema.Abrasf204:
                case EnumTipoSistema.Abaco:
                case EnumTipoSistema.IssNet:
                    atualiza = new AtualizaLoteNFSeAbrasf();
                    break;
                case EnumTipoSistema.eTransparencia:
                    atualiza = new AtualizaLoteNFSeTransparencia();
                    break;
                case EnumTipoSistema.Fiorilli:
                    atualiza = new AtualizaLoteNFSeFiorilli();
                    break;
                case EnumTipoSistema.SigISS:
                    atualiza = new AtualizaLoteNFSeSigISS();
                    break;
                case EnumTipoSistema.BethaSistemas:
                    atualiza = new AtualizaLoteNFSeBetha();
                    break;
                case EnumTipoSistema.SmarAPD:
                    atualiza = new AtualizarLoteNFSeSmarAPD();
                    break;
                case EnumTipoSistema.EddyData:
                    atualiza = new AtualizaLoteNFSeEddyData();
                    break;
                case EnumTipoSistema.Siappa:
                    // Siappa is recognised but rejected: the call throws ArgumentException rather
                    // than returning null, so a caller that may hold a Siappa emitter must catch
                    // it.
                    throw new ArgumentException("Sistema Siappa não utiliza Atualização de Lote - " +
                                                " FactoryAtualizaLoteNFSe.NewAtualizaLoteNFSe");
                case EnumTipoSistema.Publica:
                    atualiza = new AtualizaLoteNFSePublica();
                    break;
                case EnumTipoSistema.IssIntegra:
                    atualiza = new AtualizaLoteNFSeIssIntegra();
                    break;
                case EnumTipoSistema.SigIssWeb:
                    atualiza = new AtualizaLoteNFSeSigIssWeb();
                    break;
                case EnumTipoSistema.Giap:
                    atualiza = new AtualizaLoteNFSeGiap();
                    break;
                case EnumTipoSistema.FGMais:
                    atualiza = new AtualizaLoteNFSeFGMais();
                    break;
                // SilTecnologia shares the Nacional updater with Nacional itself.
                case EnumTipoSistema.SilTecnologia:
                case EnumTipoSistema.Nacional:
                    atualiza = new AtualizaLoteNFSeNacional();
                    break;
                // Any enum value not listed above, Ginfess for example, lands here and throws
                // ArgumentException.
                default:
                    throw new ArgumentException("Não foi informado o tipo de sistema FactoryAtualizaLoteNFSe.NewAtualizaLoteNFSe");
            }
            // Reached only after a branch has assigned a new instance.
            return atualiza;
        }
    }
}
