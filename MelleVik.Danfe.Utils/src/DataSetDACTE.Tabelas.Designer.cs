//------------------------------------------------------------------------------
// Typed DataSet DataSetDACTE: constructor, table properties and the DataTable/DataRow classes of each table
//------------------------------------------------------------------------------

namespace MelleVik.Danfe.Utils {

    /// <summary>
    ///Represents a strongly typed in-memory cache of data.
    ///</summary>
    [global::System.Serializable()]
    [global::System.ComponentModel.DesignerCategoryAttribute("code")]
    [global::System.ComponentModel.ToolboxItem(true)]
    [global::System.Xml.Serialization.XmlRootAttribute("DataSetDACTE")]
    public partial class DataSetDACTE {

        private AutorizacaoCTeDataTable tableAutorizacaoCTe;

        private ComponentesCTeDataTable tableComponentesCTe;

        private DestinatarioCTeDataTable tableDestinatarioCTe;

        private EmitenteCTeDataTable tableEmitenteCTe;

        private EntregaDataTable tableEntrega;

        private ExpedidorCTeDataTable tableExpedidorCTe;

        private IdentificacaoCTeDataTable tableIdentificacaoCTe;

        private ImpostosCTeDataTable tableImpostosCTe;

        private InfCTeNormalDataTable tableInfCTeNormal;

        private InfComplDataTable tableInfCompl;

        private InfNFeCTeDataTable tableInfNFeCTe;

        private InfoCargasCTeDataTable tableInfoCargasCTe;

        private ObsContDataTable tableObsCont;

        private RecebedorCTeDataTable tableRecebedorCTe;

        private RemetenteCTeDataTable tableRemetenteCTe;

        private TomadorCTeDataTable tableTomadorCTe;

        private ValoresPrestacaoCTeDataTable tableValoresPrestacaoCTe;

        private SeguroCTeDataTable tableSeguroCTe;

        private global::System.Data.DataRelation relationIdentificacaoCTe_AutorizacaoCTe;

        private global::System.Data.DataRelation relationIdentificacaoCTe_ComponentesCTe;

        private global::System.Data.DataRelation relationIdentificacaoCTe_DestinatarioCTe;

        private global::System.Data.DataRelation relationIdentificacaoCTe_EmitenteCTe;

        private global::System.Data.DataRelation relationIdentificacaoCTe_Entrega;

        private global::System.Data.DataRelation relationIdentificacaoCTe_ExpedidorCTe;

        private global::System.Data.DataRelation relationIdentificacaoCTe_ImpostosCTe;

        private global::System.Data.DataRelation relationIdentificacaoCTe_InfCTeNormal;

        private global::System.Data.DataRelation relationIdentificacaoCTe_InfCompl;

        private global::System.Data.DataRelation relationIdentificacaoCTe_InfNFeCTe;

        private global::System.Data.DataRelation relationIdentificacaoCTe_InfoCargasCTe;

        private global::System.Data.DataRelation relationIdentificacaoCTe_ObsCont;

        private global::System.Data.DataRelation relationIdentificacaoCTe_RecebedorCTe;

        private global::System.Data.DataRelation relationIdentificacaoCTe_RemetenteCTe;

        private global::System.Data.DataRelation relationIdentificacaoCTe_TomadorCTe;

        private global::System.Data.DataRelation relationIdentificacaoCTe_ValoresPrestacaoCTe;

        private global::System.Data.DataRelation relationIdentificacaoCTe_SeguroCTe;

        public DataSetDACTE() {
            this.BeginInit();
            this.InitClass();
            global::System.ComponentModel.CollectionChangeEventHandler schemaChangedHandler = new global::System.ComponentModel.CollectionChangeEventHandler(this.SchemaChanged);
            base.Tables.CollectionChanged += schemaChangedHandler;
            base.Relations.CollectionChanged += schemaChangedHandler;
            this.EndInit();
        }

        [global::System.ComponentModel.Browsable(false)]
        [global::System.ComponentModel.DesignerSerializationVisibility(global::System.ComponentModel.DesignerSerializationVisibility.Content)]
        public AutorizacaoCTeDataTable AutorizacaoCTe {
            get {
                return this.tableAutorizacaoCTe;
            }
        }

        [global::System.ComponentModel.Browsable(false)]
        [global::System.ComponentModel.DesignerSerializationVisibility(global::System.ComponentModel.DesignerSerializationVisibility.Content)]
        public ComponentesCTeDataTable ComponentesCTe {
            get {
                return this.tableComponentesCTe;
            }
        }

        [global::System.ComponentModel.Browsable(false)]
        [global::System.ComponentModel.DesignerSerializationVisibility(global::System.ComponentModel.DesignerSerializationVisibility.Content)]
        public DestinatarioCTeDataTable DestinatarioCTe {
            get {
                return this.tableDestinatarioCTe;
            }
        }

        [global::System.ComponentModel.Browsable(false)]
        [global::System.ComponentModel.DesignerSerializationVisibility(global::System.ComponentModel.DesignerSerializationVisibility.Content)]
        public EmitenteCTeDataTable EmitenteCTe {
            get {
                return this.tableEmitenteCTe;
            }
        }

        [global::System.ComponentModel.Browsable(false)]
        [global::System.ComponentModel.DesignerSerializationVisibility(global::System.ComponentModel.DesignerSerializationVisibility.Content)]
        public EntregaDataTable Entrega {
            get {
                return this.tableEntrega;
            }
        }

        [global::System.ComponentModel.Browsable(false)]
        [global::System.ComponentModel.DesignerSerializationVisibility(global::System.ComponentModel.DesignerSerializationVisibility.Content)]
        public ExpedidorCTeDataTable ExpedidorCTe {
            get {
                return this.tableExpedidorCTe;
            }
        }

        [global::System.ComponentModel.Browsable(false)]
        [global::System.ComponentModel.DesignerSerializationVisibility(global::System.ComponentModel.DesignerSerializationVisibility.Content)]
        public IdentificacaoCTeDataTable IdentificacaoCTe {
            get {
                return this.tableIdentificacaoCTe;
            }
        }

        [global::System.ComponentModel.Browsable(false)]
        [global::System.ComponentModel.DesignerSerializationVisibility(global::System.ComponentModel.DesignerSerializationVisibility.Content)]
        public ImpostosCTeDataTable ImpostosCTe {
            get {
                return this.tableImpostosCTe;
            }
        }

        [global::System.ComponentModel.Browsable(false)]
        [global::System.ComponentModel.DesignerSerializationVisibility(global::System.ComponentModel.DesignerSerializationVisibility.Content)]
        public InfCTeNormalDataTable InfCTeNormal {
            get {
                return this.tableInfCTeNormal;
            }
        }

        [global::System.ComponentModel.Browsable(false)]
        [global::System.ComponentModel.DesignerSerializationVisibility(global::System.ComponentModel.DesignerSerializationVisibility.Content)]
        public InfComplDataTable InfCompl {
            get {
                return this.tableInfCompl;
            }
        }

        [global::System.ComponentModel.Browsable(false)]
        [global::System.ComponentModel.DesignerSerializationVisibility(global::System.ComponentModel.DesignerSerializationVisibility.Content)]
        public InfNFeCTeDataTable InfNFeCTe {
            get {
                return this.tableInfNFeCTe;
            }
        }

        [global::System.ComponentModel.Browsable(false)]
        [global::System.ComponentModel.DesignerSerializationVisibility(global::System.ComponentModel.DesignerSerializationVisibility.Content)]
        public InfoCargasCTeDataTable InfoCargasCTe {
            get {
                return this.tableInfoCargasCTe;
            }
        }

        [global::System.ComponentModel.Browsable(false)]
        [global::System.ComponentModel.DesignerSerializationVisibility(global::System.ComponentModel.DesignerSerializationVisibility.Content)]
        public ObsContDataTable ObsCont {
            get {
                return this.tableObsCont;
            }
        }

        [global::System.ComponentModel.Browsable(false)]
        [global::System.ComponentModel.DesignerSerializationVisibility(global::System.ComponentModel.DesignerSerializationVisibility.Content)]
        public RecebedorCTeDataTable RecebedorCTe {
            get {
                return this.tableRecebedorCTe;
            }
        }

        [global::System.ComponentModel.Browsable(false)]
        [global::System.ComponentModel.DesignerSerializationVisibility(global::System.ComponentModel.DesignerSerializationVisibility.Content)]
        public RemetenteCTeDataTable RemetenteCTe {
            get {
                return this.tableRemetenteCTe;
            }
        }

        [global::System.ComponentModel.Browsable(false)]
        [global::System.ComponentModel.DesignerSerializationVisibility(global::System.ComponentModel.DesignerSerializationVisibility.Content)]
        public TomadorCTeDataTable TomadorCTe {
            get {
                return this.tableTomadorCTe;
            }
        }

        [global::System.ComponentModel.Browsable(false)]
        [global::System.ComponentModel.DesignerSerializationVisibility(global::System.ComponentModel.DesignerSerializationVisibility.Content)]
        public ValoresPrestacaoCTeDataTable ValoresPrestacaoCTe {
            get {
                return this.tableValoresPrestacaoCTe;
            }
        }

        [global::System.ComponentModel.Browsable(false)]
        [global::System.ComponentModel.DesignerSerializationVisibility(global::System.ComponentModel.DesignerSerializationVisibility.Content)]
        public SeguroCTeDataTable SeguroCTe {
            get {
                return this.tableSeguroCTe;
            }
        }

        public override global::System.Data.DataSet Clone() {
            DataSetDACTE cln = ((DataSetDACTE)(base.Clone()));
            cln.InitVars();
            return cln;
        }

        internal void InitVars() {
            this.InitVars(true);
        }

        public delegate void AutorizacaoCTeRowChangeEventHandler(object sender, AutorizacaoCTeRowChangeEvent e);

        /// <summary>
        ///Represents the strongly named DataTable class.
        ///</summary>
        [global::System.Serializable()]
        public partial class AutorizacaoCTeDataTable : global::System.Data.TypedTableBase<AutorizacaoCTeRow> {
            private global::System.Data.DataColumn columnIdCTe;
            private global::System.Data.DataColumn columnchaveAcesso;
            private global::System.Data.DataColumn columndhRecbto;
            private global::System.Data.DataColumn columnnProt;

            public AutorizacaoCTeDataTable() {
                this.TableName = "AutorizacaoCTe";
                this.BeginInit();
                this.InitClass();
                this.EndInit();
            }

            internal AutorizacaoCTeDataTable(global::System.Data.DataTable table) {
                this.TableName = table.TableName;
                if ((table.CaseSensitive != table.DataSet.CaseSensitive)) {
                    this.CaseSensitive = table.CaseSensitive;
                }
                if ((table.Locale.ToString() != table.DataSet.Locale.ToString())) {
                    this.Locale = table.Locale;
                }
                if ((table.Namespace != table.DataSet.Namespace)) {
                    this.Namespace = table.Namespace;
                }
                this.Prefix = table.Prefix;
                this.MinimumCapacity = table.MinimumCapacity;
            }

            protected AutorizacaoCTeDataTable(global::System.Runtime.Serialization.SerializationInfo info, global::System.Runtime.Serialization.StreamingContext context) : 
                    base(info, context) {
                this.InitVars();
            }
            public global::System.Data.DataColumn IdCTeColumn { get { return this.columnIdCTe; } }
            public global::System.Data.DataColumn chaveAcessoColumn { get { return this.columnchaveAcesso; } }
            public global::System.Data.DataColumn dhRecbtoColumn { get { return this.columndhRecbto; } }
            public global::System.Data.DataColumn nProtColumn { get { return this.columnnProt; } }

            [global::System.ComponentModel.Browsable(false)]
            public int Count {
                get {
                    return this.Rows.Count;
                }
            }

            public AutorizacaoCTeRow this[int index] {
                get {
                    return ((AutorizacaoCTeRow)(this.Rows[index]));
                }
            }

            public void AddAutorizacaoCTeRow(AutorizacaoCTeRow row) {
                this.Rows.Add(row);
            }

            public override global::System.Data.DataTable Clone() {
                AutorizacaoCTeDataTable cln = ((AutorizacaoCTeDataTable)(base.Clone()));
                cln.InitVars();
                return cln;
            }

            protected override global::System.Data.DataTable CreateInstance() {
                return new AutorizacaoCTeDataTable();
            }

            internal void InitVars() {
                this.columnIdCTe = base.Columns["IdCTe"];
                this.columnchaveAcesso = base.Columns["chaveAcesso"];
                this.columndhRecbto = base.Columns["dhRecbto"];
                this.columnnProt = base.Columns["nProt"];
            }

            private void InitClass() {
                this.columnIdCTe = new global::System.Data.DataColumn("IdCTe", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnIdCTe);
                this.columnchaveAcesso = new global::System.Data.DataColumn("chaveAcesso", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnchaveAcesso);
                this.columndhRecbto = new global::System.Data.DataColumn("dhRecbto", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columndhRecbto);
                this.columnnProt = new global::System.Data.DataColumn("nProt", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnnProt);
            }

            public AutorizacaoCTeRow NewAutorizacaoCTeRow() {
                return ((AutorizacaoCTeRow)(this.NewRow()));
            }

            protected override global::System.Data.DataRow NewRowFromBuilder(global::System.Data.DataRowBuilder builder) {
                return new AutorizacaoCTeRow(builder);
            }

            protected override global::System.Type GetRowType() {
                return typeof(AutorizacaoCTeRow);
            }
        }

        /// <summary>
        ///Represents strongly named DataRow class.
        ///</summary>
        public partial class AutorizacaoCTeRow : global::System.Data.DataRow {

            private AutorizacaoCTeDataTable tableAutorizacaoCTe;

            internal AutorizacaoCTeRow(global::System.Data.DataRowBuilder rb) : 
                    base(rb) {
                this.tableAutorizacaoCTe = ((AutorizacaoCTeDataTable)(this.Table));
            }
            public string IdCTe { get { return ((string)(this[this.tableAutorizacaoCTe.IdCTeColumn])); } set { this[this.tableAutorizacaoCTe.IdCTeColumn] = value; } }
            public string chaveAcesso { get { return ((string)(this[this.tableAutorizacaoCTe.chaveAcessoColumn])); } set { this[this.tableAutorizacaoCTe.chaveAcessoColumn] = value; } }
            public string dhRecbto { get { return ((string)(this[this.tableAutorizacaoCTe.dhRecbtoColumn])); } set { this[this.tableAutorizacaoCTe.dhRecbtoColumn] = value; } }
            public string nProt { get { return ((string)(this[this.tableAutorizacaoCTe.nProtColumn])); } set { this[this.tableAutorizacaoCTe.nProtColumn] = value; } }
        }

        /// <summary>
        ///Row event argument class
        ///</summary>
        public class AutorizacaoCTeRowChangeEvent : global::System.EventArgs {

            public AutorizacaoCTeRowChangeEvent(AutorizacaoCTeRow row, global::System.Data.DataRowAction action) {
                this.Row = row;
                this.Action = action;
            }

            public AutorizacaoCTeRow Row { get; private set; }

            public global::System.Data.DataRowAction Action { get; private set; }
        }

        public delegate void ComponentesCTeRowChangeEventHandler(object sender, ComponentesCTeRowChangeEvent e);

        /// <summary>
        ///Represents the strongly named DataTable class.
        ///</summary>
        [global::System.Serializable()]
        public partial class ComponentesCTeDataTable : global::System.Data.TypedTableBase<ComponentesCTeRow> {
            private global::System.Data.DataColumn columnIdCTe;
            private global::System.Data.DataColumn columnIdComp;
            private global::System.Data.DataColumn columnvComp;
            private global::System.Data.DataColumn columnxNome;

            public ComponentesCTeDataTable() {
                this.TableName = "ComponentesCTe";
                this.BeginInit();
                this.InitClass();
                this.EndInit();
            }

            internal ComponentesCTeDataTable(global::System.Data.DataTable table) {
                this.TableName = table.TableName;
                if ((table.CaseSensitive != table.DataSet.CaseSensitive)) {
                    this.CaseSensitive = table.CaseSensitive;
                }
                if ((table.Locale.ToString() != table.DataSet.Locale.ToString())) {
                    this.Locale = table.Locale;
                }
                if ((table.Namespace != table.DataSet.Namespace)) {
                    this.Namespace = table.Namespace;
                }
                this.Prefix = table.Prefix;
                this.MinimumCapacity = table.MinimumCapacity;
            }

            protected ComponentesCTeDataTable(global::System.Runtime.Serialization.SerializationInfo info, global::System.Runtime.Serialization.StreamingContext context) : 
                    base(info, context) {
                this.InitVars();
            }
            public global::System.Data.DataColumn IdCTeColumn { get { return this.columnIdCTe; } }
            public global::System.Data.DataColumn IdCompColumn { get { return this.columnIdComp; } }
            public global::System.Data.DataColumn vCompColumn { get { return this.columnvComp; } }
            public global::System.Data.DataColumn xNomeColumn { get { return this.columnxNome; } }

            [global::System.ComponentModel.Browsable(false)]
            public int Count {
                get {
                    return this.Rows.Count;
                }
            }

            public ComponentesCTeRow this[int index] {
                get {
                    return ((ComponentesCTeRow)(this.Rows[index]));
                }
            }

            public void AddComponentesCTeRow(ComponentesCTeRow row) {
                this.Rows.Add(row);
            }

            public override global::System.Data.DataTable Clone() {
                ComponentesCTeDataTable cln = ((ComponentesCTeDataTable)(base.Clone()));
                cln.InitVars();
                return cln;
            }

            protected override global::System.Data.DataTable CreateInstance() {
                return new ComponentesCTeDataTable();
            }

            internal void InitVars() {
                this.columnIdCTe = base.Columns["IdCTe"];
                this.columnIdComp = base.Columns["IdComp"];
                this.columnvComp = base.Columns["vComp"];
                this.columnxNome = base.Columns["xNome"];
            }

            private void InitClass() {
                this.columnIdCTe = new global::System.Data.DataColumn("IdCTe", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnIdCTe);
                this.columnIdComp = new global::System.Data.DataColumn("IdComp", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnIdComp);
                this.columnvComp = new global::System.Data.DataColumn("vComp", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnvComp);
                this.columnxNome = new global::System.Data.DataColumn("xNome", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnxNome);
            }

            public ComponentesCTeRow NewComponentesCTeRow() {
                return ((ComponentesCTeRow)(this.NewRow()));
            }

            protected override global::System.Data.DataRow NewRowFromBuilder(global::System.Data.DataRowBuilder builder) {
                return new ComponentesCTeRow(builder);
            }

            protected override global::System.Type GetRowType() {
                return typeof(ComponentesCTeRow);
            }
        }

        /// <summary>
        ///Represents strongly named DataRow class.
        ///</summary>
        public partial class ComponentesCTeRow : global::System.Data.DataRow {

            private ComponentesCTeDataTable tableComponentesCTe;

