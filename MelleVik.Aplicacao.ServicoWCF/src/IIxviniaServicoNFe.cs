/*
 * Defines the service's wire contracts and the status codes they share. One contract serves a GET
 * endpoint and a raw POST upload through WCF's web attributes. The larger contract exposes NFe,
 * NFSe, NFCe, GNRE and CTe operations plus XML signing, serialized with XmlSerializer in RPC
 * style. Most of its operations take a CNPJ, a certificate name and an environment code, together
 * with plain fields or a ready XML string, and return text. The byte-array results belong to
 * operations named for printing or preview. Every operation of the larger contract sets an
 * explicit Name, so renaming the C# method alone does not change what clients call.
 */
using System.IO;
using System.ServiceModel;
using System.ServiceModel.Web;

namespace MelleVik.Aplicacao.ServicoWCF
{
    /// <summary>
    /// Callback shape that hands one message string to a listener and gets nothing back.
    /// </summary>
    public delegate void Processing(string mensagem);

    /// <summary>
    /// Unlike the enums below, this one starts at zero, so Ok is 0 here but 1 in StatusConsultaNFe
    /// and its siblings; code mapping between them cannot assume equal numbers.
    /// </summary>
    public enum StatusConsulta
    {
        Ok = 0,
        Erro = 1
    }

    /// <summary>
    /// This and the four enums after it share the pair Ok = 1 and Erro = 2 but are distinct types,
    /// so converting one to another needs an explicit cast through int.
    /// </summary>
    public enum StatusConsultaNFe
    {
        Ok = 1,
        Erro = 2
    }
    public enum StatusConsultaCadastro
    {
        Ok = 1,
        Erro = 2
    }

    public enum StatusDownloadNFe
    {
        Ok = 1,
        Erro = 2
    }

    public enum StatusManifestacao
    {
        Ok = 1,
        Erro = 2
    }
    public enum StatusDistribuicaoDFe
    {
        Ok = 1,
        Erro = 2
    }
    public enum StatusDistribuicaoCTe
    {
        Ok = 1,
        Erro = 2
    }

    /// <summary>
    /// ResultEnvioLoteNFSe writes the integer value into the StatusLote element, so renumbering a
    /// member changes what clients read; Enviado, for example, is emitted as 1.
    /// </summary>
    public enum StatusEnvioLote
    {
        /// <summary>
        /// Only this member makes ResultEnvioLoteNFSe emit NumeroRecibo and fill NotasDoLote;
        /// Processado and NaoEnviado leave the receipt out and the list empty.
        /// </summary>
        Enviado = 1,
        NaoEnviado = 2,
        Processado = 3,
    }

    /// <summary>
    /// Shares the main contract's namespace but sets no Name, so its contract name defaults to the
    /// interface name.
    /// </summary>
    [ServiceContract(Namespace = "http://MelleVik.WebServices/IxviniaServicoNFe")]
    public interface IIxviniaServicoDPEC
    {
        /// <summary>
        /// WebGet maps this to an HTTP GET and only takes effect on an endpoint using the web HTTP
        /// behavior; the response body is whatever the returned stream holds.
        /// </summary>
        [OperationContract]
        [WebGet]
        Stream ExibirUpload();

        /// <summary>
        /// Bare body style hands the raw POST body to the method as a single Stream with no wrapper
        /// element, so the request content is not bound to XML.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.Bare)]
        Stream Upload(Stream input);
    }

    /// <summary>
    /// Name fixes the contract name clients see as IxviniaServicoNFe whatever the interface is
    /// called. RPC style wraps each call in an element named after the operation, and parameter
    /// names also appear on the wire.
    /// </summary>
    [ServiceContract(Namespace = "http://MelleVik.WebServices/IxviniaServicoNFe", Name = "IxviniaServicoNFe")]
    [XmlSerializerFormat(Style = OperationFormatStyle.Rpc)]
    public interface IIxviniaServicoNFe
    {
        /// <summary>
        /// As with most operations here, the outcome comes back as one string, so its structure is
        /// defined by the text rather than by the contract.
        /// </summary>
        [OperationContract(Name = "EnviarLote")]
      
        string EnviarLote(string cnpj, string nomeCertificado, int tipoAmbiente, string notasAProcessar, bool naoEnviarNotaContigencia);

      
        /// <summary>
        /// Same name as IConsultaLote.ConsultarLote, but a separate contract that identifies the
        /// issuer by CNPJ string rather than an int id. The receipt is a long here but a string in
        /// NFSeConsultarLote.
        /// </summary>
        [OperationContract(Name = "ConsultarLote")]
       
       
        string ConsultarLote(string cnpj, string nomeCertificado, int tipoAmbiente, long numeroRecibo);

      
        /// <summary>
        /// This and several other Xml-suffixed operations pair with a field-based twin and take the
        /// whole request as one XML string instead of separate arguments.
        /// </summary>
        [OperationContract(Name = "ConsultarLoteXml")]
     
       
        string ConsultarLoteXml(string cnpj, string nomeCertificado,
                                       int tipoAmbiente, string XmlConsultaLote);

