using System.ServiceModel;

namespace MelleVik.Aplicacao.ServicoWCF
{
    /// <summary>
    /// The NFS-e operations of the contract (they reach 008 through the NFS-e handlers).
    /// </summary>
    public partial interface IIxviniaServicoNFe
    {
        #region Métodos de NFSe        
        //Gerar XML de envio e assinar
        [OperationContract(Name = "NFSeGerarNota")]
        string NFSeGerarNota(string cnpj, string nomeCertificado, int tipoAmbiente, string xmlEnvioNota, string xmlAdicional);
        //Envio lote síncrono
        [OperationContract(Name = "NFSeEnvioLoteSincrono")]
        string NFSeEnvioLoteSincrono(string cnpj, string nomeCertificado, int tipoAmbiente, string notasAProcessar, string xmlAdicional);
        //Envio lote assíncrono
        [OperationContract(Name = "NFSeEnvioLoteAssincrono")]
        string NFSeEnvioLoteAssincrono(string cnpj, string nomeCertificado, int tipoAmbiente, string notasAProcessar, string xmlAdicional);
        //Consultar lote por Numero do Recibo
        [OperationContract(Name = "NFSeConsultarLote")]
        string NFSeConsultarLote(string cnpj, string nomeCertificado, int tipoAmbiente, string numeroRecibo, string xmlAdicional);
        //Consultar lote por XML
        [OperationContract(Name = "NFSeConsultarLoteXML")]
        string NFSeConsultarLoteXML(string cnpj, string nomeCertificado, int tipoAmbiente, string xmlConsultaLote);
        //Cancelar nota        
        [OperationContract(Name = "NFSeCancelarNota")]
        string NFSeCancelarNota(string cnpj, string nomeCertificado, int tipoAmbiente, string xmlCancelamento, string xmlAdicional);
        //Imprime Danfe NFSe por Numero Protocolo
        [OperationContract(Name = "NFSeImprimirNota")]
        string NFSeImprimirNota(string cnpj, string nomeCertificado, int tipoAmbiente, string numeroProtocolo);
        //Imprime Danfe NFSe por XML
        [OperationContract(Name = "NFSeImprimirNotaXml")]
        byte[] NFSeImprimirNotaXml(string cnpj, string arquivoXml);
        //Consulta Notas por Rps
        [OperationContract(Name = "NFSeConsultarPorRps")]
        string NFSeConsultarPorRps(string cnpj, string nomeCertificado, int tipoAmbiente, int numeroRps, string serie, string xmlAdicional);
        //Consulta Notas por Numero
        [OperationContract(Name = "NFSeConsultarPorNumeroNota")]
        string NFSeConsultarPorNumeroNota(string cnpj, string nomeCertificado, int tipoAmbiente, int numeroNota);

        [OperationContract(Name = "NFSeConsultarPorNumeroNotaXML")]
        string NFSeConsultarPorNumeroNotaXML(string cnpj, string nomeCertificado, int tipoAmbiente, string xmlConsulta);

        [OperationContract(Name = "NFSeConsultarSequenciaRpsXML")]
        string NFSeConsultarSequenciaRpsXML(string cnpj, string nomeCertificado, int tipoAmbiente, string xmlConsultaSeqRps);

        [OperationContract(Name = "NFSeConsultarNotasPorPeriodoXML")]
        string NFSeConsultarNotasPorPeriodoXML(string cnpj, string nomeCertificado, int tipoAmbiente, string xmlConsultaNotas);

        /// <summary>
        /// The XmlPadrao operations take a single XML string with no separate cnpj, certificate or
        /// environment parameters.
        /// </summary>
        [OperationContract(Name = "NFSeGerarNotaXmlPadrao")]
        string NFSeGerarNotaXmlPadrao(string xml);
        [OperationContract(Name = "NFSeEnvioLoteSincronoXmlPadrao")]
        string NFSeEnvioLoteSincronoXmlPadrao(string xml);
        [OperationContract(Name = "NFSeEnvioLoteAssincronoXmlPadrao")]
        string NFSeEnvioLoteAssincronoXmlPadrao(string xml);
        [OperationContract(Name = "NFSeConsultarPorRpsXmlPadrao")]
        string NFSeConsultarPorRpsXmlPadrao(string xml);
        [OperationContract(Name = "NFSeConsultarLoteXmlPadrao")]
        string NFSeConsultarLoteXmlPadrao(string xml);
        [OperationContract(Name = "NFSeConsultarNotaPorNumeroXmlPadrao")]
        string NFSeConsultarNotaPorNumeroXmlPadrao(string xml);
        [OperationContract(Name = "NFSeCancelarXmlPadrao")]
        string NFSeCancelarXmlPadrao(string xml);
        [OperationContract(Name = "NFSeConsultarAtividadesEmitente")]
        string NFSeConsultarAtividadesEmitente(string xml);
        [OperationContract(Name = "NFSeConverterXmlPadrao")]
        string NFSeConverterXmlPadrao(string xml);
        [OperationContract(Name = "NFSeConsultarSituacaoLoteXmlPadrao")]
        string NFSeConsultarSituacaoLoteXmlPadrao(string xml);
        [OperationContract(Name = "NFSeSolicitarLinkImpressao")]
        string NFSeSolicitarLinkImpressao(string xml);

        [OperationContract(Name = "NFSeVisualizarPreNota")]
        byte[] NFSeVisualizarPreNota(string cnpj, string xmlUnificado);       
        #endregion

        #region Assinatura
        /// <summary>
        /// The leading underscore of _xmlAssinar is part of the parameter name on the wire, so
        /// callers must send it as written.
        /// </summary>
        [OperationContract(Name = "AssinarXmlNfse")]
        string AssinarXmlNfse(string cnpj, string uriAssinar, string tagAdicionar, string _xmlAssinar);

        #endregion
    }
}
