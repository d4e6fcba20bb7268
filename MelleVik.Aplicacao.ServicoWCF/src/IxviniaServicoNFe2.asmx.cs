/*
 * Exposes a single endpoint class, usable as an ASMX web service and a WCF service, that forwards
 * NFe, NFSe, NFCe, CTe and GNRE operations to helper objects. The instance constructor builds
 * every helper from the static proxy and tempoAjusteSefaz values and routes the helpers' start and
 * end events into one log writer. Most operations are plain one-line forwards that run on the
 * request thread. Four printing calls (ImprimirDanfe, ImprimirDanfeXml,
 * ImprimirDanfeXmlSimplificado and NFSeImprimirNotaXml) instead put a closure on a static queue
 * and block until it finishes. One background thread started by the static constructor drains that
 * queue, so these prints run one at a time, in arrival order, across all instances.
 */
using System;
using System.Collections.Concurrent;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Text;
using System.Web.Services;
using System.ServiceModel;
using System.IO;
using System.Xml;

using System.ServiceModel.Web;
using MelleVik.Aplicacao.Sefaz;
using MelleVik.Modelo.Entidades;


namespace MelleVik.Aplicacao.ServicoWCF
{
    /// <summary>
    /// Only the static fields are shared between requests. InstanceContextMode.PerCall gives every
    /// WCF call its own instance, and each ASMX request also creates a new object. As a result, all
    /// helper fields are rebuilt on every call. ConcurrencyMode.Multiple does not serialize
    /// anything here; only the print queue does.
    /// </summary>
    [WebService(Namespace = "http://MelleVik.WebServices/IxviniaServicoNFe")]
    [WebServiceBinding(ConformsTo = WsiProfiles.BasicProfile1_1, EmitConformanceClaims = true, Namespace = "http://MelleVik.WebServices/IxviniaServicoNFe")]
    [ToolboxItem(false)]
    [System.ServiceModel.ServiceBehavior(ConcurrencyMode = System.ServiceModel.ConcurrencyMode.Multiple,
        IncludeExceptionDetailInFaults = true, 
        InstanceContextMode = InstanceContextMode.PerCall,
        Namespace = "http://MelleVik.WebServices/IxviniaServicoNFe", 
        Name = "IxviniaServicoNFe", 
        UseSynchronizationContext = false)]

    [XmlSerializerFormat(Style = OperationFormatStyle.Rpc)]
    public class IxviniaServicoNFe2 : System.Web.Services.WebService, IIxviniaServicoNFe, IIxviniaServicoDPEC
    {
        /// <summary>
        /// Static, so every instance of the class feeds the same queue. Instance methods only
        /// enqueue to it, and only the worker thread in ProcessQueue dequeues from it.
        /// </summary>
        private static readonly ConcurrentQueue<Action> _queue = new ConcurrentQueue<Action>();
        /// <summary>
        /// Starts unsignaled. Producers Set it after enqueuing, and the worker Resets it before
        /// draining, so it only signals that the queue may be non-empty.
        /// </summary>
        private static readonly ManualResetEventSlim _queueSignal = new ManualResetEventSlim(false);

        /// <summary>
        /// Runs once per application domain, before the type is first used. That gives exactly one
        /// consumer thread for the queue. IsBackground lets the process shut down without waiting
        /// for the infinite loop.
        /// </summary>
        static IxviniaServicoNFe2()
        {
            var worker = new Thread(ProcessQueue) { IsBackground = true };
            worker.Start();
        }

        /// <summary>
        /// Loops forever on the worker thread: wait for a signal, clear it, then run every queued
        /// action until the queue is empty, then wait again.
        /// </summary>
        private static void ProcessQueue()
        {
            while (true)
            {
                _queueSignal.Wait(); // bloqueia até haver algo
                // The Reset comes before the drain on purpose. An action enqueued while the inner
                // loop runs is either picked up by that loop, or its Set lands after this Reset
                // and wakes the next Wait at once. If the Reset came after the drain, a Set made
                // between the last TryDequeue and the Reset would be wiped out, and that action
                // would wait for an unrelated later request.
                _queueSignal.Reset(); // aguarda o próximo

                // ConcurrentQueue is FIFO. A print enqueued earlier always finishes before a later
                // one starts, and a caller waits for everything ahead of it.
                while (_queue.TryDequeue(out var task))
                {
                    try
                    {
                        // Every action enqueued in this class catches its own exceptions and
                        // stores them for its caller. This outer catch is a last guard that keeps
                        // the single worker thread alive if an action throws anyway.
                        task(); // executa métodos síncronos (ImprimirXml)
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine("Error processing request: " + ex.Message);
                    }
                }
            }
        }

