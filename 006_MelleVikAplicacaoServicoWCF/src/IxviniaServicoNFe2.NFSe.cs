using System;
using System.Threading;
using System.Web.Services;

namespace MelleVik.Aplicacao.ServicoWCF
{
    /// <summary>
    /// The NFS-e operations of the service: each one hands on to its NFS-e handler.
    /// </summary>
    public partial class IxviniaServicoNFe2
    {
        private MelleVik.Aplicacao.ServicoWCF.NFSe.EnvioLoteNFSe envioLoteNfse;
        private MelleVik.Aplicacao.ServicoWCF.NFSe.ConsultaLoteNFSe consultaLoteNfse;
        private MelleVik.Aplicacao.ServicoWCF.NFSe.CancelamentoNFSe cancelamentoNfse;
        private MelleVik.Aplicacao.ServicoWCF.NFSe.ConsultaNotaNFSe consultaNotaNfse;
        private MelleVik.Aplicacao.ServicoWCF.NFSe.ConsultaSeqRps consultaSeqRps;
        private MelleVik.Aplicacao.ServicoWCF.NFSe.ConsultaNotaPorPeriodo consultaNotaPeriodo;
        private MelleVik.Aplicacao.ServicoWCF.NFSe.ImpressaoNFSe impressaoNFSe;

        partial void IniciarNFSe()
        {
            envioLoteNfse = new NFSe.EnvioLoteNFSe(proxy);
            consultaLoteNfse = new NFSe.ConsultaLoteNFSe(proxy);
            cancelamentoNfse = new NFSe.CancelamentoNFSe(proxy);
            consultaNotaNfse = new NFSe.ConsultaNotaNFSe(proxy);
            consultaSeqRps = new NFSe.ConsultaSeqRps(proxy);
            consultaNotaPeriodo = new NFSe.ConsultaNotaPorPeriodo(proxy);
            impressaoNFSe = new NFSe.ImpressaoNFSe(proxy);
        }

        #region NFSE
        [WebMethod]
        public string NFSeGerarNota(string cnpj, string nomeCertificado, int tipoAmbiente, string xmlEnvioNota, string xmlAdicional)
        {
            return envioLoteNfse.GerarNFSe(cnpj, nomeCertificado, tipoAmbiente, xmlEnvioNota, xmlAdicional);
        }

        [WebMethod]
        public string NFSeEnvioLoteSincrono(string cnpj, string nomeCertificado, int tipoAmbiente, string notasAProcessar, string xmlAdicional)
        {
            return envioLoteNfse.EnviarLoteSincrono(cnpj, nomeCertificado, tipoAmbiente, notasAProcessar, xmlAdicional);
        }

        [WebMethod]
        public string NFSeEnvioLoteAssincrono(string cnpj, string nomeCertificado, int tipoAmbiente, string notasAProcessar, string xmlAdicional)
        {
            return envioLoteNfse.EnviarLoteAssincrono(cnpj, nomeCertificado, tipoAmbiente, notasAProcessar, xmlAdicional);
        }

        [WebMethod]
        public string NFSeConsultarLote(string cnpj, string nomeCertificado, int tipoAmbiente, string numeroRecibo, string xmlAdicional)
        {
            return consultaLoteNfse.ConsultarLote(cnpj, nomeCertificado, tipoAmbiente, numeroRecibo, xmlAdicional);
        }

        /// <summary>
        /// Has no [WebMethod], so the ASMX endpoint does not publish it.
        /// </summary>
        public string NFSeConsultarLoteXML(string cnpj, string nomeCertificado, int tipoAmbiente, string xmlConsultaLote)
        {
            return consultaLoteNfse.ConsultarLoteXML(cnpj, nomeCertificado, tipoAmbiente, xmlConsultaLote);
        }
        
        [WebMethod]
        public string NFSeCancelarNota(string cnpj, string nomeCertificado, int tipoAmbiente, string xmlCancelamento, string xmlAdicional)
        {
            return cancelamentoNfse.CancelarNFSe(cnpj, nomeCertificado, tipoAmbiente, xmlCancelamento, xmlAdicional);
        }
        
        [WebMethod]
        public string NFSeImprimirNota(string cnpj, string nomeCertificado, int tipoAmbiente, string numeroProtocolo)
        {
            return impressaoNFSe.ImprimirNFSe(cnpj, nomeCertificado, tipoAmbiente, numeroProtocolo);
        }

        /// <summary>
        /// Runs through the same shared print queue as the DANFE methods. Its error messages do not
        /// include the XML.
        /// </summary>
        [WebMethod]
        public byte[] NFSeImprimirNotaXml(string cnpj, string arquivoXml)
        {
            byte[] result = null;
            Exception taskException = null;

            var doneEvent = new ManualResetEventSlim(false);

            _queue.Enqueue(() =>
            {
                try
                {
                    result = impressaoNFSe.ImprimirNFSeXml(cnpj, arquivoXml);
                }
                catch (Exception ex)
                {
                    taskException = ex;
                }
                finally
                {
                    doneEvent?.Set();
                }

            });

            _queueSignal.Set();

            doneEvent.Wait();

            if (taskException != null)
                throw new Exception($"Erro ao gerar impressão {taskException.Message}");

            if (result == null)
                throw new Exception("HOST não conseguiu gerar a impressão");

            return result;
        }

