/*
 * Sends a request to the state SEFAZ to inutilizar a range of NF-e or NFC-e numbers for an emitter
 * stored in the database, and returns the outcome as a ResultInutilizacaoNFe XML string.
 * InutilizarNFe builds and signs the request from separate parameters. InutilizarNFeXml takes the
 * caller's XML, reads its model and signs it again. Both then pass the XML to
 * RealizarInutilizacaoNFe. The steps share state through instance fields: tipoModeloNF must be set
 * before SetarDados, and SetarDados loads the emitter, certificate, environment and endpoint that
 * every later step reads. Lookup and validation failures are thrown to the caller, while failures
 * during sending come back as an Erro result.
 */
using MelleVik.Aplicacao.Processador;
using MelleVik.Modelo.Entidades;
using WebService = MelleVik.Modelo.Entidades.WebService;
using MelleVik.Modelo.Repositorios;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Web.Services;
using System.Xml.Linq;
using MelleVik.Aplicacao.Sefaz;
using System.Security.Cryptography.X509Certificates;



namespace MelleVik.Aplicacao.ServicoWCF
{
    [WebService(Namespace = "http://MelleVik.WebServices/InutilizacaoNFe")]
    [WebServiceBinding(ConformsTo = WsiProfiles.BasicProfile1_1)]
    [ToolboxItem(false)]
    public class InutilizacaoNFe : WebServicePadrao
    {
        /// <summary>
        /// Resolved once in the constructor and used by SetarDados to find the emitter by CNPJ.
        /// </summary>
        private IRepositorioEmitente repositorioEmitente;
        private IRepositorioWebService repositorioWebService;
        private Emitente emitente;
        private WebService webService;
        private Certificado certificado;
        private TipoAmbiente tipoAmbiente;
        private ConfiguracaoProxy proxy;

        /// <summary>
        /// Set only by InutilizarNFe; InutilizarNFeXml leaves them untouched because its XML
        /// already carries these values.
        /// </summary>
        private int anoInutilizacao;
        private string serie;
        private int numeroInicial;
        private int numeroFinal;
        private string motivoInutilizacao;
        /// <summary>
        /// Loaded at the end of SetarDados and used for signing, both by GeradorXml and by
        /// AssinarXML.
        /// </summary>
        private X509Certificate2 certificadoX509;
        /// <summary>
        /// Decides in SetarDados whether the NF-e or the NFC-e inutilização endpoint is used, and
        /// is cast to int for the Id, so it must be assigned before SetarDados runs.
        /// </summary>
        private TipoModeloNF tipoModeloNF;
        
        /// <summary>
        /// Each instance builds its own Registry, which opens a database session; invalid
        /// connection settings make the Registry constructor throw an ApplicationException, so no
        /// service object is created.
        /// </summary>
        public InutilizacaoNFe()
        {
            Registry r = new Registry();
            repositorioEmitente = r.ObterDependencia<IRepositorioEmitente>();
            repositorioWebService = r.ObterDependencia<IRepositorioWebService>();
        }

        /// <summary>
        /// The proxy is only handed on to the SEFAZ client; the parameterless constructor leaves it
        /// null.
        /// </summary>
        public InutilizacaoNFe(ConfiguracaoProxy _proxy)
            : this()
        {
            proxy = _proxy;
        }
        
        /// <summary>
        /// The model is fixed to NF-e before SetarDados so that the NF-e endpoint is chosen. Errors
        /// from SetarDados and ValidarDados escape as exceptions rather than as an Erro result.
        /// </summary>
        public string InutilizarNFe(string _cnpj, string _nomeCertificado, int _tipoAmbiente, int _anoInutilizacao, string _serie, int _numeroInicial, int _numeroFinal, string _motivoInutilizacao)
        {
            anoInutilizacao = _anoInutilizacao;
            serie = _serie;
            numeroInicial = _numeroInicial;
            numeroFinal = _numeroFinal;
            motivoInutilizacao = _motivoInutilizacao;
            tipoModeloNF = TipoModeloNF.NFe;
            SetarDados(_cnpj, _nomeCertificado, _tipoAmbiente);
            // Validation also shortens the year, and GerarXmlInutilizacao needs that two-digit
            // year for the Id.
            ValidarDados();
            
            string xmlInutilizacao = GerarXmlInutilizacao();

            return RealizarInutilizacaoNFe(_tipoAmbiente, xmlInutilizacao);
        }

