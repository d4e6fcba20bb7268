/*
 * Builds and returns SOAP clients for the electronic invoice services, one method per operation.
 * Each factory method switches on the schema version and, for v3_10, on the state abbreviation to
 * pick the client class. For legacy clients it also fills the nfeCabecMsg header with a data
 * version and the state code from Util.ObtemCodEstadoIbge. Most methods then pass the client to
 * TratarProxy before returning it as a base SoapHttpClientProtocol. None of them sets Url, so the
 * caller must set the endpoint and cast to the concrete type before invoking the web method.
 */
using MelleVik.Aplicacao.Sefaz.V4_StatusServico;
using MelleVik.Aplicacao.Sefaz.V4_Autorizacao;
using MelleVik.Aplicacao.Sefaz.V4_RetAutorizacao;
using MelleVik.Aplicacao.Sefaz.V4_ConsultaNF;
using MelleVik.Aplicacao.Sefaz.V4_RecepcaoEvento;
using MelleVik.Aplicacao.Sefaz.V4AN_RecepcaoEvento;
using MelleVik.Modelo.Entidades;
using System;
using System.Web.Services.Protocols;
using System.Net;
using MelleVik.Aplicacao.Sefaz.V3BA_StatusServico;
using MelleVik.Aplicacao.Sefaz.V3BA_Autorizacao;
using MelleVik.Aplicacao.Sefaz.V3BA_RetAutorizacao;
using MelleVik.Aplicacao.Sefaz.V3BA_ConsultaNF;
using MelleVik.Aplicacao.Sefaz.V3BA_RecepcaoEvento;
using MelleVik.Aplicacao.Sefaz.V3_StatusServico;
using MelleVik.Aplicacao.Sefaz.V3_Autorizacao;
using MelleVik.Aplicacao.Sefaz.V3_RetAutorizacao;
using MelleVik.Aplicacao.Sefaz.V3_ConsultaNF;
using MelleVik.Aplicacao.Sefaz.V3_RecepcaoEvento;
using MelleVik.Aplicacao.Sefaz.V2_StatusServico;
using MelleVik.Aplicacao.Sefaz.V2_Autorizacao;
using MelleVik.Aplicacao.Sefaz.V2_RetAutorizacao;
using MelleVik.Aplicacao.Sefaz.V2_ConsultaNF;
using MelleVik.Aplicacao.Sefaz.V2_RecepcaoEvento;
using MelleVik.Aplicacao.Sefaz.V4_ConsultaCadastro;
using MelleVik.Aplicacao.Sefaz.V3_ConsultaCadastro;
using MelleVik.Aplicacao.Sefaz.V4_Inutilizacao;
using MelleVik.Aplicacao.Sefaz.V3_Inutilizacao;
using MelleVik.Aplicacao.Sefaz.V3BA_Inutilizacao;
using MelleVik.Aplicacao.Sefaz.V2_Inutilizacao;
using System.Net.NetworkInformation;
using MelleVik.Aplicacao.Sefaz.V4_ConsultaCadastroMG;

