/*
 * Chooses and constructs the IConsultaNotaRpsNFSe implementation that looks up an invoice by its
 * RPS for the emitter's NFSe system. Each constructor receives the emitter, environment type,
 * web-service URL, X509 certificate and proxy settings unchanged. Only emitente.TipoSistema drives
 * the choice. Some systems reuse another system's class, such as GovDigital with DSF and
 * SilTecnologia with Nacional, while DesenhoProprioPublica and eTransparencia throw
 * NotImplementedException and any unlisted value throws ArgumentException. A new object is built
 * on each call.
 */
using System;
using System.Security.Cryptography.X509Certificates;
using MelleVik.Modelo.Entidades;
using MelleVik.Aplicacao.NFSe.Interfaces;
using MelleVik.Aplicacao.NFSe.Nacional;
using MelleVik.Aplicacao.NFSe.Ginfes;
using MelleVik.Aplicacao.NFSe.DSF;
using MelleVik.Aplicacao.NFSe.Abrasf;
using MelleVik.Aplicacao.NFSe.Betha;
using MelleVik.Aplicacao.NFSe.NFSeSaoPaulo;
using MelleVik.Aplicacao.NFSe.Fiorilli;
using MelleVik.Aplicacao.NFSe.SigISS;
using MelleVik.Aplicacao.NFSe.SmarAPD;
using MelleVik.Aplicacao.NFSe.Siappa;
using MelleVik.Aplicacao.NFSe.EddyData;
using MelleVik.Aplicacao.NFSe.Publica;
using MelleVik.Aplicacao.NFSe.SigIssWeb;
using MelleVik.Aplicacao.NFSe.IssIntegra;
using MelleVik.Aplicacao.NFSe.FGMais;
using MelleVik.Aplicacao.NFSe.Giap;

