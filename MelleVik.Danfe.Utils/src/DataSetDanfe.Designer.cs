namespace MelleVik.Danfe.Utils {
    
    
    /// <summary>
    ///Represents a strongly typed in-memory cache of data.
    ///</summary>
    [global::System.Serializable()]
    [global::System.ComponentModel.DesignerCategoryAttribute("code")]
    [global::System.ComponentModel.ToolboxItem(true)]
    [global::System.Xml.Serialization.XmlSchemaProviderAttribute("GetTypedDataSetSchema")]
    [global::System.Xml.Serialization.XmlRootAttribute("DataSetDanfe")]
    [global::System.ComponentModel.Design.HelpKeywordAttribute("vs.data.DataSet")]
    public partial class DataSetDanfe : global::System.Data.DataSet {
        public delegate void ICMSRowChangeEventHandler(object sender, ICMSRowChangeEvent e);

        public delegate void IdentificacaoNFRowChangeEventHandler(object sender, IdentificacaoNFRowChangeEvent e);

        public delegate void IPIRowChangeEventHandler(object sender, IPIRowChangeEvent e);

        public delegate void ItensRowChangeEventHandler(object sender, ItensRowChangeEvent e);

        public delegate void NotaFiscalRowChangeEventHandler(object sender, NotaFiscalRowChangeEvent e);

        public delegate void DestinatarioRowChangeEventHandler(object sender, DestinatarioRowChangeEvent e);

        public delegate void EmitenteRowChangeEventHandler(object sender, EmitenteRowChangeEvent e);

        public delegate void LocalRetiradaRowChangeEventHandler(object sender, LocalRetiradaRowChangeEvent e);

        public delegate void TotalICMSRowChangeEventHandler(object sender, TotalICMSRowChangeEvent e);

        public delegate void TotalISSQNRowChangeEventHandler(object sender, TotalISSQNRowChangeEvent e);

        public delegate void TotalRetencoesRowChangeEventHandler(object sender, TotalRetencoesRowChangeEvent e);

        public delegate void TransportadoraRowChangeEventHandler(object sender, TransportadoraRowChangeEvent e);

        public delegate void FaturaRowChangeEventHandler(object sender, FaturaRowChangeEvent e);

        public delegate void DuplicatasRowChangeEventHandler(object sender, DuplicatasRowChangeEvent e);

        public delegate void ObservacoesRowChangeEventHandler(object sender, ObservacoesRowChangeEvent e);

        public delegate void LocalEntregaRowChangeEventHandler(object sender, LocalEntregaRowChangeEvent e);

        public delegate void InformacaoAdicionalRowChangeEventHandler(object sender, InformacaoAdicionalRowChangeEvent e);

        public delegate void ExportacaoRowChangeEventHandler(object sender, ExportacaoRowChangeEvent e);

        public delegate void VolumesRowChangeEventHandler(object sender, VolumesRowChangeEvent e);

        public delegate void LacresRowChangeEventHandler(object sender, LacresRowChangeEvent e);
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Design.TypedDataSetGenerator", "15.0.0.0")]
        public DataSetDanfe() {
            this.BeginInit();
            this.InitClass();
            global::System.ComponentModel.CollectionChangeEventHandler schemaChangedHandler1 = new global::System.ComponentModel.CollectionChangeEventHandler(this.SchemaChanged);
            base.Tables.CollectionChanged += schemaChangedHandler1;
            base.Relations.CollectionChanged += schemaChangedHandler1;
            this.EndInit();
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Design.TypedDataSetGenerator", "15.0.0.0")]
        protected DataSetDanfe(global::System.Runtime.Serialization.SerializationInfo info, global::System.Runtime.Serialization.StreamingContext context) : 
                base(info, context, false) {
            if ((this.IsBinarySerialized(info, context) == true)) {
                this.InitVars(false);
                global::System.ComponentModel.CollectionChangeEventHandler schemaChangedHandler1 = new global::System.ComponentModel.CollectionChangeEventHandler(this.SchemaChanged);
                this.Tables.CollectionChanged += schemaChangedHandler1;
                this.Relations.CollectionChanged += schemaChangedHandler1;
                return;
            }
            string strSchema = ((string)(info.GetValue("XmlSchema", typeof(string))));
            if ((strSchema != null)) {
                global::System.Data.DataSet ds = new global::System.Data.DataSet();
                ds.ReadXmlSchema(new global::System.Xml.XmlTextReader(new global::System.IO.StringReader(strSchema)));
                if ((ds.Tables["ICMS"] != null)) {
                    base.Tables.Add(new ICMSDataTable(ds.Tables["ICMS"]));
                }
                if ((ds.Tables["IdentificacaoNF"] != null)) {
                    base.Tables.Add(new IdentificacaoNFDataTable(ds.Tables["IdentificacaoNF"]));
                }
                if ((ds.Tables["IPI"] != null)) {
                    base.Tables.Add(new IPIDataTable(ds.Tables["IPI"]));
                }
                if ((ds.Tables["Itens"] != null)) {
                    base.Tables.Add(new ItensDataTable(ds.Tables["Itens"]));
                }
                if ((ds.Tables["NotaFiscal"] != null)) {
                    base.Tables.Add(new NotaFiscalDataTable(ds.Tables["NotaFiscal"]));
                }
                if ((ds.Tables["Destinatario"] != null)) {
                    base.Tables.Add(new DestinatarioDataTable(ds.Tables["Destinatario"]));
                }
                if ((ds.Tables["Emitente"] != null)) {
                    base.Tables.Add(new EmitenteDataTable(ds.Tables["Emitente"]));
                }
                if ((ds.Tables["LocalRetirada"] != null)) {
                    base.Tables.Add(new LocalRetiradaDataTable(ds.Tables["LocalRetirada"]));
                }
                if ((ds.Tables["TotalICMS"] != null)) {
                    base.Tables.Add(new TotalICMSDataTable(ds.Tables["TotalICMS"]));
                }
                if ((ds.Tables["TotalISSQN"] != null)) {
                    base.Tables.Add(new TotalISSQNDataTable(ds.Tables["TotalISSQN"]));
                }
                if ((ds.Tables["TotalRetencoes"] != null)) {
                    base.Tables.Add(new TotalRetencoesDataTable(ds.Tables["TotalRetencoes"]));
                }
                if ((ds.Tables["Transportadora"] != null)) {
                    base.Tables.Add(new TransportadoraDataTable(ds.Tables["Transportadora"]));
                }
                if ((ds.Tables["Fatura"] != null)) {
                    base.Tables.Add(new FaturaDataTable(ds.Tables["Fatura"]));
                }
                if ((ds.Tables["Duplicatas"] != null)) {
                    base.Tables.Add(new DuplicatasDataTable(ds.Tables["Duplicatas"]));
                }
                if ((ds.Tables["Observacoes"] != null)) {
                    base.Tables.Add(new ObservacoesDataTable(ds.Tables["Observacoes"]));
                }
                if ((ds.Tables["LocalEntrega"] != null)) {
                    base.Tables.Add(new LocalEntregaDataTable(ds.Tables["LocalEntrega"]));
                }
                if ((ds.Tables["InformacaoAdicional"] != null)) {
                    base.Tables.Add(new InformacaoAdicionalDataTable(ds.Tables["InformacaoAdicional"]));
                }
                if ((ds.Tables["Exportacao"] != null)) {
                    base.Tables.Add(new ExportacaoDataTable(ds.Tables["Exportacao"]));
                }
                if ((ds.Tables["Volumes"] != null)) {
                    base.Tables.Add(new VolumesDataTable(ds.Tables["Volumes"]));
                }
                if ((ds.Tables["Lacres"] != null)) {
                    base.Tables.Add(new LacresDataTable(ds.Tables["Lacres"]));
                }
                this.DataSetName = ds.DataSetName;
                this.Prefix = ds.Prefix;
                this.Namespace = ds.Namespace;
                this.Locale = ds.Locale;
                this.CaseSensitive = ds.CaseSensitive;
                this.EnforceConstraints = ds.EnforceConstraints;
                this.Merge(ds, false, global::System.Data.MissingSchemaAction.Add);
                this.InitVars();
            }
            else {
                this.InitClass();
            }
            this.GetSerializationData(info, context);
            global::System.ComponentModel.CollectionChangeEventHandler schemaChangedHandler = new global::System.ComponentModel.CollectionChangeEventHandler(this.SchemaChanged);
            base.Tables.CollectionChanged += schemaChangedHandler;
            base.Relations.CollectionChanged += schemaChangedHandler;
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Design.TypedDataSetGenerator", "15.0.0.0")]
        public ICMSDataTable ICMS {
            get {
                return this.tableICMS;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Design.TypedDataSetGenerator", "15.0.0.0")]
        public IdentificacaoNFDataTable IdentificacaoNF {
            get {
                return this.tableIdentificacaoNF;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Design.TypedDataSetGenerator", "15.0.0.0")]
        public IPIDataTable IPI {
            get {
                return this.tableIPI;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Design.TypedDataSetGenerator", "15.0.0.0")]
        public ItensDataTable Itens {
            get {
                return this.tableItens;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Design.TypedDataSetGenerator", "15.0.0.0")]
        public NotaFiscalDataTable NotaFiscal {
            get {
                return this.tableNotaFiscal;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Design.TypedDataSetGenerator", "15.0.0.0")]
        public DestinatarioDataTable Destinatario {
            get {
                return this.tableDestinatario;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Design.TypedDataSetGenerator", "15.0.0.0")]
        public EmitenteDataTable Emitente {
            get {
                return this.tableEmitente;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Design.TypedDataSetGenerator", "15.0.0.0")]
        public LocalRetiradaDataTable LocalRetirada {
            get {
                return this.tableLocalRetirada;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Design.TypedDataSetGenerator", "15.0.0.0")]
        public TotalICMSDataTable TotalICMS {
            get {
                return this.tableTotalICMS;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Design.TypedDataSetGenerator", "15.0.0.0")]
        public TotalISSQNDataTable TotalISSQN {
            get {
                return this.tableTotalISSQN;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Design.TypedDataSetGenerator", "15.0.0.0")]
        public TotalRetencoesDataTable TotalRetencoes {
            get {
                return this.tableTotalRetencoes;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Design.TypedDataSetGenerator", "15.0.0.0")]
        public TransportadoraDataTable Transportadora {
            get {
                return this.tableTransportadora;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Design.TypedDataSetGenerator", "15.0.0.0")]
        public FaturaDataTable Fatura {
            get {
                return this.tableFatura;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Design.TypedDataSetGenerator", "15.0.0.0")]
        public DuplicatasDataTable Duplicatas {
            get {
                return this.tableDuplicatas;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Design.TypedDataSetGenerator", "15.0.0.0")]
        public ObservacoesDataTable Observacoes {
            get {
                return this.tableObservacoes;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Design.TypedDataSetGenerator", "15.0.0.0")]
        public LocalEntregaDataTable LocalEntrega {
            get {
                return this.tableLocalEntrega;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Design.TypedDataSetGenerator", "15.0.0.0")]
        public InformacaoAdicionalDataTable InformacaoAdicional {
            get {
                return this.tableInformacaoAdicional;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Design.TypedDataSetGenerator", "15.0.0.0")]
        public ExportacaoDataTable Exportacao {
            get {
                return this.tableExportacao;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Design.TypedDataSetGenerator", "15.0.0.0")]
        public VolumesDataTable Volumes {
            get {
                return this.tableVolumes;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Design.TypedDataSetGenerator", "15.0.0.0")]
        public LacresDataTable Lacres {
            get {
                return this.tableLacres;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Design.TypedDataSetGenerator", "15.0.0.0")]
        public override global::System.Data.DataSet Clone() {
            DataSetDanfe cln = ((DataSetDanfe)(base.Clone()));
            cln.InitVars();
            return cln;
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Design.TypedDataSetGenerator", "15.0.0.0")]
        protected override bool ShouldSerializeTables() {
            return false;
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Design.TypedDataSetGenerator", "15.0.0.0")]
        protected override bool ShouldSerializeRelations() {
            return false;
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Design.TypedDataSetGenerator", "15.0.0.0")]
        protected override void ReadXmlSerializable(global::System.Xml.XmlReader reader) {
            this.Reset();
            global::System.Data.DataSet ds = new global::System.Data.DataSet();
            ds.ReadXml(reader);
            if ((ds.Tables["ICMS"] != null)) {
                base.Tables.Add(new ICMSDataTable(ds.Tables["ICMS"]));
            }
            if ((ds.Tables["IdentificacaoNF"] != null)) {
                base.Tables.Add(new IdentificacaoNFDataTable(ds.Tables["IdentificacaoNF"]));
            }
            if ((ds.Tables["IPI"] != null)) {
                base.Tables.Add(new IPIDataTable(ds.Tables["IPI"]));
            }
            if ((ds.Tables["Itens"] != null)) {
                base.Tables.Add(new ItensDataTable(ds.Tables["Itens"]));
            }
            if ((ds.Tables["NotaFiscal"] != null)) {
                base.Tables.Add(new NotaFiscalDataTable(ds.Tables["NotaFiscal"]));
            }
            if ((ds.Tables["Destinatario"] != null)) {
                base.Tables.Add(new DestinatarioDataTable(ds.Tables["Destinatario"]));
            }
            if ((ds.Tables["Emitente"] != null)) {
                base.Tables.Add(new EmitenteDataTable(ds.Tables["Emitente"]));
            }
            if ((ds.Tables["LocalRetirada"] != null)) {
                base.Tables.Add(new LocalRetiradaDataTable(ds.Tables["LocalRetirada"]));
            }
            if ((ds.Tables["TotalICMS"] != null)) {
                base.Tables.Add(new TotalICMSDataTable(ds.Tables["TotalICMS"]));
            }
            if ((ds.Tables["TotalISSQN"] != null)) {
                base.Tables.Add(new TotalISSQNDataTable(ds.Tables["TotalISSQN"]));
            }
            if ((ds.Tables["TotalRetencoes"] != null)) {
                base.Tables.Add(new TotalRetencoesDataTable(ds.Tables["TotalRetencoes"]));
            }
            if ((ds.Tables["Transportadora"] != null)) {
                base.Tables.Add(new TransportadoraDataTable(ds.Tables["Transportadora"]));
            }
            if ((ds.Tables["Fatura"] != null)) {
                base.Tables.Add(new FaturaDataTable(ds.Tables["Fatura"]));
            }
            if ((ds.Tables["Duplicatas"] != null)) {
                base.Tables.Add(new DuplicatasDataTable(ds.Tables["Duplicatas"]));
            }
            if ((ds.Tables["Observacoes"] != null)) {
                base.Tables.Add(new ObservacoesDataTable(ds.Tables["Observacoes"]));
            }
            if ((ds.Tables["LocalEntrega"] != null)) {
                base.Tables.Add(new LocalEntregaDataTable(ds.Tables["LocalEntrega"]));
            }
            if ((ds.Tables["InformacaoAdicional"] != null)) {
                base.Tables.Add(new InformacaoAdicionalDataTable(ds.Tables["InformacaoAdicional"]));
            }
            if ((ds.Tables["Exportacao"] != null)) {
                base.Tables.Add(new ExportacaoDataTable(ds.Tables["Exportacao"]));
            }
            if ((ds.Tables["Volumes"] != null)) {
                base.Tables.Add(new VolumesDataTable(ds.Tables["Volumes"]));
            }
            if ((ds.Tables["Lacres"] != null)) {
                base.Tables.Add(new LacresDataTable(ds.Tables["Lacres"]));
            }
            this.DataSetName = ds.DataSetName;
            this.Prefix = ds.Prefix;
            this.Namespace = ds.Namespace;
            this.Locale = ds.Locale;
            this.CaseSensitive = ds.CaseSensitive;
            this.EnforceConstraints = ds.EnforceConstraints;
            this.Merge(ds, false, global::System.Data.MissingSchemaAction.Add);
            this.InitVars();
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Design.TypedDataSetGenerator", "15.0.0.0")]
        protected override global::System.Xml.Schema.XmlSchema GetSchemaSerializable() {
            global::System.IO.MemoryStream stream = new global::System.IO.MemoryStream();
            this.WriteXmlSchema(new global::System.Xml.XmlTextWriter(stream, null));
            stream.Position = 0;
            return global::System.Xml.Schema.XmlSchema.Read(new global::System.Xml.XmlTextReader(stream), null);
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Design.TypedDataSetGenerator", "15.0.0.0")]
        internal void InitVars() {
            this.InitVars(true);
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Design.TypedDataSetGenerator", "15.0.0.0")]
        internal void InitVars(bool initTable) {
            this.tableICMS = ((ICMSDataTable)(base.Tables["ICMS"]));
            if ((initTable == true)) {
                if ((this.tableICMS != null)) {
                    this.tableICMS.InitVars();
                }
            }
            this.tableIdentificacaoNF = ((IdentificacaoNFDataTable)(base.Tables["IdentificacaoNF"]));
            if ((initTable == true)) {
                if ((this.tableIdentificacaoNF != null)) {
                    this.tableIdentificacaoNF.InitVars();
                }
            }
            this.tableIPI = ((IPIDataTable)(base.Tables["IPI"]));
            if ((initTable == true)) {
                if ((this.tableIPI != null)) {
                    this.tableIPI.InitVars();
                }
            }
            this.tableItens = ((ItensDataTable)(base.Tables["Itens"]));
            if ((initTable == true)) {
                if ((this.tableItens != null)) {
                    this.tableItens.InitVars();
                }
            }
            this.tableNotaFiscal = ((NotaFiscalDataTable)(base.Tables["NotaFiscal"]));
            if ((initTable == true)) {
                if ((this.tableNotaFiscal != null)) {
                    this.tableNotaFiscal.InitVars();
                }
            }
            this.tableDestinatario = ((DestinatarioDataTable)(base.Tables["Destinatario"]));
            if ((initTable == true)) {
                if ((this.tableDestinatario != null)) {
                    this.tableDestinatario.InitVars();
                }
            }
            this.tableEmitente = ((EmitenteDataTable)(base.Tables["Emitente"]));
            if ((initTable == true)) {
                if ((this.tableEmitente != null)) {
                    this.tableEmitente.InitVars();
                }
            }
            this.tableLocalRetirada = ((LocalRetiradaDataTable)(base.Tables["LocalRetirada"]));
            if ((initTable == true)) {
                if ((this.tableLocalRetirada != null)) {
                    this.tableLocalRetirada.InitVars();
                }
            }
            this.tableTotalICMS = ((TotalICMSDataTable)(base.Tables["TotalICMS"]));
            if ((initTable == true)) {
                if ((this.tableTotalICMS != null)) {
                    this.tableTotalICMS.InitVars();
                }
            }
            this.tableTotalISSQN = ((TotalISSQNDataTable)(base.Tables["TotalISSQN"]));
            if ((initTable == true)) {
                if ((this.tableTotalISSQN != null)) {
                    this.tableTotalISSQN.InitVars();
                }
            }
            this.tableTotalRetencoes = ((TotalRetencoesDataTable)(base.Tables["TotalRetencoes"]));
            if ((initTable == true)) {
                if ((this.tableTotalRetencoes != null)) {
                    this.tableTotalRetencoes.InitVars();
                }
            }
            this.tableTransportadora = ((TransportadoraDataTable)(base.Tables["Transportadora"]));
            if ((initTable == true)) {
                if ((this.tableTransportadora != null)) {
                    this.tableTransportadora.InitVars();
                }
            }
            this.tableFatura = ((FaturaDataTable)(base.Tables["Fatura"]));
            if ((initTable == true)) {
                if ((this.tableFatura != null)) {
                    this.tableFatura.InitVars();
                }
            }
            this.tableDuplicatas = ((DuplicatasDataTable)(base.Tables["Duplicatas"]));
            if ((initTable == true)) {
                if ((this.tableDuplicatas != null)) {
                    this.tableDuplicatas.InitVars();
                }
            }
            this.tableObservacoes = ((ObservacoesDataTable)(base.Tables["Observacoes"]));
            if ((initTable == true)) {
                if ((this.tableObservacoes != null)) {
                    this.tableObservacoes.InitVars();
                }
            }
            this.tableLocalEntrega = ((LocalEntregaDataTable)(base.Tables["LocalEntrega"]));
            if ((initTable == true)) {
                if ((this.tableLocalEntrega != null)) {
                    this.tableLocalEntrega.InitVars();
                }
            }
            this.tableInformacaoAdicional = ((InformacaoAdicionalDataTable)(base.Tables["InformacaoAdicional"]));
            if ((initTable == true)) {
                if ((this.tableInformacaoAdicional != null)) {
                    this.tableInformacaoAdicional.InitVars();
                }
            }
            this.tableExportacao = ((ExportacaoDataTable)(base.Tables["Exportacao"]));
            if ((initTable == true)) {
                if ((this.tableExportacao != null)) {
                    this.tableExportacao.InitVars();
                }
            }
            this.tableVolumes = ((VolumesDataTable)(base.Tables["Volumes"]));
            if ((initTable == true)) {
                if ((this.tableVolumes != null)) {
                    this.tableVolumes.InitVars();
                }
            }
            this.tableLacres = ((LacresDataTable)(base.Tables["Lacres"]));
            if ((initTable == true)) {
                if ((this.tableLacres != null)) {
                    this.tableLacres.InitVars();
                }
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Design.TypedDataSetGenerator", "15.0.0.0")]
        private void InitClass() {
            this.DataSetName = "DataSetDanfe";
            this.Prefix = "";
            this.Namespace = "http://tempuri.org/DataSetDanfe.xsd";
            this.EnforceConstraints = true;
            this.SchemaSerializationMode = global::System.Data.SchemaSerializationMode.IncludeSchema;
            this.tableICMS = new ICMSDataTable();
            base.Tables.Add(this.tableICMS);
            this.tableIdentificacaoNF = new IdentificacaoNFDataTable();
            base.Tables.Add(this.tableIdentificacaoNF);
            this.tableIPI = new IPIDataTable();
            base.Tables.Add(this.tableIPI);
            this.tableItens = new ItensDataTable();
            base.Tables.Add(this.tableItens);
            this.tableNotaFiscal = new NotaFiscalDataTable();
            base.Tables.Add(this.tableNotaFiscal);
            this.tableDestinatario = new DestinatarioDataTable();
            base.Tables.Add(this.tableDestinatario);
            this.tableEmitente = new EmitenteDataTable();
            base.Tables.Add(this.tableEmitente);
            this.tableLocalRetirada = new LocalRetiradaDataTable();
            base.Tables.Add(this.tableLocalRetirada);
            this.tableTotalICMS = new TotalICMSDataTable();
            base.Tables.Add(this.tableTotalICMS);
            this.tableTotalISSQN = new TotalISSQNDataTable();
            base.Tables.Add(this.tableTotalISSQN);
            this.tableTotalRetencoes = new TotalRetencoesDataTable();
            base.Tables.Add(this.tableTotalRetencoes);
            this.tableTransportadora = new TransportadoraDataTable();
            base.Tables.Add(this.tableTransportadora);
            this.tableFatura = new FaturaDataTable();
            base.Tables.Add(this.tableFatura);
            this.tableDuplicatas = new DuplicatasDataTable();
            base.Tables.Add(this.tableDuplicatas);
            this.tableObservacoes = new ObservacoesDataTable();
            base.Tables.Add(this.tableObservacoes);
            this.tableLocalEntrega = new LocalEntregaDataTable();
            base.Tables.Add(this.tableLocalEntrega);
            this.tableInformacaoAdicional = new InformacaoAdicionalDataTable();
            base.Tables.Add(this.tableInformacaoAdicional);
            this.tableExportacao = new ExportacaoDataTable();
            base.Tables.Add(this.tableExportacao);
            this.tableVolumes = new VolumesDataTable();
            base.Tables.Add(this.tableVolumes);
            this.tableLacres = new LacresDataTable();
            base.Tables.Add(this.tableLacres);
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Design.TypedDataSetGenerator", "15.0.0.0")]
        private bool ShouldSerializeICMS() {
            return false;
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Design.TypedDataSetGenerator", "15.0.0.0")]
        private bool ShouldSerializeIdentificacaoNF() {
            return false;
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Design.TypedDataSetGenerator", "15.0.0.0")]
        private bool ShouldSerializeIPI() {
            return false;
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Design.TypedDataSetGenerator", "15.0.0.0")]
        private bool ShouldSerializeItens() {
            return false;
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Design.TypedDataSetGenerator", "15.0.0.0")]
        private bool ShouldSerializeNotaFiscal() {
            return false;
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Design.TypedDataSetGenerator", "15.0.0.0")]
        private bool ShouldSerializeDestinatario() {
            return false;
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Design.TypedDataSetGenerator", "15.0.0.0")]
        private bool ShouldSerializeEmitente() {
            return false;
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Design.TypedDataSetGenerator", "15.0.0.0")]
        private bool ShouldSerializeLocalRetirada() {
            return false;
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Design.TypedDataSetGenerator", "15.0.0.0")]
        private bool ShouldSerializeTotalICMS() {
            return false;
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Design.TypedDataSetGenerator", "15.0.0.0")]
        private bool ShouldSerializeTotalISSQN() {
            return false;
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Design.TypedDataSetGenerator", "15.0.0.0")]
        private bool ShouldSerializeTotalRetencoes() {
            return false;
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Design.TypedDataSetGenerator", "15.0.0.0")]
        private bool ShouldSerializeTransportadora() {
            return false;
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Design.TypedDataSetGenerator", "15.0.0.0")]
        private bool ShouldSerializeFatura() {
            return false;
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Design.TypedDataSetGenerator", "15.0.0.0")]
        private bool ShouldSerializeDuplicatas() {
            return false;
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Design.TypedDataSetGenerator", "15.0.0.0")]
        private bool ShouldSerializeObservacoes() {
            return false;
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Design.TypedDataSetGenerator", "15.0.0.0")]
        private bool ShouldSerializeLocalEntrega() {
            return false;
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Design.TypedDataSetGenerator", "15.0.0.0")]
        private bool ShouldSerializeInformacaoAdicional() {
            return false;
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Design.TypedDataSetGenerator", "15.0.0.0")]
        private bool ShouldSerializeExportacao() {
            return false;
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Design.TypedDataSetGenerator", "15.0.0.0")]
        private bool ShouldSerializeVolumes() {
            return false;
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Design.TypedDataSetGenerator", "15.0.0.0")]
        private bool ShouldSerializeLacres() {
            return false;
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Design.TypedDataSetGenerator", "15.0.0.0")]
        private void SchemaChanged(object sender, global::System.ComponentModel.CollectionChangeEventArgs e) {
            if ((e.Action == global::System.ComponentModel.CollectionChangeAction.Remove)) {
                this.InitVars();
            }
        }
    }
}

#pragma warning restore 1591