            internal ComponentesCTeRow(global::System.Data.DataRowBuilder rb) : 
                    base(rb) {
                this.tableComponentesCTe = ((ComponentesCTeDataTable)(this.Table));
            }
            public string IdCTe { get { return ((string)(this[this.tableComponentesCTe.IdCTeColumn])); } set { this[this.tableComponentesCTe.IdCTeColumn] = value; } }
            public string IdComp { get { return ((string)(this[this.tableComponentesCTe.IdCompColumn])); } set { this[this.tableComponentesCTe.IdCompColumn] = value; } }
            public string vComp { get { return ((string)(this[this.tableComponentesCTe.vCompColumn])); } set { this[this.tableComponentesCTe.vCompColumn] = value; } }
            public string xNome { get { return ((string)(this[this.tableComponentesCTe.xNomeColumn])); } set { this[this.tableComponentesCTe.xNomeColumn] = value; } }
        }

        /// <summary>
        ///Row event argument class
        ///</summary>
        public class ComponentesCTeRowChangeEvent : global::System.EventArgs {

            public ComponentesCTeRowChangeEvent(ComponentesCTeRow row, global::System.Data.DataRowAction action) {
                this.Row = row;
                this.Action = action;
            }

            public ComponentesCTeRow Row { get; private set; }

            public global::System.Data.DataRowAction Action { get; private set; }
        }

        public delegate void DestinatarioCTeRowChangeEventHandler(object sender, DestinatarioCTeRowChangeEvent e);

        /// <summary>
        ///Represents the strongly named DataTable class.
        ///</summary>
        [global::System.Serializable()]
        public partial class DestinatarioCTeDataTable : global::System.Data.TypedTableBase<DestinatarioCTeRow> {
            private global::System.Data.DataColumn columnIdCTe;
            private global::System.Data.DataColumn columnCEP;
            private global::System.Data.DataColumn columnCNPJ;
            private global::System.Data.DataColumn columnIE;
            private global::System.Data.DataColumn columnISUF;
            private global::System.Data.DataColumn columnUF;
            private global::System.Data.DataColumn columncMun;
            private global::System.Data.DataColumn columncPais;
            private global::System.Data.DataColumn columnfone;
            private global::System.Data.DataColumn columnnro;
            private global::System.Data.DataColumn columnxBairro;
            private global::System.Data.DataColumn columnxCpl;
            private global::System.Data.DataColumn columnxLgr;
            private global::System.Data.DataColumn columnxMun;
            private global::System.Data.DataColumn columnxNome;
            private global::System.Data.DataColumn columnxPais;

            public DestinatarioCTeDataTable() {
                this.TableName = "DestinatarioCTe";
                this.BeginInit();
                this.InitClass();
                this.EndInit();
            }

            internal DestinatarioCTeDataTable(global::System.Data.DataTable table) {
                this.TableName = table.TableName;
                if ((table.CaseSensitive != table.DataSet.CaseSensitive)) {
                    this.CaseSensitive = table.CaseSensitive;
                }
                if ((table.Locale.ToString() != table.DataSet.Locale.ToString())) {
                    this.Locale = table.Locale;
                }
                if ((table.Namespace != table.DataSet.Namespace)) {
                    this.Namespace = table.Namespace;
                }
                this.Prefix = table.Prefix;
                this.MinimumCapacity = table.MinimumCapacity;
            }

            protected DestinatarioCTeDataTable(global::System.Runtime.Serialization.SerializationInfo info, global::System.Runtime.Serialization.StreamingContext context) : 
                    base(info, context) {
                this.InitVars();
            }
            public global::System.Data.DataColumn IdCTeColumn { get { return this.columnIdCTe; } }
            public global::System.Data.DataColumn CEPColumn { get { return this.columnCEP; } }
            public global::System.Data.DataColumn CNPJColumn { get { return this.columnCNPJ; } }
            public global::System.Data.DataColumn IEColumn { get { return this.columnIE; } }
            public global::System.Data.DataColumn ISUFColumn { get { return this.columnISUF; } }
            public global::System.Data.DataColumn UFColumn { get { return this.columnUF; } }
            public global::System.Data.DataColumn cMunColumn { get { return this.columncMun; } }
            public global::System.Data.DataColumn cPaisColumn { get { return this.columncPais; } }
            public global::System.Data.DataColumn foneColumn { get { return this.columnfone; } }
            public global::System.Data.DataColumn nroColumn { get { return this.columnnro; } }
            public global::System.Data.DataColumn xBairroColumn { get { return this.columnxBairro; } }
            public global::System.Data.DataColumn xCplColumn { get { return this.columnxCpl; } }
            public global::System.Data.DataColumn xLgrColumn { get { return this.columnxLgr; } }
            public global::System.Data.DataColumn xMunColumn { get { return this.columnxMun; } }
            public global::System.Data.DataColumn xNomeColumn { get { return this.columnxNome; } }
            public global::System.Data.DataColumn xPaisColumn { get { return this.columnxPais; } }

            [global::System.ComponentModel.Browsable(false)]
            public int Count {
                get {
                    return this.Rows.Count;
                }
            }

            public DestinatarioCTeRow this[int index] {
                get {
                    return ((DestinatarioCTeRow)(this.Rows[index]));
                }
            }

            public void AddDestinatarioCTeRow(DestinatarioCTeRow row) {
                this.Rows.Add(row);
            }

            public override global::System.Data.DataTable Clone() {
                DestinatarioCTeDataTable cln = ((DestinatarioCTeDataTable)(base.Clone()));
                cln.InitVars();
                return cln;
            }

            protected override global::System.Data.DataTable CreateInstance() {
                return new DestinatarioCTeDataTable();
            }

            internal void InitVars() {
                this.columnIdCTe = base.Columns["IdCTe"];
                this.columnCEP = base.Columns["CEP"];
                this.columnCNPJ = base.Columns["CNPJ"];
                this.columnIE = base.Columns["IE"];
                this.columnISUF = base.Columns["ISUF"];
                this.columnUF = base.Columns["UF"];
                this.columncMun = base.Columns["cMun"];
                this.columncPais = base.Columns["cPais"];
                this.columnfone = base.Columns["fone"];
                this.columnnro = base.Columns["nro"];
                this.columnxBairro = base.Columns["xBairro"];
                this.columnxCpl = base.Columns["xCpl"];
                this.columnxLgr = base.Columns["xLgr"];
                this.columnxMun = base.Columns["xMun"];
                this.columnxNome = base.Columns["xNome"];
                this.columnxPais = base.Columns["xPais"];
            }

            private void InitClass() {
                this.columnIdCTe = new global::System.Data.DataColumn("IdCTe", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnIdCTe);
                this.columnCEP = new global::System.Data.DataColumn("CEP", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnCEP);
                this.columnCNPJ = new global::System.Data.DataColumn("CNPJ", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnCNPJ);
                this.columnIE = new global::System.Data.DataColumn("IE", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnIE);
                this.columnISUF = new global::System.Data.DataColumn("ISUF", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnISUF);
                this.columnUF = new global::System.Data.DataColumn("UF", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnUF);
                this.columncMun = new global::System.Data.DataColumn("cMun", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columncMun);
                this.columncPais = new global::System.Data.DataColumn("cPais", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columncPais);
                this.columnfone = new global::System.Data.DataColumn("fone", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnfone);
                this.columnnro = new global::System.Data.DataColumn("nro", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnnro);
                this.columnxBairro = new global::System.Data.DataColumn("xBairro", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnxBairro);
                this.columnxCpl = new global::System.Data.DataColumn("xCpl", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnxCpl);
                this.columnxLgr = new global::System.Data.DataColumn("xLgr", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnxLgr);
                this.columnxMun = new global::System.Data.DataColumn("xMun", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnxMun);
                this.columnxNome = new global::System.Data.DataColumn("xNome", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnxNome);
                this.columnxPais = new global::System.Data.DataColumn("xPais", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnxPais);
            }

            public DestinatarioCTeRow NewDestinatarioCTeRow() {
                return ((DestinatarioCTeRow)(this.NewRow()));
            }

            protected override global::System.Data.DataRow NewRowFromBuilder(global::System.Data.DataRowBuilder builder) {
                return new DestinatarioCTeRow(builder);
            }

            protected override global::System.Type GetRowType() {
                return typeof(DestinatarioCTeRow);
            }
        }

        /// <summary>
        ///Represents strongly named DataRow class.
        ///</summary>
        public partial class DestinatarioCTeRow : global::System.Data.DataRow {

            private DestinatarioCTeDataTable tableDestinatarioCTe;

            internal DestinatarioCTeRow(global::System.Data.DataRowBuilder rb) : 
                    base(rb) {
                this.tableDestinatarioCTe = ((DestinatarioCTeDataTable)(this.Table));
            }
            public string IdCTe { get { return ((string)(this[this.tableDestinatarioCTe.IdCTeColumn])); } set { this[this.tableDestinatarioCTe.IdCTeColumn] = value; } }
            public string CEP { get { return ((string)(this[this.tableDestinatarioCTe.CEPColumn])); } set { this[this.tableDestinatarioCTe.CEPColumn] = value; } }
            public string CNPJ { get { return ((string)(this[this.tableDestinatarioCTe.CNPJColumn])); } set { this[this.tableDestinatarioCTe.CNPJColumn] = value; } }
            public string IE { get { return ((string)(this[this.tableDestinatarioCTe.IEColumn])); } set { this[this.tableDestinatarioCTe.IEColumn] = value; } }
            public string ISUF { get { return ((string)(this[this.tableDestinatarioCTe.ISUFColumn])); } set { this[this.tableDestinatarioCTe.ISUFColumn] = value; } }
            public string UF { get { return ((string)(this[this.tableDestinatarioCTe.UFColumn])); } set { this[this.tableDestinatarioCTe.UFColumn] = value; } }
            public string cMun { get { return ((string)(this[this.tableDestinatarioCTe.cMunColumn])); } set { this[this.tableDestinatarioCTe.cMunColumn] = value; } }
            public string cPais { get { return ((string)(this[this.tableDestinatarioCTe.cPaisColumn])); } set { this[this.tableDestinatarioCTe.cPaisColumn] = value; } }
            public string fone { get { return ((string)(this[this.tableDestinatarioCTe.foneColumn])); } set { this[this.tableDestinatarioCTe.foneColumn] = value; } }
            public string nro { get { return ((string)(this[this.tableDestinatarioCTe.nroColumn])); } set { this[this.tableDestinatarioCTe.nroColumn] = value; } }
            public string xBairro { get { return ((string)(this[this.tableDestinatarioCTe.xBairroColumn])); } set { this[this.tableDestinatarioCTe.xBairroColumn] = value; } }
            public string xCpl { get { return ((string)(this[this.tableDestinatarioCTe.xCplColumn])); } set { this[this.tableDestinatarioCTe.xCplColumn] = value; } }
            public string xLgr { get { return ((string)(this[this.tableDestinatarioCTe.xLgrColumn])); } set { this[this.tableDestinatarioCTe.xLgrColumn] = value; } }
            public string xMun { get { return ((string)(this[this.tableDestinatarioCTe.xMunColumn])); } set { this[this.tableDestinatarioCTe.xMunColumn] = value; } }
            public string xNome { get { return ((string)(this[this.tableDestinatarioCTe.xNomeColumn])); } set { this[this.tableDestinatarioCTe.xNomeColumn] = value; } }
            public string xPais { get { return ((string)(this[this.tableDestinatarioCTe.xPaisColumn])); } set { this[this.tableDestinatarioCTe.xPaisColumn] = value; } }
        }

        /// <summary>
        ///Row event argument class
        ///</summary>
        public class DestinatarioCTeRowChangeEvent : global::System.EventArgs {

            public DestinatarioCTeRowChangeEvent(DestinatarioCTeRow row, global::System.Data.DataRowAction action) {
                this.Row = row;
                this.Action = action;
            }

            public DestinatarioCTeRow Row { get; private set; }

            public global::System.Data.DataRowAction Action { get; private set; }
        }

        public delegate void EmitenteCTeRowChangeEventHandler(object sender, EmitenteCTeRowChangeEvent e);

        /// <summary>
        ///Represents the strongly named DataTable class.
        ///</summary>
        [global::System.Serializable()]
        public partial class EmitenteCTeDataTable : global::System.Data.TypedTableBase<EmitenteCTeRow> {
            private global::System.Data.DataColumn columnIdCTe;
            private global::System.Data.DataColumn columnCEP;
            private global::System.Data.DataColumn columnCNPJ;
            private global::System.Data.DataColumn columnIE;
            private global::System.Data.DataColumn columnIEST;
            private global::System.Data.DataColumn columnUF;
            private global::System.Data.DataColumn columncMun;
            private global::System.Data.DataColumn columnfone;
            private global::System.Data.DataColumn columnnro;
            private global::System.Data.DataColumn columnxBairro;
            private global::System.Data.DataColumn columnxCpl;
            private global::System.Data.DataColumn columnxFant;
            private global::System.Data.DataColumn columnxLgr;
            private global::System.Data.DataColumn columnxMun;
            private global::System.Data.DataColumn columnxNome;

            public EmitenteCTeDataTable() {
                this.TableName = "EmitenteCTe";
                this.BeginInit();
                this.InitClass();
                this.EndInit();
            }

            internal EmitenteCTeDataTable(global::System.Data.DataTable table) {
                this.TableName = table.TableName;
                if ((table.CaseSensitive != table.DataSet.CaseSensitive)) {
                    this.CaseSensitive = table.CaseSensitive;
                }
                if ((table.Locale.ToString() != table.DataSet.Locale.ToString())) {
                    this.Locale = table.Locale;
                }
                if ((table.Namespace != table.DataSet.Namespace)) {
                    this.Namespace = table.Namespace;
                }
                this.Prefix = table.Prefix;
                this.MinimumCapacity = table.MinimumCapacity;
            }

            protected EmitenteCTeDataTable(global::System.Runtime.Serialization.SerializationInfo info, global::System.Runtime.Serialization.StreamingContext context) : 
                    base(info, context) {
                this.InitVars();
            }
            public global::System.Data.DataColumn IdCTeColumn { get { return this.columnIdCTe; } }
            public global::System.Data.DataColumn CEPColumn { get { return this.columnCEP; } }
            public global::System.Data.DataColumn CNPJColumn { get { return this.columnCNPJ; } }
            public global::System.Data.DataColumn IEColumn { get { return this.columnIE; } }
            public global::System.Data.DataColumn IESTColumn { get { return this.columnIEST; } }
            public global::System.Data.DataColumn UFColumn { get { return this.columnUF; } }
            public global::System.Data.DataColumn cMunColumn { get { return this.columncMun; } }
            public global::System.Data.DataColumn foneColumn { get { return this.columnfone; } }
            public global::System.Data.DataColumn nroColumn { get { return this.columnnro; } }
            public global::System.Data.DataColumn xBairroColumn { get { return this.columnxBairro; } }
            public global::System.Data.DataColumn xCplColumn { get { return this.columnxCpl; } }
            public global::System.Data.DataColumn xFantColumn { get { return this.columnxFant; } }
            public global::System.Data.DataColumn xLgrColumn { get { return this.columnxLgr; } }
            public global::System.Data.DataColumn xMunColumn { get { return this.columnxMun; } }
            public global::System.Data.DataColumn xNomeColumn { get { return this.columnxNome; } }

            [global::System.ComponentModel.Browsable(false)]
            public int Count {
                get {
                    return this.Rows.Count;
                }
            }

            public EmitenteCTeRow this[int index] {
                get {
                    return ((EmitenteCTeRow)(this.Rows[index]));
                }
            }

            public void AddEmitenteCTeRow(EmitenteCTeRow row) {
                this.Rows.Add(row);
            }

            public override global::System.Data.DataTable Clone() {
                EmitenteCTeDataTable cln = ((EmitenteCTeDataTable)(base.Clone()));
                cln.InitVars();
                return cln;
            }

            protected override global::System.Data.DataTable CreateInstance() {
                return new EmitenteCTeDataTable();
            }

            internal void InitVars() {
                this.columnIdCTe = base.Columns["IdCTe"];
                this.columnCEP = base.Columns["CEP"];
                this.columnCNPJ = base.Columns["CNPJ"];
                this.columnIE = base.Columns["IE"];
                this.columnIEST = base.Columns["IEST"];
                this.columnUF = base.Columns["UF"];
                this.columncMun = base.Columns["cMun"];
                this.columnfone = base.Columns["fone"];
                this.columnnro = base.Columns["nro"];
                this.columnxBairro = base.Columns["xBairro"];
                this.columnxCpl = base.Columns["xCpl"];
                this.columnxFant = base.Columns["xFant"];
                this.columnxLgr = base.Columns["xLgr"];
                this.columnxMun = base.Columns["xMun"];
                this.columnxNome = base.Columns["xNome"];
            }

            private void InitClass() {
                this.columnIdCTe = new global::System.Data.DataColumn("IdCTe", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnIdCTe);
                this.columnCEP = new global::System.Data.DataColumn("CEP", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnCEP);
                this.columnCNPJ = new global::System.Data.DataColumn("CNPJ", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnCNPJ);
                this.columnIE = new global::System.Data.DataColumn("IE", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnIE);
                this.columnIEST = new global::System.Data.DataColumn("IEST", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnIEST);
                this.columnUF = new global::System.Data.DataColumn("UF", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnUF);
                this.columncMun = new global::System.Data.DataColumn("cMun", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columncMun);
                this.columnfone = new global::System.Data.DataColumn("fone", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnfone);
                this.columnnro = new global::System.Data.DataColumn("nro", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnnro);
                this.columnxBairro = new global::System.Data.DataColumn("xBairro", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnxBairro);
                this.columnxCpl = new global::System.Data.DataColumn("xCpl", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnxCpl);
                this.columnxFant = new global::System.Data.DataColumn("xFant", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnxFant);
                this.columnxLgr = new global::System.Data.DataColumn("xLgr", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnxLgr);
                this.columnxMun = new global::System.Data.DataColumn("xMun", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnxMun);
                this.columnxNome = new global::System.Data.DataColumn("xNome", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnxNome);
            }

            public EmitenteCTeRow NewEmitenteCTeRow() {
                return ((EmitenteCTeRow)(this.NewRow()));
            }

            protected override global::System.Data.DataRow NewRowFromBuilder(global::System.Data.DataRowBuilder builder) {
                return new EmitenteCTeRow(builder);
            }

            protected override global::System.Type GetRowType() {
                return typeof(EmitenteCTeRow);
            }
        }

        /// <summary>
        ///Represents strongly named DataRow class.
        ///</summary>
        public partial class EmitenteCTeRow : global::System.Data.DataRow {

            private EmitenteCTeDataTable tableEmitenteCTe;