        /// <summary>
        /// The model comes from the mod element of the supplied XML, so it must be read before
        /// SetarDados picks the endpoint. Year, series and range are sent as given, without
        /// ValidarDados.
        /// </summary>
        public string InutilizarNFeXml(string _cnpj, string _nomeCertificado, int _tipoAmbiente, string _xmlInutilizacao)
        {
            ObterDadosXml(_xmlInutilizacao);
            SetarDados(_cnpj, _nomeCertificado, _tipoAmbiente);
            string xmlInutilizacao = AssinarXML(_xmlInutilizacao);

            return RealizarInutilizacaoNFe(_tipoAmbiente, xmlInutilizacao);
        }

        /// <summary>
        /// Reads emitente, certificado, webService and tipoModeloNF from the fields, so SetarDados
        /// must have run first. Every exception, including certificate problems, becomes an Erro
        /// result carrying the exception message.
        /// </summary>
        public string RealizarInutilizacaoNFe(int _tipoAmbiente, string _xmlInutilizacao)
        {
            try
            {
                OnStartProcessing("Ínicio: Inutilizar NFe");

                // Throws when the certificate cannot be loaded; otherwise yields an expiry notice
                // or an empty string.
                string msgCertificado = VerificarValidadeCertificado();

                // realiza a comunicacao com o webservice
                Sefaz.RetornoInutilizacao retInut;

                try
                {
                    
                    // The client receives the emitter, the certificate loaded again from its
                    // stored settings, the endpoint URL found by SetarDados, the proxy and the
                    // already signed XML.
                    var inut = new Sefaz.InutilizacaoNFe(emitente, new CertificadoX509().ObterCertificadoX509(certificado), webService.URL, proxy, _xmlInutilizacao, tipoModeloNF);
                    
                    OnStartProcessing("Ínicio: Inutilizar NFe - Comunicação WebService");
                    retInut = inut.InutilizarNFe();
                    OnEndProcessing("Fim: Inutilizar NFe - Comunicação WebService");
                }
                catch (Exception ex)
                {
                    // The inner end notice is raised here as well, so start and end stay paired on
                    // failure; the rewrapped exception then reaches the outer catch, which raises
                    // the overall end notice.
                    OnEndProcessing("Fim: Inutilizar NFe - Comunicação WebService");
                    throw new ServicoException(string.Format("Não foi possível realizar a inutilização: {0}", ex.Message));
                }

                // Ok means only that the exchange finished; the SEFAZ answer code travels as text
                // in the third argument, so a rejection by SEFAZ still returns status Ok.
                ResultInutilizacaoNFe result = new ResultInutilizacaoNFe(StatusConsultaNFe.Ok, retInut.Mensagem, retInut.Status.ToString(), retInut.xmlRetorno);

                OnEndProcessing("Fim: Inutilizar NFe");

                return result.ToString();
            }
            catch (Exception x)
            {
                OnEndProcessing("Fim: Inutilizar NFe");
                ResultInutilizacaoNFe result = new ResultInutilizacaoNFe(StatusConsultaNFe.Erro, x.Message, string.Empty, string.Empty);
                return result.ToString();
            }
        }