        [OperationContract(Name = "ConsultarNFe")]
       
        string ConsultarNFe(string cnpj, string nomeCertificado, int tipoAmbiente, string chaveAcesso);

      
        [OperationContract(Name = "ConsultarNFeXml")]
       
      
        string ConsultarNFeXml(string cnpj, string nomeCertificado, int tipoAmbiente, string XmlConsultaNFe);

      
        [OperationContract(Name = "CancelarNFe")]
       
        string CancelarNFe(string cnpj, string nomeCertificado, int tipoAmbiente,
                                                string chaveAcesso, string numeroProtocolo, string justificativa);

   
        [OperationContract(Name = "CancelarNFeXml")]
       
       
        string CancelarNFeXml(string cnpj, string nomeCertificado,
                                                   int tipoAmbiente, string XmlCancelamento);

      
        /// <summary>
        /// The numbering range arrives as two separate ints alongside the year and series; the
        /// contract itself enforces no ordering between numeroInicial and numeroFinal.
        /// </summary>
        [OperationContract(Name = "InutilizarNFe")]
       
       
        string InutilizarNFe(string cnpj, string nomeCertificado,
                                   int tipoAmbiente, int anoInutilizacao, string serie,
                                   int numeroInicial, int numeroFinal,string motivoInutilizacao);

     
        [OperationContract(Name = "InutilizarNFeXml")]  
        string InutilizarNFeXml(string cnpj, string nomeCertificado,
                                      int tipoAmbiente,string XmlInutilizacao);

      
        /// <summary>
        /// cnpjContribuinte, cpfContribuinte and inscricaoEstadual are all optional-shaped
        /// reference strings; the contract does not state which combination is required.
        /// </summary>
        [OperationContract(Name = "ConsultarCadastro")]
       
        string ConsultarCadastro(string cnpjEmitente, string nomeCertificado,
                               int tipoDeAmbiente, string siglaEstado,
                               string inscricaoEstadual,
                               string cnpjContribuinte, string cpfContribuinte);

     
        [OperationContract(Name = "ConsultarCadastroXml")]
      
        string ConsultarCadastroXml(string cnpjEmitente, string nomeCertificado,
                                          int tipoDeAmbiente, string xmlConsultaCadastro);

      
        [OperationContract(Name = "ConsultarNFeEntrada")]
      
        string ConsultarNFeEntrada(string cnpj, string nomeCertificado,
                                    int tipoAmbiente, string chaveAcesso);


        
        [OperationContract(Name = "ConsultarNFeEntradaXml")] 
        
        string ConsultarNFeEntradaXml(string cnpj, string nomeCertificado,
                                            int tipoAmbiente, string xmlConsultaNFeEntrada);

      
        [OperationContract(Name = "StatusServico")]
       
        string StatusServico(string cnpj, string nomeCertificado, int tipoAmbiente);

   
        [OperationContract(Name = "StatusServicoXml")]
       
        string StatusServicoXml(string cnpj, string nomeCertificado,
                                        int tipoAmbiente, string xmlConsultaStatusServico);

      
        [OperationContract(Name = "CartaCorrecaoNFeXml")]
        
      
        string CartaCorrecaoNFeXml(string cnpj, string nomeCertificado,
                                           int tipoAmbiente, string XmlCartaCorrecao);

       
        /// <summary>
        /// The wire name of this operation and the next two ends in upper-case XML, unlike the Xml
        /// suffix above. Operation names are case-sensitive, so clients must match this exact
        /// spelling.
        /// </summary>
        [OperationContract(Name = "ConsultarDistribuicaoDFeXML")]
      
        string ConsultarDistribuicaoDFeXML(string cnpj, string nomeCertificado,
                                        int tipoAmbiente, string XmlDistribuicaoDFeXml);

      
        [OperationContract(Name = "ManifestacaoDestinatarioXML")]
      
        string ManifestacaoDestinatarioXML(string cnpj, string nomeCertificado,
                                        int tipoAmbiente, string XmlManifestacao);

       
        [OperationContract(Name = "DownloadNFeXML")]
       
        string DownloadNFeXML(string cnpj, string nomeCertificado,
                              int tipoAmbiente, string XmlDownloadNFe);

       
        /// <summary>
        /// Takes the document XML text directly and returns bytes; like the other print calls, it
        /// needs no certificate name or environment.
        /// </summary>
        [OperationContract(Name = "ImprimirDanfe")]
        