namespace MelleVik.Aplicacao.Sefaz.FabricaWebService
{
    /// <summary>
    /// Holds no state, so one instance can serve any number of calls, and each call returns a new
    /// client that is not shared.
    /// </summary>
    public class FabricaWebService
    {
        /// <summary>
        /// Returns a status-service client; callers cast it to NFeStatusServico4,
        /// V3BA_StatusServico.NfeStatusServico, NfeStatusServico3 or NfeStatusServico2, depending
        /// on the branch taken.
        /// </summary>
        public SoapHttpClientProtocol ObterStatusServico(VersaoSchema versao, string estado, ConfiguracaoProxy proxy)
        {

            // Stays null only when the switch throws, so a returned client is never null.
            SoapHttpClientProtocol wsClient = null;

            switch (versao)
            {
                // The v4 client gets no header here, and estado is not read, so a null estado is
                // accepted on this path.
                case VersaoSchema.v4_00:

                    wsClient = new NFeStatusServico4();
                    wsClient.SoapVersion = System.Web.Services.Protocols.SoapProtocolVersion.Soap12;
                    break;
                // State matching is an ordinal, case-sensitive switch: "ba" or "Ba" falls through
                // to the default V2 client.
                case VersaoSchema.v3_10:

                    switch (estado)
                    {
                        // The casts below use the object created just above, so they cannot fail;
                        // the header must be set before the web method runs, because the
                        // SoapHeader attribute sends nfeCabecMsgValue with the call.
                        case "BA":
                            wsClient = new V3BA_StatusServico.NfeStatusServico();
                            wsClient.SoapVersion = System.Web.Services.Protocols.SoapProtocolVersion.Soap12;
                            ((V3BA_StatusServico.NfeStatusServico)(wsClient)).nfeCabecMsgValue = new V3BA_StatusServico.nfeCabecMsg();
                            ((V3BA_StatusServico.NfeStatusServico)(wsClient)).nfeCabecMsgValue.versaoDados = "3.10";
                            ((V3BA_StatusServico.NfeStatusServico)(wsClient)).nfeCabecMsgValue.cUF = Util.ObtemCodEstadoIbge(estado).ToString();
                            break;
                        // PR uses the NfeStatusServico3 endpoint class, while BA uses its own
                        // NfeStatusServico class.
                        case "PR":
                            wsClient = new V3_StatusServico.NfeStatusServico3();
                            wsClient.SoapVersion = System.Web.Services.Protocols.SoapProtocolVersion.Soap12;
                            ((V3_StatusServico.NfeStatusServico3)(wsClient)).nfeCabecMsgValue = new V3_StatusServico.nfeCabecMsg();
                            ((V3_StatusServico.NfeStatusServico3)(wsClient)).nfeCabecMsgValue.versaoDados = "3.10";
                            ((V3_StatusServico.NfeStatusServico3)(wsClient)).nfeCabecMsgValue.cUF = Util.ObtemCodEstadoIbge(estado).ToString();
                            break;
                        // Every other state, including null or an unrecognised code, gets the V2
                        // client with a "3.10" header; what cUF becomes for such input depends on
                        // Util.ObtemCodEstadoIbge.
                        default:
                            wsClient = new V2_StatusServico.NfeStatusServico2();
                            wsClient.SoapVersion = System.Web.Services.Protocols.SoapProtocolVersion.Soap12;
                            ((V2_StatusServico.NfeStatusServico2)(wsClient)).nfeCabecMsgValue = new V2_StatusServico.nfeCabecMsg();
                            ((V2_StatusServico.NfeStatusServico2)(wsClient)).nfeCabecMsgValue.versaoDados = "3.10";

                            ((V2_StatusServico.NfeStatusServico2)(wsClient)).nfeCabecMsgValue.cUF = Util.ObtemCodEstadoIbge(estado).ToString();
                            break;
                    }

                    break;
                // v1_10, v2_00 and any other version end here with an ApplicationException, before
                // any proxy is applied.
                default:
                    throw new ApplicationException("Versão schema do emitente definido incorretamente.");
            }

            // Runs after the client and its header are built, because TratarProxy only sets the
            // Proxy property and needs a non-null client.
            this.TratarProxy(wsClient, proxy);

            return wsClient;
        }

