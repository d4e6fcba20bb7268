/*
 * Turns fiscal-document XML sent by SOAP clients into report output returned as a byte array. Each
 * web method first unpacks a batch wrapper into its child documents. It then reads the model code
 * to send NFC-e to a separate processor, and reads the issuer CNPJ from the XML. It builds the
 * report settings in configuracaoDanfe, either from a client XML or from the issuer's stored
 * configuration, and runs a ProcessadorRelatorio whose first output stream becomes the response.
 * The steps talk through instance fields, so the order matters: CnpjDoXml must be read before
 * SetarDados, and a Setar method must fill emitente and configuracaoDanfe before any Processar
 * method. Layout files are cached in a Temp folder under the application base directory.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.Remoting;
using System.Web.Services;
using System.Xml.Linq;
using System.Xml.Serialization;
using MelleVik.Danfe.Utils;
using MelleVik.Modelo.Entidades;
using MelleVik.Modelo.Repositorios;

namespace MelleVik.Aplicacao.ServicoWCF
{
    /// <summary>
    /// ASMX service class whose fields carry one request's state between the Setar and Processar
    /// helpers. The fields are filled during a call, not in the constructor.
    /// </summary>
    [WebService(Namespace = "http://MelleVik.WebServices/ImpressaoDanfe")]
    [WebServiceBinding(ConformsTo = WsiProfiles.BasicProfile1_1)]
    [ToolboxItem(false)]
    public class ImpressaoDanfe : WebServicePadrao
    {
        #region Propriedades
        /// <summary>
        /// Repositories resolved in the constructor; the emitter one is used by every Setar method
        /// to load the issuer by CNPJ.
        /// </summary>
        private IRepositorioEmitente repositorioEmitente;
        private readonly IRepositorioWebService repositorioWebService;
        private IRepositorioLote repositorioLote;
        /// <summary>
        /// Issuer loaded by a Setar method; it stays null until then, and every Processar method
        /// dereferences it.
        /// </summary>
        private Emitente emitente;
        private readonly ConfiguracaoProxy proxy;
        /// <summary>
        /// Settings handed to the report processors, either deserialized from the caller's cfgDanfe
        /// XML or copied field by field from the issuer's stored configuration.
        /// </summary>
        private Configuracoes configuracaoDanfe;
        /// <summary>
        /// Assigned only when settings come from the issuer's stored configuration;
        /// ProcessarImpressao(List) passes its LayoutRpt to the processor only when this is
        /// non-null.
        /// </summary>
        private ConfiguracaoDanfe DanfeEmitente;
        private ProcessadorRelatorio processadorDanfe;
        private ProcessadorRelatorioGNRE processadorGNRE;
        /// <summary>
        /// CNPJ from the emit element of the incoming XML, or empty when absent. A Setar method
        /// defaults an empty value to the issuer's CNPJ, and it is compared with the issuer's CNPJ
        /// to decide whether a logo is printed.
        /// </summary>
        private string CnpjDoXml;            
        /// <summary>
        /// Full path of the layout file for the current request; set for custom layouts and for the
        /// simplified fallback.
        /// </summary>
        private string NomeArquivoLayout;
        #endregion


        #region Métodos

        /// <summary>
        /// Resolves the three repository dependencies from the Registry container, so every
        /// instance can reach emitters and notes before any web method runs.
        /// </summary>
        public ImpressaoDanfe()
        {
            Registry config = new Registry();

            this.repositorioEmitente = config.ObterDependencia<IRepositorioEmitente>();
            this.repositorioWebService = config.ObterDependencia<IRepositorioWebService>();
            this.repositorioLote = config.ObterDependencia<IRepositorioLote>();
        }

        /// <summary>
        /// Chains to the default constructor first, so the repositories are resolved before the
        /// proxy is stored.
        /// </summary>
        public ImpressaoDanfe(ConfiguracaoProxy _proxy)
            : this()
        {
            proxy = _proxy;
        }

        #region ImprimirDanfe
        /// <summary>
        /// Prints an NF-e DANFE using either the caller's cfgDanfe settings or, when cfgDanfe is
        /// empty, the issuer's stored settings. A batch is handled as a list of documents, while a
        /// single document gets its cancellation flag computed up front.
        /// </summary>
        [WebMethod]
        public byte[] ImprimirDanfe(string cnpj, string arquivoXml, string cfgDanfe)
        {
            try
            {
                // The batch test is a substring check on the whole text, so any input that
                // contains "ImpressaoLote" anywhere is parsed as a wrapper whose child elements
                // are the documents.
                if (arquivoXml.Contains("ImpressaoLote"))
                {
                    XDocument doclote = XDocument.Parse(arquivoXml);
                    XElement raizlote = doclote.Root;
                    List<string> docLote = new List<string>();
                    foreach (XElement x in raizlote.Elements())
                    {
                        docLote.Add(x.ToString());
                    }
                    // The first child decides the model and the CNPJ for the whole batch. An empty
                    // wrapper makes this index throw, and the catch below turns that into a
                    // ServicoException.
                    string documentLote = docLote[0];


                    // NFC-e is routed away before ObterCnpjDoXml and SetarDados, because that path
                    // loads the issuer itself through SetarDadosNFCe.
                    if (this.ChecarTipoImpressao(documentLote) == TipoModeloNF.NFCe)
                        return this.ProcessarImpressaoDanfeNFCe(cnpj, docLote, cfgDanfe);

                    // This must run before SetarDados, which compares CnpjDoXml with the issuer's
                    // CNPJ to choose the logo.
                    this.ObterCnpjDoXml(documentLote);
                    this.SetarDados(cnpj, cfgDanfe);

                    return (ProcessarImpressao(docLote));
                }
                else
                {
                    if (this.ChecarTipoImpressao(arquivoXml) == TipoModeloNF.NFCe)
                        return this.ProcessarImpressaoDanfeNFCe(cnpj, arquivoXml, cfgDanfe);

                    this.ObterCnpjDoXml(arquivoXml);
                    this.SetarDados(cnpj, cfgDanfe);
                    // For a single document the cancellation lookup happens here once and is
                    // passed to the string overload of ProcessarImpressao. Batch items get theirs
                    // inside ObterListaDanfe.
                    bool flagCancelada = this.ChecarNotaCancelada(arquivoXml);

                    return (ProcessarImpressao(arquivoXml, flagCancelada));
                }
            }
            catch (Exception ex)
            {
                // Every failure, including repository and XML parse errors, reaches the client as
                // a ServicoException that carries only the original message text.
                throw new ServicoException(ex.Message);
            }
        }
        #endregion

        #region ImprimirDanfeXml
        /// <summary>
        /// Prints using the issuer's stored settings only; there is no cfgDanfe parameter. A
        /// non-batch input becomes a one-item list so both shapes go through the same list-based
        /// processing.
        /// </summary>
        [WebMethod]
        public byte[] ImprimirDanfeXml(string cnpjEmitente, string arquivoXml)
        {
            try
            {
                List<string> docXml = new List<string>();
                if (arquivoXml.Contains("ImpressaoLote"))
                {
                    XDocument doclote = XDocument.Parse(arquivoXml);
                    XElement raizlote = doclote.Root;
                    foreach (XElement x in raizlote.Elements())
                    {
                        docXml.Add(x.ToString());
                    }
                }
                else
                {
                    docXml.Add(arquivoXml);
                }
                // NFC-e is passed a null cfgDanfe, so SetarDadosNFCe only loads the issuer and
                // returns.
                if (this.ChecarTipoImpressao(docXml[0]) == TipoModeloNF.NFCe)
                    return this.ProcessarImpressaoDanfeNFCe(cnpjEmitente, docXml, null);

                // The whole input is parsed here, not docXml[0]. For a batch the root is the
                // wrapper, so unless the wrapper holds infNFe directly, CnpjDoXml comes back empty
                // and SetarDadosXml defaults it to the issuer's CNPJ when the issuer has a logo.
                this.ObterCnpjDoXml(arquivoXml);
                this.SetarDadosXml(cnpjEmitente);
                return ProcessarImpressao(docXml);
            }
            catch (Exception ex)
            {
                throw new ServicoException(ex.Message);
            }
        }
        #endregion

        #region ImprimirDanfeXmlSimplificado
        /// <summary>
        /// Método que imprime o Danfe simplificado
        /// </summary>
        /// <param name="cnpjEmitente"></param>
        /// <param name="arquivoXml"></param>
        /// <param name="cfgDanfe"></param>
        /// <returns></returns>
        [WebMethod]
        public byte[] ImprimirDanfeXmlSimplificado(string cnpjEmitente, string arquivoXml, string cfgDanfe)
        {
            // Simplified-layout variant of ImprimirDanfe. Batches and single documents both become
            // a list, and the layout falls back to the bundled simplified report when no usable
            // one is supplied.
            try
            {
                List<string> docXml = new List<string>();
                if (arquivoXml.Contains("ImpressaoLote"))
                {
                    XDocument doclote = XDocument.Parse(arquivoXml);
                    XElement raizlote = doclote.Root;
                    foreach (XElement x in raizlote.Elements())
                    {
                        docXml.Add(x.ToString());
                    }
                }
                else
                    docXml.Add(arquivoXml);

                // The model check uses the first document only, before any issuer lookup happens.
                if (this.ChecarTipoImpressao(docXml[0]) == TipoModeloNF.NFCe)
                    return this.ProcessarImpressaoDanfeNFCeSimplificada(cnpjEmitente, docXml, cfgDanfe);

                // As in ImprimirDanfeXml, a batch passes the wrapper text here, so the CNPJ is
                // taken from the wrapper root rather than from the first document.
                this.ObterCnpjDoXml(arquivoXml);
                // With simplificado set, SetarDados points LayoutDanfe at crSimplificado.rpt in
                // the base directory whenever cfgDanfe is empty or gives no layout.
                this.SetarDados(cnpjEmitente, cfgDanfe, simplificado: true);

                return ProcessarImpressaoSimplificada(docXml);
            }
            catch (Exception ex)
            {
                throw new ServicoException(ex.Message);
            }
        }
        #endregion
        
        #region "Métodos Privados/Protegidos"
        /// <summary>
        /// Builds configuracaoDanfe for the NF-e paths. The settings come from cfgDanfe
        /// deserialized with XmlSerializer, or, when cfgDanfe is empty, from the issuer's stored
        /// configuration with fixed values for the print options. After that it resolves the logo
        /// by comparing CNPJs, applies the simplified fallback, and copies the layout into the Temp
        /// cache so the processor always gets a file path.
        /// </summary>
        private void SetarDados(string cnpjEmitente, string cfgDanfe, bool simplificado = false)
        {
            emitente = repositorioEmitente.ObterPorCNPJ(cnpjEmitente);
            // An unknown CNPJ stops the request here, before any settings are built.
            if (emitente == null)
                throw new ServerException("Nao foi encontrado nenhum emitente com o cnpj " + cnpjEmitente);
            
            // On this branch DanfeEmitente is not assigned, and the logo and layout come only from
            // the deserialized values.
            if (!String.IsNullOrEmpty(cfgDanfe))
            {
                StringReader stream = new StringReader(cfgDanfe);
                XmlSerializer serializer = new XmlSerializer(typeof(Configuracoes));
                this.configuracaoDanfe = (Configuracoes)serializer.Deserialize(stream);
            }
            else
            {
                emitente.ConfigDanfe.Deserialize();
                DanfeEmitente = emitente.ConfigDanfe;
                XmlConfiguracoesDanfe Dados = emitente.ConfigDanfe.ConfigDanfe;

                configuracaoDanfe = new Configuracoes
                {
                    ConfigEmail = new Email()
                };
                configuracaoDanfe.ConfigEmail.EmailRemetente = Dados.ConfigEmail.EmailRemetente;
                configuracaoDanfe.ConfigEmail.ServidorSmtp =  Dados.ConfigEmail.ServidorSmtp;
                configuracaoDanfe.ConfigEmail.Usuario = Dados.ConfigEmail.Usuario;
                // The password is decrypted in place on the stored object when it is flagged, so
                // Configuracoes always receives the plain value.
                if (Dados.ConfigEmail.Criptografado)
                    Dados.ConfigEmail.Descriptografar();
                configuracaoDanfe.ConfigEmail.Senha = Dados.ConfigEmail.Senha;
                configuracaoDanfe.ConfigEmail.Porta = Dados.ConfigEmail.Porta;
                configuracaoDanfe.ConfigEmail.NaoUsarSsl = Dados.ConfigEmail.NaoUsarSSL;

                // Folder monitoring, polling, printer and direct-print options are fixed to empty,
                // zero or false, whatever the stored configuration holds.
                configuracaoDanfe.PastaMonitoramento = "";
                configuracaoDanfe.TempoPesquisa = 0;
                configuracaoDanfe.OpcaoImpressao = false;
                configuracaoDanfe.ImprimirDiretamente = false;
                configuracaoDanfe.ImpressoraPadrao = "";

                // Only "Personalizado" produces a layout path here; any other value leaves
                // LayoutDanfe empty, and then the layout step at the end is skipped unless
                // simplificado supplies one.
                if (Dados.LayoutTipo.Equals("Personalizado"))
                {
                    // The full Temp path is also passed to SalvarArquivoEmDisco. Path.Combine
                    // returns its second argument unchanged when that argument is absolute, so the
                    // file lands at this same path.
                    this.NomeArquivoLayout = Path.Combine(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Temp"), emitente.GetNomeArquivoRelatorioDanfe());
                    configuracaoDanfe.LayoutDanfe = this.NomeArquivoLayout;
                    // The stored report is written only when it is longer than 300 bytes and the
                    // file is missing. Once the cached file exists it is never rewritten on this
                    // branch.
                    if (emitente.ConfigDanfe.LayoutRpt.Length > 300)
                    {
                        if (!File.Exists(this.NomeArquivoLayout))
                        {
                            SalvarArquivoEmDisco(this.NomeArquivoLayout, emitente.ConfigDanfe.LayoutRpt);
                        }
                    }
                }
                else
                    configuracaoDanfe.LayoutDanfe = "";

                // An empty CnpjDoXml is treated as the issuer's own document, so the logo is
                // shown. A document whose emit CNPJ differs from the issuer's gets no logo.
                if (emitente.Logotipo != null)
                {
                    if (String.IsNullOrEmpty(this.CnpjDoXml))
                        this.CnpjDoXml = emitente.CNPJ;
                    
                    if (this.CnpjDoXml.Equals(emitente.CNPJ))
                        configuracaoDanfe.LogotipoStream = emitente.Logotipo;
                    else
                        configuracaoDanfe.LogotipoStream = null;
                }
                else
                    configuracaoDanfe.LogotipoStream = null;
                
                configuracaoDanfe.OpcaoOrdenacao =                  Dados.OpcaoOrdenacao;
                configuracaoDanfe.RegistroPorPagina =               Dados.RegistroPorPagina;
                configuracaoDanfe.RegistroSegPagina =               Dados.RegistroSegPagina;
                // Copies, grouping, multiple instances and export are forced to fixed values; the
                // remaining fields are copied unchanged from the stored settings.
                configuracaoDanfe.NumeroDeCopias =                  1;
                configuracaoDanfe.QtdCharDescricaoProdutos =        Dados.QtdCaracteresDescricaoProduto;
                configuracaoDanfe.OpcaoAgruparItens =               false;
                configuracaoDanfe.OpcaoExibirCondicaoPagto =        Dados.ExibirCondicaoPagamento;
                configuracaoDanfe.OpcaoQuebraLinhaObs =             Dados.QuebraLinhaObs;
                configuracaoDanfe.PrecoComDuasCasasDecimais =       Dados.PrecoComDuasCasasDecimais;
                configuracaoDanfe.PermitirMaisUmaInstancia =        false;
                configuracaoDanfe.NaoExibirCodEntidade =            Dados.NaoExibirCodEntidade;
                configuracaoDanfe.TotaisPrimeiraPagina =            Dados.TotaisPrimeiraPagina;
                configuracaoDanfe.NaoPermitirImpressaoXmlNaoAutorizado = Dados.BloquearImpressaoXmlNaoAutorizado;
                configuracaoDanfe.ImprimirTotalizacaoAliqCST =      Dados.TotalizarAliquotaCST;
                configuracaoDanfe.DetalharEmbalagens =              Dados.DetalharEmbalagens;
                configuracaoDanfe.ImprimirQtd4Casas =               Dados.Quantidade4CasasDecimais;
                configuracaoDanfe.MensagemObsNota =                 Dados.ObservacaoCorpoNota;
                configuracaoDanfe.TipoOperacoes =                   Dados.TipoOperacoes;
                configuracaoDanfe.HabilitarExportacao                   = false;
                configuracaoDanfe.ImprimirPedidoESequencia          = Dados.ImprimirPedidoESequencia;
                configuracaoDanfe.NaoImprimirDataSaida              = Dados.NaoImprimirDataSaida;
                configuracaoDanfe.NaoImprimirInfoAdcionaisProduto   = Dados.NaoImprimirInfoAdcionaisProduto;
                configuracaoDanfe.ImprimirNumeroDuplicatas          = Dados.ImprimirNumeroDuplicatas;
                configuracaoDanfe.NaoImprimirCreditoSN              = Dados.NaoImprimirCreditoSN;
            }

            // Runs for both setting sources. When the CNPJs match, a LogoTipoDanfe longer than 300
            // characters is decoded from Base64 and replaces any logo; otherwise the issuer's
            // stored logo is used if present. When they differ, both logo fields are cleared. For
            // example, a cfgDanfe logo sent for a note with another emitter's CNPJ is dropped.
            if (String.IsNullOrEmpty(this.CnpjDoXml))
                this.CnpjDoXml = emitente.CNPJ;
            
            if (this.CnpjDoXml.Equals(emitente.CNPJ))
            {
                if (!String.IsNullOrEmpty(this.configuracaoDanfe.LogoTipoDanfe))
                {
                    if (this.configuracaoDanfe.LogoTipoDanfe.Length > 300)
                        this.configuracaoDanfe.LogotipoStream = Convert.FromBase64String(this.configuracaoDanfe.LogoTipoDanfe);
                    else
                    {
                        if (emitente.Logotipo != null)
                            this.configuracaoDanfe.LogotipoStream = emitente.Logotipo;
                    }
                }
                else
                {
                    if (emitente.Logotipo != null)
                        this.configuracaoDanfe.LogotipoStream = emitente.Logotipo;
                }
            }
            else
            {
                configuracaoDanfe.LogoTipoDanfe = "";
                configuracaoDanfe.LogotipoStream = null;
            }
            
            // For example, with simplificado set and an empty cfgDanfe, LayoutDanfe becomes the
            // base directory path plus "crSimplificado.rpt". That is a short path, so the next
            // block reads it from disk.
            if (simplificado)
            {
                if (String.IsNullOrEmpty(cfgDanfe) || String.IsNullOrEmpty(configuracaoDanfe.LayoutDanfe))
                {
                    configuracaoDanfe.LayoutDanfe = AppDomain.CurrentDomain.BaseDirectory + @"crSimplificado.rpt";
                    this.NomeArquivoLayout = configuracaoDanfe.LayoutDanfe; ;
                }
            }

            // LayoutDanfe holds either a path (under 300 characters) or Base64 report content
            // (over 300). Either way it is copied to Temp as
            // Layout-{emitente.Id}-crSimplificado.rpt or Layout-{emitente.Id}-crPrincipal.rpt, and
            // LayoutDanfe is then replaced with that cache path.
            if (!String.IsNullOrEmpty(configuracaoDanfe.LayoutDanfe))
            {
                try
                {
                    Byte[] arrArquivoLayout=null;                    
                    // A path is read only if it resolves inside the application base directory and
                    // exists. Otherwise arrArquivoLayout stays null and, for short values,
                    // LayoutDanfe is left exactly as given. A value of exactly 300 characters
                    // matches neither this test nor the Base64 test, so it is also left as given.
                    if (configuracaoDanfe.LayoutDanfe.Length < 300)
                    {
                        if (CaminhoDentroDaAplicacao(configuracaoDanfe.LayoutDanfe) && File.Exists(configuracaoDanfe.LayoutDanfe))
                            arrArquivoLayout = File.ReadAllBytes(configuracaoDanfe.LayoutDanfe);                                                    
                    }
                    string NomeArquivo = String.Empty;
                    // Despite its name, this points at the bundled simplified layout in the base
                    // directory, not at the Temp folder; it is the source for the refresh check
                    // below.
                    string pastaTemp = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, @"crSimplificado.rpt");
                    if (simplificado)
                        NomeArquivo = String.Format("Layout-{0}-crSimplificado.rpt", emitente.Id);
                    else
                        NomeArquivo = String.Format("Layout-{0}-crPrincipal.rpt", emitente.Id);

                    string Arquivo = Path.Combine(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Temp"), NomeArquivo);

                    if ((configuracaoDanfe.LayoutDanfe.Length > 300) || (arrArquivoLayout!=null))
                    {
                        // Base64 content always overwrites the cache. A layout read from a path is
                        // copied only when the cache file does not exist yet.
                        if (!File.Exists(Arquivo) || configuracaoDanfe.LayoutDanfe.Length > 300)
                        {
                            if (arrArquivoLayout == null)
                                arrArquivoLayout = Convert.FromBase64String(configuracaoDanfe.LayoutDanfe);

                            SalvarArquivoEmDisco(Arquivo, arrArquivoLayout);
                        }
                        else
                        {
                            // Obter data da última alteração do arquivo em disco e do arquivo na pasta Temp                                                        
                            if (simplificado)
                            {
                                // When a simplified cache already exists, it is replaced by the
                                // bundled crSimplificado.rpt if the bundled file was modified more
                                // recently. For example, if the bundled file was changed after the
                                // cache was written, the bundled bytes are copied over the cache.
                                // This check always uses the bundled file, even when the layout
                                // came from another path inside the application.
                                FileInfo infoImpressao = new FileInfo(pastaTemp);
                                FileInfo infoArquivo = new FileInfo(Arquivo);
                                
                                DateTime dtimpressao = infoImpressao.LastWriteTime;
                                DateTime dtarquivo = infoArquivo.LastWriteTime;
                                
                                // Comparar
                                if (dtimpressao > dtarquivo)
                                {
                                    arrArquivoLayout = File.ReadAllBytes(pastaTemp);
                                    SalvarArquivoEmDisco(Arquivo, arrArquivoLayout);
                                }
                            }
                        }
                        // From here on the processor reads the layout from the Temp copy.
                        configuracaoDanfe.LayoutDanfe = Arquivo;
                    }                    
                }
                catch (Exception ex)
                {
                    // The new exception's message carries both the original message and its stack
                    // trace; the web method then passes that text on inside its ServicoException.
                    throw new Exception("Erro ao obter layout do Danfe: "+ ex.Message + " - StackTrace: "+ex.StackTrace);
                }
            }
        }

        /// <summary>
        /// Returns true only when caminho resolves under the application base directory. An
        /// unparseable path returns false, and the comparison ignores case.
        /// </summary>
        private static bool CaminhoDentroDaAplicacao(string caminho)
        {
            string pastaBase = Path.GetFullPath(AppDomain.CurrentDomain.BaseDirectory);
            // The trailing separator stops sibling folders from matching. Without it, a base of
            // "C:\app" would accept "C:\app2\x.rpt"; with "C:\app\" it does not.
            if (!pastaBase.EndsWith(Path.DirectorySeparatorChar.ToString()))
                pastaBase += Path.DirectorySeparatorChar;

            string caminhoCompleto;
            try
            {
                // A relative path is resolved against the process's current directory, not the
                // base directory, before the prefix check.
                caminhoCompleto = Path.GetFullPath(caminho);
            }
            catch (Exception)
            {
                return false;
            }

            return caminhoCompleto.StartsWith(pastaBase, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Writes bytesArquivo to a file under BaseDirectory\Temp and creates the folder if needed.
        /// A relative name lands inside Temp, while an absolute name is kept as is by Path.Combine.
        /// The existing file is deleted first; File.Delete does not throw when the file is missing.
        /// </summary>
        private void SalvarArquivoEmDisco(string nomeArquivo,Byte[] bytesArquivo)
        {            
            string Pasta = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Temp");
            if (!Directory.Exists(Pasta))
            {
                Directory.CreateDirectory(Pasta);
            }
            
            nomeArquivo = Path.Combine(Pasta, nomeArquivo);
            File.Delete(nomeArquivo); 
            
            FileStream fileStream = new FileStream(nomeArquivo, FileMode.Create);
            fileStream.Write(bytesArquivo, 0, bytesArquivo.Length);
            fileStream.Close();
            fileStream.Dispose();
        }

        /// <summary>
        /// Builds configuracaoDanfe only from the issuer's stored configuration, for
        /// ImprimirDanfeXml and GnreImprimirGuia. Unlike SetarDados it rejects an issuer with no
        /// ConfigDanfe, and it does not apply a LogoTipoDanfe override or copy the layout to the
        /// layout cache.
        /// </summary>
        private void SetarDadosXml(string cnpjEmitente)
        {
            emitente = repositorioEmitente.ObterPorCNPJ(cnpjEmitente);
            if (emitente == null)
                throw new ServicoException("Não foi encontrado nenhum emitente com o cnpj " + cnpjEmitente);
            else
                if (emitente.ConfigDanfe == null)
                    throw new ServicoException("Emitente sem configuração de Danfe definida.");
            
            emitente.ConfigDanfe.Deserialize();
            DanfeEmitente = emitente.ConfigDanfe;
            XmlConfiguracoesDanfe Dados = emitente.ConfigDanfe.ConfigDanfe;

            configuracaoDanfe = new Configuracoes
            {
                ConfigEmail = new Email()
            };
            configuracaoDanfe.ConfigEmail.EmailRemetente = Dados.ConfigEmail.EmailRemetente;
            configuracaoDanfe.ConfigEmail.ServidorSmtp = Dados.ConfigEmail.ServidorSmtp;
            configuracaoDanfe.ConfigEmail.Usuario = Dados.ConfigEmail.Usuario;
            if (Dados.ConfigEmail.Criptografado)
                Dados.ConfigEmail.Descriptografar();
            configuracaoDanfe.ConfigEmail.Senha = Dados.ConfigEmail.Senha;
            configuracaoDanfe.ConfigEmail.Porta = Dados.ConfigEmail.Porta;
            configuracaoDanfe.ConfigEmail.NaoUsarSsl = Dados.ConfigEmail.NaoUsarSSL;
            
            configuracaoDanfe.PastaMonitoramento = "";
            configuracaoDanfe.TempoPesquisa = 0;
            configuracaoDanfe.OpcaoImpressao = false;
            configuracaoDanfe.ImprimirDiretamente = false;
            configuracaoDanfe.ImpressoraPadrao = "";

            // For a custom layout, LayoutDanfe is left pointing at the Temp file named by the
            // issuer. Any other layout type leaves it empty.
            if (Dados.LayoutTipo.Equals("Personalizado"))
            {
                this.NomeArquivoLayout = Path.Combine(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Temp"), emitente.GetNomeArquivoRelatorioDanfe());
                configuracaoDanfe.LayoutDanfe = this.NomeArquivoLayout; 
                if (emitente.ConfigDanfe.LayoutRpt.Length > 300)
                {
                    if (!File.Exists(this.NomeArquivoLayout))
                    {
                        SalvarArquivoEmDisco(this.NomeArquivoLayout, emitente.ConfigDanfe.LayoutRpt);
                    }
                }
            }
            else
                configuracaoDanfe.LayoutDanfe = "";

            // Logo rule as in SetarDados: an empty CnpjDoXml defaults to the issuer's CNPJ, and a
            // mismatch removes the logo.
            if (emitente.Logotipo != null)
            {
                if (String.IsNullOrEmpty(this.CnpjDoXml))
                    this.CnpjDoXml = emitente.CNPJ;

                if (this.CnpjDoXml.Equals(emitente.CNPJ))
                    configuracaoDanfe.LogotipoStream = emitente.Logotipo;
                else
                    configuracaoDanfe.LogotipoStream = null;
            }
            else
                configuracaoDanfe.LogotipoStream = null;

            configuracaoDanfe.OpcaoOrdenacao = Dados.OpcaoOrdenacao;
            configuracaoDanfe.RegistroPorPagina = Dados.RegistroPorPagina;
            configuracaoDanfe.RegistroSegPagina = Dados.RegistroSegPagina;
            configuracaoDanfe.NumeroDeCopias = 1;
            configuracaoDanfe.QtdCharDescricaoProdutos = Dados.QtdCaracteresDescricaoProduto;
            configuracaoDanfe.OpcaoAgruparItens = false;
            configuracaoDanfe.OpcaoExibirCondicaoPagto = Dados.ExibirCondicaoPagamento;
            configuracaoDanfe.OpcaoQuebraLinhaObs = Dados.QuebraLinhaObs;
            configuracaoDanfe.PrecoComDuasCasasDecimais = Dados.PrecoComDuasCasasDecimais;
            configuracaoDanfe.PermitirMaisUmaInstancia = false;
            configuracaoDanfe.NaoExibirCodEntidade = Dados.NaoExibirCodEntidade;
            configuracaoDanfe.TotaisPrimeiraPagina = Dados.TotaisPrimeiraPagina;
            configuracaoDanfe.NaoPermitirImpressaoXmlNaoAutorizado = Dados.BloquearImpressaoXmlNaoAutorizado;
            configuracaoDanfe.ImprimirTotalizacaoAliqCST = Dados.TotalizarAliquotaCST;
            configuracaoDanfe.DetalharEmbalagens = Dados.DetalharEmbalagens;
            configuracaoDanfe.ImprimirQtd4Casas = Dados.Quantidade4CasasDecimais;
            configuracaoDanfe.MensagemObsNota = Dados.ObservacaoCorpoNota;
            configuracaoDanfe.TipoOperacoes = Dados.TipoOperacoes;
            configuracaoDanfe.HabilitarExportacao = false;
            configuracaoDanfe.ImprimirPedidoESequencia = Dados.ImprimirPedidoESequencia;
            configuracaoDanfe.NaoImprimirDataSaida = Dados.NaoImprimirDataSaida;
            configuracaoDanfe.NaoImprimirInfoAdcionaisProduto = Dados.NaoImprimirInfoAdcionaisProduto;
            configuracaoDanfe.ImprimirNumeroDuplicatas = Dados.ImprimirNumeroDuplicatas;
            configuracaoDanfe.NaoImprimirCreditoSN = Dados.NaoImprimirCreditoSN;
        }

        /// <summary>
        /// Sets CnpjDoXml from NFe/infNFe/emit/CNPJ. When the text contains "nfeProc", the walk
        /// starts at the NFe child of the root instead. Any missing level gives an empty string
        /// rather than an exception, including an emit with no CNPJ child; only parse errors
        /// propagate.
        /// </summary>
        private void ObterCnpjDoXml(string arquivoXml)
        {
            try
            {
                XElement raiz;
                XDocument doc = XDocument.Parse(arquivoXml);
                
                if (arquivoXml.Contains("nfeProc"))
                {
                    //FLUXO TEMPORARIO PARA TRATAR ERRO DE IMPRESSAO DE XML COM VERSAO "nfeProc" (CORRIGIDA MANUALMENTE PELO ERP)
                    //COM ISSO, EMITIREMOS A DANFE COM BASE NO NFE DENTRO DO NFEPROC
                    XElement raizNFeProc = doc.Root;
                    // A processed-note envelope wraps the signed NFe, so the walk moves down one
                    // level to reach infNFe.
                    raiz = raizNFeProc.Element(XName.Get("NFe", "http://www.portalfiscal.inf.br/nfe"));
                }
                else
                    raiz = doc.Root;

                if (raiz == null)
                {
                    this.CnpjDoXml = String.Empty;
                    return;
                }

                XElement infNFe = raiz.Element(XName.Get("infNFe", "http://www.portalfiscal.inf.br/nfe"));
                if (infNFe == null)
                {
                    this.CnpjDoXml = String.Empty;
                    return;
                }

                XElement emit = infNFe.Element(XName.Get("emit", "http://www.portalfiscal.inf.br/nfe"));
                if (emit == null)
                {
                    this.CnpjDoXml = String.Empty;
                    return;
                }

                XElement CNPJ = emit.Element(XName.Get("CNPJ", "http://www.portalfiscal.inf.br/nfe"));                
                if (CNPJ == null)
                    this.CnpjDoXml = String.Empty;
                else
                    this.CnpjDoXml = CNPJ.Value;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Renders a list of documents through ProcessadorRelatorio and returns the bytes of the
        /// first output stream. It returns null when ProcessarDanfe reports false or when no stream
        /// is produced.
        /// </summary>
        private byte[] ProcessarImpressao(List<string> lista)
        {
            try
            {
                this.configuracaoDanfe.NumeroDeCopias = 1;
                processadorDanfe = new ProcessadorRelatorio(configuracaoDanfe, true);
                // The issuer's stored layout bytes are handed over only when SetarDadosXml or the
                // no-cfgDanfe branch of SetarDados assigned DanfeEmitente.
                if (DanfeEmitente != null)
                    processadorDanfe.SetarConfigDanfe(NomeArquivoLayout, DanfeEmitente.LayoutRpt);
                List<ListaDanfe> listaDanfe = ObterListaDanfe(lista);

                processadorDanfe.SetarCnpjImpressao(emitente.CNPJ,this.CnpjDoXml);
                if (processadorDanfe.ProcessarDanfe(listaDanfe))
                {
                    List<Stream> listaStreamDanfe = processadorDanfe.GetListDanfeStream();

                    if (listaStreamDanfe.Count > 0)
                    {
                        Stream stream = null;
                        Byte[] buffer = null;

                        stream = listaStreamDanfe[0];
                        buffer = new Byte[stream.Length];
                        // The stream length is converted to int, so a stream longer than
                        // Int32.MaxValue makes Convert.ToInt32 throw an OverflowException.
                        stream.Read(buffer, 0, Convert.ToInt32(stream.Length));

                        stream.Close();
                        stream.Dispose();

                        // Every produced stream is closed, not just the first, since only the
                        // first one's bytes are returned.
                        foreach (Stream s in listaStreamDanfe)
                        {
                            s.Close();
                            s.Dispose();
                        }

                        processadorDanfe.Dispose();

                        return buffer;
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
        /// Método que imprime o Dadnfe simplificado
        /// </summary>
        /// <param name="listaXml"></param>
        /// <returns></returns>
        private byte[] ProcessarImpressaoSimplificada(List<string> listaXml)
        {
            // Same flow as ProcessarImpressao(List) but calls ProcessarDanfeSimplificado and never
            // calls SetarConfigDanfe, so the layout comes only from configuracaoDanfe.LayoutDanfe.
            try
            {
                this.configuracaoDanfe.NumeroDeCopias = 1;
                processadorDanfe = new ProcessadorRelatorio(this.configuracaoDanfe, true);
                
                List<ListaDanfe> listaDanfe = ObterListaDanfe(listaXml);

                processadorDanfe.SetarCnpjImpressao(emitente.CNPJ, this.CnpjDoXml);

                if (processadorDanfe.ProcessarDanfeSimplificado(listaDanfe))
                {
                    List<Stream> listaStreamDanfe = processadorDanfe.GetListDanfeStream();

                    if (listaStreamDanfe.Count > 0)
                    {
                        Stream stream = null;
                        Byte[] buffer = null;

                        stream = listaStreamDanfe[0];
                        buffer = new Byte[stream.Length];
                        stream.Read(buffer, 0, Convert.ToInt32(stream.Length));

                        stream.Close();
                        stream.Dispose();

                        foreach (Stream s in listaStreamDanfe)
                        {
                            s.Close();
                            s.Dispose();
                        }

                        processadorDanfe.Dispose();

                        return buffer;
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
        /// Pairs each XML with its own cancellation flag, which costs one repository lookup for
        /// every document that has an access key.
        /// </summary>
        private List<ListaDanfe> ObterListaDanfe(List<string> lista)
        {
            List<ListaDanfe> imp = new List<ListaDanfe>();

            foreach (var item in lista)
            {
                ListaDanfe l = new ListaDanfe
                {
                    XmlDanfe = item,
                    FlagCancelada = this.ChecarNotaCancelada(item)
                };
                imp.Add(l);
            }

            return imp;
        }

        /// <summary>
        /// Looks for protNFe/infProt/chNFe directly under the root, so only a processed-note
        /// envelope can carry a key. A bare NFe returns false without a database call. The note
        /// counts as cancelled only when the stored authorized note has a non-empty
        /// DocCancelamentoNota.
        /// </summary>
        private bool ChecarNotaCancelada(string xmlDanfe)
        {
            string chaveAcesso = string.Empty;
            XDocument documentoXml = XDocument.Parse(xmlDanfe);
            XElement raiz = documentoXml.Root;
            bool flag_cancelada = false;

            var nfeProtocolo = raiz.Element(XName.Get("protNFe", "http://www.portalfiscal.inf.br/nfe"));

            if (nfeProtocolo != null)
            {
                var infProtocolo = nfeProtocolo.Element(XName.Get("infProt", "http://www.portalfiscal.inf.br/nfe"));
                if (infProtocolo == null) 
                    flag_cancelada = false;
                else
                {
                    var chNfe = infProtocolo.Element(XName.Get("chNFe", "http://www.portalfiscal.inf.br/nfe"));
                    if (chNfe != null)
                        chaveAcesso = chNfe.Value;
                }
            }

            if (!String.IsNullOrEmpty(chaveAcesso))
            {
                NotaFiscal nota = this.repositorioLote.ObterNotaEspecificaAutorizada(chaveAcesso);
                if (nota != null)
                {
                    if (!String.IsNullOrEmpty(nota.DocCancelamentoNota))
                        flag_cancelada = true;
                    else
                        flag_cancelada = false;
                }
                else
                    flag_cancelada = false;
            }
            else
                flag_cancelada = false;

            return flag_cancelada;
        }

        /// <summary>
        /// Single-document overload: the cancellation flag comes from the caller, no layout bytes
        /// are passed to the processor, and only the first stream is closed.
        /// </summary>
        private byte[] ProcessarImpressao(string ArquivoXml,bool flag_cancelada)
        {
            try
            {
                this.configuracaoDanfe.NumeroDeCopias = 1;
                processadorDanfe = new ProcessadorRelatorio(configuracaoDanfe, true); 
                processadorDanfe.SetarCnpjImpressao(emitente.CNPJ,this.CnpjDoXml);
                
                if (processadorDanfe.ProcessarDanfe(ArquivoXml, flag_cancelada))
                {
                    List<Stream> listaStreamDanfe = processadorDanfe.GetListDanfeStream();

                    if (listaStreamDanfe.Count > 0)
                    {
                        Stream stream = null;
                        Byte[] buffer = null;

                        stream = listaStreamDanfe[0];
                        buffer = new Byte[stream.Length];
                        stream.Read(buffer, 0, Convert.ToInt32(stream.Length));

                        stream.Close();
                        stream.Dispose();
                        processadorDanfe.Dispose();

                        return buffer;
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
        /// Método que verifica o tipo de Documento que será impresso.
        /// </summary>
        /// <param name="arquivoXml">XML da Nota</param>
        /// <returns></returns>
        private TipoModeloNF ChecarTipoImpressao(string arquivoXml)
        {
            // Finds the model code in ide/mod. It accepts three root shapes: a processed-note
            // envelope (descends to NFe), an enviNFe batch (uses its first NFe), or a bare NFe. A
            // missing tag throws a ServicoException that names it.
            try
            {
                XElement raiz;
                XDocument doc = XDocument.Parse(arquivoXml);

                if (arquivoXml.Contains("nfeProc"))
                {
                    //FLUXO TEMPORARIO PARA TRATAR ERRO DE IMPRESSAO DE XML COM VERSAO "nfeProc" (CORRIGIDA MANUALMENTE PELO ERP)
                    //COM ISSO, EMITIREMOS A DANFE COM BASE NO NFE DENTRO DO NFEPROC
                    XElement raizNFeProc = doc.Root;
                    raiz = raizNFeProc.Element(XName.Get("NFe", "http://www.portalfiscal.inf.br/nfe"));
                }
                else
                    raiz = doc.Root;

                if (raiz == null)
                    throw new ServicoException("Não foi possível determinar modelo da Nota (tag NFe).");
                //verifica se existe o enviNFe
                XElement infNFe =null;
                if (raiz.Name.LocalName.Equals("enviNFe"))
                {
                    XElement NfeEnvio = raiz.Element(XName.Get("NFe", "http://www.portalfiscal.inf.br/nfe"));
                    if(NfeEnvio!=null)
                    infNFe = NfeEnvio.Element(XName.Get("infNFe", "http://www.portalfiscal.inf.br/nfe"));
                }
                else
                    infNFe = raiz.Element(XName.Get("infNFe", "http://www.portalfiscal.inf.br/nfe"));

                if (infNFe == null)
                    throw new ServicoException("Não foi possível determinar modelo da Nota (tag infNFe).");

                XElement ide = infNFe.Element(XName.Get("ide", "http://www.portalfiscal.inf.br/nfe"));

                if (ide == null)
                    throw new ServicoException("Não foi possível determinar modelo da Nota (tag ide).");
                
                XElement xMod = ide.Element(XName.Get("mod", "http://www.portalfiscal.inf.br/nfe"));

                if (xMod == null)
                    throw new ServicoException("Não foi possível determinar modelo da Nota (tag mod).");

                // An empty mod defaults to NFe. Enum.Parse ignores case, accepts a member name or
                // a numeric string, and throws on any other text.
                return String.IsNullOrEmpty(xMod.Value) ? TipoModeloNF.NFe : (TipoModeloNF)Enum.Parse(typeof(TipoModeloNF), xMod.Value, true);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// NFC-e path: loads the issuer through SetarDadosNFCe, computes cancellation flags for
        /// every document, but prints only the first one. ProcessadorRelatorioNFCe receives the
        /// issuer and that item, not configuracaoDanfe.
        /// </summary>
        private byte[] ProcessarImpressaoDanfeNFCe(string cnpjEmitente, List<string> listaXml, string cfgDanfe)
        {
            try
            {
                this.SetarDadosNFCe(cnpjEmitente, cfgDanfe);

                List<ListaDanfe> listaDanfe = ObterListaDanfe(listaXml);
                
                ListaDanfe danfe = listaDanfe[0];

                ProcessadorRelatorioNFCe processadorNFCe = new ProcessadorRelatorioNFCe(this.emitente, danfe);
                byte[] arrayNfce = processadorNFCe.ImprimirNFCe();
                processadorNFCe.Dispose();

                return arrayNfce;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Wraps the single XML in a one-item list so both inputs share the list overload.
        /// </summary>
        private byte[] ProcessarImpressaoDanfeNFCe(string cnpjEmitente, string arquivoXml, string cfgDanfe)
        {
            try
            {
                List<string> listaXml = new List<string>() { arquivoXml };
                return ProcessarImpressaoDanfeNFCe(cnpjEmitente, listaXml, cfgDanfe);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        private byte[] ProcessarImpressaoDanfeNFCeSimplificada(string cnpjEmitente, List<string> listaXml, string cfgDanfe)
        {
            return null;
        }
        #endregion
        #endregion
        #region Métodos GNRE
        /// <summary>
        /// Método que faz a impressão da guia GNRE (Guia de Recolhimento)
        /// </summary>
        /// <param name="cnpjEmitente"></param>
        /// <param name="arquivoXml"></param>
        /// <returns></returns>
        [WebMethod]
        public byte[] GnreImprimirGuia(string cnpjEmitente, string arquivoXml)
        {
            // Loads the issuer's stored settings and renders the GNRE guide from the XML as given.
            // This web method has no try/catch, so failures are not wrapped in ServicoException as
            // they are in the other web methods.
            this.SetarDadosXml(cnpjEmitente);

            processadorGNRE = new ProcessadorRelatorioGNRE(this.configuracaoDanfe);
            return processadorGNRE.ImprimirGNRE(arquivoXml);
        }
        #endregion

        #region NFCe
        /// <summary>
        /// Loads the issuer for the NFC-e path. When cfgDanfe is empty it returns right after the
        /// lookup. Otherwise a LogoTipoDanfe longer than 300 characters is decoded and written onto
        /// the in-memory emitente.Logotipo, which is how the caller's logo reaches
        /// ProcessadorRelatorioNFCe; shorter values are ignored.
        /// </summary>
        private void SetarDadosNFCe(string cnpjEmitente, string cfgDanfe)
        {
            emitente = repositorioEmitente.ObterPorCNPJ(cnpjEmitente);
            if (emitente == null)
                throw new ServerException("Não foi encontrado nenhum emitente com o cnpj " + cnpjEmitente);
            else
            {
                if (String.IsNullOrEmpty(cfgDanfe))
                    return;
                StringReader stream = new StringReader(cfgDanfe);
                XmlSerializer serializer = new XmlSerializer(typeof(Configuracoes));
                this.configuracaoDanfe = (Configuracoes)serializer.Deserialize(stream);

                if (!String.IsNullOrEmpty(this.configuracaoDanfe.LogoTipoDanfe))
                {
                    if (this.configuracaoDanfe.LogoTipoDanfe.Length > 300)
                        this.emitente.Logotipo = Convert.FromBase64String(this.configuracaoDanfe.LogoTipoDanfe);
                }
            }

        }
        #endregion
    }
}