        /// <summary>
        /// GetVersao returns whatever string is stored here, or null if nothing has been assigned.
        /// </summary>
        public static string VersaoHostNFe;
        public static string DataHostNFe;
        /// <summary>
        /// Per-instance helpers. The constructor creates them, and each public operation below
        /// delegates to one of them.
        /// </summary>
        private EnvioLote envioLote;
        private ConsultaLote consultaLote;
        private ConsultaNFe consultaNFe;
        private CancelamentoNFe cancelamentoNFe;
        private InutilizacaoNFe inutilizacaoNFe;
        private ConsultaCadastro consultaCadastro;
        private ConsultaNFeEntrada consultaNFeEntrada;
        /// <summary>
        /// The constructor creates it, and ProcessingRequest writes every StartProcessing and
        /// EndProcessing message from the subscribed helpers to it.
        /// </summary>
        GravadorLog gravadorLog;
        private CartaCorrecaoNFe cartacorrecaoNFe;
        private ConsultaDistribuicaoDFe consultaDistribuicaoDFe;
        private ManifestacaoDestinatario manifestacaoDestinatario;
        private DownloadNFe downloadNFe;
        private ImpressaoDanfe impressaoDanfe;
        private EnvioEventoNFE envioEventoNFE;

        /// <summary>
        /// Passed into CancelamentoNFe, CartaCorrecaoNFe and ManifestacaoDestinatario at
        /// construction. TimeSpan is a value type, so each helper keeps the value current at that
        /// moment; a later assignment only affects instances created afterwards.
        /// </summary>
        public static TimeSpan tempoAjusteSefaz;

        /// <summary>
        /// Handed to almost every helper, but not to GravadorLog, ImpressaoDacte, EnvioEventoCTe or
        /// ConsultaCTe. Reassigning the field only reaches instances constructed after the change.
        /// </summary>
        public static ConfiguracaoProxy proxy;
        private GnreTransmissao gnreTransmissao;
        private ConsultaDistribuicaoDFeCTe consultaDistribuicaoDFeCTe;
        private EnvioEventoCTe envioEventoCTe;
        private ConsultaCTe consultaCTe;
        private ImpressaoDacte impressaoDacte;


        /// <summary>
        /// The NFSe helpers get the proxy but no StartProcessing or EndProcessing subscriptions
        /// here, so their activity does not pass through ProcessingRequest.
        /// </summary>
        private MelleVik.Aplicacao.ServicoWCF.NFSe.EnvioLoteNFSe envioLoteNfse;
        private MelleVik.Aplicacao.ServicoWCF.NFSe.ConsultaLoteNFSe consultaLoteNfse;
        private MelleVik.Aplicacao.ServicoWCF.NFSe.CancelamentoNFSe cancelamentoNfse;
        private MelleVik.Aplicacao.ServicoWCF.NFSe.ConsultaNotaNFSe consultaNotaNfse;
        private MelleVik.Aplicacao.ServicoWCF.NFSe.ConsultaSeqRps consultaSeqRps;
        private MelleVik.Aplicacao.ServicoWCF.NFSe.ConsultaNotaPorPeriodo consultaNotaPeriodo;
        private MelleVik.Aplicacao.ServicoWCF.NFSe.ImpressaoNFSe impressaoNFSe;

