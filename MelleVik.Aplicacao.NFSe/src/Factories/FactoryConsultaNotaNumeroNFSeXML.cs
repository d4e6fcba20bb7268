using System;
using System.Security.Cryptography.X509Certificates;
using MelleVik.Aplicacao.NFSe.DSF;
using MelleVik.Aplicacao.NFSe.Interfaces;
using MelleVik.Aplicacao.NFSe.Nacional;
using MelleVik.Aplicacao.NFSe.NFSeSaoPaulo;
using MelleVik.Aplicacao.NFSe.SigISS;
using MelleVik.Modelo.Entidades;

namespace MelleVik.Aplicacao.NFSe.Factories
{
    /// <summary>
    /// factory para gerar objetos da consulta de Notas por Número da Nota
    /// </summary>
    public static class FactoryConsultaNotaNumeroNFSeXML
    {
        /// <summary>
        /// metodo para gerar objetos da consulta de Notas por Número da Nota
        /// </summary>
        /// <param name="emitente">parametro que recebe o objeto emitente</param>
        /// <param name="tipoAmbiente">parametro que recebe o tipo do ambiente</param>
        /// <param name="urlWebService">parametro que recebe a URL do webservice</param>
        /// <param name="certificateX509">parametro que recebe o certificadocom os dados do certificado digital a ser utilziado</param>
        /// <param name="configProxy">Parâmetro com as configurações do server Proxy. (Obrigatório para São Paulo).
        /// Se não utlizar passar null. Quando não passado o SERVICE vai executar sem Proxy.</param>
        /// <returns>retorna o objeto IConsultaNotaPorNumeroNFSeXML com os dados informados</returns>
        public static IConsultaNotaPorNumeroNFSeXML
                     NewConsultaNotaPorNumeroNFSeXML(Emitente emitente,
                                                int tipoAmbiente,
                                                string urlWebService,
                                                X509Certificate2 certificateX509,
                                                ConfiguracaoProxy configProxy)
        {
            // Left unassigned so the compiler's definite-assignment check rejects any new case
            // that neither sets it nor throws.
            IConsultaNotaPorNumeroNFSeXML consulta;

            switch (emitente.TipoSistema)
            {
                // DSF has its own XML lookup by number here, while the non-XML factory throws
                // NotImplementedException for DSF.
                case EnumTipoSistema.DSFSistemas:
                    consulta = new ConsultaNotaPorNumeroNFSeDSF(emitente, tipoAmbiente,
                                                                urlWebService, certificateX509,
                                                                configProxy);
                    break;
                // Plain ABRASF is listed here. CDATAV2 and ABRASFV2 have no case at all and reach
                // the default branch with ArgumentException.
                case EnumTipoSistema.GovDigital:
                case EnumTipoSistema.ABRASF:
                case EnumTipoSistema.BethaSistemas:
                case EnumTipoSistema.eTransparencia:
                case EnumTipoSistema.Fiorilli:
                case EnumTipoSistema.EddyData:
                case EnumTipoSistema.SmarAPD:
                case EnumTipoSistema.SilTecnologia:
                case EnumTipoSistema.DesenhoProprioPublica:
                    throw new NotImplementedException("Serviço não implementado para o padrão " + emitente.TipoSistema.ToString() +
                        " - FactoryConsultaNotaNumeroNFSeXML.NewConsultaNotaPorNumeroNFSe ");
                case EnumTipoSistema.SaoPaulo:
                    consulta = new ConsultaNFSeRpsSaoPaulo(emitente, tipoAmbiente, urlWebService, certificateX509, configProxy);
                    break;
                // SigISS is served here by the same class as its receipt lookup. The non-XML
                // by-number factory throws NotImplementedException for it.
                case EnumTipoSistema.SigISS:
                    consulta = new ConsultaNotaSigISS(emitente, tipoAmbiente, urlWebService, certificateX509, configProxy);
                    break;
                case EnumTipoSistema.GinfessPrestaNota:
                case EnumTipoSistema.Ginfes:
                    consulta = new Ginfes.ConsultaNotaPorNumeroNFSeGinfes(emitente, tipoAmbiente, urlWebService, certificateX509, configProxy);
                    break;
                // Only Nacional maps to the access-key lookup here. Ginfess, which shares it in
                // the non-XML factory, reaches the default branch.
                case EnumTipoSistema.Nacional:
                    consulta = new ConsultarNFSeChaveAcesso(emitente, tipoAmbiente, urlWebService, certificateX509, configProxy);
                    break;
                // The message points to ConsultaNotaRpsNFSe, which FactoryConsultaNotaRpsNFSe does
                // build for Siappa.
                case EnumTipoSistema.Siappa:
                    throw new ApplicationException("Para o padrão Siappa utilize o serviço ConsultaNotaRpsNFSe." +
                        " - FactoryConsultaNotaNumeroNFSeXML.NewConsultaNotaPorNumeroNFSe");
                // Also reached by NotaBlu, Publica, IssIntegra, SigIssWeb, FGMais, Giap, Ginfess,
                // CDATAV2 and ABRASFV2.
                default:
                    throw new ArgumentException("Não foi informado o tipo de sistema FactoryConsultaNotaNumeroNFSeXML.NewConsultaNotaPorNumeroNFSe");
            }

            return consulta;
        }
    }
}
