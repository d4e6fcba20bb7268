/*
 * Runs an NFS-e query for the notes in a period for an issuer found by CNPJ, and returns the
 * outcome as an XML fragment. ConsultarNotaPorPeriodo first calls SetarDados, which loads the
 * issuer, picks its certificate by name and finds the ConsultaNota web service for the issuer's
 * system and environment. The certificate checks and the query then read those fields. The
 * caller's XML goes unchanged to a factory-built query object, an error reply becomes a
 * ServicoException, and a good reply is serialized through ResultConsultaNotaPorPeriodo.
 */
using System;
using MelleVik.Aplicacao.Sefaz;
using System.Xml.Serialization;
using MelleVik.Aplicacao.NFSe.Interfaces;
using MelleVik.Modelo.Repositorios;
using MelleVik.Aplicacao.NFSe.Factories;
using MelleVik.Modelo.Entidades;
using MelleVik.Modelo.Entidades.NFSe;
using System.Linq;
using System.Security.Cryptography.X509Certificates;

namespace MelleVik.Aplicacao.ServicoWCF.NFSe
{
    public class ConsultaNotaPorPeriodo
    {
        private readonly IRepositorioEmitente _repositorioEmitente;
        private readonly IRepositorioWebServiceNFSe _repositorioWebService;
        private readonly IRepositorioLoteNFSe _repositorioLote;
        /// <summary>
        /// Filled by SetarDados on every call and read by the later steps, so calls that overlap on
        /// one instance would mix each other's issuer, certificate and service.
        /// </summary>
        private Emitente _emitente;
        private WebServiceNFSe _webService;
        private Certificado _certificado;
        private TipoAmbiente _tipoAmbiente;
        private readonly ConfiguracaoProxy _proxy;
        /// <summary>
        /// The repositories come from a new Registry. The proxy settings are only handed on to the
        /// query factory.
        /// </summary>
        public ConsultaNotaPorPeriodo(ConfiguracaoProxy configProxy)
        {
            _proxy = configProxy;
            var registry = new Registry();
            _repositorioEmitente = registry.ObterDependencia<IRepositorioEmitente>();
            _repositorioWebService = registry.ObterDependencia<IRepositorioWebServiceNFSe>();
            _repositorioLote = registry.ObterDependencia<IRepositorioLoteNFSe>();
        }

        /// <summary>
        /// Steps must run in this order, because each one reads fields set by SetarDados. Failures
        /// in SetarDados and the certificate checks reach the caller as thrown, while failures in
        /// building or running the query get the "Não foi possivel realizar a consulta" prefix.
        /// </summary>
        public string ConsultarNotaPorPeriodo(string cnpj, string nomeCertificado, int tipoAmbiente, string xmlConsultaNota)
        {
            SetarDados(cnpj, nomeCertificado, tipoAmbiente);
            VerificaCertificado();
            string aviso = VerificarValidadeCertificado();
            RetornoConsultaNotasPorPeriodo retorno;
            try
            {
                // The certificate is loaded again from its record here. The environment is passed
                // as its integer value, together with the URL of the web service that SetarDados
                // chose.
                var cons = FactoryConsultaNotaPorPeriodo.NewConsultaNotaPorPeriodo(_emitente, (int)_tipoAmbiente, _webService.URL, new CertificadoX509().ObterCertificadoX509(_certificado), _proxy);
                retorno = cons.ConsultarNotasPorPeriodoNFSe(xmlConsultaNota);
            }
            catch (Exception ex)
            {
                throw new ServicoException(string.Format("Não foi possivel realizar a consulta {0}", ex.Message));
            }
            try
            {
                // The ServicoException thrown here is caught just below, so the caller gets the
                // service's own message with the catch's prefix in front of it.
                if (retorno.Erro)
                    throw new ServicoException(retorno.MensagemRetorno);
            }
            catch (Exception ex)
            {
                throw new ServicoException(string.Format("Não foi possível ..... {0}", ex.Message));
            }
            var result = new ResultConsultaNotaPorPeriodo(retorno.PrimeiraNota, retorno.UltimaNota, retorno.MensagemRetorno, retorno.XmlNotas);
            return result.ToString();
        }