        /// <summary>
        /// Builds every helper for this call and, for most of them, subscribes ProcessingRequest to
        /// both events. Because a new instance exists per request, all of this work repeats on each
        /// call.
        /// </summary>
        public IxviniaServicoNFe2()
        {
            envioLote = new EnvioLote(proxy);
            // The same handler serves both events, so the log gets one message when processing
            // starts and one when it ends. The Processing delegate carries a single string.
            envioLote.StartProcessing += new Processing(ProcessingRequest);
            envioLote.EndProcessing += new Processing(ProcessingRequest);

            consultaLote = new ConsultaLote(proxy);
            consultaLote.StartProcessing += new Processing(ProcessingRequest);
            consultaLote.EndProcessing += new Processing(ProcessingRequest);

            consultaNFe = new ConsultaNFe(proxy);
            consultaNFe.StartProcessing += new Processing(ProcessingRequest);
            consultaNFe.EndProcessing += new Processing(ProcessingRequest);

            cancelamentoNFe = new CancelamentoNFe(tempoAjusteSefaz, proxy); 
            cancelamentoNFe.StartProcessing += new Processing(ProcessingRequest);
            cancelamentoNFe.EndProcessing += new Processing(ProcessingRequest);

            inutilizacaoNFe = new InutilizacaoNFe(proxy);
            inutilizacaoNFe.StartProcessing += new Processing(ProcessingRequest);
            inutilizacaoNFe.EndProcessing += new Processing(ProcessingRequest);

            consultaCadastro = new ConsultaCadastro(proxy);
            consultaCadastro.StartProcessing += new Processing(ProcessingRequest);
            consultaCadastro.EndProcessing += new Processing(ProcessingRequest);

            consultaNFeEntrada = new ConsultaNFeEntrada(proxy);
            consultaNFeEntrada.StartProcessing += new Processing(ProcessingRequest);
            consultaNFeEntrada.EndProcessing += new Processing(ProcessingRequest);

            cartacorrecaoNFe = new CartaCorrecaoNFe(tempoAjusteSefaz, proxy);
            cartacorrecaoNFe.StartProcessing += new Processing(ProcessingRequest);
            cartacorrecaoNFe.EndProcessing += new Processing(ProcessingRequest);

            consultaDistribuicaoDFe = new ConsultaDistribuicaoDFe(proxy); 
            consultaDistribuicaoDFe.StartProcessing += new Processing(ProcessingRequest);
            consultaDistribuicaoDFe.EndProcessing += new Processing(ProcessingRequest);

            manifestacaoDestinatario = new ManifestacaoDestinatario(tempoAjusteSefaz, proxy);
            manifestacaoDestinatario.StartProcessing += new Processing(ProcessingRequest);
            manifestacaoDestinatario.EndProcessing += new Processing(ProcessingRequest);
            
            downloadNFe = new DownloadNFe(proxy);
            downloadNFe.StartProcessing += new Processing(ProcessingRequest);
            downloadNFe.EndProcessing += new Processing(ProcessingRequest);
            
            impressaoDanfe = new ImpressaoDanfe(proxy);
            impressaoDanfe.StartProcessing += new Processing(ProcessingRequest);
            impressaoDanfe.EndProcessing += new Processing(ProcessingRequest);

            // Created after the NFe helpers have subscribed. ProcessingRequest reads the field
            // only when an event fires, not at subscription time.
            gravadorLog = new GravadorLog();

            consultaDistribuicaoDFeCTe = new ConsultaDistribuicaoDFeCTe(proxy);
            consultaDistribuicaoDFeCTe.StartProcessing += new Processing(ProcessingRequest);
            consultaDistribuicaoDFeCTe.EndProcessing += new Processing(ProcessingRequest);

            // The three CTe helpers below are built without the proxy. Unlike the NFSe helpers,
            // they still have their events wired to the log.
            impressaoDacte = new ImpressaoDacte();
            impressaoDacte.StartProcessing += new Processing(ProcessingRequest);
            impressaoDacte.EndProcessing += new Processing(ProcessingRequest);

            envioEventoCTe = new EnvioEventoCTe();
            envioEventoCTe.StartProcessing += new Processing(ProcessingRequest);
            envioEventoCTe.EndProcessing += new Processing(ProcessingRequest);

            consultaCTe = new ConsultaCTe();
            consultaCTe.StartProcessing += new Processing(ProcessingRequest);
            consultaCTe.EndProcessing += new Processing(ProcessingRequest);

            // GNRE, NFSe and EnvioEventoNFE helpers get no event subscriptions.
            gnreTransmissao = new GnreTransmissao(proxy);

            envioLoteNfse = new NFSe.EnvioLoteNFSe(proxy);
            consultaLoteNfse = new NFSe.ConsultaLoteNFSe(proxy);
            cancelamentoNfse = new NFSe.CancelamentoNFSe(proxy);
            consultaNotaNfse = new NFSe.ConsultaNotaNFSe(proxy);
            consultaSeqRps = new NFSe.ConsultaSeqRps(proxy);
            consultaNotaPeriodo = new NFSe.ConsultaNotaPorPeriodo(proxy);
            impressaoNFSe = new NFSe.ImpressaoNFSe(proxy);

            envioEventoNFE = new EnvioEventoNFE(proxy);
        }
        /// <summary>
        /// Shared sink for every subscribed helper's Start and End events. It passes the message
        /// straight to gravadorLog.
        /// </summary>
        private void ProcessingRequest(String mensagem)
        {
            gravadorLog.GravarLog(mensagem);
        }