        byte[] ImprimirDanfe(string cnpj, string arquivoXml, string configuracaoDanfe);

        
        [OperationContract(Name = "ImprimirDanfeXml")]
       
        byte[] ImprimirDanfeXml(string cnpj, string arquivoXml);

       
        [OperationContract(Name = "ImprimirDanfeXmlSimplificado")]
        
        byte[] ImprimirDanfeXmlSimplificado(string cnpj, string arquivoXml, string configuracaoDanfe);


        [OperationContract(Name = "EnviarEventoNFe")]
      
        string EnviarEventoNFe(string cnpj, string nomeCertificado,
                                      int tipoAmbiente, string XmlEventoNFe);

       
        /// <summary>
        /// The only operation in the contract with no parameters.
        /// </summary>
        [OperationContract(Name = "GetVersao")]
       
        string GetVersao();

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
        /// This group and the XmlPadrao-style operations through NFSeSolicitarLinkImpressao take a
        /// single XML string and no separate CNPJ, certificate or environment argument.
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

        /// <summary>
        /// Returns bytes like the print operations and takes the issuer's CNPJ, but no certificate
        /// name or environment.
        /// </summary>
        [OperationContract(Name = "NFSeVisualizarPreNota")]
        byte[] NFSeVisualizarPreNota(string cnpj, string xmlUnificado);       
        #endregion

        #region Autocredenciamento - NFe e NFCe
        /// <summary>
        /// Has the same parameter list as StatusServicoXml, exposed under its own wire name.
        /// </summary>
        [OperationContract(Name = "StatusServicoNFCeXml")]
        string StatusServicoNFCeXml(string cnpj, string nomeCertificado,
                                       int tipoAmbiente, string xmlConsultaStatusServico);
        #endregion

        #region NFCe - QrCodeHash
        /// <summary>
        /// Takes a senha string where most operations take a certificate name; no other operation
        /// here has such a parameter.
        /// </summary>
        [OperationContract(Name = "GetQrCodeHash")]
        string GetQrCodeHash(string cnpj, string chaveAcesso, int tipoAmbiente, string senha);
        #endregion

        #region GNRE
        /// <summary>
        /// The first three GNRE calls share one signature and differ only in wire name, so a client
        /// chooses the action by the operation it calls.
        /// </summary>
        [OperationContract(Name = "GnreEnviarLote")]
        string GnreEnviarLote(string cnpj, string nomeCertificado, int tipoAmbiente, string xmlGnre);
        [OperationContract(Name = "GnreConsultarGuias")]
        string GnreConsultarGuias(string cnpj, string nomeCertificado, int tipoAmbiente, string xmlGnre);
        [OperationContract(Name = "GnreConfiguracaoUF")]
        string GnreConfiguracaoUF(string cnpj, string nomeCertificado, int tipoAmbiente, string xmlGnre);
        /// <summary>
        /// Like the other byte-returning print calls, it takes the CNPJ and XML but no certificate
        /// name or environment.
        /// </summary>
        [OperationContract(Name = "GnreImprimirGuia")]
        byte[] GnreImprimirGuia(string cnpj, string arquivoXml);
        #endregion GNRE

        #region CTe
        /// <summary>
        /// The parameter name matches ConsultarDistribuicaoDFeXML's. Under RPC style that name is
        /// on the wire, so renaming it here breaks clients.
        /// </summary>
        [OperationContract(Name = "ConsultarDistribuicaoCTe")]
        string ConsultarDistribuicaoCTe(string cnpj, string nomeCertificado, int tipoAmbiente, string XmlDistribuicaoDFeXml);
        /// <summary>
        /// Takes only the CTe XML, with no CNPJ, unlike the other print and preview operations.
        /// </summary>
        [OperationContract(Name = "ImpressaoDacteXml")]
        byte[] ImpressaoDacteXml(string xmlCTe);

        [OperationContract(Name = "ConsultarCTe")]
        string ConsultarCTe(string cnpj, string nomeCertificado,
                            int tipoAmbiente, string xmlConsultaCTe);

        [OperationContract(Name = "EnviarEventoCTe")]
        string EnviarEventoCTe(string cnpj, string nomeCertificado,
                                          int tipoAmbiente, string XmlEventoCTe);
        #endregion
        #region Assinatura
        /// <summary>
        /// The leading underscore in _xmlAssinar is part of the RPC wire parameter name. This call
        /// takes a CNPJ but no certificate name or environment.
        /// </summary>
        [OperationContract(Name = "AssinarXmlNfse")]
        string AssinarXmlNfse(string cnpj, string uriAssinar, string tagAdicionar, string _xmlAssinar);

        #endregion
    }
}