        /// <summary>
        /// Order matters: the emitter supplies the certificate list and the state, and tipoModeloNF
        /// chooses the endpoint type. Certificate names are compared exactly, and the first match
        /// wins.
        /// </summary>
        private void SetarDados(string cnpj, string nomeCertificado, int tipoAmbiente)
        {
            emitente = repositorioEmitente.ObterPorCNPJ(cnpj);

            if (emitente == null)
                throw new ServicoException(string.Format("Nao foi encontrado nenhum emitente com o CNPJ: {0}", cnpj));

            // obtem os dados do certificado
            certificado = emitente.ListaDeCertificados.Where(x => x.Nome == nomeCertificado).FirstOrDefault<Certificado>();

            if (certificado == null)
                throw new ServicoException(string.Format("Nao foi encontrado nenhum Certificado com o nome {0} para o emitente: {1} - {2}", nomeCertificado, emitente.RazaoSocial, emitente.CNPJ));

            // obtem o ambiente de homologacao/producao
            this.tipoAmbiente = (TipoAmbiente)Enum.Parse(typeof(TipoAmbiente), tipoAmbiente.ToString());

            if (this.tipoModeloNF == TipoModeloNF.NFCe)
                this.webService = repositorioWebService.ObterWebServiceEstado(emitente.Estado, this.tipoAmbiente, TipoServico.Normal, TipoWebService.NfceInutilizacao, emitente.VersaoSchema);
            else
                this.webService = repositorioWebService.ObterWebServiceEstado(emitente.Estado, this.tipoAmbiente, TipoServico.Normal, TipoWebService.NFeInutilizacao, emitente.VersaoSchema);

            if (webService == null)
                throw new ServicoException(string.Format("Nao foi localizado nenhum Web Service com os dados informados"));

            try
            {
                // Loaded once here for signing; a store or access error becomes a ServicoException
                // naming the certificate and its location type.
                certificadoX509 = new CertificadoX509().ObterCertificadoX509(certificado);
            }
            catch (Exception x)
            {
                throw new ServicoException(string.Format("Nao foi possivel acessar o certificadoX509 \"{0}\" em {3}\\nMy. Mensagem: {1} {2}", certificado.Nome, x.Message, x.StackTrace, certificado.TipoLocal));
            }
        }

        /// <summary>
        /// The check date is today moved one month ahead, with the day capped at 28 so that the
        /// date always exists: called on the 30th of December it is the 28th of January of the next
        /// year. An expiry on or before that date yields the notice.
        /// </summary>
        private string VerificarValidadeCertificado()
        {
            try
            {
                var dataVencimento = new CertificadoX509().ObterCertificadoX509(certificado).GetExpirationDateString();
                var dataAtual = new DateTime(DateTime.Now.Month == 12 ? DateTime.Now.Year + 1 : DateTime.Now.Year,
                                             DateTime.Now.Month == 12 ? 1 : DateTime.Now.Month + 1,
                                             DateTime.Now.Day > 28 ? 28 : DateTime.Now.Day).Date;

                //Se nao for possivel verificar a data de vencimento, prosseguimos com a operacao
                try
                {
                    // Time of day is dropped on both sides, so an expiry falling on the check date
                    // itself already produces the notice.
                    if (dataAtual.Date >= Convert.ToDateTime(dataVencimento).Date)
                    {
                        return string.Format(" Certificado digital vence em: {0}", dataVencimento);
                    }
                }
                catch (Exception)
                {
                }

                return string.Empty;
            }
            catch (Exception x)
            {
                throw new ServicoException(string.Format("Não foi possível verificar a validade do certificado digital. {0}{1}", x.Message, x.InnerException != null ? x.InnerException.Message : x.StackTrace));
            }
        }

        private void ValidarDados()
        {
            if (anoInutilizacao == 0)
                throw new ServicoException(string.Format("Ano de Inutilização deve ser informado. Enviado: {0}", anoInutilizacao));

            // A four-digit year keeps its last two digits, for example 1234 becomes 34; a year of
            // any other length is left as given.
            if (anoInutilizacao.ToString().Length == 4)
                anoInutilizacao = Convert.ToInt32(anoInutilizacao.ToString().Substring(2, 2));

            // Equal start and end numbers are allowed, which covers a single number.
            if (numeroFinal < numeroInicial)
                throw new ServicoException(string.Format("Numero Final ({0}) não ser menor que o Inicial ({1})", numeroFinal, numeroInicial));

            // A null reason throws NullReferenceException here rather than a ServicoException.
            if (motivoInutilizacao.Length < 15)
                throw new ServicoException("Motivo da Inutilização deve ter no mínimo 15 caracteres");
        }

        private void ObterDadosXml(string _xmlInutilizacao)
        {
            // infInut is looked up as a direct child of the root in the NF-e namespace, so the
            // root is expected to be the inutNFe element.
            var doc = XDocument.Parse(_xmlInutilizacao);

            //infInut
            var eInfInut = doc.Root.Element(System.Xml.Linq.XName.Get("{http://www.portalfiscal.inf.br/nfe}infInut"));

            ServicoException.LancarSetNulo(eInfInut, "Não foi possível localizar o elemento 'infInut' no xml enviado");

            //mod
            var elemmod = eInfInut.Element(System.Xml.Linq.XName.Get("{http://www.portalfiscal.inf.br/nfe}mod"));

            // Without a mod element, elemmod is null and reading Value throws
            // NullReferenceException.
            string elM = elemmod.Value;

            //model
            tipoModeloNF = (TipoModeloNF)Enum.Parse(typeof(TipoModeloNF), elM, true);
        }