            internal EmitenteCTeRow(global::System.Data.DataRowBuilder rb) : 
                    base(rb) {
                this.tableEmitenteCTe = ((EmitenteCTeDataTable)(this.Table));
            }
            public string IdCTe { get { return ((string)(this[this.tableEmitenteCTe.IdCTeColumn])); } set { this[this.tableEmitenteCTe.IdCTeColumn] = value; } }
            public string CEP { get { return ((string)(this[this.tableEmitenteCTe.CEPColumn])); } set { this[this.tableEmitenteCTe.CEPColumn] = value; } }
            public string CNPJ { get { return ((string)(this[this.tableEmitenteCTe.CNPJColumn])); } set { this[this.tableEmitenteCTe.CNPJColumn] = value; } }
            public string IE { get { return ((string)(this[this.tableEmitenteCTe.IEColumn])); } set { this[this.tableEmitenteCTe.IEColumn] = value; } }
            public string IEST { get { return ((string)(this[this.tableEmitenteCTe.IESTColumn])); } set { this[this.tableEmitenteCTe.IESTColumn] = value; } }
            public string UF { get { return ((string)(this[this.tableEmitenteCTe.UFColumn])); } set { this[this.tableEmitenteCTe.UFColumn] = value; } }
            public string cMun { get { return ((string)(this[this.tableEmitenteCTe.cMunColumn])); } set { this[this.tableEmitenteCTe.cMunColumn] = value; } }
            public string fone { get { return ((string)(this[this.tableEmitenteCTe.foneColumn])); } set { this[this.tableEmitenteCTe.foneColumn] = value; } }
            public string nro { get { return ((string)(this[this.tableEmitenteCTe.nroColumn])); } set { this[this.tableEmitenteCTe.nroColumn] = value; } }
            public string xBairro { get { return ((string)(this[this.tableEmitenteCTe.xBairroColumn])); } set { this[this.tableEmitenteCTe.xBairroColumn] = value; } }
            public string xCpl { get { return ((string)(this[this.tableEmitenteCTe.xCplColumn])); } set { this[this.tableEmitenteCTe.xCplColumn] = value; } }
            public string xFant { get { return ((string)(this[this.tableEmitenteCTe.xFantColumn])); } set { this[this.tableEmitenteCTe.xFantColumn] = value; } }
            public string xLgr { get { return ((string)(this[this.tableEmitenteCTe.xLgrColumn])); } set { this[this.tableEmitenteCTe.xLgrColumn] = value; } }
            public string xMun { get { return ((string)(this[this.tableEmitenteCTe.xMunColumn])); } set { this[this.tableEmitenteCTe.xMunColumn] = value; } }
            public string xNome { get { return ((string)(this[this.tableEmitenteCTe.xNomeColumn])); } set { this[this.tableEmitenteCTe.xNomeColumn] = value; } }
        }

        /// <summary>
        ///Row event argument class
        ///</summary>
        public class EmitenteCTeRowChangeEvent : global::System.EventArgs {

            public EmitenteCTeRowChangeEvent(EmitenteCTeRow row, global::System.Data.DataRowAction action) {
                this.Row = row;
                this.Action = action;
            }

            public EmitenteCTeRow Row { get; private set; }

            public global::System.Data.DataRowAction Action { get; private set; }
        }

        public delegate void EntregaRowChangeEventHandler(object sender, EntregaRowChangeEvent e);

        /// <summary>
        ///Represents the strongly named DataTable class.
        ///</summary>
        [global::System.Serializable()]
        public partial class EntregaDataTable : global::System.Data.TypedTableBase<EntregaRow> {
            private global::System.Data.DataColumn columnIdCTe;
            private global::System.Data.DataColumn columndFim;
            private global::System.Data.DataColumn columndIni;
            private global::System.Data.DataColumn columndProg;
            private global::System.Data.DataColumn columnhFim;
            private global::System.Data.DataColumn columnhIni;
            private global::System.Data.DataColumn columnhProg;
            private global::System.Data.DataColumn columntpHor;
            private global::System.Data.DataColumn columntpPer;

            public EntregaDataTable() {
                this.TableName = "Entrega";
                this.BeginInit();
                this.InitClass();
                this.EndInit();
            }

            internal EntregaDataTable(global::System.Data.DataTable table) {
                this.TableName = table.TableName;
                if ((table.CaseSensitive != table.DataSet.CaseSensitive)) {
                    this.CaseSensitive = table.CaseSensitive;
                }
                if ((table.Locale.ToString() != table.DataSet.Locale.ToString())) {
                    this.Locale = table.Locale;
                }
                if ((table.Namespace != table.DataSet.Namespace)) {
                    this.Namespace = table.Namespace;
                }
                this.Prefix = table.Prefix;
                this.MinimumCapacity = table.MinimumCapacity;
            }

            protected EntregaDataTable(global::System.Runtime.Serialization.SerializationInfo info, global::System.Runtime.Serialization.StreamingContext context) : 
                    base(info, context) {
                this.InitVars();
            }
            public global::System.Data.DataColumn IdCTeColumn { get { return this.columnIdCTe; } }
            public global::System.Data.DataColumn dFimColumn { get { return this.columndFim; } }
            public global::System.Data.DataColumn dIniColumn { get { return this.columndIni; } }
            public global::System.Data.DataColumn dProgColumn { get { return this.columndProg; } }
            public global::System.Data.DataColumn hFimColumn { get { return this.columnhFim; } }
            public global::System.Data.DataColumn hIniColumn { get { return this.columnhIni; } }
            public global::System.Data.DataColumn hProgColumn { get { return this.columnhProg; } }
            public global::System.Data.DataColumn tpHorColumn { get { return this.columntpHor; } }
            public global::System.Data.DataColumn tpPerColumn { get { return this.columntpPer; } }

            [global::System.ComponentModel.Browsable(false)]
            public int Count {
                get {
                    return this.Rows.Count;
                }
            }

            public EntregaRow this[int index] {
                get {
                    return ((EntregaRow)(this.Rows[index]));
                }
            }

            public void AddEntregaRow(EntregaRow row) {
                this.Rows.Add(row);
            }

            public override global::System.Data.DataTable Clone() {
                EntregaDataTable cln = ((EntregaDataTable)(base.Clone()));
                cln.InitVars();
                return cln;
            }

            protected override global::System.Data.DataTable CreateInstance() {
                return new EntregaDataTable();
            }

            internal void InitVars() {
                this.columnIdCTe = base.Columns["IdCTe"];
                this.columndFim = base.Columns["dFim"];
                this.columndIni = base.Columns["dIni"];
                this.columndProg = base.Columns["dProg"];
                this.columnhFim = base.Columns["hFim"];
                this.columnhIni = base.Columns["hIni"];
                this.columnhProg = base.Columns["hProg"];
                this.columntpHor = base.Columns["tpHor"];
                this.columntpPer = base.Columns["tpPer"];
            }

            private void InitClass() {
                this.columnIdCTe = new global::System.Data.DataColumn("IdCTe", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnIdCTe);
                this.columndFim = new global::System.Data.DataColumn("dFim", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columndFim);
                this.columndIni = new global::System.Data.DataColumn("dIni", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columndIni);
                this.columndProg = new global::System.Data.DataColumn("dProg", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columndProg);
                this.columnhFim = new global::System.Data.DataColumn("hFim", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnhFim);
                this.columnhIni = new global::System.Data.DataColumn("hIni", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnhIni);
                this.columnhProg = new global::System.Data.DataColumn("hProg", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnhProg);
                this.columntpHor = new global::System.Data.DataColumn("tpHor", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columntpHor);
                this.columntpPer = new global::System.Data.DataColumn("tpPer", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columntpPer);
            }

            public EntregaRow NewEntregaRow() {
                return ((EntregaRow)(this.NewRow()));
            }

            protected override global::System.Data.DataRow NewRowFromBuilder(global::System.Data.DataRowBuilder builder) {
                return new EntregaRow(builder);
            }

            protected override global::System.Type GetRowType() {
                return typeof(EntregaRow);
            }
        }

        /// <summary>
        ///Represents strongly named DataRow class.
        ///</summary>
        public partial class EntregaRow : global::System.Data.DataRow {

            private EntregaDataTable tableEntrega;

            internal EntregaRow(global::System.Data.DataRowBuilder rb) : 
                    base(rb) {
                this.tableEntrega = ((EntregaDataTable)(this.Table));
            }
            public string IdCTe { get { return ((string)(this[this.tableEntrega.IdCTeColumn])); } set { this[this.tableEntrega.IdCTeColumn] = value; } }
            public string dFim { get { return ((string)(this[this.tableEntrega.dFimColumn])); } set { this[this.tableEntrega.dFimColumn] = value; } }
            public string dIni { get { return ((string)(this[this.tableEntrega.dIniColumn])); } set { this[this.tableEntrega.dIniColumn] = value; } }
            public string dProg { get { return ((string)(this[this.tableEntrega.dProgColumn])); } set { this[this.tableEntrega.dProgColumn] = value; } }
            public string hFim { get { return ((string)(this[this.tableEntrega.hFimColumn])); } set { this[this.tableEntrega.hFimColumn] = value; } }
            public string hIni { get { return ((string)(this[this.tableEntrega.hIniColumn])); } set { this[this.tableEntrega.hIniColumn] = value; } }
            public string hProg { get { return ((string)(this[this.tableEntrega.hProgColumn])); } set { this[this.tableEntrega.hProgColumn] = value; } }
            public string tpHor { get { return ((string)(this[this.tableEntrega.tpHorColumn])); } set { this[this.tableEntrega.tpHorColumn] = value; } }
            public string tpPer { get { return ((string)(this[this.tableEntrega.tpPerColumn])); } set { this[this.tableEntrega.tpPerColumn] = value; } }
        }

        /// <summary>
        ///Row event argument class
        ///</summary>
        public class EntregaRowChangeEvent : global::System.EventArgs {

            public EntregaRowChangeEvent(EntregaRow row, global::System.Data.DataRowAction action) {
                this.Row = row;
                this.Action = action;
            }

            public EntregaRow Row { get; private set; }

            public global::System.Data.DataRowAction Action { get; private set; }
        }

        public delegate void ExpedidorCTeRowChangeEventHandler(object sender, ExpedidorCTeRowChangeEvent e);

        /// <summary>
        ///Represents the strongly named DataTable class.
        ///</summary>
        [global::System.Serializable()]
        public partial class ExpedidorCTeDataTable : global::System.Data.TypedTableBase<ExpedidorCTeRow> {
            private global::System.Data.DataColumn columnIdCTe;
            private global::System.Data.DataColumn columnCEP;
            private global::System.Data.DataColumn columnCNPJ;
            private global::System.Data.DataColumn columnIE;
            private global::System.Data.DataColumn columnUF;
            private global::System.Data.DataColumn columncMun;
            private global::System.Data.DataColumn columncPais;
            private global::System.Data.DataColumn columnfone;
            private global::System.Data.DataColumn columnnro;
            private global::System.Data.DataColumn columnxBairro;
            private global::System.Data.DataColumn columnxCpl;
            private global::System.Data.DataColumn columnxLgr;
            private global::System.Data.DataColumn columnxMun;
            private global::System.Data.DataColumn columnxNome;
            private global::System.Data.DataColumn columnxPais;

            public ExpedidorCTeDataTable() {
                this.TableName = "ExpedidorCTe";
                this.BeginInit();
                this.InitClass();
                this.EndInit();
            }

            internal ExpedidorCTeDataTable(global::System.Data.DataTable table) {
                this.TableName = table.TableName;
                if ((table.CaseSensitive != table.DataSet.CaseSensitive)) {
                    this.CaseSensitive = table.CaseSensitive;
                }
                if ((table.Locale.ToString() != table.DataSet.Locale.ToString())) {
                    this.Locale = table.Locale;
                }
                if ((table.Namespace != table.DataSet.Namespace)) {
                    this.Namespace = table.Namespace;
                }
                this.Prefix = table.Prefix;
                this.MinimumCapacity = table.MinimumCapacity;
            }

            protected ExpedidorCTeDataTable(global::System.Runtime.Serialization.SerializationInfo info, global::System.Runtime.Serialization.StreamingContext context) : 
                    base(info, context) {
                this.InitVars();
            }
            public global::System.Data.DataColumn IdCTeColumn { get { return this.columnIdCTe; } }
            public global::System.Data.DataColumn CEPColumn { get { return this.columnCEP; } }
            public global::System.Data.DataColumn CNPJColumn { get { return this.columnCNPJ; } }
            public global::System.Data.DataColumn IEColumn { get { return this.columnIE; } }
            public global::System.Data.DataColumn UFColumn { get { return this.columnUF; } }
            public global::System.Data.DataColumn cMunColumn { get { return this.columncMun; } }
            public global::System.Data.DataColumn cPaisColumn { get { return this.columncPais; } }
            public global::System.Data.DataColumn foneColumn { get { return this.columnfone; } }
            public global::System.Data.DataColumn nroColumn { get { return this.columnnro; } }
            public global::System.Data.DataColumn xBairroColumn { get { return this.columnxBairro; } }
            public global::System.Data.DataColumn xCplColumn { get { return this.columnxCpl; } }
            public global::System.Data.DataColumn xLgrColumn { get { return this.columnxLgr; } }
            public global::System.Data.DataColumn xMunColumn { get { return this.columnxMun; } }
            public global::System.Data.DataColumn xNomeColumn { get { return this.columnxNome; } }
            public global::System.Data.DataColumn xPaisColumn { get { return this.columnxPais; } }

            [global::System.ComponentModel.Browsable(false)]
            public int Count {
                get {
                    return this.Rows.Count;
                }
            }

            public ExpedidorCTeRow this[int index] {
                get {
                    return ((ExpedidorCTeRow)(this.Rows[index]));
                }
            }

            public void AddExpedidorCTeRow(ExpedidorCTeRow row) {
                this.Rows.Add(row);
            }

            public override global::System.Data.DataTable Clone() {
                ExpedidorCTeDataTable cln = ((ExpedidorCTeDataTable)(base.Clone()));
                cln.InitVars();
                return cln;
            }

            protected override global::System.Data.DataTable CreateInstance() {
                return new ExpedidorCTeDataTable();
            }

            internal void InitVars() {
                this.columnIdCTe = base.Columns["IdCTe"];
                this.columnCEP = base.Columns["CEP"];
                this.columnCNPJ = base.Columns["CNPJ"];
                this.columnIE = base.Columns["IE"];
                this.columnUF = base.Columns["UF"];
                this.columncMun = base.Columns["cMun"];
                this.columncPais = base.Columns["cPais"];
                this.columnfone = base.Columns["fone"];
                this.columnnro = base.Columns["nro"];
                this.columnxBairro = base.Columns["xBairro"];
                this.columnxCpl = base.Columns["xCpl"];
                this.columnxLgr = base.Columns["xLgr"];
                this.columnxMun = base.Columns["xMun"];
                this.columnxNome = base.Columns["xNome"];
                this.columnxPais = base.Columns["xPais"];
            }

            private void InitClass() {
                this.columnIdCTe = new global::System.Data.DataColumn("IdCTe", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnIdCTe);
                this.columnCEP = new global::System.Data.DataColumn("CEP", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnCEP);
                this.columnCNPJ = new global::System.Data.DataColumn("CNPJ", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnCNPJ);
                this.columnIE = new global::System.Data.DataColumn("IE", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnIE);
                this.columnUF = new global::System.Data.DataColumn("UF", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnUF);
                this.columncMun = new global::System.Data.DataColumn("cMun", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columncMun);
                this.columncPais = new global::System.Data.DataColumn("cPais", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columncPais);
                this.columnfone = new global::System.Data.DataColumn("fone", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnfone);
                this.columnnro = new global::System.Data.DataColumn("nro", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnnro);
                this.columnxBairro = new global::System.Data.DataColumn("xBairro", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnxBairro);
                this.columnxCpl = new global::System.Data.DataColumn("xCpl", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnxCpl);
                this.columnxLgr = new global::System.Data.DataColumn("xLgr", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnxLgr);
                this.columnxMun = new global::System.Data.DataColumn("xMun", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnxMun);
                this.columnxNome = new global::System.Data.DataColumn("xNome", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnxNome);
                this.columnxPais = new global::System.Data.DataColumn("xPais", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnxPais);
            }

            public ExpedidorCTeRow NewExpedidorCTeRow() {
                return ((ExpedidorCTeRow)(this.NewRow()));
            }

            protected override global::System.Data.DataRow NewRowFromBuilder(global::System.Data.DataRowBuilder builder) {
                return new ExpedidorCTeRow(builder);
            }

            protected override global::System.Type GetRowType() {
                return typeof(ExpedidorCTeRow);
            }
        }

        /// <summary>
        ///Represents strongly named DataRow class.
        ///</summary>
        public partial class ExpedidorCTeRow : global::System.Data.DataRow {

            private ExpedidorCTeDataTable tableExpedidorCTe;

            internal ExpedidorCTeRow(global::System.Data.DataRowBuilder rb) : 
                    base(rb) {
                this.tableExpedidorCTe = ((ExpedidorCTeDataTable)(this.Table));
            }
            public string IdCTe { get { return ((string)(this[this.tableExpedidorCTe.IdCTeColumn])); } set { this[this.tableExpedidorCTe.IdCTeColumn] = value; } }
            public string CEP { get { return ((string)(this[this.tableExpedidorCTe.CEPColumn])); } set { this[this.tableExpedidorCTe.CEPColumn] = value; } }
            public string CNPJ { get { return ((string)(this[this.tableExpedidorCTe.CNPJColumn])); } set { this[this.tableExpedidorCTe.CNPJColumn] = value; } }
            public string IE { get { return ((string)(this[this.tableExpedidorCTe.IEColumn])); } set { this[this.tableExpedidorCTe.IEColumn] = value; } }
            public string UF { get { return ((string)(this[this.tableExpedidorCTe.UFColumn])); } set { this[this.tableExpedidorCTe.UFColumn] = value; } }
            public string cMun { get { return ((string)(this[this.tableExpedidorCTe.cMunColumn])); } set { this[this.tableExpedidorCTe.cMunColumn] = value; } }
            public string cPais { get { return ((string)(this[this.tableExpedidorCTe.cPaisColumn])); } set { this[this.tableExpedidorCTe.cPaisColumn] = value; } }
            public string fone { get { return ((string)(this[this.tableExpedidorCTe.foneColumn])); } set { this[this.tableExpedidorCTe.foneColumn] = value; } }
            public string nro { get { return ((string)(this[this.tableExpedidorCTe.nroColumn])); } set { this[this.tableExpedidorCTe.nroColumn] = value; } }
            public string xBairro { get { return ((string)(this[this.tableExpedidorCTe.xBairroColumn])); } set { this[this.tableExpedidorCTe.xBairroColumn] = value; } }
            public string xCpl { get { return ((string)(this[this.tableExpedidorCTe.xCplColumn])); } set { this[this.tableExpedidorCTe.xCplColumn] = value; } }
            public string xLgr { get { return ((string)(this[this.tableExpedidorCTe.xLgrColumn])); } set { this[this.tableExpedidorCTe.xLgrColumn] = value; } }
            public string xMun { get { return ((string)(this[this.tableExpedidorCTe.xMunColumn])); } set { this[this.tableExpedidorCTe.xMunColumn] = value; } }
            public string xNome { get { return ((string)(this[this.tableExpedidorCTe.xNomeColumn])); } set { this[this.tableExpedidorCTe.xNomeColumn] = value; } }
            public string xPais { get { return ((string)(this[this.tableExpedidorCTe.xPaisColumn])); } set { this[this.tableExpedidorCTe.xPaisColumn] = value; } }
        }

        /// <summary>
        ///Row event argument class
        ///</summary>
        public class ExpedidorCTeRowChangeEvent : global::System.EventArgs {

            public ExpedidorCTeRowChangeEvent(ExpedidorCTeRow row, global::System.Data.DataRowAction action) {
                this.Row = row;
                this.Action = action;
            }

            public ExpedidorCTeRow Row { get; private set; }

            public global::System.Data.DataRowAction Action { get; private set; }
        }

        public delegate void IdentificacaoCTeRowChangeEventHandler(object sender, IdentificacaoCTeRowChangeEvent e);