        /// <summary>
        /// Returns a batch-authorisation client; the v3_10 state rules match ObterStatusServico,
        /// but they are written as an if/else chain.
        /// </summary>
        public SoapHttpClientProtocol ObterRecepcaoLote(VersaoSchema versao, string estado, ConfiguracaoProxy proxy)
        {
            SoapHttpClientProtocol wsClient = null;

            switch (versao)
            {
                case VersaoSchema.v4_00:

                    wsClient = new NFeAutorizacao4();
                    wsClient.SoapVersion = System.Web.Services.Protocols.SoapProtocolVersion.Soap12;
                    break;
                case VersaoSchema.v3_10:

                    // estado.Equals throws NullReferenceException for a null estado here, unlike
                    // the switch-based ObterStatusServico.
                    if (estado.Equals("PR"))
                    {
                        wsClient = new V3_Autorizacao.NfeAutorizacao3();
                        wsClient.SoapVersion = System.Web.Services.Protocols.SoapProtocolVersion.Soap12;
                        ((V3_Autorizacao.NfeAutorizacao3)(wsClient)).nfeCabecMsgValue = new V3_Autorizacao.nfeCabecMsg();
                        ((V3_Autorizacao.NfeAutorizacao3)(wsClient)).nfeCabecMsgValue.versaoDados = "3.10";
                        ((V3_Autorizacao.NfeAutorizacao3)(wsClient)).nfeCabecMsgValue.cUF = Util.ObtemCodEstadoIbge(estado).ToString();

                    }
                    else
                        if (estado.Equals("BA"))
                    {
                        wsClient = new V3BA_Autorizacao.NfeAutorizacao();
                        wsClient.SoapVersion = System.Web.Services.Protocols.SoapProtocolVersion.Soap12;
                        ((V3BA_Autorizacao.NfeAutorizacao)(wsClient)).nfeCabecMsgValue = new V3BA_Autorizacao.nfeCabecMsg();
                        ((V3BA_Autorizacao.NfeAutorizacao)(wsClient)).nfeCabecMsgValue.versaoDados = "3.10";
                        ((V3BA_Autorizacao.NfeAutorizacao)(wsClient)).nfeCabecMsgValue.cUF = Util.ObtemCodEstadoIbge(estado).ToString();
                    }
                    else
                    {
                        // The fallback for every state other than PR and BA is
                        // V2_Autorizacao.NfeAutorizacao, still labelled with data version "3.10".
                        wsClient = new V2_Autorizacao.NfeAutorizacao();
                        wsClient.SoapVersion = System.Web.Services.Protocols.SoapProtocolVersion.Soap12;

                        ((V2_Autorizacao.NfeAutorizacao)(wsClient)).nfeCabecMsgValue = new V2_Autorizacao.nfeCabecMsg();
                        ((V2_Autorizacao.NfeAutorizacao)(wsClient)).nfeCabecMsgValue.versaoDados = "3.10";
                        ((V2_Autorizacao.NfeAutorizacao)(wsClient)).nfeCabecMsgValue.cUF = Util.ObtemCodEstadoIbge(estado).ToString();
                    }
                    break;
                default:
                    throw new ApplicationException("Versão schema do emitente definido incorretamente.");
            }
            this.TratarProxy(wsClient, proxy);

            return wsClient;
        }

