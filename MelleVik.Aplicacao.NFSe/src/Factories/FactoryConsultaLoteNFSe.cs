/*
 * Chooses the IConsultaLote implementation for an emitter's TipoSistema. Only Ginfes and
 * GinfessPrestaNota produce an object, a ConsultaLoteGinfes built from the same five arguments.
 * The other listed systems throw NotImplementedException, Siappa with its own message, and Nenhum
 * or any unlisted value throws ArgumentException.
 */
using MelleVik.Aplicacao.NFSe.Betha;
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
    public static class FactoryConsultaLoteNFSe
    {
        /// <summary>
        /// A null emitente throws NullReferenceException when TipoSistema is read. The local starts
        /// null, but the only path that reaches the return assigns it, so the method never returns
        /// null.
        /// </summary>
        public static IConsultaLote NewConsultaLote(Emitente emitente, int tipoAmbiente, string urlWebService, X509Certificate2 certificado, ConfiguracaoProxy configProxy)
        {
            IConsultaLote consultaLote = null;
            switch (emitente.TipoSistema)
            {
                case EnumTipoSistema.Ginfes:
                case EnumTipoSistema.GinfessPrestaNota:
                    consultaLote = new ConsultaLoteGinfes(emitente, tipoAmbiente, urlWebService, certificado, configProxy);
                    break;
                case EnumTipoSistema.GovDigital:
                case EnumTipoSistema.DSF:
                case EnumTipoSistema.Abrasf202:
                case EnumTipoSistema.Betha:
                case EnumTipoSistema.Transparencia:
                case EnumTipoSistema.Fiorilli:
                case EnumTipoSistema.SaoPaulo:
                case EnumTipoSistema.SigISS:
                case EnumTipoSistema.Eddydata:
                case EnumTipoSistema.SmarAPD:
                case EnumTipoSistema.SilTecnologia:
                case EnumTipoSistema.PadraoNacional:
                    // These systems are served by FactoryConsultaLoteNFSeXML, but here they throw
                    // NotImplementedException naming the system.
                    throw new NotImplementedException($"Serviço não implementado para o Sistema {emitente.TipoSistema} - FactoryConsultaLoteNFSe.NewConsultaLote ");
                case EnumTipoSistema.Siappa:
                    throw new NotImplementedException("Padrão SIAPPA não posssui Consulta de Lote - FactoryCinsultaLoteNFSe.NewConsultaLote");
                case EnumTipoSistema.Nenhum:
                // Any enum value not named above, including one added later, lands here with the
                // same "not informed" message as Nenhum.
                default:
                    throw new ArgumentException("Não foi informado o tipo de sistema FactoryConsultaLoteNFSe.NewConsultaLote");
            }
            return consultaLote;
        }
    }
}