        /// <summary>
        ///Represents the strongly named DataTable class.
        ///</summary>
        [global::System.Serializable()]
        public partial class IdentificacaoCTeDataTable : global::System.Data.TypedTableBase<IdentificacaoCTeRow> {
            private global::System.Data.DataColumn columnIdCte;
            private global::System.Data.DataColumn columnCFOP;
            private global::System.Data.DataColumn columnCodigoBarrasCTe;
            private global::System.Data.DataColumn columnCodigoBarrasCTeContingencia;
            private global::System.Data.DataColumn columnUFEnv;
            private global::System.Data.DataColumn columnUFFim;
            private global::System.Data.DataColumn columnUFIni;
            private global::System.Data.DataColumn columncCT;
            private global::System.Data.DataColumn columncDV;
            private global::System.Data.DataColumn columncMunEnv;
            private global::System.Data.DataColumn columncMunFim;
            private global::System.Data.DataColumn columncMunIni;
            private global::System.Data.DataColumn columncUF;
            private global::System.Data.DataColumn columndhCont;
            private global::System.Data.DataColumn columndhEmi;
            private global::System.Data.DataColumn columnindGlobalizado;
            private global::System.Data.DataColumn columnindIEToma;
            private global::System.Data.DataColumn columnmod;
            private global::System.Data.DataColumn columnmodal;
            private global::System.Data.DataColumn columnnCT;
            private global::System.Data.DataColumn columnnatOP;
            private global::System.Data.DataColumn columnprocEmi;
            private global::System.Data.DataColumn columnretira;
            private global::System.Data.DataColumn columnserie;
            private global::System.Data.DataColumn columntoma;
            private global::System.Data.DataColumn columntpAmb;
            private global::System.Data.DataColumn columntpCTe;
            private global::System.Data.DataColumn columntpEmis;
            private global::System.Data.DataColumn columntpImp;
            private global::System.Data.DataColumn columntpServ;
            private global::System.Data.DataColumn columnverProc;
            private global::System.Data.DataColumn columnxDetRetira;
            private global::System.Data.DataColumn columnxJust;
            private global::System.Data.DataColumn columnxMunEnv;
            private global::System.Data.DataColumn columnxMunFim;
            private global::System.Data.DataColumn columnxMunIni;

            public IdentificacaoCTeDataTable() {
                this.TableName = "IdentificacaoCTe";
                this.BeginInit();
                this.InitClass();
                this.EndInit();
            }

            internal IdentificacaoCTeDataTable(global::System.Data.DataTable table) {
                this.TableName = table.TableName;
                if ((table.CaseSensitive != table.DataSet.CaseSensitive)) {
                    this.CaseSensitive = table.CaseSensitive;
                }
                if ((table.Locale.ToString() != table.DataSet.Locale.ToString())) {
                    this.Locale = table.Locale;
                }
                if ((table.Namespace != table.DataSet.Namespace)) {
                    this.Namespace = table.Namespace;
                }
                this.Prefix = table.Prefix;
                this.MinimumCapacity = table.MinimumCapacity;
            }

            protected IdentificacaoCTeDataTable(global::System.Runtime.Serialization.SerializationInfo info, global::System.Runtime.Serialization.StreamingContext context) : 
                    base(info, context) {
                this.InitVars();
            }
            public global::System.Data.DataColumn IdCteColumn { get { return this.columnIdCte; } }
            public global::System.Data.DataColumn CFOPColumn { get { return this.columnCFOP; } }
            public global::System.Data.DataColumn CodigoBarrasCTeColumn { get { return this.columnCodigoBarrasCTe; } }
            public global::System.Data.DataColumn CodigoBarrasCTeContingenciaColumn { get { return this.columnCodigoBarrasCTeContingencia; } }
            public global::System.Data.DataColumn UFEnvColumn { get { return this.columnUFEnv; } }
            public global::System.Data.DataColumn UFFimColumn { get { return this.columnUFFim; } }
            public global::System.Data.DataColumn UFIniColumn { get { return this.columnUFIni; } }
            public global::System.Data.DataColumn cCTColumn { get { return this.columncCT; } }
            public global::System.Data.DataColumn cDVColumn { get { return this.columncDV; } }
            public global::System.Data.DataColumn cMunEnvColumn { get { return this.columncMunEnv; } }
            public global::System.Data.DataColumn cMunFimColumn { get { return this.columncMunFim; } }
            public global::System.Data.DataColumn cMunIniColumn { get { return this.columncMunIni; } }
            public global::System.Data.DataColumn cUFColumn { get { return this.columncUF; } }
            public global::System.Data.DataColumn dhContColumn { get { return this.columndhCont; } }
            public global::System.Data.DataColumn dhEmiColumn { get { return this.columndhEmi; } }
            public global::System.Data.DataColumn indGlobalizadoColumn { get { return this.columnindGlobalizado; } }
            public global::System.Data.DataColumn indIETomaColumn { get { return this.columnindIEToma; } }
            public global::System.Data.DataColumn modColumn { get { return this.columnmod; } }
            public global::System.Data.DataColumn modalColumn { get { return this.columnmodal; } }
            public global::System.Data.DataColumn nCTColumn { get { return this.columnnCT; } }
            public global::System.Data.DataColumn natOPColumn { get { return this.columnnatOP; } }
            public global::System.Data.DataColumn procEmiColumn { get { return this.columnprocEmi; } }
            public global::System.Data.DataColumn retiraColumn { get { return this.columnretira; } }
            public global::System.Data.DataColumn serieColumn { get { return this.columnserie; } }
            public global::System.Data.DataColumn tomaColumn { get { return this.columntoma; } }
            public global::System.Data.DataColumn tpAmbColumn { get { return this.columntpAmb; } }
            public global::System.Data.DataColumn tpCTeColumn { get { return this.columntpCTe; } }
            public global::System.Data.DataColumn tpEmisColumn { get { return this.columntpEmis; } }
            public global::System.Data.DataColumn tpImpColumn { get { return this.columntpImp; } }
            public global::System.Data.DataColumn tpServColumn { get { return this.columntpServ; } }
            public global::System.Data.DataColumn verProcColumn { get { return this.columnverProc; } }
            public global::System.Data.DataColumn xDetRetiraColumn { get { return this.columnxDetRetira; } }
            public global::System.Data.DataColumn xJustColumn { get { return this.columnxJust; } }
            public global::System.Data.DataColumn xMunEnvColumn { get { return this.columnxMunEnv; } }
            public global::System.Data.DataColumn xMunFimColumn { get { return this.columnxMunFim; } }
            public global::System.Data.DataColumn xMunIniColumn { get { return this.columnxMunIni; } }

            [global::System.ComponentModel.Browsable(false)]
            public int Count {
                get {
                    return this.Rows.Count;
                }
            }

            public IdentificacaoCTeRow this[int index] {
                get {
                    return ((IdentificacaoCTeRow)(this.Rows[index]));
                }
            }

            public void AddIdentificacaoCTeRow(IdentificacaoCTeRow row) {
                this.Rows.Add(row);
            }

            public override global::System.Data.DataTable Clone() {
                IdentificacaoCTeDataTable cln = ((IdentificacaoCTeDataTable)(base.Clone()));
                cln.InitVars();
                return cln;
            }

            protected override global::System.Data.DataTable CreateInstance() {
                return new IdentificacaoCTeDataTable();
            }

            internal void InitVars() {
                this.columnIdCte = base.Columns["IdCte"];
                this.columnCFOP = base.Columns["CFOP"];
                this.columnCodigoBarrasCTe = base.Columns["CodigoBarrasCTe"];
                this.columnCodigoBarrasCTeContingencia = base.Columns["CodigoBarrasCTeContingencia"];
                this.columnUFEnv = base.Columns["UFEnv"];
                this.columnUFFim = base.Columns["UFFim"];
                this.columnUFIni = base.Columns["UFIni"];
                this.columncCT = base.Columns["cCT"];
                this.columncDV = base.Columns["cDV"];
                this.columncMunEnv = base.Columns["cMunEnv"];
                this.columncMunFim = base.Columns["cMunFim"];
                this.columncMunIni = base.Columns["cMunIni"];
                this.columncUF = base.Columns["cUF"];
                this.columndhCont = base.Columns["dhCont"];
                this.columndhEmi = base.Columns["dhEmi"];
                this.columnindGlobalizado = base.Columns["indGlobalizado"];
                this.columnindIEToma = base.Columns["indIEToma"];
                this.columnmod = base.Columns["mod"];
                this.columnmodal = base.Columns["modal"];
                this.columnnCT = base.Columns["nCT"];
                this.columnnatOP = base.Columns["natOP"];
                this.columnprocEmi = base.Columns["procEmi"];
                this.columnretira = base.Columns["retira"];
                this.columnserie = base.Columns["serie"];
                this.columntoma = base.Columns["toma"];
                this.columntpAmb = base.Columns["tpAmb"];
                this.columntpCTe = base.Columns["tpCTe"];
                this.columntpEmis = base.Columns["tpEmis"];
                this.columntpImp = base.Columns["tpImp"];
                this.columntpServ = base.Columns["tpServ"];
                this.columnverProc = base.Columns["verProc"];
                this.columnxDetRetira = base.Columns["xDetRetira"];
                this.columnxJust = base.Columns["xJust"];
                this.columnxMunEnv = base.Columns["xMunEnv"];
                this.columnxMunFim = base.Columns["xMunFim"];
                this.columnxMunIni = base.Columns["xMunIni"];
            }

            private void InitClass() {
                this.columnIdCte = new global::System.Data.DataColumn("IdCte", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnIdCte);
                this.columnCFOP = new global::System.Data.DataColumn("CFOP", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnCFOP);
                this.columnCodigoBarrasCTe = new global::System.Data.DataColumn("CodigoBarrasCTe", typeof(byte[]), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnCodigoBarrasCTe);
                this.columnCodigoBarrasCTeContingencia = new global::System.Data.DataColumn("CodigoBarrasCTeContingencia", typeof(byte[]), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnCodigoBarrasCTeContingencia);
                this.columnUFEnv = new global::System.Data.DataColumn("UFEnv", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnUFEnv);
                this.columnUFFim = new global::System.Data.DataColumn("UFFim", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnUFFim);
                this.columnUFIni = new global::System.Data.DataColumn("UFIni", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnUFIni);
                this.columncCT = new global::System.Data.DataColumn("cCT", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columncCT);
                this.columncDV = new global::System.Data.DataColumn("cDV", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columncDV);
                this.columncMunEnv = new global::System.Data.DataColumn("cMunEnv", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columncMunEnv);
                this.columncMunFim = new global::System.Data.DataColumn("cMunFim", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columncMunFim);
                this.columncMunIni = new global::System.Data.DataColumn("cMunIni", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columncMunIni);
                this.columncUF = new global::System.Data.DataColumn("cUF", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columncUF);
                this.columndhCont = new global::System.Data.DataColumn("dhCont", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columndhCont);
                this.columndhEmi = new global::System.Data.DataColumn("dhEmi", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columndhEmi);
                this.columnindGlobalizado = new global::System.Data.DataColumn("indGlobalizado", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnindGlobalizado);
                this.columnindIEToma = new global::System.Data.DataColumn("indIEToma", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnindIEToma);
                this.columnmod = new global::System.Data.DataColumn("mod", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnmod);
                this.columnmodal = new global::System.Data.DataColumn("modal", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnmodal);
                this.columnnCT = new global::System.Data.DataColumn("nCT", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnnCT);
                this.columnnatOP = new global::System.Data.DataColumn("natOP", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnnatOP);
                this.columnprocEmi = new global::System.Data.DataColumn("procEmi", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnprocEmi);
                this.columnretira = new global::System.Data.DataColumn("retira", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnretira);
                this.columnserie = new global::System.Data.DataColumn("serie", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnserie);
                this.columntoma = new global::System.Data.DataColumn("toma", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columntoma);
                this.columntpAmb = new global::System.Data.DataColumn("tpAmb", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columntpAmb);
                this.columntpCTe = new global::System.Data.DataColumn("tpCTe", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columntpCTe);
                this.columntpEmis = new global::System.Data.DataColumn("tpEmis", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columntpEmis);
                this.columntpImp = new global::System.Data.DataColumn("tpImp", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columntpImp);
                this.columntpServ = new global::System.Data.DataColumn("tpServ", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columntpServ);
                this.columnverProc = new global::System.Data.DataColumn("verProc", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnverProc);
                this.columnxDetRetira = new global::System.Data.DataColumn("xDetRetira", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnxDetRetira);
                this.columnxJust = new global::System.Data.DataColumn("xJust", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnxJust);
                this.columnxMunEnv = new global::System.Data.DataColumn("xMunEnv", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnxMunEnv);
                this.columnxMunFim = new global::System.Data.DataColumn("xMunFim", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnxMunFim);
                this.columnxMunIni = new global::System.Data.DataColumn("xMunIni", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnxMunIni);
                this.Constraints.Add(new global::System.Data.UniqueConstraint("Constraint1", new global::System.Data.DataColumn[] {
                                this.columnIdCte}, true));
                this.columnIdCte.AllowDBNull = false;
                this.columnIdCte.Unique = true;
            }

            public IdentificacaoCTeRow NewIdentificacaoCTeRow() {
                return ((IdentificacaoCTeRow)(this.NewRow()));
            }

            protected override global::System.Data.DataRow NewRowFromBuilder(global::System.Data.DataRowBuilder builder) {
                return new IdentificacaoCTeRow(builder);
            }

            protected override global::System.Type GetRowType() {
                return typeof(IdentificacaoCTeRow);
            }
        }

        /// <summary>
        ///Represents strongly named DataRow class.
        ///</summary>
        public partial class IdentificacaoCTeRow : global::System.Data.DataRow {

            private IdentificacaoCTeDataTable tableIdentificacaoCTe;

            internal IdentificacaoCTeRow(global::System.Data.DataRowBuilder rb) : 
                    base(rb) {
                this.tableIdentificacaoCTe = ((IdentificacaoCTeDataTable)(this.Table));
            }
            public string IdCte { get { return ((string)(this[this.tableIdentificacaoCTe.IdCteColumn])); } set { this[this.tableIdentificacaoCTe.IdCteColumn] = value; } }
            public string CFOP { get { return ((string)(this[this.tableIdentificacaoCTe.CFOPColumn])); } set { this[this.tableIdentificacaoCTe.CFOPColumn] = value; } }
            public byte[] CodigoBarrasCTe { get { return ((byte[])(this[this.tableIdentificacaoCTe.CodigoBarrasCTeColumn])); } set { this[this.tableIdentificacaoCTe.CodigoBarrasCTeColumn] = value; } }
            public byte[] CodigoBarrasCTeContingencia { get { return ((byte[])(this[this.tableIdentificacaoCTe.CodigoBarrasCTeContingenciaColumn])); } set { this[this.tableIdentificacaoCTe.CodigoBarrasCTeContingenciaColumn] = value; } }
            public string UFEnv { get { return ((string)(this[this.tableIdentificacaoCTe.UFEnvColumn])); } set { this[this.tableIdentificacaoCTe.UFEnvColumn] = value; } }
            public string UFFim { get { return ((string)(this[this.tableIdentificacaoCTe.UFFimColumn])); } set { this[this.tableIdentificacaoCTe.UFFimColumn] = value; } }
            public string UFIni { get { return ((string)(this[this.tableIdentificacaoCTe.UFIniColumn])); } set { this[this.tableIdentificacaoCTe.UFIniColumn] = value; } }
            public string cCT { get { return ((string)(this[this.tableIdentificacaoCTe.cCTColumn])); } set { this[this.tableIdentificacaoCTe.cCTColumn] = value; } }
            public string cDV { get { return ((string)(this[this.tableIdentificacaoCTe.cDVColumn])); } set { this[this.tableIdentificacaoCTe.cDVColumn] = value; } }
            public string cMunEnv { get { return ((string)(this[this.tableIdentificacaoCTe.cMunEnvColumn])); } set { this[this.tableIdentificacaoCTe.cMunEnvColumn] = value; } }
            public string cMunFim { get { return ((string)(this[this.tableIdentificacaoCTe.cMunFimColumn])); } set { this[this.tableIdentificacaoCTe.cMunFimColumn] = value; } }
            public string cMunIni { get { return ((string)(this[this.tableIdentificacaoCTe.cMunIniColumn])); } set { this[this.tableIdentificacaoCTe.cMunIniColumn] = value; } }
            public string cUF { get { return ((string)(this[this.tableIdentificacaoCTe.cUFColumn])); } set { this[this.tableIdentificacaoCTe.cUFColumn] = value; } }
            public string dhCont { get { return ((string)(this[this.tableIdentificacaoCTe.dhContColumn])); } set { this[this.tableIdentificacaoCTe.dhContColumn] = value; } }
            public string dhEmi { get { return ((string)(this[this.tableIdentificacaoCTe.dhEmiColumn])); } set { this[this.tableIdentificacaoCTe.dhEmiColumn] = value; } }
            public string indGlobalizado { get { return ((string)(this[this.tableIdentificacaoCTe.indGlobalizadoColumn])); } set { this[this.tableIdentificacaoCTe.indGlobalizadoColumn] = value; } }
            public string indIEToma { get { return ((string)(this[this.tableIdentificacaoCTe.indIETomaColumn])); } set { this[this.tableIdentificacaoCTe.indIETomaColumn] = value; } }
            public string mod { get { return ((string)(this[this.tableIdentificacaoCTe.modColumn])); } set { this[this.tableIdentificacaoCTe.modColumn] = value; } }
            public string modal { get { return ((string)(this[this.tableIdentificacaoCTe.modalColumn])); } set { this[this.tableIdentificacaoCTe.modalColumn] = value; } }
            public string nCT { get { return ((string)(this[this.tableIdentificacaoCTe.nCTColumn])); } set { this[this.tableIdentificacaoCTe.nCTColumn] = value; } }
            public string natOP { get { return ((string)(this[this.tableIdentificacaoCTe.natOPColumn])); } set { this[this.tableIdentificacaoCTe.natOPColumn] = value; } }
            public string procEmi { get { return ((string)(this[this.tableIdentificacaoCTe.procEmiColumn])); } set { this[this.tableIdentificacaoCTe.procEmiColumn] = value; } }
            public string retira { get { return ((string)(this[this.tableIdentificacaoCTe.retiraColumn])); } set { this[this.tableIdentificacaoCTe.retiraColumn] = value; } }
            public string serie { get { return ((string)(this[this.tableIdentificacaoCTe.serieColumn])); } set { this[this.tableIdentificacaoCTe.serieColumn] = value; } }
            public string toma { get { return ((string)(this[this.tableIdentificacaoCTe.tomaColumn])); } set { this[this.tableIdentificacaoCTe.tomaColumn] = value; } }
            public string tpAmb { get { return ((string)(this[this.tableIdentificacaoCTe.tpAmbColumn])); } set { this[this.tableIdentificacaoCTe.tpAmbColumn] = value; } }
            public string tpCTe { get { return ((string)(this[this.tableIdentificacaoCTe.tpCTeColumn])); } set { this[this.tableIdentificacaoCTe.tpCTeColumn] = value; } }
            public string tpEmis { get { return ((string)(this[this.tableIdentificacaoCTe.tpEmisColumn])); } set { this[this.tableIdentificacaoCTe.tpEmisColumn] = value; } }
            public string tpImp { get { return ((string)(this[this.tableIdentificacaoCTe.tpImpColumn])); } set { this[this.tableIdentificacaoCTe.tpImpColumn] = value; } }
            public string tpServ { get { return ((string)(this[this.tableIdentificacaoCTe.tpServColumn])); } set { this[this.tableIdentificacaoCTe.tpServColumn] = value; } }
            public string verProc { get { return ((string)(this[this.tableIdentificacaoCTe.verProcColumn])); } set { this[this.tableIdentificacaoCTe.verProcColumn] = value; } }
            public string xDetRetira { get { return ((string)(this[this.tableIdentificacaoCTe.xDetRetiraColumn])); } set { this[this.tableIdentificacaoCTe.xDetRetiraColumn] = value; } }
            public string xJust { get { return ((string)(this[this.tableIdentificacaoCTe.xJustColumn])); } set { this[this.tableIdentificacaoCTe.xJustColumn] = value; } }
            public string xMunEnv { get { return ((string)(this[this.tableIdentificacaoCTe.xMunEnvColumn])); } set { this[this.tableIdentificacaoCTe.xMunEnvColumn] = value; } }
            public string xMunFim { get { return ((string)(this[this.tableIdentificacaoCTe.xMunFimColumn])); } set { this[this.tableIdentificacaoCTe.xMunFimColumn] = value; } }
            public string xMunIni { get { return ((string)(this[this.tableIdentificacaoCTe.xMunIniColumn])); } set { this[this.tableIdentificacaoCTe.xMunIniColumn] = value; } }
        }

