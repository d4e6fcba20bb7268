namespace MelleVik.Aplicacao.Sefaz.GnreEnvioLoteProducao {
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.8.9037.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Web.Services.WebServiceBindingAttribute(Name="GnreLoteRecepcaoSoap12", Namespace="http://www.gnre.pe.gov.br/webservice/GnreLoteRecepcao")]
    public partial class GnreLoteRecepcao : System.Web.Services.Protocols.SoapHttpClientProtocol {
        
        private gnreCabecMsg gnreCabecMsgValueField;
        
        /// <remarks/>
        public GnreLoteRecepcao() {
            string urlSetting = System.Configuration.ConfigurationManager.AppSettings["MelleVik.Aplicacao.Sefaz.GnreEnvioLoteProducao"];
            if ((urlSetting != null)) {
                this.Url = urlSetting;
            }
            else {
                this.Url = "http://127.0.0.1:18090/gnre/GnreLoteRecepcao";
            }
        }
        
        public gnreCabecMsg gnreCabecMsgValue {
            get {
                return this.gnreCabecMsgValueField;
            }
            set {
                this.gnreCabecMsgValueField = value;
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapHeaderAttribute("gnreCabecMsgValue", Direction=System.Web.Services.Protocols.SoapHeaderDirection.InOut)]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.gnre.pe.gov.br/webservice/GnreLoteRecepcao/processar", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Bare)]
        [return: System.Xml.Serialization.XmlElementAttribute("processarResult", Namespace="http://www.gnre.pe.gov.br/webservice/GnreLoteRecepcao")]
        public System.Xml.XmlNode processar([System.Xml.Serialization.XmlElementAttribute(Namespace="http://www.gnre.pe.gov.br/webservice/GnreLoteRecepcao")] System.Xml.XmlNode gnreDadosMsg) {
            object[] results = this.Invoke("processar", new object[] {
                        gnreDadosMsg});
            return ((System.Xml.XmlNode)(results[0]));
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.8.9037.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://www.gnre.pe.gov.br/webservice/GnreLoteRecepcao")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="http://www.gnre.pe.gov.br/webservice/GnreLoteRecepcao", IsNullable=false)]
    public partial class gnreCabecMsg : System.Web.Services.Protocols.SoapHeader {
        
        private string versaoDadosField;
        
        /// <remarks/>
        public string versaoDados {
            get {
                return this.versaoDadosField;
            }
            set {
                this.versaoDadosField = value;
            }
        }
    }

    
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.8.9037.0")]
    public delegate void processarCompletedEventHandler(object sender, processarCompletedEventArgs e);
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.8.9037.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class processarCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        private object[] results;
        
        internal processarCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        /// <remarks/>
        public System.Xml.XmlNode Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((System.Xml.XmlNode)(this.results[0]));
            }
        }
    }
}