        /// <summary>
        /// Stops at the first missing piece: no issuer for the CNPJ, no certificate whose Nome
        /// exactly equals nomeCertificado (the first match wins), or no ConsultaNota web service
        /// for the issuer's TipoSistema and the parsed environment.
        /// </summary>
        private void SetarDados(string cnpj, string nomeCertificado, Int32 tipoAmbiente)
        {
            _emitente = _repositorioEmitente.ObterPorCNPJ(cnpj);
            if (_emitente == null)
                throw new ServicoException(String.Format("Nao foi encontrado nenhum emitente com o CNPJ: {0}", cnpj));
            _certificado = _emitente.ListaDeCertificados.FirstOrDefault(x => x.Nome == nomeCertificado);
            if (_certificado == null)
                throw new ServicoException(string.Format("Nao foi encontrado nenhum Certificado com o nome {0} para o emitente: {1} - {2}", nomeCertificado, _emitente.RazaoSocial, _emitente.CNPJ));
            // Enum.Parse of the number's text also accepts a number that no TipoAmbiente member
            // defines and returns it as an unnamed value, so an unknown environment only fails
            // later, at the web service lookup.
            _tipoAmbiente = (TipoAmbiente)Enum.Parse(typeof(TipoAmbiente), tipoAmbiente.ToString());
            _webService = _repositorioWebService.ObterPorTipo(_emitente.TipoSistema, _tipoAmbiente, TipoWebServiceNFSe.ConsultaNota);
            if (_webService == null)
                throw new ServicoException(string.Format("Nao foi localizado nenhum Web Service com os dados informados"));
        }

        private void VerificaCertificado()
        {
            try
            {
                new CertificadoX509().ObterCertificadoX509(_certificado);
            }
            catch (Exception ex)
            {
                // Placeholder {3} puts the certificate's storage location before the message ({1})
                // and the stack trace ({2}).
                throw new ServicoException(string.Format("Nao foi possivel acessar o certificadoX509 \"{0}\" em {3}\\nMy. Mensagem: {1} {2}", _certificado.Nome, ex.Message, ex.StackTrace, _certificado.TipoLocal));
            }

            ValidarCertificadoEstaConectado();
        }
        /// <summary>
        /// Reading PrivateKey makes the key actually be opened. Any failure in loading the
        /// certificate or reaching its key surfaces as an ApplicationException rather than a
        /// ServicoException.
        /// </summary>
        private void ValidarCertificadoEstaConectado()
        {
            try
            {
                var cert = new CertificadoX509().ObterCertificadoX509(_certificado);

                if (_certificado != null)
                {
                    var chavePrivada = cert.PrivateKey;
                }
            }
            catch (Exception ex)
            {
                throw new ApplicationException("Ocorreram problemas ao acessar o certificado. Verifique se o mesmo está conectado/instalado corretamente." + Environment.NewLine + ex.Message);
            }

        }

        private string VerificarValidadeCertificado()
        {
            try
            {
                string validade = new CertificadoX509().ObterCertificadoX509(_certificado).GetExpirationDateString();
                // One month ahead, with the day capped at 28 so the date always exists. On 31
                // January it gives 28 February, and on 15 December it gives 15 January of the next
                // year.
                DateTime dataAux = new DateTime(DateTime.Now.Month == 12 ? DateTime.Now.Year + 1 : DateTime.Now.Year, DateTime.Now.Month == 12 ? 1 : DateTime.Now.Month + 1, (DateTime.Now.Day > 28 ? 28 : DateTime.Now.Day)).Date;

                try
                {
                    // The expiry text is parsed with the current culture. If parsing fails, the
                    // catch below swallows it and no warning is returned.
                    if (dataAux.Date >= Convert.ToDateTime(validade).Date)
                    {
                        return string.Format(" Certificado digital vence em: {0}", validade);
                    }
                }
                catch (Exception)
                {

                }

                return string.Empty;

            }
            catch (Exception ex)
            {
                // When there is an inner exception, its message is reported instead of the stack
                // trace.
                var stackTrace = ex.InnerException != null ? ex.InnerException.Message : ex.StackTrace;
                throw new ServicoException(string.Format("Não foi possível verificar a validade do certificado digital. {0}{1}", ex.Message, stackTrace));
            }
        }
    }

}
