using System;
using System.Security.Cryptography.X509Certificates;
using MelleVik.Aplicacao.NFSe.Abrasf;
using MelleVik.Aplicacao.NFSe.eTransparencia;
using MelleVik.Aplicacao.NFSe.Interfaces;
using MelleVik.Aplicacao.NFSe.Nacional;
using MelleVik.Aplicacao.NFSe.NFSeSaoPaulo;
using MelleVik.Modelo.Entidades;

namespace MelleVik.Aplicacao.NFSe.Factories
{
    /// <summary>
    /// factory para criar objetos ipara a consulta de Nota NFSe pelo parametro Número da  La
    /// </summary>
    public static class FactoryConsultaNotaNumeroNFSe
    {
        /// <summary>
        /// metodo para criar objetos ipara a consulta de Nota NFSe pelo parametro Número da  La
        /// </summary>
        /// <param name="emitente">parametro que recebe o objeto emitente</param>
        /// <param name="tipoAmbiente">parametro que recebe o tipo do ambiente</param>
        /// <param name="urlWebService">parametro que recebe a URL do webservice</param>
        /// <param name="certificateX509">parametro que recebe o certificadocom os dados do certificado digital a ser utilziado</param>
        /// <param name="configProxy">Parâmetro com as configurações do server Proxy. (Obrigatório para São Paulo).
        /// Se não utlizar passar null. Quando não passado o SERVICE vai executar sem Proxy.</param>
        /// <returns>retorna o objeto IConsultaNotaPorNumeroNFSe com os dados informados</returns>
        public static IConsultaNotaPorNumeroNFSe
                     NewConsultaNotaPorNumeroNFSe(Emitente emitente,
                                                int tipoAmbiente,
                                                string urlWebService,
                                                X509Certificate2 certificateX509,
                                                ConfiguracaoProxy configProxy)
        {
            // Left unassigned on purpose. The compiler's definite-assignment check forces every
            // non-throwing branch to set it, so a new case that forgets the assignment does not
            // build.
            IConsultaNotaPorNumeroNFSe consulta;

            switch (emitente.TipoSistema)
            {
                case EnumTipoSistema.GinfessPrestaNota:
                case EnumTipoSistema.Ginfes:
                    // Qualified with Ginfes because that namespace is not imported in this file.
                    // The same class is returned by FactoryConsultaNotaNumeroNFSeXML.
                    consulta = new Ginfes.ConsultaNotaPorNumeroNFSeGinfes(emitente, tipoAmbiente,
                                                                urlWebService, certificateX509,
                                                                configProxy);
                    break;
                case EnumTipoSistema.SaoPaulo:
                    consulta = new ConsultaNFSeRpsSaoPaulo(emitente, tipoAmbiente,
                                                                urlWebService, certificateX509,
                                                                configProxy);
                    break;
                // These eleven types fail with NotImplementedException. Plain ABRASF is among
                // them, unlike its V2 variants below.
                case EnumTipoSistema.GovDigital:
                case EnumTipoSistema.DSFSistemas:
                case EnumTipoSistema.ABRASF:
                case EnumTipoSistema.BethaSistemas:
                case EnumTipoSistema.eTransparencia:
                case EnumTipoSistema.Fiorilli:
                case EnumTipoSistema.SigISS:
                case EnumTipoSistema.EddyData:
                case EnumTipoSistema.SmarAPD:
                case EnumTipoSistema.SilTecnologia:
                case EnumTipoSistema.DesenhoProprioPublica:
                    throw new NotImplementedException("Serviço " + emitente.TipoSistema.ToString() +
                        " não implementado - FactoryConsultaNotaNumeroNFSe.NewConsultaNotaPorNumeroNFSe ");
                // Siappa raises ApplicationException, a third exception type in this method
                // besides NotImplementedException and ArgumentException.
                case EnumTipoSistema.Siappa:
                    throw new ApplicationException("Sistema Siappa não possui Consulta por Número de Nota");
                case EnumTipoSistema.CDATAV2:
                case EnumTipoSistema.ABRASFV2:
                case EnumTipoSistema.Abrasf202:
                case EnumTipoSistema.Abrasf203:
                case EnumTipoSistema.Abrasf204:
                case EnumTipoSistema.Abaco:
                    consulta = new ConsultaNotaPorNumeroAbrasf(emitente, tipoAmbiente, urlWebService, certificateX509, configProxy);
                    break;
                // Ginfess, a separate value from GinfessPrestaNota, shares the access-key lookup
                // with Nacional. No other factory shown has a case for Ginfess.
                case EnumTipoSistema.Ginfess:
                case EnumTipoSistema.Nacional:
                    consulta = new ConsultarNFSeChaveAcesso(emitente, tipoAmbiente, urlWebService, certificateX509, configProxy);
                    break;
                // Publica, NotaBlu, IssIntegra, SigIssWeb, FGMais and Giap have no case and end
                // here with ArgumentException.
                default:
                    throw new ArgumentException("Tipo de Sistema da NFSe não informado no Emitente " +
                        " - FactoryConsultaNotaNumeroNFSe.NewConsultaNotaPorNumeroNFSe");
            }

            return consulta;
        }
    }
}