        /// <summary>
        /// Returns a client for the authorisation-result query, with the same version and state
        /// branching as ObterRecepcaoLote.
        /// </summary>
        public SoapHttpClientProtocol ObterRetRecepcaoLote(VersaoSchema versao, string estado, ConfiguracaoProxy proxy)
        {
            SoapHttpClientProtocol wsClient = null;

            switch (versao)
            {
                case VersaoSchema.v4_00:

                    wsClient = new NFeRetAutorizacao4();
                    wsClient.SoapVersion = System.Web.Services.Protocols.SoapProtocolVersion.Soap12;
                    break;
                case VersaoSchema.v3_10:

                    // PR gets NfeRetAutorizacao3, whose web method is nfeRetAutorizacao; the BA
                    // and V2 classes expose nfeRetAutorizacaoLote instead, so callers must branch
                    // on the concrete type.
                    if (estado.Equals("PR"))
                    {
                        wsClient = new V3_RetAutorizacao.NfeRetAutorizacao3();
                        wsClient.SoapVersion = System.Web.Services.Protocols.SoapProtocolVersion.Soap12;
                        ((V3_RetAutorizacao.NfeRetAutorizacao3)(wsClient)).nfeCabecMsgValue = new V3_RetAutorizacao.nfeCabecMsg();
                        ((V3_RetAutorizacao.NfeRetAutorizacao3)(wsClient)).nfeCabecMsgValue.versaoDados = "3.10";
                        ((V3_RetAutorizacao.NfeRetAutorizacao3)(wsClient)).nfeCabecMsgValue.cUF = Util.ObtemCodEstadoIbge(estado).ToString();

                    }
                    else
                        if (estado.Equals("BA"))
                    {
                        wsClient = new V3BA_RetAutorizacao.NfeRetAutorizacao();
                        wsClient.SoapVersion = System.Web.Services.Protocols.SoapProtocolVersion.Soap12;
                        ((V3BA_RetAutorizacao.NfeRetAutorizacao)(wsClient)).nfeCabecMsgValue = new V3BA_RetAutorizacao.nfeCabecMsg();
                        ((V3BA_RetAutorizacao.NfeRetAutorizacao)(wsClient)).nfeCabecMsgValue.versaoDados = "3.10";
                        ((V3BA_RetAutorizacao.NfeRetAutorizacao)(wsClient)).nfeCabecMsgValue.cUF = Util.ObtemCodEstadoIbge(estado).ToString();
                    }
                    else
                    {
                        wsClient = new V2_RetAutorizacao.NfeRetAutorizacao();
                        wsClient.SoapVersion = System.Web.Services.Protocols.SoapProtocolVersion.Soap12;
                        ((V2_RetAutorizacao.NfeRetAutorizacao)(wsClient)).nfeCabecMsgValue = new V2_RetAutorizacao.nfeCabecMsg();
                        ((V2_RetAutorizacao.NfeRetAutorizacao)(wsClient)).nfeCabecMsgValue.versaoDados = "3.10";
                        ((V2_RetAutorizacao.NfeRetAutorizacao)(wsClient)).nfeCabecMsgValue.cUF = Util.ObtemCodEstadoIbge(estado).ToString();
                    }
                    break;
                default:
                    throw new ApplicationException("Versão schema do emitente definido incorretamente.");
            }
            this.TratarProxy(wsClient, proxy);

            return wsClient;
        }

        /// <summary>
        /// Returns a protocol-query client; modeloNF matters only for BA under v3_10.
        /// </summary>
        public SoapHttpClientProtocol ObterConsultaProtocolo(VersaoSchema versao, string estadoConsulta, ConfiguracaoProxy proxy, TipoModeloNF modeloNF)
        {
            SoapHttpClientProtocol wsClient = null;

            switch (versao)
            {
                case VersaoSchema.v4_00:

                    wsClient = new NFeConsultaProtocolo4();
                    wsClient.SoapVersion = System.Web.Services.Protocols.SoapProtocolVersion.Soap12;
                    break;

                case VersaoSchema.v3_10:
                    // Compares estadoConsulta, which is the state being queried, so it can differ
                    // from the issuer's state.
                    if (estadoConsulta.Equals("PR"))
                    {
                        wsClient = new V3_ConsultaNF.NfeConsulta3();
                        wsClient.SoapVersion = System.Web.Services.Protocols.SoapProtocolVersion.Soap12;
                        ((V3_ConsultaNF.NfeConsulta3)(wsClient)).nfeCabecMsgValue = new V3_ConsultaNF.nfeCabecMsg();
                        ((V3_ConsultaNF.NfeConsulta3)(wsClient)).nfeCabecMsgValue.versaoDados = "3.10";
                        ((V3_ConsultaNF.NfeConsulta3)(wsClient)).nfeCabecMsgValue.cUF = Util.ObtemCodEstadoIbge(estadoConsulta).ToString();
                    }
                    else
                        if (estadoConsulta.Equals("BA") && modeloNF == TipoModeloNF.modelo_55)
                    {
                        // BA gets its own client only for modelo_55; for example, BA with any
                        // other model falls to the V2 NfeConsulta2 client below.
                        wsClient = new V3BA_ConsultaNF.NfeConsulta();
                        wsClient.SoapVersion = System.Web.Services.Protocols.SoapProtocolVersion.Soap12;
                        ((V3BA_ConsultaNF.NfeConsulta)(wsClient)).nfeCabecMsgValue = new V3BA_ConsultaNF.nfeCabecMsg();
                        ((V3BA_ConsultaNF.NfeConsulta)(wsClient)).nfeCabecMsgValue.versaoDados = "3.10";
                        ((V3BA_ConsultaNF.NfeConsulta)(wsClient)).nfeCabecMsgValue.cUF = Util.ObtemCodEstadoIbge(estadoConsulta).ToString();
                    }
                    else
                    {
                        // The V2 header still carries the cUF of estadoConsulta, so a BA query for
                        // another model is sent with BA's code.
                        wsClient = new V2_ConsultaNF.NfeConsulta2();
                        wsClient.SoapVersion = System.Web.Services.Protocols.SoapProtocolVersion.Soap12;
                        ((V2_ConsultaNF.NfeConsulta2)(wsClient)).nfeCabecMsgValue = new V2_ConsultaNF.nfeCabecMsg();
                        ((V2_ConsultaNF.NfeConsulta2)(wsClient)).nfeCabecMsgValue.versaoDados = "3.10";
                        ((V2_ConsultaNF.NfeConsulta2)(wsClient)).nfeCabecMsgValue.cUF = Util.ObtemCodEstadoIbge(estadoConsulta).ToString();
                    }
                    break;
                default:
                    throw new ApplicationException("Versão schema do emitente definido incorretamente.");
            }
            this.TratarProxy(wsClient, proxy);

            return wsClient;
        }