        #region NFe
        #region Processamento de Lote
        /// <summary>
        /// Forwards the batch unchanged to EnvioLote. The returned string, and any exception from
        /// the helper, reach the client as they are.
        /// </summary>
        [WebMethod]
        public string EnviarLote(string cnpj, string nomeCertificado, int tipoAmbiente, string notasAProcessar, bool naoEnviarNotaContigencia)
        {

            return envioLote.EnviarLote(cnpj, nomeCertificado, tipoAmbiente, notasAProcessar, naoEnviarNotaContigencia);

        }
        #endregion

        /// <summary>
        /// Reads the static field, so every instance returns the same value.
        /// </summary>
        [WebMethod]
        public string GetVersao()
        {
            return VersaoHostNFe;
        }
        
        [WebMethod]
        public string ConsultarLote(string cnpj, string nomeCertificado, int tipoAmbiente, long numeroRecibo)
        {
            return consultaLote.ConsultarLote(cnpj, nomeCertificado, tipoAmbiente, numeroRecibo);
        }

        [WebMethod]
        public string ConsultarLoteXml(string cnpj, string nomeCertificado, int tipoAmbiente, string XmlConsultaLote)
        {
            return consultaLote.ConsultarLoteXml(cnpj, nomeCertificado, tipoAmbiente, XmlConsultaLote);
        }
        
        [WebMethod]
        public string ConsultarNFe(string cnpj, string nomeCertificado, int tipoAmbiente, string chaveAcesso)
        {
            return consultaNFe.ConsultarNFe(cnpj, nomeCertificado, tipoAmbiente, chaveAcesso);
        }

        [WebMethod]
        public string ConsultarNFeXml(string cnpj, string nomeCertificado, int tipoAmbiente, string XmlConsultaNFe)
        {
            return consultaNFe.ConsultarNFeXml(cnpj, nomeCertificado, tipoAmbiente, XmlConsultaNFe);
        }

        [WebMethod]
        public string CancelarNFe(string cnpj, string nomeCertificado, int tipoAmbiente, string chaveAcesso, string numeroProtocolo, string justificativa)
        {
            return cancelamentoNFe.CancelarNFe(cnpj, nomeCertificado, tipoAmbiente, chaveAcesso, numeroProtocolo, justificativa);
        }

        [WebMethod]
        public string CancelarNFeXml(string cnpj, string nomeCertificado, int tipoAmbiente, string XmlCancelamento)
        {
            return cancelamentoNFe.CancelarNFeXml(cnpj, nomeCertificado, tipoAmbiente, XmlCancelamento);
        }

        [WebMethod]
        public string InutilizarNFe(string cnpj, string nomeCertificado, int tipoAmbiente, int anoInutilizacao, string serie, int numeroInicial, int numeroFinal, string motivoInutilizacao)
        {
            return inutilizacaoNFe.InutilizarNFe(cnpj, nomeCertificado, tipoAmbiente, anoInutilizacao, serie, numeroInicial, numeroFinal, motivoInutilizacao);
        }
        
        [WebMethod]
        public string InutilizarNFeXml(string cnpj, string nomeCertificado, int tipoAmbiente, string XmlInutilizacao)
        {
            return inutilizacaoNFe.InutilizarNFeXml(cnpj, nomeCertificado, tipoAmbiente, XmlInutilizacao);
        }

        [WebMethod]
        public string ConsultarCadastro(string cnpjEmitente, string nomeCertificado, int tipoDeAmbiente, string siglaEstado, string inscricaoEstadual, string cnpjContribuinte, string cpfContribuinte)
        {
            return consultaCadastro.ConsultarCadastro(cnpjEmitente, nomeCertificado, tipoDeAmbiente, siglaEstado, inscricaoEstadual, cnpjContribuinte, cpfContribuinte);
        }

