/*
 * Chooses the IConsultaLoteXML implementation for an emitter's TipoSistema and passes the same
 * five arguments to every constructor. Several systems share one class, most notably the nine
 * ABRASF-style systems. Systems without this service throw ApplicationException, and Nenhum or any
 * unlisted value throws ArgumentException.
 */
using MelleVik.Aplicacao.NFSe.Abrasf;
using MelleVik.Aplicacao.NFSe.DSF;
using MelleVik.Aplicacao.NFSe.eTransparencia;
using MelleVik.Aplicacao.NFSe.EddyData;
using MelleVik.Aplicacao.NFSe.Fiorilli;
using MelleVik.Aplicacao.NFSe.Ginfes;
using MelleVik.Aplicacao.NFSe.IssIntegra;
using MelleVik.Aplicacao.NFSe.NFSeSaoPaulo;
using MelleVik.Aplicacao.NFSe.SigISS;
using MelleVik.Aplicacao.NFSe.Interfaces;
using MelleVik.Aplicacao.NFSe.Publica;
using MelleVik.Aplicacao.NFSe.Siappa;
using MelleVik.Aplicacao.NFSe.SilTecnologia;
using MelleVik.Aplicacao.NFSe.SmarAPD;
using MelleVik.Modelo.Entidades;
using System;
using System.Security.Cryptography.X509Certificates;

namespace MelleVik.Aplicacao.NFSe.Factories
{
    public static class FactoryConsultaLoteNFSeXML
    {
        /// <summary>
        /// A null emitente fails when TipoSistema is read. Every path that reaches the return
        /// assigns the local, so the method never returns null.
        /// </summary>
        public static IConsultaLoteXML NewConsultaLoteXML(Emitente emitente, int tipoAmbiente, string urlWebService, X509Certificate2 certificado, ConfiguracaoProxy configProxy)
        {
            IConsultaLoteXML consultaLote = null;
            switch (emitente.TipoSistema)
            {
                // These four throw ApplicationException rather than the NotImplementedException
                // used in FactoryConsultaLoteNFSe, so callers that catch by exception type see the
                // two factories' refusals differently.
                case EnumTipoSistema.GovDigital:
                case EnumTipoSistema.Betha:
                case EnumTipoSistema.Siappa:
                case EnumTipoSistema.PadraoNacional:
                    throw new ApplicationException($"Serviço não disponível para Sistema {emitente.TipoSistema}" + " - FactoryConsultaLoteNFSeXML.NewConsultaLote");
                case EnumTipoSistema.DSF:
                    consultaLote = new ConsultaLoteDSF(emitente, tipoAmbiente, urlWebService, certificado, configProxy);
                    break;
                // Abaco through IssNet all map to ConsultaLoteAbrasf, so adding a system to this
                // group sends it through that class unchanged.
                case EnumTipoSistema.Abaco:
                case EnumTipoSistema.Abrasf202:
                case EnumTipoSistema.Abrasf203:
                case EnumTipoSistema.Abrasf204:
                case EnumTipoSistema.ABRASF:
                case EnumTipoSistema.ABRASFV2:
                case EnumTipoSistema.CDATAV2:
                case EnumTipoSistema.NotaBlu:
                case EnumTipoSistema.IssNet:
                    consultaLote = new ConsultaLoteAbrasf(emitente, tipoAmbiente, urlWebService, certificado, configProxy);
                    break;
                case EnumTipoSistema.Transparencia:
                    consultaLote = new ConsultaLoteTransparencia(emitente, tipoAmbiente, urlWebService, certificado, configProxy);
                    break;
                case EnumTipoSistema.Fiorilli:
                    consultaLote = new ConsultaLoteFiorilli(emitente, tipoAmbiente, urlWebService, certificado, configProxy);
                    break;
                // SigISS maps to ConsultaNotaSigISS, which must therefore implement
                // IConsultaLoteXML.
                case EnumTipoSistema.SigISS:
                    consultaLote = new ConsultaNotaSigISS(emitente, tipoAmbiente, urlWebService, certificado, configProxy);
                    break;
                case EnumTipoSistema.SmarAPD:
                    consultaLote = new ConsultaLoteSmarAPD(emitente, tipoAmbiente, urlWebService, certificado, configProxy);
                    break;
                // ConsultaLoteGinfes is also returned as IConsultaLote by FactoryConsultaLoteNFSe,
                // so that class implements both interfaces.
                case EnumTipoSistema.Ginfes:
                case EnumTipoSistema.GinfessPrestaNota:
                    consultaLote = new ConsultaLoteGinfes(emitente, tipoAmbiente, urlWebService, certificado, configProxy);
                    break;
                // Eddydata maps to ConsultarNFSeEddyData, which must therefore implement
                // IConsultaLoteXML.
                case EnumTipoSistema.Eddydata:
                    consultaLote = new ConsultarNFSeEddyData(emitente, tipoAmbiente, urlWebService, certificado, configProxy);
                    break;
                case EnumTipoSistema.SilTecnologia:
                    consultaLote = new ConsultaLoteSilTecnologia(emitente, tipoAmbiente, urlWebService, certificado, configProxy);
                    break;
                case EnumTipoSistema.IssIntegra:
                    consultaLote = new ConsultarLoteIssIntegra(emitente, tipoAmbiente, urlWebService, certificado, configProxy);
                    break;
                case EnumTipoSistema.Publica:
                    consultaLote = new ConsultaLoteNFSePublica(emitente, tipoAmbiente, urlWebService, certificado, configProxy);
                    break;
                case EnumTipoSistema.SaoPaulo:
                    consultaLote = new ConsultaLoteNFSeSaoPaulo(emitente, tipoAmbiente, urlWebService, certificado, configProxy);
                    break;
                // Any TipoSistema not named in a case above, such as a newly added enum value,
                // falls here and throws ArgumentException with the same message as Nenhum.
                case EnumTipoSistema.Nenhum:
                default:
                    throw new ArgumentException("Não foi informado o tipo de sistema FactoryConsultaLoteNFSeXML.NewConsultaLote");
            }
            return consultaLote;
        }
    }
}