        /// <summary>
        /// Returns an event-reception client; the event header uses data version "1.00", not
        /// "3.10".
        /// </summary>
        public SoapHttpClientProtocol ObterRecepcaoEvento(VersaoSchema versao, string estado, ConfiguracaoProxy proxy, bool manifestoDestinatario)
        {
            SoapHttpClientProtocol wsClient = null;

            switch (versao)
            {
                case VersaoSchema.v4_00:
                    // Under v4 the flag picks between two NFeRecepcaoEvento4 classes from
                    // different namespaces: V4AN when true, V4 when false. The caller must cast to
                    // the matching one.
                    if (manifestoDestinatario)
                        wsClient = new V4AN_RecepcaoEvento.NFeRecepcaoEvento4();
                    else
                        wsClient = new V4_RecepcaoEvento.NFeRecepcaoEvento4();
                    break;

                case VersaoSchema.v3_10:

                    // This PR branch leaves SoapVersion at the client class's default, while the
                    // BA and V2 branches set Soap12 explicitly.
                    if (estado.Equals("PR"))
                    {
                        wsClient = new V3_RecepcaoEvento.RecepcaoEvento();
                        ((V3_RecepcaoEvento.RecepcaoEvento)(wsClient)).nfeCabecMsgValue = new V3_RecepcaoEvento.nfeCabecMsg();
                        ((V3_RecepcaoEvento.RecepcaoEvento)(wsClient)).nfeCabecMsgValue.versaoDados = "1.00";
                        ((V3_RecepcaoEvento.RecepcaoEvento)(wsClient)).nfeCabecMsgValue.cUF = Util.ObtemCodEstadoIbge(estado).ToString();
                    }
                    else
                        if (estado.Equals("BA"))
                    {
                        wsClient = new V3BA_RecepcaoEvento.RecepcaoEvento();
                        wsClient.SoapVersion = System.Web.Services.Protocols.SoapProtocolVersion.Soap12;
                        ((V3BA_RecepcaoEvento.RecepcaoEvento)(wsClient)).nfeCabecMsgValue = new V3BA_RecepcaoEvento.nfeCabecMsg();
                        ((V3BA_RecepcaoEvento.RecepcaoEvento)(wsClient)).nfeCabecMsgValue.versaoDados = "1.00";
                        ((V3BA_RecepcaoEvento.RecepcaoEvento)(wsClient)).nfeCabecMsgValue.cUF = Util.ObtemCodEstadoIbge(estado).ToString();
                    }
                    else
                    {
                        wsClient = new V2_RecepcaoEvento.RecepcaoEvento();
                        wsClient.SoapVersion = System.Web.Services.Protocols.SoapProtocolVersion.Soap12;
                        ((V2_RecepcaoEvento.RecepcaoEvento)(wsClient)).nfeCabecMsgValue = new V2_RecepcaoEvento.nfeCabecMsg();
                        ((V2_RecepcaoEvento.RecepcaoEvento)(wsClient)).nfeCabecMsgValue.versaoDados = "1.00";
                        ((V2_RecepcaoEvento.RecepcaoEvento)(wsClient)).nfeCabecMsgValue.cUF = Util.ObtemCodEstadoIbge(estado).ToString();
                    }
                    break;
                default:
                    // Unlike the other factories, an unknown version here throws
                    // ArgumentOutOfRangeException naming the parameter, so handlers catching only
                    // ApplicationException will not catch it.
                    throw new ArgumentOutOfRangeException("versao");
            }

            this.TratarProxy(wsClient, proxy);

            return wsClient;
        }