        [WebMethod]
        public string ConsultarCadastroXml(string cnpjEmitente, string nomeCertificado, int tipoDeAmbiente, string XmlConsultaCadastro)
        {
            return consultaCadastro.ConsultarCadastroXml(cnpjEmitente, nomeCertificado, tipoDeAmbiente, XmlConsultaCadastro);
        }
        
        [WebMethod]
        public string ConsultarNFeEntrada(string cnpj, string nomeCertificado, int tipoAmbiente, string chaveAcesso)
        {
            return consultaNFeEntrada.ConsultarNFeEntrada(cnpj, nomeCertificado, tipoAmbiente, chaveAcesso);
        }

        [WebMethod]
        public string ConsultarNFeEntradaXml(string cnpj, string nomeCertificado, int tipoAmbiente, string xmlConsultaNFeEntrada)
        {
            return consultaNFeEntrada.ConsultarNFeEntradaXml(cnpj, nomeCertificado, tipoAmbiente, xmlConsultaNFeEntrada);
        }

        /// <summary>
        /// Service status uses the envioLote helper, not a dedicated object. StatusServicoXml calls
        /// an overload of the same method with the caller's XML.
        /// </summary>
        [WebMethod]
        public string StatusServico(string cnpj, string nomeCertificado, int tipoAmbiente)
        {
            return envioLote.ConsultaStatusServicoWebService(cnpj, nomeCertificado, tipoAmbiente);
        }

        [WebMethod]
        public string StatusServicoXml(string cnpj, string nomeCertificado, int tipoAmbiente, string xmlConsultaStatusServico)
        {
            return envioLote.ConsultaStatusServicoWebService(cnpj, nomeCertificado, tipoAmbiente, xmlConsultaStatusServico);
        }

        [WebMethod]
        public string CartaCorrecaoNFeXml(string cnpj, string nomeCertificado, int tipoAmbiente, string XmlCartaCorrecao)
        {
            return cartacorrecaoNFe.EnviarCartaCorrecaoNFeXml(cnpj, nomeCertificado, tipoAmbiente, XmlCartaCorrecao);
        }
        
        /// <summary>
        /// Has no [WebMethod] attribute, so the ASMX endpoint does not publish it, although it is
        /// still a public member of the class.
        /// </summary>
        public string ConsultarDistribuicaoDFeXML(string cnpj, string nomeCertificado, int tipoAmbiente, string _xmlConsultaDistribuicaoDFe)
        {
            return consultaDistribuicaoDFe.ConsultarDistribuicaoDFeXML(cnpj, nomeCertificado, tipoAmbiente, _xmlConsultaDistribuicaoDFe);
        }

        [WebMethod]
        public string ManifestacaoDestinatarioXML(string cnpj, string nomeCertificado, int tipoAmbiente, string XmlManifestacao)
        {
            return manifestacaoDestinatario.ManifestaDestinarioXML(cnpj, nomeCertificado, tipoAmbiente, XmlManifestacao);
        }
        
        [WebMethod]
        public string DownloadNFeXML(string cnpj, string nomeCertificado, int tipoAmbiente, string XmlDownloadNFe)
        {
            return downloadNFe.DownloadNFeXML(cnpj, nomeCertificado, tipoAmbiente, XmlDownloadNFe);
        }