        /// <summary>
        ///Row event argument class
        ///</summary>
        public class IdentificacaoCTeRowChangeEvent : global::System.EventArgs {

            public IdentificacaoCTeRowChangeEvent(IdentificacaoCTeRow row, global::System.Data.DataRowAction action) {
                this.Row = row;
                this.Action = action;
            }

            public IdentificacaoCTeRow Row { get; private set; }

            public global::System.Data.DataRowAction Action { get; private set; }
        }

        public delegate void ImpostosCTeRowChangeEventHandler(object sender, ImpostosCTeRowChangeEvent e);

        /// <summary>
        ///Represents the strongly named DataTable class.
        ///</summary>
        [global::System.Serializable()]
        public partial class ImpostosCTeDataTable : global::System.Data.TypedTableBase<ImpostosCTeRow> {
            private global::System.Data.DataColumn columnIdCTe;
            private global::System.Data.DataColumn columnCST;
            private global::System.Data.DataColumn columnIdImposto;
            private global::System.Data.DataColumn columnpIcms;
            private global::System.Data.DataColumn columnpRedBC;
            private global::System.Data.DataColumn columnvBC;
            private global::System.Data.DataColumn columnvIcms;
            private global::System.Data.DataColumn columnvTotTrib;

            public ImpostosCTeDataTable() {
                this.TableName = "ImpostosCTe";
                this.BeginInit();
                this.InitClass();
                this.EndInit();
            }

            internal ImpostosCTeDataTable(global::System.Data.DataTable table) {
                this.TableName = table.TableName;
                if ((table.CaseSensitive != table.DataSet.CaseSensitive)) {
                    this.CaseSensitive = table.CaseSensitive;
                }
                if ((table.Locale.ToString() != table.DataSet.Locale.ToString())) {
                    this.Locale = table.Locale;
                }
                if ((table.Namespace != table.DataSet.Namespace)) {
                    this.Namespace = table.Namespace;
                }
                this.Prefix = table.Prefix;
                this.MinimumCapacity = table.MinimumCapacity;
            }

            protected ImpostosCTeDataTable(global::System.Runtime.Serialization.SerializationInfo info, global::System.Runtime.Serialization.StreamingContext context) : 
                    base(info, context) {
                this.InitVars();
            }
            public global::System.Data.DataColumn IdCTeColumn { get { return this.columnIdCTe; } }
            public global::System.Data.DataColumn CSTColumn { get { return this.columnCST; } }
            public global::System.Data.DataColumn IdImpostoColumn { get { return this.columnIdImposto; } }
            public global::System.Data.DataColumn pIcmsColumn { get { return this.columnpIcms; } }
            public global::System.Data.DataColumn pRedBCColumn { get { return this.columnpRedBC; } }
            public global::System.Data.DataColumn vBCColumn { get { return this.columnvBC; } }
            public global::System.Data.DataColumn vIcmsColumn { get { return this.columnvIcms; } }
            public global::System.Data.DataColumn vTotTribColumn { get { return this.columnvTotTrib; } }

            [global::System.ComponentModel.Browsable(false)]
            public int Count {
                get {
                    return this.Rows.Count;
                }
            }

            public ImpostosCTeRow this[int index] {
                get {
                    return ((ImpostosCTeRow)(this.Rows[index]));
                }
            }

            public void AddImpostosCTeRow(ImpostosCTeRow row) {
                this.Rows.Add(row);
            }

            public override global::System.Data.DataTable Clone() {
                ImpostosCTeDataTable cln = ((ImpostosCTeDataTable)(base.Clone()));
                cln.InitVars();
                return cln;
            }

            protected override global::System.Data.DataTable CreateInstance() {
                return new ImpostosCTeDataTable();
            }

            internal void InitVars() {
                this.columnIdCTe = base.Columns["IdCTe"];
                this.columnCST = base.Columns["CST"];
                this.columnIdImposto = base.Columns["IdImposto"];
                this.columnpIcms = base.Columns["pIcms"];
                this.columnpRedBC = base.Columns["pRedBC"];
                this.columnvBC = base.Columns["vBC"];
                this.columnvIcms = base.Columns["vIcms"];
                this.columnvTotTrib = base.Columns["vTotTrib"];
            }

            private void InitClass() {
                this.columnIdCTe = new global::System.Data.DataColumn("IdCTe", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnIdCTe);
                this.columnCST = new global::System.Data.DataColumn("CST", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnCST);
                this.columnIdImposto = new global::System.Data.DataColumn("IdImposto", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnIdImposto);
                this.columnpIcms = new global::System.Data.DataColumn("pIcms", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnpIcms);
                this.columnpRedBC = new global::System.Data.DataColumn("pRedBC", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnpRedBC);
                this.columnvBC = new global::System.Data.DataColumn("vBC", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnvBC);
                this.columnvIcms = new global::System.Data.DataColumn("vIcms", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnvIcms);
                this.columnvTotTrib = new global::System.Data.DataColumn("vTotTrib", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnvTotTrib);
            }

            public ImpostosCTeRow NewImpostosCTeRow() {
                return ((ImpostosCTeRow)(this.NewRow()));
            }

            protected override global::System.Data.DataRow NewRowFromBuilder(global::System.Data.DataRowBuilder builder) {
                return new ImpostosCTeRow(builder);
            }

            protected override global::System.Type GetRowType() {
                return typeof(ImpostosCTeRow);
            }
        }

        /// <summary>
        ///Represents strongly named DataRow class.
        ///</summary>
        public partial class ImpostosCTeRow : global::System.Data.DataRow {

            private ImpostosCTeDataTable tableImpostosCTe;

            internal ImpostosCTeRow(global::System.Data.DataRowBuilder rb) : 
                    base(rb) {
                this.tableImpostosCTe = ((ImpostosCTeDataTable)(this.Table));
            }
            public string IdCTe { get { return ((string)(this[this.tableImpostosCTe.IdCTeColumn])); } set { this[this.tableImpostosCTe.IdCTeColumn] = value; } }
            public string CST { get { return ((string)(this[this.tableImpostosCTe.CSTColumn])); } set { this[this.tableImpostosCTe.CSTColumn] = value; } }
            public string IdImposto { get { return ((string)(this[this.tableImpostosCTe.IdImpostoColumn])); } set { this[this.tableImpostosCTe.IdImpostoColumn] = value; } }
            public string pIcms { get { return ((string)(this[this.tableImpostosCTe.pIcmsColumn])); } set { this[this.tableImpostosCTe.pIcmsColumn] = value; } }
            public string pRedBC { get { return ((string)(this[this.tableImpostosCTe.pRedBCColumn])); } set { this[this.tableImpostosCTe.pRedBCColumn] = value; } }
            public string vBC { get { return ((string)(this[this.tableImpostosCTe.vBCColumn])); } set { this[this.tableImpostosCTe.vBCColumn] = value; } }
            public string vIcms { get { return ((string)(this[this.tableImpostosCTe.vIcmsColumn])); } set { this[this.tableImpostosCTe.vIcmsColumn] = value; } }
            public string vTotTrib { get { return ((string)(this[this.tableImpostosCTe.vTotTribColumn])); } set { this[this.tableImpostosCTe.vTotTribColumn] = value; } }
        }

        /// <summary>
        ///Row event argument class
        ///</summary>
        public class ImpostosCTeRowChangeEvent : global::System.EventArgs {

            public ImpostosCTeRowChangeEvent(ImpostosCTeRow row, global::System.Data.DataRowAction action) {
                this.Row = row;
                this.Action = action;
            }

            public ImpostosCTeRow Row { get; private set; }

            public global::System.Data.DataRowAction Action { get; private set; }
        }

        public delegate void InfCTeNormalRowChangeEventHandler(object sender, InfCTeNormalRowChangeEvent e);

        /// <summary>
        ///Represents the strongly named DataTable class.
        ///</summary>
        [global::System.Serializable()]
        public partial class InfCTeNormalDataTable : global::System.Data.TypedTableBase<InfCTeNormalRow> {
            private global::System.Data.DataColumn columnIdCTe;
            private global::System.Data.DataColumn columnproPred;
            private global::System.Data.DataColumn columnvCarga;
            private global::System.Data.DataColumn columnvValorAverbacao;
            private global::System.Data.DataColumn columnxOutCat;

            public InfCTeNormalDataTable() {
                this.TableName = "InfCTeNormal";
                this.BeginInit();
                this.InitClass();
                this.EndInit();
            }

            internal InfCTeNormalDataTable(global::System.Data.DataTable table) {
                this.TableName = table.TableName;
                if ((table.CaseSensitive != table.DataSet.CaseSensitive)) {
                    this.CaseSensitive = table.CaseSensitive;
                }
                if ((table.Locale.ToString() != table.DataSet.Locale.ToString())) {
                    this.Locale = table.Locale;
                }
                if ((table.Namespace != table.DataSet.Namespace)) {
                    this.Namespace = table.Namespace;
                }
                this.Prefix = table.Prefix;
                this.MinimumCapacity = table.MinimumCapacity;
            }

            protected InfCTeNormalDataTable(global::System.Runtime.Serialization.SerializationInfo info, global::System.Runtime.Serialization.StreamingContext context) : 
                    base(info, context) {
                this.InitVars();
            }
            public global::System.Data.DataColumn IdCTeColumn { get { return this.columnIdCTe; } }
            public global::System.Data.DataColumn proPredColumn { get { return this.columnproPred; } }
            public global::System.Data.DataColumn vCargaColumn { get { return this.columnvCarga; } }
            public global::System.Data.DataColumn vValorAverbacaoColumn { get { return this.columnvValorAverbacao; } }
            public global::System.Data.DataColumn xOutCatColumn { get { return this.columnxOutCat; } }

            [global::System.ComponentModel.Browsable(false)]
            public int Count {
                get {
                    return this.Rows.Count;
                }
            }

            public InfCTeNormalRow this[int index] {
                get {
                    return ((InfCTeNormalRow)(this.Rows[index]));
                }
            }

            public void AddInfCTeNormalRow(InfCTeNormalRow row) {
                this.Rows.Add(row);
            }

            public override global::System.Data.DataTable Clone() {
                InfCTeNormalDataTable cln = ((InfCTeNormalDataTable)(base.Clone()));
                cln.InitVars();
                return cln;
            }

            protected override global::System.Data.DataTable CreateInstance() {
                return new InfCTeNormalDataTable();
            }

            internal void InitVars() {
                this.columnIdCTe = base.Columns["IdCTe"];
                this.columnproPred = base.Columns["proPred"];
                this.columnvCarga = base.Columns["vCarga"];
                this.columnvValorAverbacao = base.Columns["vValorAverbacao"];
                this.columnxOutCat = base.Columns["xOutCat"];
            }

            private void InitClass() {
                this.columnIdCTe = new global::System.Data.DataColumn("IdCTe", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnIdCTe);
                this.columnproPred = new global::System.Data.DataColumn("proPred", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnproPred);
                this.columnvCarga = new global::System.Data.DataColumn("vCarga", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnvCarga);
                this.columnvValorAverbacao = new global::System.Data.DataColumn("vValorAverbacao", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnvValorAverbacao);
                this.columnxOutCat = new global::System.Data.DataColumn("xOutCat", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnxOutCat);
            }

            public InfCTeNormalRow NewInfCTeNormalRow() {
                return ((InfCTeNormalRow)(this.NewRow()));
            }

            protected override global::System.Data.DataRow NewRowFromBuilder(global::System.Data.DataRowBuilder builder) {
                return new InfCTeNormalRow(builder);
            }

            protected override global::System.Type GetRowType() {
                return typeof(InfCTeNormalRow);
            }
        }

        /// <summary>
        ///Represents strongly named DataRow class.
        ///</summary>
        public partial class InfCTeNormalRow : global::System.Data.DataRow {

            private InfCTeNormalDataTable tableInfCTeNormal;

            internal InfCTeNormalRow(global::System.Data.DataRowBuilder rb) : 
                    base(rb) {
                this.tableInfCTeNormal = ((InfCTeNormalDataTable)(this.Table));
            }
            public string IdCTe { get { return ((string)(this[this.tableInfCTeNormal.IdCTeColumn])); } set { this[this.tableInfCTeNormal.IdCTeColumn] = value; } }
            public string proPred { get { return ((string)(this[this.tableInfCTeNormal.proPredColumn])); } set { this[this.tableInfCTeNormal.proPredColumn] = value; } }
            public string vCarga { get { return ((string)(this[this.tableInfCTeNormal.vCargaColumn])); } set { this[this.tableInfCTeNormal.vCargaColumn] = value; } }
            public string vValorAverbacao { get { return ((string)(this[this.tableInfCTeNormal.vValorAverbacaoColumn])); } set { this[this.tableInfCTeNormal.vValorAverbacaoColumn] = value; } }
            public string xOutCat { get { return ((string)(this[this.tableInfCTeNormal.xOutCatColumn])); } set { this[this.tableInfCTeNormal.xOutCatColumn] = value; } }
        }

        /// <summary>
        ///Row event argument class
        ///</summary>
        public class InfCTeNormalRowChangeEvent : global::System.EventArgs {

            public InfCTeNormalRowChangeEvent(InfCTeNormalRow row, global::System.Data.DataRowAction action) {
                this.Row = row;
                this.Action = action;
            }

            public InfCTeNormalRow Row { get; private set; }

            public global::System.Data.DataRowAction Action { get; private set; }
        }

        public delegate void InfComplRowChangeEventHandler(object sender, InfComplRowChangeEvent e);

        /// <summary>
        ///Represents the strongly named DataTable class.
        ///</summary>
        [global::System.Serializable()]
        public partial class InfComplDataTable : global::System.Data.TypedTableBase<InfComplRow> {
            private global::System.Data.DataColumn columnIdCTe;
            private global::System.Data.DataColumn columndestCalc;
            private global::System.Data.DataColumn columnorigCalc;
            private global::System.Data.DataColumn columnxCaracAd;
            private global::System.Data.DataColumn columnxCaracServ;
            private global::System.Data.DataColumn columnxDest;
            private global::System.Data.DataColumn columnxEmi;
            private global::System.Data.DataColumn columnxObs;
            private global::System.Data.DataColumn columnxOrig;

            public InfComplDataTable() {
                this.TableName = "InfCompl";
                this.BeginInit();
                this.InitClass();
                this.EndInit();
            }

            internal InfComplDataTable(global::System.Data.DataTable table) {
                this.TableName = table.TableName;
                if ((table.CaseSensitive != table.DataSet.CaseSensitive)) {
                    this.CaseSensitive = table.CaseSensitive;
                }
                if ((table.Locale.ToString() != table.DataSet.Locale.ToString())) {
                    this.Locale = table.Locale;
                }
                if ((table.Namespace != table.DataSet.Namespace)) {
                    this.Namespace = table.Namespace;
                }
                this.Prefix = table.Prefix;
                this.MinimumCapacity = table.MinimumCapacity;
            }

            protected InfComplDataTable(global::System.Runtime.Serialization.SerializationInfo info, global::System.Runtime.Serialization.StreamingContext context) : 
                    base(info, context) {
                this.InitVars();
            }
            public global::System.Data.DataColumn IdCTeColumn { get { return this.columnIdCTe; } }
            public global::System.Data.DataColumn destCalcColumn { get { return this.columndestCalc; } }
            public global::System.Data.DataColumn origCalcColumn { get { return this.columnorigCalc; } }
            public global::System.Data.DataColumn xCaracAdColumn { get { return this.columnxCaracAd; } }
            public global::System.Data.DataColumn xCaracServColumn { get { return this.columnxCaracServ; } }
            public global::System.Data.DataColumn xDestColumn { get { return this.columnxDest; } }
            public global::System.Data.DataColumn xEmiColumn { get { return this.columnxEmi; } }
            public global::System.Data.DataColumn xObsColumn { get { return this.columnxObs; } }
            public global::System.Data.DataColumn xOrigColumn { get { return this.columnxOrig; } }

            [global::System.ComponentModel.Browsable(false)]
            public int Count {
                get {
                    return this.Rows.Count;
                }
            }

            public InfComplRow this[int index] {
                get {
                    return ((InfComplRow)(this.Rows[index]));
                }
            }

            public void AddInfComplRow(InfComplRow row) {
                this.Rows.Add(row);
            }

            public override global::System.Data.DataTable Clone() {
                InfComplDataTable cln = ((InfComplDataTable)(base.Clone()));
                cln.InitVars();
                return cln;
            }

            protected override global::System.Data.DataTable CreateInstance() {
                return new InfComplDataTable();
            }

            internal void InitVars() {
                this.columnIdCTe = base.Columns["IdCTe"];
                this.columndestCalc = base.Columns["destCalc"];
                this.columnorigCalc = base.Columns["origCalc"];
                this.columnxCaracAd = base.Columns["xCaracAd"];
                this.columnxCaracServ = base.Columns["xCaracServ"];
                this.columnxDest = base.Columns["xDest"];
                this.columnxEmi = base.Columns["xEmi"];
                this.columnxObs = base.Columns["xObs"];
                this.columnxOrig = base.Columns["xOrig"];
            }

            private void InitClass() {
                this.columnIdCTe = new global::System.Data.DataColumn("IdCTe", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnIdCTe);
                this.columndestCalc = new global::System.Data.DataColumn("destCalc", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columndestCalc);
                this.columnorigCalc = new global::System.Data.DataColumn("origCalc", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnorigCalc);
                this.columnxCaracAd = new global::System.Data.DataColumn("xCaracAd", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnxCaracAd);
                this.columnxCaracServ = new global::System.Data.DataColumn("xCaracServ", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnxCaracServ);
                this.columnxDest = new global::System.Data.DataColumn("xDest", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnxDest);
                this.columnxEmi = new global::System.Data.DataColumn("xEmi", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnxEmi);
                this.columnxObs = new global::System.Data.DataColumn("xObs", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnxObs);
                this.columnxOrig = new global::System.Data.DataColumn("xOrig", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnxOrig);
            }