        /// <summary>
        /// Takes no state or proxy: nfeCabecMsgValue on the v2/v3 client is left unset, and
        /// TratarProxy is not called, so callers must do both themselves if needed.
        /// </summary>
        public SoapHttpClientProtocol ObterConsultaCadastro(VersaoSchema versao)
        {
            SoapHttpClientProtocol wsClient = null;

            switch (versao)
            {
                case VersaoSchema.v1_10:
                    // v1_10 is refused with its own message rather than being grouped into the
                    // generic default error.
                    throw new ApplicationException("Não é mais possivel consultar cadastros na versao V1.10");

                case VersaoSchema.v2_00:
                // v2_00 and v3_10 share the same CadConsultaCadastro2 client.
                case VersaoSchema.v3_10:
                    wsClient = new NFeConsultaCadastro2.CadConsultaCadastro2();
                    wsClient.SoapVersion = System.Web.Services.Protocols.SoapProtocolVersion.Soap12;

                    break;

                case VersaoSchema.v4_00:
                    wsClient = new V4_ConsultaCadastro.CadConsultaCadastro4();
                    wsClient.SoapVersion = System.Web.Services.Protocols.SoapProtocolVersion.Soap12;

                    break;
                default:
                    throw new ApplicationException("Versão schema do emitente definido incorretamente.");
            }

            // Returns without proxy handling; passing the result to the public TratarProxy applies
            // one.
            return wsClient;
        }

        /// <summary>
        /// Always builds the V4_ConsultaCadastroMG client for cadastro queries, whatever version is
        /// configured, with no header or proxy set.
        /// </summary>
        public SoapHttpClientProtocol ObterConsultaCadastroMG()
        {          

            SoapHttpClientProtocol wsClient = new V4_ConsultaCadastroMG.CadConsultaCadastro4();
            wsClient.SoapVersion = System.Web.Services.Protocols.SoapProtocolVersion.Soap12;

            return wsClient;
        }