        [WebMethod]
        public string NFSeConsultarPorRps(string cnpj, string nomeCertificado, int tipoAmbiente, int numeroRps, string serie, string xmlAdicional)
        {
            return consultaNotaNfse.ConsultarNFSeRps(cnpj, nomeCertificado, tipoAmbiente, numeroRps, serie, xmlAdicional);
        }

        [WebMethod]
        public string NFSeConsultarPorNumeroNota(string cnpj, string nomeCertificado, int tipoAmbiente, int numeroNota)
        {
            return consultaNotaNfse.ConsultarNFSeNumeroNota(cnpj, nomeCertificado, tipoAmbiente, numeroNota);
        }

        [WebMethod]
        public string NFSeConsultarPorNumeroNotaXML(string cnpj, string nomeCertificado, int tipoAmbiente, string xmlConsulta)
        {
            return consultaNotaNfse.ConsultarNFSeNumeroNotaXML(cnpj, nomeCertificado, tipoAmbiente, xmlConsulta);
        }
        
        [WebMethod]
        public string NFSeConsultarSequenciaRpsXML(string cnpj, string nomeCertificado, int tipoAmbiente, string xmlConsultaSeqRps)
        {
            return consultaSeqRps.ConsultarSeqRpsXml(cnpj, nomeCertificado, tipoAmbiente, xmlConsultaSeqRps);
        }

        [WebMethod]
        public string NFSeConsultarNotasPorPeriodoXML(string cnpj, string nomeCertificado, int tipoAmbiente, string xmlConsultaNotas)
        {
            return consultaNotaPeriodo.ConsultarNotaPorPeriodo(cnpj, nomeCertificado, tipoAmbiente, xmlConsultaNotas);
        }

        #region NFSe XML Padrão
        [WebMethod]
        public string NFSeGerarNotaXmlPadrao(string xml)
        {
            return envioLoteNfse.GerarNFSeXmlPadrao(xml);
        }

        [WebMethod]
        public string NFSeEnvioLoteSincronoXmlPadrao(string xml)
        {
            return envioLoteNfse.EnviarLoteSincronoXmlPadrao(xml);
        }

        [WebMethod]
        public string NFSeEnvioLoteAssincronoXmlPadrao(string xml)
        {
            return envioLoteNfse.EnviarLoteAssincronoXmlPadrao(xml);
        }

        [WebMethod]
        public string NFSeConsultarPorRpsXmlPadrao(string xml)
        {
            return consultaNotaNfse.ConsultarNFSeRpsXmlPadrao(xml);
        }

        [WebMethod]
        public string NFSeConsultarLoteXmlPadrao(string xml)
        {
            return consultaLoteNfse.ConsultarLoteXmlPadrao(xml);
        }

        [WebMethod]
        public string NFSeConsultarNotaPorNumeroXmlPadrao(string xml)
        {
            return consultaNotaNfse.ConsultarNotaPorNumeroXmlPadrao(xml);
        }

        [WebMethod]
        public string NFSeCancelarXmlPadrao(string xml)
        {
            return cancelamentoNfse.CancelarNFSeXmlPadrao(xml);
        }

        [WebMethod]
        public string NFSeConsultarAtividadesEmitente(string xml)
        {
            return envioLoteNfse.ConsultarAtividadesEmitente(xml);
        }

        [WebMethod]
        public string NFSeConverterXmlPadrao(string xml)
        {
            return envioLoteNfse.ConverterXmlPadrao(xml);
        }

        [WebMethod]
        public string NFSeConsultarSituacaoLoteXmlPadrao(string xml)
        {
            return consultaLoteNfse.ConsultarSituacaoLoteXmlPadrao(xml);
        }
        
        [WebMethod]
        public string NFSeSolicitarLinkImpressao(string xml)
        {
            return envioLoteNfse.SolicitarLinkImpressao(xml);
        }
        #endregion

        /// <summary>
        /// Runs directly on the request thread, outside the shared print queue.
        /// </summary>
        [WebMethod]
        public byte[] NFSeVisualizarPreNota(string cnpj, string xmlUnificado)
        {
            return impressaoNFSe.VisualizarPreNota(cnpj, xmlUnificado);
        }
        #endregion

        #region Metodos de Usos Restritos
        /// <summary>
        /// Has no [WebMethod], so the ASMX endpoint does not publish it.
        /// </summary>
        public string AssinarXmlNfse(string cnpj, string uriAssinar, string tagAdicionar, string _xmlAssinar)
        {
            return envioLoteNfse.AssinarXmlNfse(cnpj, uriAssinar, tagAdicionar, _xmlAssinar);
        }
        #endregion Métodos de Usos Restritos
    }
}
