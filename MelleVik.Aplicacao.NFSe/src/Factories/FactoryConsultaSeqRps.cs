/*
 * Returns the RPS-sequence query object for the emitter's NFSe system. DSFSistemas is the only
 * system that has one, built from the emitter, environment, service URL, certificate and proxy.
 */
using System;
using System.Security.Cryptography.X509Certificates;
using MelleVik.Aplicacao.NFSe.DSF;
using MelleVik.Aplicacao.NFSe.Interfaces;
using MelleVik.Modelo.Entidades;

namespace MelleVik.Aplicacao.NFSe.Factories
{
    public static class FactoryConsultaSeqRps
    {
        public static IConsultaSeqRpsNFSeXml
                     NewConsultaSeqRps(Emitente emitente,
                                        int tipoAmbiente,
                                        string urlService,
                                        X509Certificate2 certificateX590,
                                        ConfiguracaoProxy configProxy)
        {
            // Never returned as null: the DSF branch assigns it and every other path throws.
            IConsultaSeqRpsNFSeXml consulta = null;

            // A null emitente fails here with NullReferenceException.
            switch (emitente.TipoSistema)
            {
                // These known systems throw NotImplementedException with the system name in the
                // message.
                case EnumTipoSistema.GinfessPrestaNota:
                case EnumTipoSistema.GovDigital:
                case EnumTipoSistema.ABRASF:
                case EnumTipoSistema.SaoPaulo:
                case EnumTipoSistema.BethaSistemas:
                case EnumTipoSistema.eTransparencia:
                case EnumTipoSistema.Fiorilli:
                case EnumTipoSistema.SigISS:
                case EnumTipoSistema.EddyData:
                case EnumTipoSistema.SmarAPD:
                case EnumTipoSistema.DesenhoProprioPublica:
                case EnumTipoSistema.Siappa:
                case EnumTipoSistema.SilTecnologia:
                    throw new NotImplementedException("Servico " + emitente.TipoSistema.ToString() +
                                                    " não implementado ou inexistente  - FactoryConsultaSeqRps.NewConsultaSeqRps");
                case EnumTipoSistema.DSFSistemas:
                    // The certificate parameter, certificateX590, is passed straight to the DSF
                    // constructor along with the other arguments.
                    consulta = new ConsultaSeqRpsNFseXmlDSF(emitente, tipoAmbiente,
                                                            urlService, certificateX590, configProxy);
                    break;
                // Values not listed, Ginfes or Nacional for instance, throw ArgumentException
                // instead.
                default:
                    throw new ArgumentException("Não foi informado o tipo de sistema - FactoryConsultaSeqRps.NewConsultaSeqRps");
            }

            return consulta;
        }
    }
}
