namespace MelleVik.Aplicacao.NFSe.Fiorilli
{
    using System;
    using System.CodeDom.Compiler;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Web.Services;
    using System.Xml.Serialization;
    
    
    /// <remarks/>
    [GeneratedCodeAttribute("System.Xml", "4.8.9037.0")]
    [SerializableAttribute()]
    [DebuggerStepThroughAttribute()]
    [DesignerCategoryAttribute("code")]
    [XmlTypeAttribute(AnonymousType=true, Namespace="http://www.abrasf.org.br/nfse.xsd")]
    public class EnviarLoteRpsSincronoResposta
    {
        
        private string numeroLoteField;
        
        private System.DateTime dataRecebimentoField;
        
        private bool dataRecebimentoFieldSpecified;
        
        private string protocoloField;
        
        private EnviarLoteRpsSincronoRespostaListaNfse listaNfseField;
        
        private tcMensagemRetorno[] listaMensagemRetornoField;
        
        private tcMensagemRetornoLote[] listaMensagemRetornoLoteField;
        
        /// <remarks/>
        [XmlElementAttribute(DataType="integer")]
        public string NumeroLote {
            get {
                return this.numeroLoteField;
            }
            set {
                this.numeroLoteField = value;
            }
        }
        
        /// <remarks/>
        public System.DateTime DataRecebimento {
            get {
                return this.dataRecebimentoField;
            }
            set {
                this.dataRecebimentoField = value;
            }
        }
        