        /// <summary>
        /// Runs the DANFE rendering on the shared worker thread instead of the request thread and
        /// blocks until it finishes. The print result and any exception come back through captured
        /// locals. Failures are rethrown as a new Exception whose message includes at most the
        /// first 350 characters of the input XML. For example, a 1,000-character XML yields its
        /// first 350 characters, and a 200-character XML is appended whole.
        /// </summary>
        [WebMethod]
        public byte[] ImprimirDanfe(string cnpj, string arquivoXml, string configuracaoDanfe)
        {
            // The worker thread writes these captured locals, and this thread reads them only
            // after doneEvent.Wait returns. The finally block Sets the event after the write, so
            // the caller sees the final values.
            byte[] result = null;
            Exception taskException = null;
            // One event per call, so each caller waits only for its own action, not for the shared
            // queue signal.
            var doneEvent = new ManualResetEventSlim(false);

            _queue.Enqueue(() =>
            {
                try
                {
                    result = impressaoDanfe.ImprimirDanfe(cnpj, arquivoXml, configuracaoDanfe);
                }
                catch (Exception ex)
                {
                    taskException = ex;
                }
                finally
                {
                    // Set sits in finally so that a print that throws still releases the blocked
                    // caller.
                    doneEvent.Set();
                }
            });

            // Signal only after Enqueue. If the order were reversed, the worker could wake, Reset,
            // find an empty queue, and leave this action waiting for the next request's signal.
            _queueSignal.Set();
            // No timeout, so the request thread blocks until the worker finishes this action and
            // every action queued before it.
            doneEvent.Wait();

            if (taskException != null)
            {
                // The original exception is not kept as InnerException; only its Message survives,
                // followed by the XML excerpt.
                string msg = $"Erro ao gerar impressão {taskException.Message}. Xml Parcial: ";

                if (arquivoXml.Length > 350)
                    msg += arquivoXml.Substring(0, 350);
                else
                    msg += arquivoXml;

                throw new Exception(msg);
            }

            // A null result without an exception means the helper produced nothing. That gets its
            // own message so it can be told apart from a thrown error.
            if (result == null)
            {
                string msg = $"HOST não conseguiu gerar a impressão. Xml Parcial: ";

                if (arquivoXml.Length > 350)
                    msg += arquivoXml.Substring(0, 350);
                else
                    msg += arquivoXml;

                throw new Exception(msg);
            }

            return result;
        }

