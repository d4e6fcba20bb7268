/*
 * Produces NFS-e print output for an issuer. ImprimirNFSe asks the issuer's own system for a
 * stored note's print file, handling only GINFES, and wraps it in an ImpressaoNFe XML string.
 * ImprimirNFSeXml, ImprimirRPS and VisualizarPreNota instead render caller-supplied XML locally
 * into bytes through ProcessadorRelatorioNFSe. The local paths load the issuer by CNPJ and adjust
 * its ConfigDanfse; for a personalized layout that means writing the stored layout to a file under
 * Temp and putting the file's path into NomeLayoutNFSe. Instance fields carry issuer, certificate,
 * web service and note between the private steps.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using System.Security.Cryptography.X509Certificates;
using MelleVik.Aplicacao.NFSe.Interfaces;
using MelleVik.Danfe.Utils;
using MelleVik.Modelo.Entidades;
using MelleVik.Modelo.Entidades.NFSe;
using MelleVik.Modelo.Repositorios;

namespace MelleVik.Aplicacao.ServicoWCF.NFSe
{
    public class ImpressaoNFSe
    {
        private readonly IRepositorioEmitente _repositorioEmitente;
        private readonly IRepositorioWebServiceNFSe _repositorioWebService;
        private readonly IRepositorioLoteNFSe _repositorioLote;
        /// <summary>
        /// Overwritten by each public call before use. Only ImprimirNFSe sets the certificate, web
        /// service, environment and note; the local rendering methods set just the issuer.
        /// </summary>
        private Emitente _emitente;
        private WebServiceNFSe _webService;
        private Certificado _certificado;
        private NotaFiscalServico _notaFiscal;
        private TipoAmbiente _tipoAmbiente;
        private readonly ConfiguracaoProxy _proxy;
        /// <summary>
        /// Created anew by each Processar method and disposed there only after a non-empty stream
        /// has been read.
        /// </summary>
        private ProcessadorRelatorioNFSe processadorNFSe;
        public ImpressaoNFSe(ConfiguracaoProxy configProxy)
        {
            _proxy = configProxy;
            var registry = new Registry();
            _repositorioEmitente = registry.ObterDependencia<IRepositorioEmitente>();
            _repositorioLote = registry.ObterDependencia<IRepositorioLoteNFSe>();
            _repositorioWebService = registry.ObterDependencia<IRepositorioWebServiceNFSe>();
        }

        /// <summary>
        /// Errors are returned, not thrown: any exception ends up as the ToString of a
        /// ResultCancelamentoNFSe with status Erro, carrying the note number when SetarNotaFiscal
        /// got far enough to load the note, and 0 otherwise.
        /// </summary>
        public string ImprimirNFSe(string cnpj, string nomeCertificado, int tipoAmbiente, string numeroProtocolo)
        {
            try
            {
                SetarDados(cnpj, nomeCertificado, tipoAmbiente);
                VerificaCertificado();
                string aviso = VerificarValidadeCertificado();
                RetornoImpressaoNFSe retorno;

                try
                {
                    // The setup steps must come first, because this call reads the issuer and the
                    // web service chosen by SetarDados.
                    retorno = SetarNotaFiscal(numeroProtocolo);
                }
                catch (Exception ex)
                {
                    throw new ServicoException("Não foi possivel realizar a impressao " + ex.Message);
                }

                var sb = new System.Text.StringBuilder();
                sb.Append("<ImpressaoNFe>");
                sb.Append("<Mensagem>" + retorno.MensagemRetorno + "</Mensagem>");

                // The bool goes in as True or False. The Base64 file is added only on success, so
                // the Arquivo element is absent otherwise.
                sb.Append(string.Format("<Sucesso>{0}</Sucesso>", retorno.Sucesso));
                if (retorno.Sucesso)
                {
                    sb.Append("<Arquivo>" + Convert.ToBase64String(retorno.Arquivo) + "</Arquivo>");
                }
                sb.Append("</ImpressaoNFe>");
                return sb.ToString();
            }
            catch (Exception ex)
            {
                var result = new ResultCancelamentoNFSe(StatusConsultaNFe.Erro, ex.Message, _notaFiscal?.NumeroNota ?? 0, false, string.Empty);
                return result.ToString();
            }

        }
        /// <summary>
        /// Returns null for empty XML. The logo in the document is read only when its
        /// identification, provider-data and logo elements all exist in the namespace used below,
        /// and it is applied only when the issuer has no logo of its own. A value that is not valid
        /// Base64 is ignored.
        /// </summary>
        public byte[] ImprimirNFSeXml(string _cnpj, string _arquivoXml)
        {
            try
            {
                if (string.IsNullOrEmpty(_arquivoXml)) return null;

                string logo = string.Empty;
                // Parsing happens before the issuer lookup, so malformed XML fails here even for a
                // valid CNPJ.
                var _xDoc = XDocument.Parse(_arquivoXml);
                var rootElement = _xDoc.Root;
                XElement identElement = rootElement.Element(XName.Get("Ixvinia_Identificacao", "http://www.ixvinia.com.br/HostNFe"));
                if (identElement != null)
                {
                    XElement dadosPrestadorElement = identElement.Element(XName.Get("Ixvinia_DadosPrestador", "http://www.ixvinia.com.br/HostNFe"));
                    if (dadosPrestadorElement != null)
                    {
                        XElement logoElement = dadosPrestadorElement.Element(XName.Get("Ixvinia_Logotipo", "http://www.ixvinia.com.br/HostNFe"));
                        logo = logoElement?.Value;
                    }
                }

                _emitente = _repositorioEmitente.ObterPorCNPJ(_cnpj);
                if (_emitente == null)
                    throw new ServicoException("Não foi encontrado nenhum emitente com o CNPJ: " + _cnpj);
                if (_emitente.ConfigDanfse == null)
                    throw new ServicoException("Emitente " + _emitente.RazaoSocial + " não posssui configuração da NFSe para impressão!");

                // Replaces the layout name on the loaded issuer with the written file's path, or
                // with an empty string when the layout is not personalized. The processor created
                // later receives this issuer.
                _emitente.ConfigDanfse.NomeLayoutNFSe = SetarDadosConfigDanfse(_emitente.ConfigDanfse);

                if (!string.IsNullOrEmpty(logo) && _emitente.Logotipo == null)
                {
                    try { _emitente.Logotipo = Convert.FromBase64String(logo); } catch { }
                }

                return ProcessarImpressaoNFSe(_arquivoXml);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        /// <summary>
        /// Only issuers on EnumTipoSistema.NT_INF_004 can print an RPS. Their ConfigDanfse is
        /// replaced by an empty configuration, so no personalized layout is used. Empty XML returns
        /// null.
        /// </summary>
        public byte[] ImprimirRPS(string _cnpj, string _arquivoXml)
        {
            try
            {
                if (string.IsNullOrEmpty(_arquivoXml)) return null;

                _emitente = _repositorioEmitente.ObterPorCNPJ(_cnpj);
                if (_emitente == null)
                    throw new ServicoException("Não foi encontrado nenhum emitente com o CNPJ: " + _cnpj);
                if (_emitente.TipoSistema != EnumTipoSistema.NT_INF_004)
                    throw new ServicoException("Impressão RPS não definida para o Padrão " + _emitente.TipoSistema.ToString());
                _emitente.ConfigDanfse = new ConfiguracaoDanfse() { NomeLayoutNFSe = string.Empty };
                return ProcessarImpressaoRps(_arquivoXml);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        /// <summary>
        /// Renders a preview from the combined XML and uses the same layout preparation as
        /// ImprimirNFSeXml. Empty input returns null.
        /// </summary>
        public byte[] VisualizarPreNota(string cnpj, string xmlUnificado)
        {
            try
            {
                if (string.IsNullOrEmpty(xmlUnificado)) return null;

                _emitente = _repositorioEmitente.ObterPorCNPJ(cnpj);
                if (_emitente == null)
                    throw new ServicoException("Não foi encontrado nenhum emitente com o CNPJ: " + cnpj);
                if (_emitente.ConfigDanfse == null)
                    throw new ServicoException("Emitente " + _emitente.RazaoSocial + " não possui configuração da NFSe para impressão!");
                _emitente.ConfigDanfse.NomeLayoutNFSe = SetarDadosConfigDanfse(_emitente.ConfigDanfse);

                return ProcessarVisualizacao(xmlUnificado);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }


        /// <summary>
        /// For a layout other than LayoutPersonalizado, returns an empty string. Otherwise the name
        /// is required, and the result is BaseDirectory\Temp\LayoutNFSe-{issuer Id}-{layout name};
        /// for example, Id 7 with name "Modelo" gives Temp\LayoutNFSe-7-Modelo.
        /// </summary>
        private string SetarDadosConfigDanfse(ConfiguracaoDanfse configDanfse)
        {
            if (configDanfse.TipoLayoutNFSe != TipoLayoutDanfse.LayoutPersonalizado) return string.Empty;

            if (string.IsNullOrEmpty(configDanfse.NomeLayoutNFSe))
                throw new ServicoException("Não configurado Nome do Layout Personalizado!");

            try
            {

                string fileName = string.Format("LayoutNFSe-{0}-{1}", ((EntidadeBase)_emitente).Id, configDanfse.NomeLayoutNFSe);
                string path = System.IO.Path.Combine(System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Temp"), fileName);
                // The layout bytes are written only when they are longer than 300. A shorter
                // layout still returns the path without writing anything, and a null LayoutRptNFSe
                // throws here.
                if (configDanfse.LayoutRptNFSe.Length > 300)
                {

                    // An existing file is deleted first, so the stored layout is written fresh on
                    // every call and never appended to.
                    if (System.IO.File.Exists(path))
                        System.IO.File.Delete(path);

                    if (!System.IO.File.Exists(path))
                    {
                        string diretorio = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Temp");

                        if (!System.IO.Directory.Exists(diretorio))
                            System.IO.Directory.CreateDirectory(diretorio);

                        string strArquivoTemp = Path.Combine(diretorio, path);
                        File.Delete(strArquivoTemp);
                        System.IO.FileStream arquivo = new System.IO.FileStream(path, System.IO.FileMode.Create);
                        arquivo.Write(configDanfse.LayoutRptNFSe, 0, configDanfse.LayoutRptNFSe.Length);
                        arquivo.Close();
                        arquivo.Dispose();
                    }
                }
                return path;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        /// <summary>
        /// The note is looked up through the lot repository by issuer and protocol number. The
        /// environment passed to the printer is the one stored on the web service record, and any
        /// system other than GINFES throws.
        /// </summary>
        private RetornoImpressaoNFSe SetarNotaFiscal(string numeroProtocolo)
        {
            _notaFiscal = _repositorioLote.ObterNotaEspecifica(_emitente, numeroProtocolo);
            if (_notaFiscal == null)
                throw new ServicoException("Não foi encontrado a nota fiscal com o número: " + numeroProtocolo);
            switch (_emitente.TipoSistema)
            {
                case EnumTipoSistema.GINFES:
                    {
                        var imp = new MelleVik.Aplicacao.NFSe.Ginfes.ImpressaoNFSeGinfes(_emitente, (Int32)_webService.TipoAmbiente, _webService.URL, _notaFiscal);
                        return imp.ImprimirNFse();
                    }
            }
            throw new ServicoException("Impressão ainda não implementada para este sistema");

        }

        /// <summary>
        /// Throws on the first missing piece: an issuer for the CNPJ, a certificate whose Nome
        /// exactly equals nomeCertificado, or an ImprimirNFSe web service for the issuer's system
        /// and the parsed environment. A number that no TipoAmbiente member defines still parses,
        /// as an unnamed value.
        /// </summary>
        private void SetarDados(string cnpj, string nomeCertificado, Int32 tipoAmbiente)
        {
            _emitente = _repositorioEmitente.ObterPorCNPJ(cnpj);
            if (_emitente == null)
                throw new ServicoException("Nao foi encontrado nenhum emitente com o CNPJ: " + cnpj);
            _certificado = _emitente.ListaDeCertificados.Where(x => x.Nome == nomeCertificado).FirstOrDefault();
            if (_certificado == null)
                throw new ServicoException("Nao foi encontrado nenhum Certificado com o nome " + nomeCertificado + " para o emitente: " + _emitente.RazaoSocial + " - " + _emitente.CNPJ);
            _tipoAmbiente = (TipoAmbiente)Enum.Parse(typeof(TipoAmbiente), tipoAmbiente.ToString());
            _webService = _repositorioWebService.ObterPorTipo(_emitente.TipoSistema, _tipoAmbiente, TipoWebServiceNFSe.ImprimirNFSe);
            if (_webService == null)
                throw new ServicoException("Nao foi localizado nenhum Web Service com os dados informados");
        }

        private void VerificaCertificado()
        {
            try
            {
                new CertificadoX509().ObterCertificadoX509(_certificado);
            }
            catch (Exception ex)
            {
                throw new ServicoException(string.Format("Nao foi possivel acessar o certificadoX509 \"{0}\" em {1}\\nMy. Mensagem: {2} {3}", _certificado.Nome, _certificado.TipoLocal, ex.Message, ex.StackTrace));
            }

            ValidarCertificadoEstaConectado();
        }

        /// <summary>
        /// Reading PrivateKey makes the key be opened. A failure becomes an ApplicationException,
        /// which ImprimirNFSe returns as an error result.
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
                // Today moved one month ahead, with the day capped at 28. For example, 29 January
                // gives 28 February, and 5 December gives 5 January of the next year.
                DateTime dataAux = new DateTime(DateTime.Now.Month == 12 ? DateTime.Now.Year + 1 : DateTime.Now.Year, DateTime.Now.Month == 12 ? 1 : DateTime.Now.Month + 1, (DateTime.Now.Day > 28 ? 28 : DateTime.Now.Day)).Date;

                try
                {
                    // Warns when expiry falls on or before that date. An expiry text that the
                    // current culture cannot parse is ignored, and an empty string is returned.
                    if (dataAux.Date >= Convert.ToDateTime(validade).Date)
                    {
                        return " Certificado digital vence em: " + validade;
                    }
                }
                catch (Exception)
                {

                }

                return string.Empty;

            }
            catch (Exception ex)
            {
                var stackTrace = ex.InnerException != null ? ex.InnerException.Message : ex.StackTrace;
                throw new ServicoException("Não foi possível verificar a validade do certificado digital. " + ex.Message + " - " + stackTrace);
            }
        }
        /// <summary>
        /// Returns null when the processor reports failure or produces an empty stream. Otherwise
        /// the stream is read into an array of its full length in a single Read from its current
        /// position.
        /// </summary>
        private byte[] ProcessarImpressaoNFSe(string arquivoXml)
        {
            try
            {
                processadorNFSe = new ProcessadorRelatorioNFSe(_emitente);
                if (processadorNFSe.ProcessarDanfeNFSe(arquivoXml))
                {
                    System.IO.Stream ms = processadorNFSe.GetDanfseStream();
                    if (ms.Length > 0)
                    {
                        System.IO.Stream lStream = null;
                        byte[] bytes = null;
                        lStream = ms;
                        bytes = new byte[lStream.Length];
                        lStream.Read(bytes, 0, Convert.ToInt32(lStream.Length));
                        lStream.Close();
                        lStream.Dispose();
                        processadorNFSe.Dispose();
                        return bytes;
                    }

                }
                return null;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Same flow as ProcessarImpressaoNFSe, but the processor builds a pre-note preview.
        /// </summary>
        private byte[] ProcessarVisualizacao(string arquivoXml)
        {
            try
            {
                processadorNFSe = new ProcessadorRelatorioNFSe(_emitente);
                if (processadorNFSe.VisualizarPreNota(arquivoXml))
                {
                    System.IO.Stream ms = processadorNFSe.GetDanfseStream();
                    if (ms.Length > 0)
                    {
                        System.IO.Stream lStream = null;
                        byte[] bytes = null;
                        lStream = ms;
                        bytes = new byte[lStream.Length];
                        lStream.Read(bytes, 0, Convert.ToInt32(lStream.Length));
                        lStream.Close();
                        lStream.Dispose();
                        processadorNFSe.Dispose();
                        return bytes;
                    }

                }
                return null;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Same flow, but the RPS report is produced and read from GetRpsStream.
        /// </summary>
        private byte[] ProcessarImpressaoRps(string arquivoXml)
        {
            try
            {
                processadorNFSe = new ProcessadorRelatorioNFSe(_emitente);
                if (processadorNFSe.ProcessarRPS(arquivoXml))
                {
                    System.IO.Stream ms = processadorNFSe.GetRpsStream();
                    if (ms.Length > 0)
                    {
                        System.IO.Stream lStream = null;
                        byte[] bytes = null;
                        lStream = ms;
                        bytes = new byte[lStream.Length];
                        lStream.Read(bytes, 0, Convert.ToInt32(lStream.Length));
                        lStream.Close();
                        lStream.Dispose();
                        processadorNFSe.Dispose();
                        return bytes;
                    }

                }
                return null;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
    }
}