            public InfComplRow NewInfComplRow() {
                return ((InfComplRow)(this.NewRow()));
            }

            protected override global::System.Data.DataRow NewRowFromBuilder(global::System.Data.DataRowBuilder builder) {
                return new InfComplRow(builder);
            }

            protected override global::System.Type GetRowType() {
                return typeof(InfComplRow);
            }
        }

        /// <summary>
        ///Represents strongly named DataRow class.
        ///</summary>
        public partial class InfComplRow : global::System.Data.DataRow {

            private InfComplDataTable tableInfCompl;

            internal InfComplRow(global::System.Data.DataRowBuilder rb) : 
                    base(rb) {
                this.tableInfCompl = ((InfComplDataTable)(this.Table));
            }
            public string IdCTe { get { return ((string)(this[this.tableInfCompl.IdCTeColumn])); } set { this[this.tableInfCompl.IdCTeColumn] = value; } }
            public string destCalc { get { return ((string)(this[this.tableInfCompl.destCalcColumn])); } set { this[this.tableInfCompl.destCalcColumn] = value; } }
            public string origCalc { get { return ((string)(this[this.tableInfCompl.origCalcColumn])); } set { this[this.tableInfCompl.origCalcColumn] = value; } }
            public string xCaracAd { get { return ((string)(this[this.tableInfCompl.xCaracAdColumn])); } set { this[this.tableInfCompl.xCaracAdColumn] = value; } }
            public string xCaracServ { get { return ((string)(this[this.tableInfCompl.xCaracServColumn])); } set { this[this.tableInfCompl.xCaracServColumn] = value; } }
            public string xDest { get { return ((string)(this[this.tableInfCompl.xDestColumn])); } set { this[this.tableInfCompl.xDestColumn] = value; } }
            public string xEmi { get { return ((string)(this[this.tableInfCompl.xEmiColumn])); } set { this[this.tableInfCompl.xEmiColumn] = value; } }
            public string xObs { get { return ((string)(this[this.tableInfCompl.xObsColumn])); } set { this[this.tableInfCompl.xObsColumn] = value; } }
            public string xOrig { get { return ((string)(this[this.tableInfCompl.xOrigColumn])); } set { this[this.tableInfCompl.xOrigColumn] = value; } }
        }

        /// <summary>
        ///Row event argument class
        ///</summary>
        public class InfComplRowChangeEvent : global::System.EventArgs {

            public InfComplRowChangeEvent(InfComplRow row, global::System.Data.DataRowAction action) {
                this.Row = row;
                this.Action = action;
            }

            public InfComplRow Row { get; private set; }

            public global::System.Data.DataRowAction Action { get; private set; }
        }

        public delegate void InfNFeCTeRowChangeEventHandler(object sender, InfNFeCTeRowChangeEvent e);

        /// <summary>
        ///Represents the strongly named DataTable class.
        ///</summary>
        [global::System.Serializable()]
        public partial class InfNFeCTeDataTable : global::System.Data.TypedTableBase<InfNFeCTeRow> {
            private global::System.Data.DataColumn columnIdCTe;
            private global::System.Data.DataColumn columnIdNFe;
            private global::System.Data.DataColumn columnPIN;
            private global::System.Data.DataColumn columnchave;
            private global::System.Data.DataColumn columndPrev;

            public InfNFeCTeDataTable() {
                this.TableName = "InfNFeCTe";
                this.BeginInit();
                this.InitClass();
                this.EndInit();
            }

            internal InfNFeCTeDataTable(global::System.Data.DataTable table) {
                this.TableName = table.TableName;
                if ((table.CaseSensitive != table.DataSet.CaseSensitive)) {
                    this.CaseSensitive = table.CaseSensitive;
                }
                if ((table.Locale.ToString() != table.DataSet.Locale.ToString())) {
                    this.Locale = table.Locale;
                }
                if ((table.Namespace != table.DataSet.Namespace)) {
                    this.Namespace = table.Namespace;
                }
                this.Prefix = table.Prefix;
                this.MinimumCapacity = table.MinimumCapacity;
            }

            protected InfNFeCTeDataTable(global::System.Runtime.Serialization.SerializationInfo info, global::System.Runtime.Serialization.StreamingContext context) : 
                    base(info, context) {
                this.InitVars();
            }
            public global::System.Data.DataColumn IdCTeColumn { get { return this.columnIdCTe; } }
            public global::System.Data.DataColumn IdNFeColumn { get { return this.columnIdNFe; } }
            public global::System.Data.DataColumn PINColumn { get { return this.columnPIN; } }
            public global::System.Data.DataColumn chaveColumn { get { return this.columnchave; } }
            public global::System.Data.DataColumn dPrevColumn { get { return this.columndPrev; } }

            [global::System.ComponentModel.Browsable(false)]
            public int Count {
                get {
                    return this.Rows.Count;
                }
            }

            public InfNFeCTeRow this[int index] {
                get {
                    return ((InfNFeCTeRow)(this.Rows[index]));
                }
            }

            public void AddInfNFeCTeRow(InfNFeCTeRow row) {
                this.Rows.Add(row);
            }

            public override global::System.Data.DataTable Clone() {
                InfNFeCTeDataTable cln = ((InfNFeCTeDataTable)(base.Clone()));
                cln.InitVars();
                return cln;
            }

            protected override global::System.Data.DataTable CreateInstance() {
                return new InfNFeCTeDataTable();
            }

            internal void InitVars() {
                this.columnIdCTe = base.Columns["IdCTe"];
                this.columnIdNFe = base.Columns["IdNFe"];
                this.columnPIN = base.Columns["PIN"];
                this.columnchave = base.Columns["chave"];
                this.columndPrev = base.Columns["dPrev"];
            }

            private void InitClass() {
                this.columnIdCTe = new global::System.Data.DataColumn("IdCTe", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnIdCTe);
                this.columnIdNFe = new global::System.Data.DataColumn("IdNFe", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnIdNFe);
                this.columnPIN = new global::System.Data.DataColumn("PIN", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnPIN);
                this.columnchave = new global::System.Data.DataColumn("chave", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnchave);
                this.columndPrev = new global::System.Data.DataColumn("dPrev", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columndPrev);
            }

            public InfNFeCTeRow NewInfNFeCTeRow() {
                return ((InfNFeCTeRow)(this.NewRow()));
            }

            protected override global::System.Data.DataRow NewRowFromBuilder(global::System.Data.DataRowBuilder builder) {
                return new InfNFeCTeRow(builder);
            }

            protected override global::System.Type GetRowType() {
                return typeof(InfNFeCTeRow);
            }
        }

        /// <summary>
        ///Represents strongly named DataRow class.
        ///</summary>
        public partial class InfNFeCTeRow : global::System.Data.DataRow {

            private InfNFeCTeDataTable tableInfNFeCTe;

            internal InfNFeCTeRow(global::System.Data.DataRowBuilder rb) : 
                    base(rb) {
                this.tableInfNFeCTe = ((InfNFeCTeDataTable)(this.Table));
            }
            public string IdCTe { get { return ((string)(this[this.tableInfNFeCTe.IdCTeColumn])); } set { this[this.tableInfNFeCTe.IdCTeColumn] = value; } }
            public string IdNFe { get { return ((string)(this[this.tableInfNFeCTe.IdNFeColumn])); } set { this[this.tableInfNFeCTe.IdNFeColumn] = value; } }
            public string PIN { get { return ((string)(this[this.tableInfNFeCTe.PINColumn])); } set { this[this.tableInfNFeCTe.PINColumn] = value; } }
            public string chave { get { return ((string)(this[this.tableInfNFeCTe.chaveColumn])); } set { this[this.tableInfNFeCTe.chaveColumn] = value; } }
            public string dPrev { get { return ((string)(this[this.tableInfNFeCTe.dPrevColumn])); } set { this[this.tableInfNFeCTe.dPrevColumn] = value; } }
        }

        /// <summary>
        ///Row event argument class
        ///</summary>
        public class InfNFeCTeRowChangeEvent : global::System.EventArgs {

            public InfNFeCTeRowChangeEvent(InfNFeCTeRow row, global::System.Data.DataRowAction action) {
                this.Row = row;
                this.Action = action;
            }

            public InfNFeCTeRow Row { get; private set; }

            public global::System.Data.DataRowAction Action { get; private set; }
        }

        public delegate void InfoCargasCTeRowChangeEventHandler(object sender, InfoCargasCTeRowChangeEvent e);

        /// <summary>
        ///Represents the strongly named DataTable class.
        ///</summary>
        [global::System.Serializable()]
        public partial class InfoCargasCTeDataTable : global::System.Data.TypedTableBase<InfoCargasCTeRow> {
            private global::System.Data.DataColumn columnIdCTe;
            private global::System.Data.DataColumn columnIdCarga;
            private global::System.Data.DataColumn columncUnid;
            private global::System.Data.DataColumn columnqCarga;
            private global::System.Data.DataColumn columntpMed;

            public InfoCargasCTeDataTable() {
                this.TableName = "InfoCargasCTe";
                this.BeginInit();
                this.InitClass();
                this.EndInit();
            }

            internal InfoCargasCTeDataTable(global::System.Data.DataTable table) {
                this.TableName = table.TableName;
                if ((table.CaseSensitive != table.DataSet.CaseSensitive)) {
                    this.CaseSensitive = table.CaseSensitive;
                }
                if ((table.Locale.ToString() != table.DataSet.Locale.ToString())) {
                    this.Locale = table.Locale;
                }
                if ((table.Namespace != table.DataSet.Namespace)) {
                    this.Namespace = table.Namespace;
                }
                this.Prefix = table.Prefix;
                this.MinimumCapacity = table.MinimumCapacity;
            }

            protected InfoCargasCTeDataTable(global::System.Runtime.Serialization.SerializationInfo info, global::System.Runtime.Serialization.StreamingContext context) : 
                    base(info, context) {
                this.InitVars();
            }
            public global::System.Data.DataColumn IdCTeColumn { get { return this.columnIdCTe; } }
            public global::System.Data.DataColumn IdCargaColumn { get { return this.columnIdCarga; } }
            public global::System.Data.DataColumn cUnidColumn { get { return this.columncUnid; } }
            public global::System.Data.DataColumn qCargaColumn { get { return this.columnqCarga; } }
            public global::System.Data.DataColumn tpMedColumn { get { return this.columntpMed; } }

            [global::System.ComponentModel.Browsable(false)]
            public int Count {
                get {
                    return this.Rows.Count;
                }
            }

            public InfoCargasCTeRow this[int index] {
                get {
                    return ((InfoCargasCTeRow)(this.Rows[index]));
                }
            }

            public void AddInfoCargasCTeRow(InfoCargasCTeRow row) {
                this.Rows.Add(row);
            }

            public override global::System.Data.DataTable Clone() {
                InfoCargasCTeDataTable cln = ((InfoCargasCTeDataTable)(base.Clone()));
                cln.InitVars();
                return cln;
            }

            protected override global::System.Data.DataTable CreateInstance() {
                return new InfoCargasCTeDataTable();
            }

            internal void InitVars() {
                this.columnIdCTe = base.Columns["IdCTe"];
                this.columnIdCarga = base.Columns["IdCarga"];
                this.columncUnid = base.Columns["cUnid"];
                this.columnqCarga = base.Columns["qCarga"];
                this.columntpMed = base.Columns["tpMed"];
            }

            private void InitClass() {
                this.columnIdCTe = new global::System.Data.DataColumn("IdCTe", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnIdCTe);
                this.columnIdCarga = new global::System.Data.DataColumn("IdCarga", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnIdCarga);
                this.columncUnid = new global::System.Data.DataColumn("cUnid", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columncUnid);
                this.columnqCarga = new global::System.Data.DataColumn("qCarga", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnqCarga);
                this.columntpMed = new global::System.Data.DataColumn("tpMed", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columntpMed);
            }

            public InfoCargasCTeRow NewInfoCargasCTeRow() {
                return ((InfoCargasCTeRow)(this.NewRow()));
            }

            protected override global::System.Data.DataRow NewRowFromBuilder(global::System.Data.DataRowBuilder builder) {
                return new InfoCargasCTeRow(builder);
            }

            protected override global::System.Type GetRowType() {
                return typeof(InfoCargasCTeRow);
            }
        }

        /// <summary>
        ///Represents strongly named DataRow class.
        ///</summary>
        public partial class InfoCargasCTeRow : global::System.Data.DataRow {

            private InfoCargasCTeDataTable tableInfoCargasCTe;

            internal InfoCargasCTeRow(global::System.Data.DataRowBuilder rb) : 
                    base(rb) {
                this.tableInfoCargasCTe = ((InfoCargasCTeDataTable)(this.Table));
            }
            public string IdCTe { get { return ((string)(this[this.tableInfoCargasCTe.IdCTeColumn])); } set { this[this.tableInfoCargasCTe.IdCTeColumn] = value; } }
            public string IdCarga { get { return ((string)(this[this.tableInfoCargasCTe.IdCargaColumn])); } set { this[this.tableInfoCargasCTe.IdCargaColumn] = value; } }
            public string cUnid { get { return ((string)(this[this.tableInfoCargasCTe.cUnidColumn])); } set { this[this.tableInfoCargasCTe.cUnidColumn] = value; } }
            public string qCarga { get { return ((string)(this[this.tableInfoCargasCTe.qCargaColumn])); } set { this[this.tableInfoCargasCTe.qCargaColumn] = value; } }
            public string tpMed { get { return ((string)(this[this.tableInfoCargasCTe.tpMedColumn])); } set { this[this.tableInfoCargasCTe.tpMedColumn] = value; } }
        }

        /// <summary>
        ///Row event argument class
        ///</summary>
        public class InfoCargasCTeRowChangeEvent : global::System.EventArgs {

            public InfoCargasCTeRowChangeEvent(InfoCargasCTeRow row, global::System.Data.DataRowAction action) {
                this.Row = row;
                this.Action = action;
            }

            public InfoCargasCTeRow Row { get; private set; }

            public global::System.Data.DataRowAction Action { get; private set; }
        }

        public delegate void ObsContRowChangeEventHandler(object sender, ObsContRowChangeEvent e);

        /// <summary>
        ///Represents the strongly named DataTable class.
        ///</summary>
        [global::System.Serializable()]
        public partial class ObsContDataTable : global::System.Data.TypedTableBase<ObsContRow> {
            private global::System.Data.DataColumn columnIdCTe;
            private global::System.Data.DataColumn columnIdObsCont;
            private global::System.Data.DataColumn columnxTexto;

            public ObsContDataTable() {
                this.TableName = "ObsCont";
                this.BeginInit();
                this.InitClass();
                this.EndInit();
            }

            internal ObsContDataTable(global::System.Data.DataTable table) {
                this.TableName = table.TableName;
                if ((table.CaseSensitive != table.DataSet.CaseSensitive)) {
                    this.CaseSensitive = table.CaseSensitive;
                }
                if ((table.Locale.ToString() != table.DataSet.Locale.ToString())) {
                    this.Locale = table.Locale;
                }
                if ((table.Namespace != table.DataSet.Namespace)) {
                    this.Namespace = table.Namespace;
                }
                this.Prefix = table.Prefix;
                this.MinimumCapacity = table.MinimumCapacity;
            }

            protected ObsContDataTable(global::System.Runtime.Serialization.SerializationInfo info, global::System.Runtime.Serialization.StreamingContext context) : 
                    base(info, context) {
                this.InitVars();
            }
            public global::System.Data.DataColumn IdCTeColumn { get { return this.columnIdCTe; } }
            public global::System.Data.DataColumn IdObsContColumn { get { return this.columnIdObsCont; } }
            public global::System.Data.DataColumn xTextoColumn { get { return this.columnxTexto; } }

            [global::System.ComponentModel.Browsable(false)]
            public int Count {
                get {
                    return this.Rows.Count;
                }
            }

            public ObsContRow this[int index] {
                get {
                    return ((ObsContRow)(this.Rows[index]));
                }
            }

            public void AddObsContRow(ObsContRow row) {
                this.Rows.Add(row);
            }

            public override global::System.Data.DataTable Clone() {
                ObsContDataTable cln = ((ObsContDataTable)(base.Clone()));
                cln.InitVars();
                return cln;
            }

            protected override global::System.Data.DataTable CreateInstance() {
                return new ObsContDataTable();
            }

            internal void InitVars() {
                this.columnIdCTe = base.Columns["IdCTe"];
                this.columnIdObsCont = base.Columns["IdObsCont"];
                this.columnxTexto = base.Columns["xTexto"];
            }

            private void InitClass() {
                this.columnIdCTe = new global::System.Data.DataColumn("IdCTe", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnIdCTe);
                this.columnIdObsCont = new global::System.Data.DataColumn("IdObsCont", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnIdObsCont);
                this.columnxTexto = new global::System.Data.DataColumn("xTexto", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnxTexto);
            }

            public ObsContRow NewObsContRow() {
                return ((ObsContRow)(this.NewRow()));
            }

            protected override global::System.Data.DataRow NewRowFromBuilder(global::System.Data.DataRowBuilder builder) {
                return new ObsContRow(builder);
            }

            protected override global::System.Type GetRowType() {
                return typeof(ObsContRow);
            }
        }

        /// <summary>
        ///Represents strongly named DataRow class.
        ///</summary>
        public partial class ObsContRow : global::System.Data.DataRow {

            private ObsContDataTable tableObsCont;

            internal ObsContRow(global::System.Data.DataRowBuilder rb) : 
                    base(rb) {
                this.tableObsCont = ((ObsContDataTable)(this.Table));
            }
            public string IdCTe { get { return ((string)(this[this.tableObsCont.IdCTeColumn])); } set { this[this.tableObsCont.IdCTeColumn] = value; } }
            public string IdObsCont { get { return ((string)(this[this.tableObsCont.IdObsContColumn])); } set { this[this.tableObsCont.IdObsContColumn] = value; } }
            public string xTexto { get { return ((string)(this[this.tableObsCont.xTextoColumn])); } set { this[this.tableObsCont.xTextoColumn] = value; } }
        }

        /// <summary>
        ///Row event argument class
        ///</summary>
        public class ObsContRowChangeEvent : global::System.EventArgs {

            public ObsContRowChangeEvent(ObsContRow row, global::System.Data.DataRowAction action) {
                this.Row = row;
                this.Action = action;
            }

            public ObsContRow Row { get; private set; }

            public global::System.Data.DataRowAction Action { get; private set; }
        }

        public delegate void RecebedorCTeRowChangeEventHandler(object sender, RecebedorCTeRowChangeEvent e);

        /// <summary>
        ///Represents the strongly named DataTable class.
        ///</summary>
        [global::System.Serializable()]
        public partial class RecebedorCTeDataTable : global::System.Data.TypedTableBase<RecebedorCTeRow> {
            private global::System.Data.DataColumn columnIdCTe;
            private global::System.Data.DataColumn columnCEP;
            private global::System.Data.DataColumn columnCNPJ;
            private global::System.Data.DataColumn columnIE;
            private global::System.Data.DataColumn columnUF;
            private global::System.Data.DataColumn columncMun;
            private global::System.Data.DataColumn columncPais;
            private global::System.Data.DataColumn columnfone;
            private global::System.Data.DataColumn columnnro;
            private global::System.Data.DataColumn columnxBairro;
            private global::System.Data.DataColumn columnxCpl;
            private global::System.Data.DataColumn columnxLgr;
            private global::System.Data.DataColumn columnxMun;
            private global::System.Data.DataColumn columnxNome;
            private global::System.Data.DataColumn columnxPais;