namespace MelleVik.Aplicacao.NFSe.Factories
{
    /// <summary>
    /// factory para gerar objetos para a consulta de Nota NFSe utlizando a parametro RPS
    /// </summary>
    public static class FactoryConsultaNotaRpsNFSe
    {
        /// <summary>
        /// metodo para gerar os objetos para a consulta de Nota NFSe utlizando a parametro RPS
        /// </summary>
        /// <param name="emitente">parametro que recebe o objeto emitente</param>
        /// <param name="tipoAmbiente">parametro que recebe o tipo do ambiente</param>
        /// <param name="urlWebService">parametro que recebe a URL do webservice</param>
        /// <param name="certificado">parametro que recebe o certificadocom os dados do certificado digital a ser utilziado</param>
        /// <param name="configProxy">Parâmetro com as configurações do server Proxy. (Obrigatório para São Paulo).
        /// Se não utlizar passar null. Quando não passado o SERVICE vai executar sem Proxy.</param>
        /// <returns>retorna o objeto IConsultaNotaRpsNFSe com os dados informados</returns>
        public static IConsultaNotaRpsNFSe NewConsultaNotaRpsNFSe(Emitente emitente,
                                                                int tipoAmbiente,
                                                                string urlWebService,
                                                                X509Certificate2 certificado,
                                                                ConfiguracaoProxy configProxy)
        {
            // Never returned as null: each non-throwing branch overwrites it with a new object.
            IConsultaNotaRpsNFSe consulta = null;

            // emitente must not be null, because its TipoSistema is read before any branch is
            // chosen.
            switch (emitente.TipoSistema)
            {
                // GinfessPrestaNota falls through to the Ginfes query class.
                case EnumTipoSistema.GinfessPrestaNota:
                case EnumTipoSistema.Ginfes:
                    consulta = new ConsultaNotaRpsNFSeGinfes(emitente, tipoAmbiente,
                                                                urlWebService, certificado,
                                                                configProxy);
                    break;
                case EnumTipoSistema.SmarAPD:
                    consulta = new ConsultaNotaRpsNFSeSmarApd(emitente, tipoAmbiente,
                                                                urlWebService, certificado,
                                                                configProxy);
                    break;
                // GovDigital falls through to the DSF class, so both systems run RPS queries the
                // same way and a change to ConsultaNFSePorRpsDSF affects both.
                case EnumTipoSistema.GovDigital:
                case EnumTipoSistema.DSFSistemas:
                    consulta = new ConsultaNFSePorRpsDSF(emitente, tipoAmbiente,
                                                                urlWebService, certificado,
                                                                configProxy);
                    break;
                // These two systems throw NotImplementedException with the system name built into
                // the message, rather than returning an object.
                case EnumTipoSistema.DesenhoProprioPublica:
                case EnumTipoSistema.eTransparencia:
                    throw new NotImplementedException("Serviço não implementado para o Padrão " +
                        emitente.TipoSistema.ToString() + "- FactoryConsultaNotaRpsNFSe.NewConsultaNotaRpsNFSe ");
                // The ABRASF family shares ConsultaNotaRpsNFSeAbrasf. IssNet, which the
                // cancellation and lot-update factories group with these, is not listed here and
                // so reaches the default branch.
                case EnumTipoSistema.ABRASF:
                case EnumTipoSistema.CDATAV2:
                case EnumTipoSistema.ABRASFV2:
                case EnumTipoSistema.Abrasf202:
                case EnumTipoSistema.Abrasf203:
                case EnumTipoSistema.Abrasf204:
                case EnumTipoSistema.Abaco:
                    consulta = new ConsultaNotaRpsNFSeAbrasf(emitente, tipoAmbiente,
                                                                urlWebService, certificado,
                                                                configProxy);
                    break;
                case EnumTipoSistema.BethaSistemas:
                    consulta = new ConsultaNotaRpsNFSeBetha(emitente, tipoAmbiente,
                                                                urlWebService, certificado,
                                                                configProxy);
                    break;
                case EnumTipoSistema.Fiorilli:
                    consulta = new ConsultaNFSeRpsFiorilli(emitente, tipoAmbiente,
                                                                urlWebService, certificado,
                                                                configProxy);
                    break;
                // The São Paulo proxy, documented as required, is passed on here without a null
                // check.
                case EnumTipoSistema.SaoPaulo:
                    consulta = new ConsultaNFSeRpsSaoPaulo(emitente, tipoAmbiente,
                                                                urlWebService, certificado,
                                                                configProxy);
                    break;
                // SigISS uses ConsultaNotaSigISS, the same class the XML query-by-number factory
                // returns for SigISS.
                case EnumTipoSistema.SigISS:
                    consulta = new ConsultaNotaSigISS(emitente, tipoAmbiente,
                                                                urlWebService, certificado,
                                                                configProxy);
                    break;
                case EnumTipoSistema.EddyData:
                    consulta = new ConsultarNFSeEddyData(emitente, tipoAmbiente,
                                                                urlWebService, certificado,
                                                                configProxy);
                    break;
                // Siappa does have an RPS query, unlike the lot update and the per-period query,
                // which both reject it.
                case EnumTipoSistema.Siappa:
                    consulta = new ConsultarNFSeSiappa(emitente, tipoAmbiente, urlWebService, certificado, configProxy);
                    break;
                // SilTecnologia is served by the Nacional query class, the same one the Nacional
                // case below builds.
                case EnumTipoSistema.SilTecnologia:
                    consulta = new ConsultarNFSeNacional(emitente, tipoAmbiente, urlWebService, certificado, configProxy);
                    break;
                case EnumTipoSistema.Publica:
                    consulta = new ConsultaNotaRpsNFSePublica(emitente, tipoAmbiente, urlWebService, certificado, configProxy);
                    break;
                // NotaBlu gets the same ABRASF class as the labels above, in a separate
                // case.
                case EnumTipoSistema.NotaBlu:
                    consulta = new ConsultaNotaRpsNFSeAbrasf(emitente, tipoAmbiente, urlWebService, certificado, configProxy);
                    break;
                case EnumTipoSistema.IssIntegra:
                    // IssIntegra, SigIssWeb, FGMais and Giap each have their own class, built with
                    // the same five arguments as the other branches.
                    consulta = new ConsultaNotaRpsIssIntegra(emitente, tipoAmbiente, urlWebService, certificado, configProxy);
                    break;
                case EnumTipoSistema.SigIssWeb:
                    consulta = new ConsultaNotaRpsSigIssWeb(emitente, tipoAmbiente, urlWebService, certificado, configProxy);
                    break;
                case EnumTipoSistema.FGMais:
                    consulta = new ConsultaNFSeFGMais(emitente, tipoAmbiente, urlWebService, certificado, configProxy);
                    break;
                case EnumTipoSistema.Giap:
                    consulta = new ConsultarNotaGiap(emitente, tipoAmbiente, urlWebService, certificado, configProxy);
                    break;
                case EnumTipoSistema.Nacional:
                    consulta = new ConsultarNFSeNacional(emitente, tipoAmbiente, urlWebService, certificado, configProxy);
                    break;
                // Unlisted values, such as IssNet or Ginfess, throw ArgumentException.
                default:
                    throw new ArgumentException("Não foi informado o tipo de sistema FactoryConsultaNotaRpsNFSe.NewConsultaNotaRpsNFSe");
            }

            // Reached only after a branch has assigned a new query object.
            return consulta;
        }
    }
}