        /// <remarks/>
        [XmlIgnoreAttribute()]
        public bool DataRecebimentoSpecified {
            get {
                return this.dataRecebimentoFieldSpecified;
            }
            set {
                this.dataRecebimentoFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        public string Protocolo {
            get {
                return this.protocoloField;
            }
            set {
                this.protocoloField = value;
            }
        }
        
        /// <remarks/>
        public EnviarLoteRpsSincronoRespostaListaNfse ListaNfse {
            get {
                return this.listaNfseField;
            }
            set {
                this.listaNfseField = value;
            }
        }
        
        /// <remarks/>
        [XmlArrayItemAttribute("MensagemRetorno", IsNullable=false)]
        public tcMensagemRetorno[] ListaMensagemRetorno {
            get {
                return this.listaMensagemRetornoField;
            }
            set {
                this.listaMensagemRetornoField = value;
            }
        }
        
        /// <remarks/>
        [XmlArrayItemAttribute("MensagemRetorno", IsNullable=false)]
        public tcMensagemRetornoLote[] ListaMensagemRetornoLote {
            get {
                return this.listaMensagemRetornoLoteField;
            }
            set {
                this.listaMensagemRetornoLoteField = value;
            }
        }
    }
    
    /// <remarks/>
    [GeneratedCodeAttribute("System.Xml", "4.8.9037.0")]
    [SerializableAttribute()]
    [DebuggerStepThroughAttribute()]
    [DesignerCategoryAttribute("code")]
    [XmlTypeAttribute(AnonymousType=true, Namespace="http://www.abrasf.org.br/nfse.xsd")]
    public class EnviarLoteRpsSincronoRespostaListaNfse
    {
        
        private tcCompNfse[] compNfseField;
        
        private tcMensagemRetorno[] listaMensagemAlertaRetornoField;
        
        /// <remarks/>
        [XmlElementAttribute("CompNfse")]
        public tcCompNfse[] CompNfse {
            get {
                return this.compNfseField;
            }
            set {
                this.compNfseField = value;
            }
        }
        
        /// <remarks/>
        [XmlArrayItemAttribute("MensagemRetorno", IsNullable=false)]
        public tcMensagemRetorno[] ListaMensagemAlertaRetorno {
            get {
                return this.listaMensagemAlertaRetornoField;
            }
            set {
                this.listaMensagemAlertaRetornoField = value;
            }
        }
    }
    
    /// <remarks/>
    [GeneratedCodeAttribute("System.Xml", "4.8.9037.0")]
    [SerializableAttribute()]
    [DebuggerStepThroughAttribute()]
    [DesignerCategoryAttribute("code")]
    [XmlTypeAttribute(AnonymousType=true, Namespace="http://www.abrasf.org.br/nfse.xsd")]
    public class ConsultarNfseFaixaEnvio
    {
        
        private tcIdentificacaoPrestador prestadorField;
        
        private ConsultarNfseFaixaEnvioFaixa faixaField;
        
        private int paginaField;
        
        /// <remarks/>
        public tcIdentificacaoPrestador Prestador {
            get {
                return this.prestadorField;
            }
            set {
                this.prestadorField = value;
            }
        }
        
        /// <remarks/>
        public ConsultarNfseFaixaEnvioFaixa Faixa {
            get {
                return this.faixaField;
            }
            set {
                this.faixaField = value;
            }
        }
        
        /// <remarks/>
        public int Pagina {
            get {
                return this.paginaField;
            }
            set {
                this.paginaField = value;
            }
        }
    }
    
    /// <remarks/>
    [GeneratedCodeAttribute("System.Xml", "4.8.9037.0")]
    [SerializableAttribute()]
    [DebuggerStepThroughAttribute()]
    [DesignerCategoryAttribute("code")]
    [XmlTypeAttribute(AnonymousType=true, Namespace="http://www.abrasf.org.br/nfse.xsd")]
    public class ConsultarNfseFaixaEnvioFaixa
    {
        
        private string numeroNfseInicialField;
        
        private string numeroNfseFinalField;
        
        /// <remarks/>
        [XmlElementAttribute(DataType="integer")]
        public string NumeroNfseInicial {
            get {
                return this.numeroNfseInicialField;
            }
            set {
                this.numeroNfseInicialField = value;
            }
        }
        
        /// <remarks/>
        [XmlElementAttribute(DataType="integer")]
        public string NumeroNfseFinal {
            get {
                return this.numeroNfseFinalField;
            }
            set {
                this.numeroNfseFinalField = value;
            }
        }
    }
    
    /// <remarks/>
    [GeneratedCodeAttribute("System.Xml", "4.8.9037.0")]
    [SerializableAttribute()]
    [DebuggerStepThroughAttribute()]
    [DesignerCategoryAttribute("code")]
    [XmlTypeAttribute(AnonymousType=true, Namespace="http://www.abrasf.org.br/nfse.xsd")]
    public class ConsultarNfseFaixaResposta
    {
        
        private ConsultarNfseFaixaRespostaListaNfse listaNfseField;
        
        private tcMensagemRetorno[] listaMensagemRetornoField;
        
        /// <remarks/>
        public ConsultarNfseFaixaRespostaListaNfse ListaNfse {
            get {
                return this.listaNfseField;
            }
            set {
                this.listaNfseField = value;
            }
        }
        
        /// <remarks/>
        [XmlArrayItemAttribute("MensagemRetorno", IsNullable=false)]
        public tcMensagemRetorno[] ListaMensagemRetorno {
            get {
                return this.listaMensagemRetornoField;
            }
            set {
                this.listaMensagemRetornoField = value;
            }
        }
    }
    
    /// <remarks/>
    [GeneratedCodeAttribute("System.Xml", "4.8.9037.0")]
    [SerializableAttribute()]
    [DebuggerStepThroughAttribute()]
    [DesignerCategoryAttribute("code")]
    [XmlTypeAttribute(AnonymousType=true, Namespace="http://www.abrasf.org.br/nfse.xsd")]
    public class ConsultarNfseFaixaRespostaListaNfse
    {
        
        private tcCompNfse[] compNfseField;
        
        private int proximaPaginaField;
        
        private bool proximaPaginaFieldSpecified;
        
        /// <remarks/>
        [XmlElementAttribute("CompNfse")]
        public tcCompNfse[] CompNfse {
            get {
                return this.compNfseField;
            }
            set {
                this.compNfseField = value;
            }
        }
        
        /// <remarks/>
        public int ProximaPagina {
            get {
                return this.proximaPaginaField;
            }
            set {
                this.proximaPaginaField = value;
            }
        }
        
        /// <remarks/>
        [XmlIgnoreAttribute()]
        public bool ProximaPaginaSpecified {
            get {
                return this.proximaPaginaFieldSpecified;
            }
            set {
                this.proximaPaginaFieldSpecified = value;
            }
        }
    }
    
    /// <remarks/>
    [GeneratedCodeAttribute("System.Web.Services", "4.8.9037.0")]
    [DebuggerStepThroughAttribute()]
    [DesignerCategoryAttribute("code")]
    public class consultarNfseServicoTomadoCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        private object[] results;
        
        internal consultarNfseServicoTomadoCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        /// <remarks/>
        public ConsultarNfseServicoTomadoResposta Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((ConsultarNfseServicoTomadoResposta)(this.results[0]));
            }
        }
    }
    
    /// <remarks/>
    [GeneratedCodeAttribute("System.Web.Services", "4.8.9037.0")]
    [DebuggerStepThroughAttribute()]
    [DesignerCategoryAttribute("code")]
    public class consultarNfsePorRpsCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        private object[] results;
        
        internal consultarNfsePorRpsCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        /// <remarks/>
        public ConsultarNfseRpsResposta Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((ConsultarNfseRpsResposta)(this.results[0]));
            }
        }
    }
    
    /// <remarks/>
    [GeneratedCodeAttribute("System.Web.Services", "4.8.9037.0")]
    [DebuggerStepThroughAttribute()]
    [DesignerCategoryAttribute("code")]
    public class recepcionarLoteRpsCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        private object[] results;
        
        internal recepcionarLoteRpsCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        /// <remarks/>
        public EnviarLoteRpsResposta Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((EnviarLoteRpsResposta)(this.results[0]));
            }
        }
    }
    
    /// <remarks/>
    [GeneratedCodeAttribute("System.Web.Services", "4.8.9037.0")]
    [DebuggerStepThroughAttribute()]
    [DesignerCategoryAttribute("code")]
    public class consultarNfseServicoPrestadoCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        private object[] results;
        
        internal consultarNfseServicoPrestadoCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        /// <remarks/>
        public ConsultarNfseServicoPrestadoResposta Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((ConsultarNfseServicoPrestadoResposta)(this.results[0]));
            }
        }
    }
    
    /// <remarks/>
    [GeneratedCodeAttribute("System.Web.Services", "4.8.9037.0")]
    [DebuggerStepThroughAttribute()]
    [DesignerCategoryAttribute("code")]
    public class gerarNfseCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        private object[] results;
        
        internal gerarNfseCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        /// <remarks/>
        public GerarNfseResposta Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((GerarNfseResposta)(this.results[0]));
            }
        }
    }
    
    /// <remarks/>
    [GeneratedCodeAttribute("System.Web.Services", "4.8.9037.0")]
    [DebuggerStepThroughAttribute()]
    [DesignerCategoryAttribute("code")]
    public class cancelarNfseCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        private object[] results;
        
        internal cancelarNfseCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        /// <remarks/>
        public CancelarNfseResposta Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((CancelarNfseResposta)(this.results[0]));
            }
        }
    }
    
    /// <remarks/>
    [GeneratedCodeAttribute("System.Web.Services", "4.8.9037.0")]
    [DebuggerStepThroughAttribute()]
    [DesignerCategoryAttribute("code")]
    public class substituirNfseCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        private object[] results;
        
        internal substituirNfseCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        /// <remarks/>
        public SubstituirNfseResposta Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((SubstituirNfseResposta)(this.results[0]));
            }
        }
    }
    
    /// <remarks/>
    [GeneratedCodeAttribute("System.Web.Services", "4.8.9037.0")]
    [DebuggerStepThroughAttribute()]
    [DesignerCategoryAttribute("code")]
    public class consultarLoteRpsCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        private object[] results;
        
        internal consultarLoteRpsCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        /// <remarks/>
        public ConsultarLoteRpsResposta Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((ConsultarLoteRpsResposta)(this.results[0]));
            }
        }
    }
    
    /// <remarks/>
    [GeneratedCodeAttribute("System.Web.Services", "4.8.9037.0")]
    [DebuggerStepThroughAttribute()]
    [DesignerCategoryAttribute("code")]
    public class recepcionarLoteRpsSincronoCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        private object[] results;
        
        internal recepcionarLoteRpsSincronoCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        /// <remarks/>
        public EnviarLoteRpsSincronoResposta Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((EnviarLoteRpsSincronoResposta)(this.results[0]));
            }
        }
    }
    
    /// <remarks/>
    [GeneratedCodeAttribute("System.Web.Services", "4.8.9037.0")]
    [DebuggerStepThroughAttribute()]
    [DesignerCategoryAttribute("code")]
    public class consultarNfsePorFaixaCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        private object[] results;
        
        internal consultarNfsePorFaixaCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        /// <remarks/>
        public ConsultarNfseFaixaResposta Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((ConsultarNfseFaixaResposta)(this.results[0]));
            }
        }
    }
}