            public RecebedorCTeDataTable() {
                this.TableName = "RecebedorCTe";
                this.BeginInit();
                this.InitClass();
                this.EndInit();
            }

            internal RecebedorCTeDataTable(global::System.Data.DataTable table) {
                this.TableName = table.TableName;
                if ((table.CaseSensitive != table.DataSet.CaseSensitive)) {
                    this.CaseSensitive = table.CaseSensitive;
                }
                if ((table.Locale.ToString() != table.DataSet.Locale.ToString())) {
                    this.Locale = table.Locale;
                }
                if ((table.Namespace != table.DataSet.Namespace)) {
                    this.Namespace = table.Namespace;
                }
                this.Prefix = table.Prefix;
                this.MinimumCapacity = table.MinimumCapacity;
            }

            protected RecebedorCTeDataTable(global::System.Runtime.Serialization.SerializationInfo info, global::System.Runtime.Serialization.StreamingContext context) : 
                    base(info, context) {
                this.InitVars();
            }
            public global::System.Data.DataColumn IdCTeColumn { get { return this.columnIdCTe; } }
            public global::System.Data.DataColumn CEPColumn { get { return this.columnCEP; } }
            public global::System.Data.DataColumn CNPJColumn { get { return this.columnCNPJ; } }
            public global::System.Data.DataColumn IEColumn { get { return this.columnIE; } }
            public global::System.Data.DataColumn UFColumn { get { return this.columnUF; } }
            public global::System.Data.DataColumn cMunColumn { get { return this.columncMun; } }
            public global::System.Data.DataColumn cPaisColumn { get { return this.columncPais; } }
            public global::System.Data.DataColumn foneColumn { get { return this.columnfone; } }
            public global::System.Data.DataColumn nroColumn { get { return this.columnnro; } }
            public global::System.Data.DataColumn xBairroColumn { get { return this.columnxBairro; } }
            public global::System.Data.DataColumn xCplColumn { get { return this.columnxCpl; } }
            public global::System.Data.DataColumn xLgrColumn { get { return this.columnxLgr; } }
            public global::System.Data.DataColumn xMunColumn { get { return this.columnxMun; } }
            public global::System.Data.DataColumn xNomeColumn { get { return this.columnxNome; } }
            public global::System.Data.DataColumn xPaisColumn { get { return this.columnxPais; } }

            [global::System.ComponentModel.Browsable(false)]
            public int Count {
                get {
                    return this.Rows.Count;
                }
            }

            public RecebedorCTeRow this[int index] {
                get {
                    return ((RecebedorCTeRow)(this.Rows[index]));
                }
            }

            public void AddRecebedorCTeRow(RecebedorCTeRow row) {
                this.Rows.Add(row);
            }

            public override global::System.Data.DataTable Clone() {
                RecebedorCTeDataTable cln = ((RecebedorCTeDataTable)(base.Clone()));
                cln.InitVars();
                return cln;
            }

            protected override global::System.Data.DataTable CreateInstance() {
                return new RecebedorCTeDataTable();
            }

            internal void InitVars() {
                this.columnIdCTe = base.Columns["IdCTe"];
                this.columnCEP = base.Columns["CEP"];
                this.columnCNPJ = base.Columns["CNPJ"];
                this.columnIE = base.Columns["IE"];
                this.columnUF = base.Columns["UF"];
                this.columncMun = base.Columns["cMun"];
                this.columncPais = base.Columns["cPais"];
                this.columnfone = base.Columns["fone"];
                this.columnnro = base.Columns["nro"];
                this.columnxBairro = base.Columns["xBairro"];
                this.columnxCpl = base.Columns["xCpl"];
                this.columnxLgr = base.Columns["xLgr"];
                this.columnxMun = base.Columns["xMun"];
                this.columnxNome = base.Columns["xNome"];
                this.columnxPais = base.Columns["xPais"];
            }

            private void InitClass() {
                this.columnIdCTe = new global::System.Data.DataColumn("IdCTe", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnIdCTe);
                this.columnCEP = new global::System.Data.DataColumn("CEP", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnCEP);
                this.columnCNPJ = new global::System.Data.DataColumn("CNPJ", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnCNPJ);
                this.columnIE = new global::System.Data.DataColumn("IE", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnIE);
                this.columnUF = new global::System.Data.DataColumn("UF", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnUF);
                this.columncMun = new global::System.Data.DataColumn("cMun", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columncMun);
                this.columncPais = new global::System.Data.DataColumn("cPais", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columncPais);
                this.columnfone = new global::System.Data.DataColumn("fone", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnfone);
                this.columnnro = new global::System.Data.DataColumn("nro", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnnro);
                this.columnxBairro = new global::System.Data.DataColumn("xBairro", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnxBairro);
                this.columnxCpl = new global::System.Data.DataColumn("xCpl", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnxCpl);
                this.columnxLgr = new global::System.Data.DataColumn("xLgr", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnxLgr);
                this.columnxMun = new global::System.Data.DataColumn("xMun", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnxMun);
                this.columnxNome = new global::System.Data.DataColumn("xNome", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnxNome);
                this.columnxPais = new global::System.Data.DataColumn("xPais", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnxPais);
            }

            public RecebedorCTeRow NewRecebedorCTeRow() {
                return ((RecebedorCTeRow)(this.NewRow()));
            }

            protected override global::System.Data.DataRow NewRowFromBuilder(global::System.Data.DataRowBuilder builder) {
                return new RecebedorCTeRow(builder);
            }

            protected override global::System.Type GetRowType() {
                return typeof(RecebedorCTeRow);
            }
        }

        /// <summary>
        ///Represents strongly named DataRow class.
        ///</summary>
        public partial class RecebedorCTeRow : global::System.Data.DataRow {

            private RecebedorCTeDataTable tableRecebedorCTe;

            internal RecebedorCTeRow(global::System.Data.DataRowBuilder rb) : 
                    base(rb) {
                this.tableRecebedorCTe = ((RecebedorCTeDataTable)(this.Table));
            }
            public string IdCTe { get { return ((string)(this[this.tableRecebedorCTe.IdCTeColumn])); } set { this[this.tableRecebedorCTe.IdCTeColumn] = value; } }
            public string CEP { get { return ((string)(this[this.tableRecebedorCTe.CEPColumn])); } set { this[this.tableRecebedorCTe.CEPColumn] = value; } }
            public string CNPJ { get { return ((string)(this[this.tableRecebedorCTe.CNPJColumn])); } set { this[this.tableRecebedorCTe.CNPJColumn] = value; } }
            public string IE { get { return ((string)(this[this.tableRecebedorCTe.IEColumn])); } set { this[this.tableRecebedorCTe.IEColumn] = value; } }
            public string UF { get { return ((string)(this[this.tableRecebedorCTe.UFColumn])); } set { this[this.tableRecebedorCTe.UFColumn] = value; } }
            public string cMun { get { return ((string)(this[this.tableRecebedorCTe.cMunColumn])); } set { this[this.tableRecebedorCTe.cMunColumn] = value; } }
            public string cPais { get { return ((string)(this[this.tableRecebedorCTe.cPaisColumn])); } set { this[this.tableRecebedorCTe.cPaisColumn] = value; } }
            public string fone { get { return ((string)(this[this.tableRecebedorCTe.foneColumn])); } set { this[this.tableRecebedorCTe.foneColumn] = value; } }
            public string nro { get { return ((string)(this[this.tableRecebedorCTe.nroColumn])); } set { this[this.tableRecebedorCTe.nroColumn] = value; } }
            public string xBairro { get { return ((string)(this[this.tableRecebedorCTe.xBairroColumn])); } set { this[this.tableRecebedorCTe.xBairroColumn] = value; } }
            public string xCpl { get { return ((string)(this[this.tableRecebedorCTe.xCplColumn])); } set { this[this.tableRecebedorCTe.xCplColumn] = value; } }
            public string xLgr { get { return ((string)(this[this.tableRecebedorCTe.xLgrColumn])); } set { this[this.tableRecebedorCTe.xLgrColumn] = value; } }
            public string xMun { get { return ((string)(this[this.tableRecebedorCTe.xMunColumn])); } set { this[this.tableRecebedorCTe.xMunColumn] = value; } }
            public string xNome { get { return ((string)(this[this.tableRecebedorCTe.xNomeColumn])); } set { this[this.tableRecebedorCTe.xNomeColumn] = value; } }
            public string xPais { get { return ((string)(this[this.tableRecebedorCTe.xPaisColumn])); } set { this[this.tableRecebedorCTe.xPaisColumn] = value; } }
        }

        /// <summary>
        ///Row event argument class
        ///</summary>
        public class RecebedorCTeRowChangeEvent : global::System.EventArgs {

            public RecebedorCTeRowChangeEvent(RecebedorCTeRow row, global::System.Data.DataRowAction action) {
                this.Row = row;
                this.Action = action;
            }

            public RecebedorCTeRow Row { get; private set; }

            public global::System.Data.DataRowAction Action { get; private set; }
        }

        public delegate void RemetenteCTeRowChangeEventHandler(object sender, RemetenteCTeRowChangeEvent e);

        /// <summary>
        ///Represents the strongly named DataTable class.
        ///</summary>
        [global::System.Serializable()]
        public partial class RemetenteCTeDataTable : global::System.Data.TypedTableBase<RemetenteCTeRow> {
            private global::System.Data.DataColumn columnIdCTe;
            private global::System.Data.DataColumn columnCEP;
            private global::System.Data.DataColumn columnCNPJ;
            private global::System.Data.DataColumn columnIE;
            private global::System.Data.DataColumn columnUF;
            private global::System.Data.DataColumn columncMun;
            private global::System.Data.DataColumn columncPais;
            private global::System.Data.DataColumn columnfone;
            private global::System.Data.DataColumn columnnro;
            private global::System.Data.DataColumn columnxBairro;
            private global::System.Data.DataColumn columnxCpl;
            private global::System.Data.DataColumn columnxFant;
            private global::System.Data.DataColumn columnxLgr;
            private global::System.Data.DataColumn columnxMun;
            private global::System.Data.DataColumn columnxNome;
            private global::System.Data.DataColumn columnxPais;

            public RemetenteCTeDataTable() {
                this.TableName = "RemetenteCTe";
                this.BeginInit();
                this.InitClass();
                this.EndInit();
            }

            internal RemetenteCTeDataTable(global::System.Data.DataTable table) {
                this.TableName = table.TableName;
                if ((table.CaseSensitive != table.DataSet.CaseSensitive)) {
                    this.CaseSensitive = table.CaseSensitive;
                }
                if ((table.Locale.ToString() != table.DataSet.Locale.ToString())) {
                    this.Locale = table.Locale;
                }
                if ((table.Namespace != table.DataSet.Namespace)) {
                    this.Namespace = table.Namespace;
                }
                this.Prefix = table.Prefix;
                this.MinimumCapacity = table.MinimumCapacity;
            }

            protected RemetenteCTeDataTable(global::System.Runtime.Serialization.SerializationInfo info, global::System.Runtime.Serialization.StreamingContext context) : 
                    base(info, context) {
                this.InitVars();
            }
            public global::System.Data.DataColumn IdCTeColumn { get { return this.columnIdCTe; } }
            public global::System.Data.DataColumn CEPColumn { get { return this.columnCEP; } }
            public global::System.Data.DataColumn CNPJColumn { get { return this.columnCNPJ; } }
            public global::System.Data.DataColumn IEColumn { get { return this.columnIE; } }
            public global::System.Data.DataColumn UFColumn { get { return this.columnUF; } }
            public global::System.Data.DataColumn cMunColumn { get { return this.columncMun; } }
            public global::System.Data.DataColumn cPaisColumn { get { return this.columncPais; } }
            public global::System.Data.DataColumn foneColumn { get { return this.columnfone; } }
            public global::System.Data.DataColumn nroColumn { get { return this.columnnro; } }
            public global::System.Data.DataColumn xBairroColumn { get { return this.columnxBairro; } }
            public global::System.Data.DataColumn xCplColumn { get { return this.columnxCpl; } }
            public global::System.Data.DataColumn xFantColumn { get { return this.columnxFant; } }
            public global::System.Data.DataColumn xLgrColumn { get { return this.columnxLgr; } }
            public global::System.Data.DataColumn xMunColumn { get { return this.columnxMun; } }
            public global::System.Data.DataColumn xNomeColumn { get { return this.columnxNome; } }
            public global::System.Data.DataColumn xPaisColumn { get { return this.columnxPais; } }

            [global::System.ComponentModel.Browsable(false)]
            public int Count {
                get {
                    return this.Rows.Count;
                }
            }

            public RemetenteCTeRow this[int index] {
                get {
                    return ((RemetenteCTeRow)(this.Rows[index]));
                }
            }

            public void AddRemetenteCTeRow(RemetenteCTeRow row) {
                this.Rows.Add(row);
            }

            public override global::System.Data.DataTable Clone() {
                RemetenteCTeDataTable cln = ((RemetenteCTeDataTable)(base.Clone()));
                cln.InitVars();
                return cln;
            }

            protected override global::System.Data.DataTable CreateInstance() {
                return new RemetenteCTeDataTable();
            }

            internal void InitVars() {
                this.columnIdCTe = base.Columns["IdCTe"];
                this.columnCEP = base.Columns["CEP"];
                this.columnCNPJ = base.Columns["CNPJ"];
                this.columnIE = base.Columns["IE"];
                this.columnUF = base.Columns["UF"];
                this.columncMun = base.Columns["cMun"];
                this.columncPais = base.Columns["cPais"];
                this.columnfone = base.Columns["fone"];
                this.columnnro = base.Columns["nro"];
                this.columnxBairro = base.Columns["xBairro"];
                this.columnxCpl = base.Columns["xCpl"];
                this.columnxFant = base.Columns["xFant"];
                this.columnxLgr = base.Columns["xLgr"];
                this.columnxMun = base.Columns["xMun"];
                this.columnxNome = base.Columns["xNome"];
                this.columnxPais = base.Columns["xPais"];
            }

            private void InitClass() {
                this.columnIdCTe = new global::System.Data.DataColumn("IdCTe", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnIdCTe);
                this.columnCEP = new global::System.Data.DataColumn("CEP", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnCEP);
                this.columnCNPJ = new global::System.Data.DataColumn("CNPJ", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnCNPJ);
                this.columnIE = new global::System.Data.DataColumn("IE", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnIE);
                this.columnUF = new global::System.Data.DataColumn("UF", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnUF);
                this.columncMun = new global::System.Data.DataColumn("cMun", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columncMun);
                this.columncPais = new global::System.Data.DataColumn("cPais", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columncPais);
                this.columnfone = new global::System.Data.DataColumn("fone", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnfone);
                this.columnnro = new global::System.Data.DataColumn("nro", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnnro);
                this.columnxBairro = new global::System.Data.DataColumn("xBairro", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnxBairro);
                this.columnxCpl = new global::System.Data.DataColumn("xCpl", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnxCpl);
                this.columnxFant = new global::System.Data.DataColumn("xFant", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnxFant);
                this.columnxLgr = new global::System.Data.DataColumn("xLgr", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnxLgr);
                this.columnxMun = new global::System.Data.DataColumn("xMun", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnxMun);
                this.columnxNome = new global::System.Data.DataColumn("xNome", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnxNome);
                this.columnxPais = new global::System.Data.DataColumn("xPais", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnxPais);
            }

            public RemetenteCTeRow NewRemetenteCTeRow() {
                return ((RemetenteCTeRow)(this.NewRow()));
            }

            protected override global::System.Data.DataRow NewRowFromBuilder(global::System.Data.DataRowBuilder builder) {
                return new RemetenteCTeRow(builder);
            }

            protected override global::System.Type GetRowType() {
                return typeof(RemetenteCTeRow);
            }
        }

        /// <summary>
        ///Represents strongly named DataRow class.
        ///</summary>
        public partial class RemetenteCTeRow : global::System.Data.DataRow {

            private RemetenteCTeDataTable tableRemetenteCTe;

            internal RemetenteCTeRow(global::System.Data.DataRowBuilder rb) : 
                    base(rb) {
                this.tableRemetenteCTe = ((RemetenteCTeDataTable)(this.Table));
            }
            public string IdCTe { get { return ((string)(this[this.tableRemetenteCTe.IdCTeColumn])); } set { this[this.tableRemetenteCTe.IdCTeColumn] = value; } }
            public string CEP { get { return ((string)(this[this.tableRemetenteCTe.CEPColumn])); } set { this[this.tableRemetenteCTe.CEPColumn] = value; } }
            public string CNPJ { get { return ((string)(this[this.tableRemetenteCTe.CNPJColumn])); } set { this[this.tableRemetenteCTe.CNPJColumn] = value; } }
            public string IE { get { return ((string)(this[this.tableRemetenteCTe.IEColumn])); } set { this[this.tableRemetenteCTe.IEColumn] = value; } }
            public string UF { get { return ((string)(this[this.tableRemetenteCTe.UFColumn])); } set { this[this.tableRemetenteCTe.UFColumn] = value; } }
            public string cMun { get { return ((string)(this[this.tableRemetenteCTe.cMunColumn])); } set { this[this.tableRemetenteCTe.cMunColumn] = value; } }
            public string cPais { get { return ((string)(this[this.tableRemetenteCTe.cPaisColumn])); } set { this[this.tableRemetenteCTe.cPaisColumn] = value; } }
            public string fone { get { return ((string)(this[this.tableRemetenteCTe.foneColumn])); } set { this[this.tableRemetenteCTe.foneColumn] = value; } }
            public string nro { get { return ((string)(this[this.tableRemetenteCTe.nroColumn])); } set { this[this.tableRemetenteCTe.nroColumn] = value; } }
            public string xBairro { get { return ((string)(this[this.tableRemetenteCTe.xBairroColumn])); } set { this[this.tableRemetenteCTe.xBairroColumn] = value; } }
            public string xCpl { get { return ((string)(this[this.tableRemetenteCTe.xCplColumn])); } set { this[this.tableRemetenteCTe.xCplColumn] = value; } }
            public string xFant { get { return ((string)(this[this.tableRemetenteCTe.xFantColumn])); } set { this[this.tableRemetenteCTe.xFantColumn] = value; } }
            public string xLgr { get { return ((string)(this[this.tableRemetenteCTe.xLgrColumn])); } set { this[this.tableRemetenteCTe.xLgrColumn] = value; } }
            public string xMun { get { return ((string)(this[this.tableRemetenteCTe.xMunColumn])); } set { this[this.tableRemetenteCTe.xMunColumn] = value; } }
            public string xNome { get { return ((string)(this[this.tableRemetenteCTe.xNomeColumn])); } set { this[this.tableRemetenteCTe.xNomeColumn] = value; } }
            public string xPais { get { return ((string)(this[this.tableRemetenteCTe.xPaisColumn])); } set { this[this.tableRemetenteCTe.xPaisColumn] = value; } }
        }

