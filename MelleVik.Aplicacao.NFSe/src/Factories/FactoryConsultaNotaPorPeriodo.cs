/*
 * Returns the query object that lists invoices for a period for the emitter's NFSe system. Only
 * DSFSistemas has an implementation, and it is built from the emitter, environment, service URL,
 * certificate and proxy.
 */
using System;
using System.Security.Cryptography.X509Certificates;
using MelleVik.Aplicacao.NFSe.DSF;
using MelleVik.Aplicacao.NFSe.Interfaces;
using MelleVik.Modelo.Entidades;

namespace MelleVik.Aplicacao.NFSe.Factories
{
    public static class FactoryConsultaNotaPorPeriodo
    {
        public static IConsultaNotasPorPeriodoNFSeXML
                     NewConsultaNotaPorPeriodo(Emitente emitente,
                                        int tipoAmbiente,
                                        string urlService,
                                        X509Certificate2 certificateX509,
                                        ConfiguracaoProxy configProxy)
        {
            // The null start never escapes: the one assigning branch replaces it and every other
            // path throws.
            IConsultaNotasPorPeriodoNFSeXML consulta = null;

            // A null emitente throws NullReferenceException here.
            switch (emitente.TipoSistema)
            {
                // These known systems are rejected with NotImplementedException naming the system,
                // for example "Servico não implementado ou inexistente para o padrão SaoPaulo -
                // FactoryConsultaNotaPorPeriodo.NewConsultaNotasPorPeriodo".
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
                    throw new NotImplementedException("Servico não implementado ou inexistente para o padrão " + emitente.TipoSistema.ToString() +
                                                    " - FactoryConsultaNotaPorPeriodo.NewConsultaNotasPorPeriodo");
                case EnumTipoSistema.DSFSistemas:
                    consulta = new ConsultaNotaPorPeriodoXmlDSF(emitente, tipoAmbiente,
                                                            urlService, certificateX509, configProxy);
                    break;
                // Values not listed, such as Ginfes, NotaBlu or Nacional, get ArgumentException
                // rather than NotImplementedException, so a caller that catches only one of the
                // two types will miss the other.
                default:
                    throw new ArgumentException("Não foi informado o tipo de sistema - FactoryConsultaNotasPorPeriodo.NewConsultaNotasPorPeriodo");
            }

            return consulta;
        }
    }
}