        private String GerarXmlInutilizacao()
        {
            // The Id joins ID, the IBGE state code, the two-digit year, the CNPJ padded to 14, the
            // model number, the series padded to 3 and both numbers padded to 9; serie "1" and
            // numeroInicial 5 give 001 and 000000005. PadLeft never truncates, so longer values
            // make the Id longer.
            var id = string.Format("ID{0}{1}{2}{3}{4}{5}{6}", Sefaz.Util.ObtemCodEstadoIbge(emitente.Estado).ToString(), anoInutilizacao, emitente.CNPJ.PadLeft(14, '0'), (int)tipoModeloNF, serie.PadLeft(3, '0'), numeroInicial.ToString().PadLeft(9, '0'), numeroFinal.ToString().PadLeft(9, '0'));

            GeradorXml gerador = new GeradorXml(id, (int)tipoAmbiente, anoInutilizacao, emitente.CNPJ, serie, numeroInicial, numeroFinal, motivoInutilizacao, certificadoX509, emitente, tipoModeloNF);
            return gerador.GeraXmlInutilizacao();
        }

        /// <summary>
        /// Checks the structure, removes any old Signature, signs the root with a reference to the
        /// Id, and returns the signed root without an XML declaration.
        /// </summary>
        private string AssinarXML(string xmlInutilizacao)
        {
            var doc = XDocument.Parse(xmlInutilizacao);

            //inutNFe
            var elemNFe = doc.Root.Elements(System.Xml.Linq.XName.Get("{http://www.portalfiscal.inf.br/nfe}inutNFe"));
            // Counts inutNFe children of the root; when the root itself is inutNFe the count is
            // zero and the check passes.
            if (elemNFe.Count() > 1)
            {
                throw new ServicoException("Existe mais de uma tag 'inutNFe' enviada. Só é possível enviar um evento de inutilização de cada vez.");
            }

            //infInut
            var eInfInut = doc.Root.Element(System.Xml.Linq.XName.Get("{http://www.portalfiscal.inf.br/nfe}infInut"));
            ServicoException.LancarSetNulo(eInfInut, "Não foi encontrado a tag \'infInut\' no xml de inutilização.");

            var attIdCanc = eInfInut.Attribute("Id");
            ServicoException.LancarSetNulo(attIdCanc, "Não foi encontrado o atributdo \'Id\' do elemento \'infInut\' no xml de inutilização.");

            if (string.IsNullOrEmpty(attIdCanc.Value))
            {
                throw new ServicoException("Não foi encontrado valor no atributo \'ID\' do xml de inutilização.");
            }

            //Signature
            var eSignature = doc.Root.Element(System.Xml.Linq.XName.Get("{http://www.w3.org/2000/09/xmldsig#}Signature"));
            // Any existing signature is removed so that the new signature is the only one.
            if(eSignature != null)
            {
                eSignature.Remove();
            }

            // ReadOuterXml over a reader on the root gives the element markup without the XML
            // declaration.
            var readerXmlInut = doc.Root.CreateReader();
            readerXmlInut.MoveToContent();
            String xmlInut = readerXmlInut.ReadOuterXml();

            var assinador = new Sefaz.ValidadorSchema.AssinadorArquivoXml(certificadoX509, xmlInut);
            var elementReferenceId =  "#" + attIdCanc.Value;
            var xmlInutAssinado = assinador.AssinarMensagemXml(elementReferenceId);

            eInfInut.Remove();

            //Mudando Encoding para envio
            var docinutAssinado = XDocument.Parse(xmlInutAssinado);
            var elInutAssinado = docinutAssinado.Root;

            // An XDocument holds a single root, so the old root is removed before the signed one
            // is added.
            doc.Root.Remove();
            doc.Add(elInutAssinado);

            var reader = doc.Root.CreateReader();
            reader.MoveToContent();
            string xmlFinal = reader.ReadOuterXml();

            return xmlFinal;
        }

    }
}
