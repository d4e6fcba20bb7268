/*
 * Queries the last RPS number and series that an issuer's NFS-e system has recorded, and returns
 * them as a ConsultaSeqRps XML string. ConsultarSeqRpsXml sets the issuer, certificate,
 * environment and ConsultaSeqRps web service through SetarDados, then checks the certificate. It
 * runs the factory-built query with the caller's XML and turns the reply into a
 * ResultConsultaSeqRps. Because the whole method sits inside an outer try, every failure,
 * including those in setup and certificate checks, reaches the caller as a ServicoException with a
 * layered message.
 */
using System;
using System.Text;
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
    public class ConsultaSeqRps
    {
        private readonly IRepositorioEmitente _repositorioEmitente;
        private readonly IRepositorioWebServiceNFSe _repositorioWebService;
        /// <summary>
        /// Overwritten by SetarDados on each call and read by the later steps, so calls on one
        /// instance must not overlap.
        /// </summary>
        private Emitente _emitente;
        private WebServiceNFSe _webService;
        private Certificado _certificado;
        private TipoAmbiente _tipoAmbiente;
        private readonly ConfiguracaoProxy _proxy;
        /// <summary>
        /// The repositories come from a new Registry. The proxy settings only reach the query
        /// factory.
        /// </summary>
        public ConsultaSeqRps(ConfiguracaoProxy configProxy)
        {
            _proxy = configProxy;
            var registry = new Registry();
            _repositorioEmitente = registry.ObterDependencia<IRepositorioEmitente>();
            _repositorioWebService = registry.ObterDependencia<IRepositorioWebServiceNFSe>();
        }

        /// <summary>
        /// Messages stack one prefix per try level. For example, an error reply "X" reaches the
        /// caller as "Não foi possível realizar consulta: Não foi possível obter os dados da
        /// consulta. X". A missing issuer gets only the outer prefix, and an ApplicationException
        /// from the private-key check is also converted into a ServicoException.
        /// </summary>
        public string ConsultarSeqRpsXml(string cnpj, string nomeCertificado, int tipoAmbiente, string xmlConsultaSeqRps)
        {
            try
            {
                SetarDados(cnpj, nomeCertificado, tipoAmbiente);
                VerificaCertificado();
                string aviso = VerificarValidadeCertificado();
                RetornoConsultaSeqRPS retorno;
                try
                {

                    // The certificate is loaded again from its record. The environment goes as its
                    // integer value, together with the URL of the web service found by SetarDados.
                    var cons = FactoryConsultaSeqRps.NewConsultaSeqRps(_emitente, (int)_tipoAmbiente, _webService.URL, new CertificadoX509().ObterCertificadoX509(_certificado), _proxy);
                    retorno = cons.ConsultarSeqRpsXml(xmlConsultaSeqRps);


                }
                catch (Exception ex)
                {
                    throw new ServicoException(string.Format("Não foi possivel realizar a consulta {0}", ex.Message));
                }
                try
                {
                    if (retorno.Erro)
                        throw new ServicoException(retorno.MensagemRetorno);

                    // Always Ok here, because an error result has already thrown above.
                    var _statusConsulta = (retorno.Erro ? StatusConsultaNFe.Erro : StatusConsultaNFe.Ok);

                    // The RPS number arrives as an int and is turned into text by the result's
                    // constructor.
                    var result = new ResultConsultaSeqRps(retorno.NroUltimoRPS, retorno.SeriePrestacao, _statusConsulta, retorno.MensagemRetorno);
                    return result.ToString();
                }
                catch (Exception ex)
                {
                    throw new ServicoException(string.Format("Não foi possível obter os dados da consulta. {0}", ex.Message));
                }

            }
            catch (Exception ex)
            {
                throw new ServicoException(string.Format("Não foi possível realizar consulta: {0}", ex.Message));
            }
        }

        /// <summary>
        /// Throws on the first missing piece: an issuer for the CNPJ, a certificate whose Nome
        /// exactly equals nomeCertificado (the first match is used), or a ConsultaSeqRps web
        /// service for the issuer's system and environment.
        /// </summary>
        private void SetarDados(string cnpj, string nomeCertificado, Int32 tipoAmbiente)
        {
            _emitente = _repositorioEmitente.ObterPorCNPJ(cnpj);
            if (_emitente == null)
                throw new ServicoException(string.Format("Nao foi encontrado nenhum emitente com o CNPJ: {0}", cnpj));
            _certificado = _emitente.ListaDeCertificados.FirstOrDefault(x => x.Nome == nomeCertificado);
            if (_certificado == null)
                throw new ServicoException(string.Format("Nao foi encontrado nenhum Certificado com o nome {0} para o emitente: {1} - {2}", nomeCertificado, _emitente.RazaoSocial, _emitente.CNPJ));
            // A number with no matching TipoAmbiente member still parses, as an unnamed value, so
            // an unknown environment is caught only by the web service lookup.
            _tipoAmbiente = (TipoAmbiente)Enum.Parse(typeof(TipoAmbiente), tipoAmbiente.ToString());
            _webService = _repositorioWebService.ObterPorTipo(_emitente.TipoSistema, _tipoAmbiente, TipoWebServiceNFSe.ConsultaSeqRps);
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
                // Placeholder {3} puts the storage location before the message ({1}) and stack
                // trace ({2}).
                throw new ServicoException(string.Format("Nao foi possivel acessar o certificadoX509 \"{0}\" em {3}\\nMy. Mensagem: {1} {2}", _certificado.Nome, ex.Message, ex.StackTrace, _certificado.TipoLocal));
            }

            ValidarCertificadoEstaConectado();
        }
        /// <summary>
        /// Reading PrivateKey makes the key be opened. Any failure becomes an ApplicationException,
        /// which the outer catch of ConsultarSeqRpsXml then wraps.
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
                // One month from today, with the day capped at 28 so the month always has it. For
                // example, 30 March gives 28 April, and 10 December gives 10 January of the next
                // year.
                DateTime dataAux = new DateTime(DateTime.Now.Month == 12 ? DateTime.Now.Year + 1 : DateTime.Now.Year, DateTime.Now.Month == 12 ? 1 : DateTime.Now.Month + 1, (DateTime.Now.Day > 28 ? 28 : DateTime.Now.Day)).Date;

                try
                {
                    // Warns when the certificate expires on or before that date. A parse failure
                    // of the expiry text (current culture) is swallowed, and the method returns an
                    // empty string.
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
                // The inner exception's message replaces the stack trace when one exists.
                var stackTrace = ex.InnerException != null ? ex.InnerException.Message : ex.StackTrace;
                throw new ServicoException(string.Format("Não foi possível verificar a validade do certificado digital. {0}{1}", ex.Message, stackTrace));
            }
        }


    }

    /// <summary>
    /// Holds the outcome of a sequence query and renders it as a ConsultaSeqRps XML element.
    /// </summary>
    public class ResultConsultaSeqRps : ResultPadrao
    {
        private readonly StatusConsultaNFe _statusConsultaSeq;
        private readonly string _mensagem;
        private readonly string _nroUltimoRps;
        private readonly string _seriePrestacao;
        public ResultConsultaSeqRps(int nroUltimoRps, string seriePrestacao, StatusConsultaNFe statusConsultaSeq, string mensagem)
        {
            _mensagem = mensagem;
            _nroUltimoRps = nroUltimoRps.ToString();
            _seriePrestacao = seriePrestacao;
            _statusConsultaSeq = statusConsultaSeq;
        }
        /// <summary>
        /// Values are written into the tags exactly as stored, and the status as its integer value.
        /// The result goes through the base class's ConvertUTF8 before it is returned.
        /// </summary>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("<ConsultaSeqRps>");
            sb.Append(string.Format("<Mensagem>{0}</Mensagem>", _mensagem));
            sb.Append(string.Format("<StatusConsulta>{0}</StatusConsulta>", (int)_statusConsultaSeq));
            sb.Append(string.Format("<NroUltimoRps>{0}</NroUltimoRps>", _nroUltimoRps));
            sb.Append(string.Format("<SeriePrestacao>{0}</SeriePrestacao>", _seriePrestacao));
            sb.Append("</ConsultaSeqRps>");
            return ConvertUTF8(sb.ToString());
        }

    }
}