        /// <summary>
        ///Row event argument class
        ///</summary>
        public class RemetenteCTeRowChangeEvent : global::System.EventArgs {

            public RemetenteCTeRowChangeEvent(RemetenteCTeRow row, global::System.Data.DataRowAction action) {
                this.Row = row;
                this.Action = action;
            }

            public RemetenteCTeRow Row { get; private set; }

            public global::System.Data.DataRowAction Action { get; private set; }
        }

        public delegate void TomadorCTeRowChangeEventHandler(object sender, TomadorCTeRowChangeEvent e);

        /// <summary>
        ///Represents the strongly named DataTable class.
        ///</summary>
        [global::System.Serializable()]
        public partial class TomadorCTeDataTable : global::System.Data.TypedTableBase<TomadorCTeRow> {
            private global::System.Data.DataColumn columnIdCTe;
            private global::System.Data.DataColumn columnCNPJCPF;
            private global::System.Data.DataColumn columnIE;
            private global::System.Data.DataColumn columnUF;
            private global::System.Data.DataColumn columncMun;
            private global::System.Data.DataColumn columncPais;
            private global::System.Data.DataColumn columnfone;
            private global::System.Data.DataColumn columnnro;
            private global::System.Data.DataColumn columnxBairro;
            private global::System.Data.DataColumn columnxCpl;
            private global::System.Data.DataColumn columnxFant;
            private global::System.Data.DataColumn columnxLogr;
            private global::System.Data.DataColumn columnxMun;
            private global::System.Data.DataColumn columnxNome;
            private global::System.Data.DataColumn columnxPais;

            public TomadorCTeDataTable() {
                this.TableName = "TomadorCTe";
                this.BeginInit();
                this.InitClass();
                this.EndInit();
            }

            internal TomadorCTeDataTable(global::System.Data.DataTable table) {
                this.TableName = table.TableName;
                if ((table.CaseSensitive != table.DataSet.CaseSensitive)) {
                    this.CaseSensitive = table.CaseSensitive;
                }
                if ((table.Locale.ToString() != table.DataSet.Locale.ToString())) {
                    this.Locale = table.Locale;
                }
                if ((table.Namespace != table.DataSet.Namespace)) {
                    this.Namespace = table.Namespace;
                }
                this.Prefix = table.Prefix;
                this.MinimumCapacity = table.MinimumCapacity;
            }

            protected TomadorCTeDataTable(global::System.Runtime.Serialization.SerializationInfo info, global::System.Runtime.Serialization.StreamingContext context) : 
                    base(info, context) {
                this.InitVars();
            }
            public global::System.Data.DataColumn IdCTeColumn { get { return this.columnIdCTe; } }
            public global::System.Data.DataColumn CNPJCPFColumn { get { return this.columnCNPJCPF; } }
            public global::System.Data.DataColumn IEColumn { get { return this.columnIE; } }
            public global::System.Data.DataColumn UFColumn { get { return this.columnUF; } }
            public global::System.Data.DataColumn cMunColumn { get { return this.columncMun; } }
            public global::System.Data.DataColumn cPaisColumn { get { return this.columncPais; } }
            public global::System.Data.DataColumn foneColumn { get { return this.columnfone; } }
            public global::System.Data.DataColumn nroColumn { get { return this.columnnro; } }
            public global::System.Data.DataColumn xBairroColumn { get { return this.columnxBairro; } }
            public global::System.Data.DataColumn xCplColumn { get { return this.columnxCpl; } }
            public global::System.Data.DataColumn xFantColumn { get { return this.columnxFant; } }
            public global::System.Data.DataColumn xLogrColumn { get { return this.columnxLogr; } }
            public global::System.Data.DataColumn xMunColumn { get { return this.columnxMun; } }
            public global::System.Data.DataColumn xNomeColumn { get { return this.columnxNome; } }
            public global::System.Data.DataColumn xPaisColumn { get { return this.columnxPais; } }

            [global::System.ComponentModel.Browsable(false)]
            public int Count {
                get {
                    return this.Rows.Count;
                }
            }

            public TomadorCTeRow this[int index] {
                get {
                    return ((TomadorCTeRow)(this.Rows[index]));
                }
            }

            public void AddTomadorCTeRow(TomadorCTeRow row) {
                this.Rows.Add(row);
            }

            public override global::System.Data.DataTable Clone() {
                TomadorCTeDataTable cln = ((TomadorCTeDataTable)(base.Clone()));
                cln.InitVars();
                return cln;
            }

            protected override global::System.Data.DataTable CreateInstance() {
                return new TomadorCTeDataTable();
            }

            internal void InitVars() {
                this.columnIdCTe = base.Columns["IdCTe"];
                this.columnCNPJCPF = base.Columns["CNPJCPF"];
                this.columnIE = base.Columns["IE"];
                this.columnUF = base.Columns["UF"];
                this.columncMun = base.Columns["cMun"];
                this.columncPais = base.Columns["cPais"];
                this.columnfone = base.Columns["fone"];
                this.columnnro = base.Columns["nro"];
                this.columnxBairro = base.Columns["xBairro"];
                this.columnxCpl = base.Columns["xCpl"];
                this.columnxFant = base.Columns["xFant"];
                this.columnxLogr = base.Columns["xLogr"];
                this.columnxMun = base.Columns["xMun"];
                this.columnxNome = base.Columns["xNome"];
                this.columnxPais = base.Columns["xPais"];
            }

            private void InitClass() {
                this.columnIdCTe = new global::System.Data.DataColumn("IdCTe", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnIdCTe);
                this.columnCNPJCPF = new global::System.Data.DataColumn("CNPJCPF", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnCNPJCPF);
                this.columnIE = new global::System.Data.DataColumn("IE", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnIE);
                this.columnUF = new global::System.Data.DataColumn("UF", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnUF);
                this.columncMun = new global::System.Data.DataColumn("cMun", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columncMun);
                this.columncPais = new global::System.Data.DataColumn("cPais", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columncPais);
                this.columnfone = new global::System.Data.DataColumn("fone", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnfone);
                this.columnnro = new global::System.Data.DataColumn("nro", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnnro);
                this.columnxBairro = new global::System.Data.DataColumn("xBairro", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnxBairro);
                this.columnxCpl = new global::System.Data.DataColumn("xCpl", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnxCpl);
                this.columnxFant = new global::System.Data.DataColumn("xFant", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnxFant);
                this.columnxLogr = new global::System.Data.DataColumn("xLogr", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnxLogr);
                this.columnxMun = new global::System.Data.DataColumn("xMun", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnxMun);
                this.columnxNome = new global::System.Data.DataColumn("xNome", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnxNome);
                this.columnxPais = new global::System.Data.DataColumn("xPais", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnxPais);
            }

            public TomadorCTeRow NewTomadorCTeRow() {
                return ((TomadorCTeRow)(this.NewRow()));
            }

            protected override global::System.Data.DataRow NewRowFromBuilder(global::System.Data.DataRowBuilder builder) {
                return new TomadorCTeRow(builder);
            }

            protected override global::System.Type GetRowType() {
                return typeof(TomadorCTeRow);
            }
        }

        /// <summary>
        ///Represents strongly named DataRow class.
        ///</summary>
        public partial class TomadorCTeRow : global::System.Data.DataRow {

            private TomadorCTeDataTable tableTomadorCTe;

            internal TomadorCTeRow(global::System.Data.DataRowBuilder rb) : 
                    base(rb) {
                this.tableTomadorCTe = ((TomadorCTeDataTable)(this.Table));
            }
            public string IdCTe { get { return ((string)(this[this.tableTomadorCTe.IdCTeColumn])); } set { this[this.tableTomadorCTe.IdCTeColumn] = value; } }
            public string CNPJCPF { get { return ((string)(this[this.tableTomadorCTe.CNPJCPFColumn])); } set { this[this.tableTomadorCTe.CNPJCPFColumn] = value; } }
            public string IE { get { return ((string)(this[this.tableTomadorCTe.IEColumn])); } set { this[this.tableTomadorCTe.IEColumn] = value; } }
            public string UF { get { return ((string)(this[this.tableTomadorCTe.UFColumn])); } set { this[this.tableTomadorCTe.UFColumn] = value; } }
            public string cMun { get { return ((string)(this[this.tableTomadorCTe.cMunColumn])); } set { this[this.tableTomadorCTe.cMunColumn] = value; } }
            public string cPais { get { return ((string)(this[this.tableTomadorCTe.cPaisColumn])); } set { this[this.tableTomadorCTe.cPaisColumn] = value; } }
            public string fone { get { return ((string)(this[this.tableTomadorCTe.foneColumn])); } set { this[this.tableTomadorCTe.foneColumn] = value; } }
            public string nro { get { return ((string)(this[this.tableTomadorCTe.nroColumn])); } set { this[this.tableTomadorCTe.nroColumn] = value; } }
            public string xBairro { get { return ((string)(this[this.tableTomadorCTe.xBairroColumn])); } set { this[this.tableTomadorCTe.xBairroColumn] = value; } }
            public string xCpl { get { return ((string)(this[this.tableTomadorCTe.xCplColumn])); } set { this[this.tableTomadorCTe.xCplColumn] = value; } }
            public string xFant { get { return ((string)(this[this.tableTomadorCTe.xFantColumn])); } set { this[this.tableTomadorCTe.xFantColumn] = value; } }
            public string xLogr { get { return ((string)(this[this.tableTomadorCTe.xLogrColumn])); } set { this[this.tableTomadorCTe.xLogrColumn] = value; } }
            public string xMun { get { return ((string)(this[this.tableTomadorCTe.xMunColumn])); } set { this[this.tableTomadorCTe.xMunColumn] = value; } }
            public string xNome { get { return ((string)(this[this.tableTomadorCTe.xNomeColumn])); } set { this[this.tableTomadorCTe.xNomeColumn] = value; } }
            public string xPais { get { return ((string)(this[this.tableTomadorCTe.xPaisColumn])); } set { this[this.tableTomadorCTe.xPaisColumn] = value; } }
        }

        /// <summary>
        ///Row event argument class
        ///</summary>
        public class TomadorCTeRowChangeEvent : global::System.EventArgs {

            public TomadorCTeRowChangeEvent(TomadorCTeRow row, global::System.Data.DataRowAction action) {
                this.Row = row;
                this.Action = action;
            }

            public TomadorCTeRow Row { get; private set; }

            public global::System.Data.DataRowAction Action { get; private set; }
        }

        public delegate void ValoresPrestacaoCTeRowChangeEventHandler(object sender, ValoresPrestacaoCTeRowChangeEvent e);

        /// <summary>
        ///Represents the strongly named DataTable class.
        ///</summary>
        [global::System.Serializable()]
        public partial class ValoresPrestacaoCTeDataTable : global::System.Data.TypedTableBase<ValoresPrestacaoCTeRow> {
            private global::System.Data.DataColumn columnIdCTe;
            private global::System.Data.DataColumn columnvRec;
            private global::System.Data.DataColumn columnvTPrest;

            public ValoresPrestacaoCTeDataTable() {
                this.TableName = "ValoresPrestacaoCTe";
                this.BeginInit();
                this.InitClass();
                this.EndInit();
            }

            internal ValoresPrestacaoCTeDataTable(global::System.Data.DataTable table) {
                this.TableName = table.TableName;
                if ((table.CaseSensitive != table.DataSet.CaseSensitive)) {
                    this.CaseSensitive = table.CaseSensitive;
                }
                if ((table.Locale.ToString() != table.DataSet.Locale.ToString())) {
                    this.Locale = table.Locale;
                }
                if ((table.Namespace != table.DataSet.Namespace)) {
                    this.Namespace = table.Namespace;
                }
                this.Prefix = table.Prefix;
                this.MinimumCapacity = table.MinimumCapacity;
            }

            protected ValoresPrestacaoCTeDataTable(global::System.Runtime.Serialization.SerializationInfo info, global::System.Runtime.Serialization.StreamingContext context) : 
                    base(info, context) {
                this.InitVars();
            }
            public global::System.Data.DataColumn IdCTeColumn { get { return this.columnIdCTe; } }
            public global::System.Data.DataColumn vRecColumn { get { return this.columnvRec; } }
            public global::System.Data.DataColumn vTPrestColumn { get { return this.columnvTPrest; } }

            [global::System.ComponentModel.Browsable(false)]
            public int Count {
                get {
                    return this.Rows.Count;
                }
            }

            public ValoresPrestacaoCTeRow this[int index] {
                get {
                    return ((ValoresPrestacaoCTeRow)(this.Rows[index]));
                }
            }

            public void AddValoresPrestacaoCTeRow(ValoresPrestacaoCTeRow row) {
                this.Rows.Add(row);
            }

            public override global::System.Data.DataTable Clone() {
                ValoresPrestacaoCTeDataTable cln = ((ValoresPrestacaoCTeDataTable)(base.Clone()));
                cln.InitVars();
                return cln;
            }

            protected override global::System.Data.DataTable CreateInstance() {
                return new ValoresPrestacaoCTeDataTable();
            }

            internal void InitVars() {
                this.columnIdCTe = base.Columns["IdCTe"];
                this.columnvRec = base.Columns["vRec"];
                this.columnvTPrest = base.Columns["vTPrest"];
            }

            private void InitClass() {
                this.columnIdCTe = new global::System.Data.DataColumn("IdCTe", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnIdCTe);
                this.columnvRec = new global::System.Data.DataColumn("vRec", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnvRec);
                this.columnvTPrest = new global::System.Data.DataColumn("vTPrest", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnvTPrest);
            }

            public ValoresPrestacaoCTeRow NewValoresPrestacaoCTeRow() {
                return ((ValoresPrestacaoCTeRow)(this.NewRow()));
            }

            protected override global::System.Data.DataRow NewRowFromBuilder(global::System.Data.DataRowBuilder builder) {
                return new ValoresPrestacaoCTeRow(builder);
            }

            protected override global::System.Type GetRowType() {
                return typeof(ValoresPrestacaoCTeRow);
            }
        }

        /// <summary>
        ///Represents strongly named DataRow class.
        ///</summary>
        public partial class ValoresPrestacaoCTeRow : global::System.Data.DataRow {

            private ValoresPrestacaoCTeDataTable tableValoresPrestacaoCTe;

            internal ValoresPrestacaoCTeRow(global::System.Data.DataRowBuilder rb) : 
                    base(rb) {
                this.tableValoresPrestacaoCTe = ((ValoresPrestacaoCTeDataTable)(this.Table));
            }
            public string IdCTe { get { return ((string)(this[this.tableValoresPrestacaoCTe.IdCTeColumn])); } set { this[this.tableValoresPrestacaoCTe.IdCTeColumn] = value; } }
            public string vRec { get { return ((string)(this[this.tableValoresPrestacaoCTe.vRecColumn])); } set { this[this.tableValoresPrestacaoCTe.vRecColumn] = value; } }
            public string vTPrest { get { return ((string)(this[this.tableValoresPrestacaoCTe.vTPrestColumn])); } set { this[this.tableValoresPrestacaoCTe.vTPrestColumn] = value; } }
        }

        /// <summary>
        ///Row event argument class
        ///</summary>
        public class ValoresPrestacaoCTeRowChangeEvent : global::System.EventArgs {

            public ValoresPrestacaoCTeRowChangeEvent(ValoresPrestacaoCTeRow row, global::System.Data.DataRowAction action) {
                this.Row = row;
                this.Action = action;
            }

            public ValoresPrestacaoCTeRow Row { get; private set; }

            public global::System.Data.DataRowAction Action { get; private set; }
        }

        public delegate void SeguroCTeRowChangeEventHandler(object sender, SeguroCTeRowChangeEvent e);

        /// <summary>
        ///Represents the strongly named DataTable class.
        ///</summary>
        [global::System.Serializable()]
        public partial class SeguroCTeDataTable : global::System.Data.TypedTableBase<SeguroCTeRow> {
            private global::System.Data.DataColumn columnIdCTe;

            public SeguroCTeDataTable() {
                this.TableName = "SeguroCTe";
                this.BeginInit();
                this.InitClass();
                this.EndInit();
            }

            internal SeguroCTeDataTable(global::System.Data.DataTable table) {
                this.TableName = table.TableName;
                if ((table.CaseSensitive != table.DataSet.CaseSensitive)) {
                    this.CaseSensitive = table.CaseSensitive;
                }
                if ((table.Locale.ToString() != table.DataSet.Locale.ToString())) {
                    this.Locale = table.Locale;
                }
                if ((table.Namespace != table.DataSet.Namespace)) {
                    this.Namespace = table.Namespace;
                }
                this.Prefix = table.Prefix;
                this.MinimumCapacity = table.MinimumCapacity;
            }

            protected SeguroCTeDataTable(global::System.Runtime.Serialization.SerializationInfo info, global::System.Runtime.Serialization.StreamingContext context) : 
                    base(info, context) {
                this.InitVars();
            }
            public global::System.Data.DataColumn IdCTeColumn { get { return this.columnIdCTe; } }

            [global::System.ComponentModel.Browsable(false)]
            public int Count {
                get {
                    return this.Rows.Count;
                }
            }

            public SeguroCTeRow this[int index] {
                get {
                    return ((SeguroCTeRow)(this.Rows[index]));
                }
            }

            public void AddSeguroCTeRow(SeguroCTeRow row) {
                this.Rows.Add(row);
            }

            public override global::System.Data.DataTable Clone() {
                SeguroCTeDataTable cln = ((SeguroCTeDataTable)(base.Clone()));
                cln.InitVars();
                return cln;
            }

            protected override global::System.Data.DataTable CreateInstance() {
                return new SeguroCTeDataTable();
            }

            internal void InitVars() {
                this.columnIdCTe = base.Columns["IdCTe"];
            }

            private void InitClass() {
                this.columnIdCTe = new global::System.Data.DataColumn("IdCTe", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnIdCTe);
            }

            public SeguroCTeRow NewSeguroCTeRow() {
                return ((SeguroCTeRow)(this.NewRow()));
            }

            protected override global::System.Data.DataRow NewRowFromBuilder(global::System.Data.DataRowBuilder builder) {
                return new SeguroCTeRow(builder);
            }

            protected override global::System.Type GetRowType() {
                return typeof(SeguroCTeRow);
            }
        }

        /// <summary>
        ///Represents strongly named DataRow class.
        ///</summary>
        public partial class SeguroCTeRow : global::System.Data.DataRow {

            private SeguroCTeDataTable tableSeguroCTe;

            internal SeguroCTeRow(global::System.Data.DataRowBuilder rb) : 
                    base(rb) {
                this.tableSeguroCTe = ((SeguroCTeDataTable)(this.Table));
            }
            public string IdCTe { get { return ((string)(this[this.tableSeguroCTe.IdCTeColumn])); } set { this[this.tableSeguroCTe.IdCTeColumn] = value; } }
        }

        /// <summary>
        ///Row event argument class
        ///</summary>
        public class SeguroCTeRowChangeEvent : global::System.EventArgs {

            public SeguroCTeRowChangeEvent(SeguroCTeRow row, global::System.Data.DataRowAction action) {
                this.Row = row;
                this.Action = action;
            }

            public SeguroCTeRow Row { get; private set; }

            public global::System.Data.DataRowAction Action { get; private set; }
        }
    }
}
