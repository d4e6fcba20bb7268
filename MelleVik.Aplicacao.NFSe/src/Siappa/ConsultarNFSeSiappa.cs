/*
 * Fills the RPS query role for Siappa. The constructor only keeps the issuer, environment, URL,
 * certificate and proxy settings. Both query methods throw NotImplementedException whatever
 * arguments they get, whether a number and series or raw XML. Any caller asking Siappa for a note
 * by RPS must therefore expect that exception instead of a RetornoConsultaNFSe.
 */
using MelleVik.Aplicacao.NFSe.Interfaces;
using MelleVik.Modelo.Entidades;
using System;
using System.Security.Cryptography.X509Certificates;

namespace MelleVik.Aplicacao.NFSe.Siappa
{
    /// <summary>
    /// The Siappa service only generates and cancels notes; it offers no query by RPS.
    /// </summary>
    public class ConsultarNFSeSiappa : IConsultaNotaRpsNFSe
    {
        private readonly Emitente _emitente;
        private readonly int _tipoAmbiente;
        private readonly string _urlWebService;
        private readonly X509Certificate2 _certificado;
        private readonly ConfiguracaoProxy _configProxy;

        public ConsultarNFSeSiappa(Emitente emitente, int tipoAmbiente, string urlWebService, X509Certificate2 certificado, ConfiguracaoProxy configProxy)
        {
            _emitente = emitente;
            _tipoAmbiente = tipoAmbiente;
            _urlWebService = urlWebService;
            _certificado = certificado;
            _configProxy = configProxy;
        }

        public RetornoConsultaNFSe ConsultarNFseRps(int numeroRps, string serie)
        {
            throw new NotImplementedException("Consulta NFSe por RPS não implementado para padrão Siappa");
        }

        public RetornoConsultaNFSe ConsultarNFseRpsXml(string xmlConsulta)
        {
            throw new NotImplementedException("Consulta NFSe por RPS não implementado para padrão Siappa");
        }
    }
}