        /// <summary>
        /// Returns a number-range invalidation client, with the same PR / BA-with-modelo_55 / V2
        /// fallback rules as ObterConsultaProtocolo.
        /// </summary>
        public SoapHttpClientProtocol ObterInutilizacao(VersaoSchema versao, string estado, ConfiguracaoProxy proxy, TipoModeloNF modeloNF)
        {
            SoapHttpClientProtocol wsClient = null;

            switch (versao)
            {
                case VersaoSchema.v4_00:

                    wsClient = new NFeInutilizacao4();
                    wsClient.SoapVersion = System.Web.Services.Protocols.SoapProtocolVersion.Soap12;
                    break;

                case VersaoSchema.v3_10:
                    if (estado.Equals("PR"))
                    {
                        wsClient = new V3_Inutilizacao.NfeInutilizacao3();
                        wsClient.SoapVersion = System.Web.Services.Protocols.SoapProtocolVersion.Soap12;
                        ((V3_Inutilizacao.NfeInutilizacao3)(wsClient)).nfeCabecMsgValue = new V3_Inutilizacao.nfeCabecMsg();
                        ((V3_Inutilizacao.NfeInutilizacao3)(wsClient)).nfeCabecMsgValue.versaoDados = "3.10";
                        ((V3_Inutilizacao.NfeInutilizacao3)(wsClient)).nfeCabecMsgValue.cUF = Util.ObtemCodEstadoIbge(estado).ToString();
                    }
                    else
                        if (estado.Equals("BA") && modeloNF == TipoModeloNF.modelo_55)
                    {
                        // This branch is reached only when estado is exactly "BA" and modeloNF is
                        // modelo_55; BA with another model uses NfeInutilizacao2.
                        wsClient = new V3BA_Inutilizacao.NfeInutilizacao();
                        wsClient.SoapVersion = System.Web.Services.Protocols.SoapProtocolVersion.Soap12;
                        ((V3BA_Inutilizacao.NfeInutilizacao)(wsClient)).nfeCabecMsgValue = new V3BA_Inutilizacao.nfeCabecMsg();
                        ((V3BA_Inutilizacao.NfeInutilizacao)(wsClient)).nfeCabecMsgValue.versaoDados = "3.10";
                        ((V3BA_Inutilizacao.NfeInutilizacao)(wsClient)).nfeCabecMsgValue.cUF = Util.ObtemCodEstadoIbge(estado).ToString();
                    }
                    else
                    {
                        wsClient = new V2_Inutilizacao.NfeInutilizacao2();
                        wsClient.SoapVersion = System.Web.Services.Protocols.SoapProtocolVersion.Soap12;
                        ((V2_Inutilizacao.NfeInutilizacao2)(wsClient)).nfeCabecMsgValue = new V2_Inutilizacao.nfeCabecMsg();
                        ((V2_Inutilizacao.NfeInutilizacao2)(wsClient)).nfeCabecMsgValue.versaoDados = "3.10";
                        ((V2_Inutilizacao.NfeInutilizacao2)(wsClient)).nfeCabecMsgValue.cUF = Util.ObtemCodEstadoIbge(estado).ToString();
                    }
                    break;
                default:
                    throw new ApplicationException("Versão schema do emitente definido incorretamente.");
            }
            this.TratarProxy(wsClient, proxy);

            return wsClient;
        }

        /// <summary>
        /// Sets the client's Proxy from the configuration, or leaves it unchanged when proxy is
        /// null or UsaProxy is false.
        /// </summary>
        public void TratarProxy(SoapHttpClientProtocol wsClient, ConfiguracaoProxy proxy)
        {
            // A null configuration is treated as "no proxy", so callers may pass null.
            if (proxy == null)
                return;

            if (!proxy.UsaProxy)
                return;

            // The credential object is built before the checks below and is attached only when
            // authentication is required and a user name is present.
            NetworkCredential networkCredProxy = new NetworkCredential(proxy.Usuario, proxy.Senha);

            // With UsaPorta the trimmed Endereco is taken as a host and combined with PortaProxy.
            // Otherwise it is parsed as a full address with local addresses bypassed. For example,
            // " proxy.local " with port 3128 becomes host proxy.local on port 3128.
            IWebProxy wp = proxy.UsaPorta ? new WebProxy(proxy.Endereco.Trim(), proxy.PortaProxy) : new WebProxy(proxy.Endereco.Trim(), true);

            // With RequerAutenticacao false, the proxy gets no credentials even when Usuario and
            // Senha are filled in.
            if (proxy.RequerAutenticacao)
            {
                // A blank user name is skipped: "   " passes the null-or-empty test, trims to
                // length 0, and so leaves the proxy without credentials.
                if (!string.IsNullOrEmpty(proxy.Usuario) && proxy.Usuario.Trim().Length > 0)
                    wp.Credentials = networkCredProxy;
            }

            // Replaces any proxy already on the client; bypass and credential settings come only
            // from the WebProxy built above.
            wsClient.Proxy = wp;
        }
    }
}