        /// <summary>
        /// Same queue-and-wait pattern as ImprimirDanfe, without the configuration argument. It has
        /// the same 350-character XML excerpt on both failure paths.
        /// </summary>
        [WebMethod]
        public byte[] ImprimirDanfeXml(string cnpj, string arquivoXml)
        {
            byte[] result = null;
            Exception taskException = null;

            var doneEvent = new ManualResetEventSlim(false);

            _queue.Enqueue(() =>
            {
                try
                {
                    result = impressaoDanfe.ImprimirDanfeXml(cnpj, arquivoXml);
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
            {
                string msg = $"Erro ao gerar impressão {taskException.Message}. Xml Parcial: ";

                if (arquivoXml.Length > 350)
                    msg += arquivoXml.Substring(0, 350);
                else
                    msg += arquivoXml;

                throw new Exception(msg);
            }

            if (result == null)
            {
                string msg = $"HOST não conseguiu gerar a impressão. Xml Parcial: ";

                if (arquivoXml.Length > 350)
                    msg += arquivoXml.Substring(0, 350);
                else
                    msg += arquivoXml;

                throw new Exception(msg);
            }

            return result;
        }

        /// <summary>
        /// Same queue-and-wait pattern for the simplified DANFE layout, with the configuration
        /// string passed through to the helper.
        /// </summary>
        [WebMethod]
        public byte[] ImprimirDanfeXmlSimplificado(string cnpj, string arquivoXml, string configuracaoDanfe)
        {
            byte[] result = null;
            Exception taskException = null;

            var doneEvent = new ManualResetEventSlim(false);

            _queue.Enqueue(() =>
            {
                try
                {
                    result = impressaoDanfe.ImprimirDanfeXmlSimplificado(cnpj, arquivoXml, configuracaoDanfe);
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
            {
                // Error text for the simplified layout. The excerpt is appended directly after
                // "Xml Parcial" as written.
                string msg = $"Erro ao gerar impressão simplificada {taskException.Message}. Xml Parcial";

                if (arquivoXml.Length > 350)
                    msg += arquivoXml.Substring(0, 350);
                else
                    msg += arquivoXml;

                throw new Exception(msg);
            }

            if (result == null)
            {
                string msg = $"HOST não conseguiu gerar a impressão simplificada. Xml Parcial: ";

                if (arquivoXml.Length > 350)
                    msg += arquivoXml.Substring(0, 350);
                else
                    msg += arquivoXml;

                throw new Exception(msg);
            }

            return result;
        }

        [System.Web.Services.WebMethod]
        public string EnviarEventoNFe(string cnpj, string nomeCertificado, int tipoAmbiente, string XmlEventoNFe)
        {
            // Generic NFe event submission. The caller's XML goes to EnvioEventoNFE unchanged.
            return envioEventoNFE.EnviarEvento(cnpj, nomeCertificado, tipoAmbiente, XmlEventoNFe);
        }
        #endregion


        #region NFSE
        [WebMethod]
        public string NFSeGerarNota(string cnpj, string nomeCertificado, int tipoAmbiente, string xmlEnvioNota, string xmlAdicional)
        {
            // NFSe operations take an extra xmlAdicional string that is passed through to the
            // helper untouched.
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
        /// No [WebMethod] attribute, so ASMX does not publish this method.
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
        
        /// <summary>
        /// Returns a string and runs directly on the request thread, unlike NFSeImprimirNotaXml,
        /// which goes through the print queue.
        /// </summary>
        [WebMethod]
        public string NFSeImprimirNota(string cnpj, string nomeCertificado, int tipoAmbiente, string numeroProtocolo)
        {
            return impressaoNFSe.ImprimirNFSe(cnpj, nomeCertificado, tipoAmbiente, numeroProtocolo);
        }

        /// <summary>
        /// Uses the same queue-and-wait pattern as the DANFE prints. Its error messages carry only
        /// the helper's message or a fixed text, without an XML excerpt.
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
        /// <summary>
        /// The "XmlPadrao" operations take one XML string and no separate CNPJ, certificate or
        /// environment arguments. Whatever the helpers need must be inside that XML.
        /// </summary>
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
        /// Renders the pre-invoice preview directly on the request thread, not through the print
        /// queue. Exceptions from the helper propagate unchanged.
        /// </summary>
        [WebMethod]
        public byte[] NFSeVisualizarPreNota(string cnpj, string xmlUnificado)
        {
            return impressaoNFSe.VisualizarPreNota(cnpj, xmlUnificado);
        }
        #endregion


        #region NFCe
        [WebMethod]
        public string StatusServicoNFCeXml(string cnpj, string nomeCertificado, int tipoAmbiente, string xmlConsultaStatusServico)
        {
            // NFCe status shares the envioLote helper with the NFe status calls.
            return envioLote.ConsultaStatusServicoNFCe(cnpj, nomeCertificado, tipoAmbiente, xmlConsultaStatusServico);
        }

        /// <summary>
        /// No [WebMethod] attribute, so it is not published through ASMX. It forwards the access
        /// key, environment and password to envioLote to build the QR code hash.
        /// </summary>
        public string GetQrCodeHash(string cnpj,
            string chaveAcesso, int tipoAmbiente, string senha)
        {
            return envioLote.GetQrCodeHash(cnpj, chaveAcesso, tipoAmbiente, senha);
        }
        #endregion

        #region CTE
        [WebMethod]
        public string ConsultarDistribuicaoCTe(string cnpj, string nomeCertificado, int tipoAmbiente, string xmlDistribuicaoCTe)
        {
            return consultaDistribuicaoDFeCTe.ConsultarDistribuicaoDFeCTeXML(cnpj, nomeCertificado, tipoAmbiente, xmlDistribuicaoCTe);
        }

        [WebMethod]
        public byte[] ImpressaoDacteXml(string xmlCTe)
        {
            // DACTE printing calls the helper directly, outside the print queue, so several of
            // these can run at once.
            return impressaoDacte.ImprimirDacteXml(xmlCTe);
        }
        
        [WebMethod]
        public string EnviarEventoCTe(string cnpj, string nomeCertificado, int tipoAmbiente, string XmlEventoCTe)
        {
            return envioEventoCTe.EnviarEventoCTe(cnpj, nomeCertificado, tipoAmbiente, XmlEventoCTe);
        }

        [WebMethod]
        public string ConsultarCTe(string cnpj, string nomeCertificado, int tipoAmbiente, string XmlConsultaCTe)
        {
            // The local variable only holds the helper's result before returning it unchanged.
            var result = consultaCTe.ConsultarCTe(cnpj, nomeCertificado, tipoAmbiente, XmlConsultaCTe);
            return result;
        }
        #endregion

        #region GNRE

        [WebMethod]
        public string GnreEnviarLote(string cnpj, string nomeCertificado, int tipoAmbiente, string xmlGnre)
        {
            // GNRE operations share one GnreTransmissao helper that receives the caller's XML as
            // it is.
            return gnreTransmissao.GnreEnviarLote(cnpj, nomeCertificado, tipoAmbiente, xmlGnre);
        }

        [WebMethod]
        public string GnreConsultarGuias(string cnpj, string nomeCertificado, int tipoAmbiente, string xmlGnre)
        {
            return gnreTransmissao.GnreConsultarGuias(cnpj, nomeCertificado, tipoAmbiente, xmlGnre);
        }

        [WebMethod]
        public string GnreConfiguracaoUF(string cnpj, string nomeCertificado, int tipoAmbiente, string xmlGnre)
        {
            return gnreTransmissao.GnreConfiguracaoUF(cnpj, nomeCertificado, tipoAmbiente, xmlGnre);
        }

        [WebMethod]
        public byte[] GnreImprimirGuia(string cnpj, string arquivoXml)
        {
            // The GNRE guide is printed by the DANFE helper, directly on the request thread rather
            // than through the print queue.
            var result = impressaoDanfe.GnreImprimirGuia(cnpj, arquivoXml);
            return result;
        }
        #endregion
        #region Métodos DPEC
        /// <summary>
        /// Builds a fixed HTML page with one multipart/form-data form. The form posts a single file
        /// input named caminhoArquivo and limits it to text/xml.
        /// </summary>
        private string GetHtmlPageExibirUpload()
        {
            StringBuilder sb = new StringBuilder();

            sb.Append("<html>");
            sb.Append(" <HEAD>");
            sb.Append("  <TITLE>Emissao de notas fiscais - DPEC</TITLE>");
            sb.Append(" <META http-equiv=\"Content-Type\" content=\"text/html; charset=ISO-8859-1\" />");
            sb.Append(" </HEAD>");
            sb.Append("  <body>");
            sb.Append("  <form name=\"F1\" method=\"POST\" enctype=\"multipart/form-data\" action=\"http://localhost:81/MelleVik/Web/Upload\">");
            sb.Append("        <input type=\"file\" name=\"caminhoArquivo\" accept=\"text/xml\">");
            sb.Append("        <input type=\"button\" value=\"Enviar\" onclick=\"document.forms[0].submit();\" />");
            sb.Append("   </form>");
            sb.Append("   </body>");
            sb.Append("</html>");

            return sb.ToString();
        }

        /// <summary>
        /// Returns the upload page as a stream. The markup contains only ASCII characters, so the
        /// ASCII bytes also match the ISO-8859-1 charset the page declares.
        /// </summary>
        public Stream ExibirUpload()
        {
            string retorno = GetHtmlPageExibirUpload();

            byte[] bytes = System.Text.Encoding.ASCII.GetBytes(retorno);
            Stream streamArquivo = new MemoryStream(bytes);

            // Needs a WCF web operation context, because WebOperationContext.Current is null when
            // the call is not running inside one.
            WebOperationContext.Current.OutgoingResponse.ContentType = "text/html";

            return streamArquivo;
        }

        /// <summary>
        /// Parses the multipart request body for the named file field and decodes the file as
        /// UTF-8. It returns a UTF-8 confirmation stream when the decoded text is non-empty, and
        /// Stream.Null when parsing failed or the file was empty.
        /// </summary>
        public Stream Upload(Stream input)
        {
            string xml = string.Empty;
            HttpMultipartParser ps = new HttpMultipartParser(input, "caminhoarquivo");
            if (ps.Success)
            {
                xml = System.Text.Encoding.UTF8.GetString(ps.FileContents);

                try
                {
                    // The loaded document is not kept. Any exception from LoadXml is caught here,
                    // so the outcome does not change the value returned below.
                    XmlDocument xmlDoc = new XmlDocument();
                    xmlDoc.LoadXml(xml);
                }
                catch (Exception exXml)
                {
                    if (exXml.InnerException != null)
                    { }
                }
            }

            // Only a non-empty decoded string counts as success. If ps.Success was false, xml
            // stays string.Empty and the empty stream is returned.
            if (!string.IsNullOrEmpty(xml))
            {
                var mensagemAExibir = "Arquivo enviado com sucesso";
                MemoryStream streamArquivo = new MemoryStream(System.Text.Encoding.UTF8.GetBytes(mensagemAExibir));
                return streamArquivo;
            }
            else
                return Stream.Null;
        }
        #endregion

        #region Metodos de Usos Restritos
        /// <summary>
        /// Not published through ASMX. It passes the URI to sign, the tag to add and the XML to the
        /// NFSe batch helper and returns its signed output.
        /// </summary>
        public string AssinarXmlNfse(string cnpj, string uriAssinar, string tagAdicionar, string _xmlAssinar)
        {
            return envioLoteNfse.AssinarXmlNfse(cnpj, uriAssinar, tagAdicionar, _xmlAssinar);
        }
        #endregion Métodos de Usos Restritos
    }
}
