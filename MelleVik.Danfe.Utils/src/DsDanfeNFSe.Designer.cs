//------------------------------------------------------------------------------
// Typed DataSet DsDanfeNFSe: the DANFSE tables filled by ProcessadorRelatorioNFSe
//------------------------------------------------------------------------------

namespace MelleVik.Danfe.Utils {

    /// <summary>
    ///Represents a strongly typed in-memory cache of data.
    ///</summary>
    [global::System.Serializable()]
    [global::System.ComponentModel.DesignerCategoryAttribute("code")]
    [global::System.ComponentModel.ToolboxItem(true)]
    [global::System.Xml.Serialization.XmlRootAttribute("DsDanfeNFSe")]
    public partial class DsDanfeNFSe : global::System.Data.DataSet {

        private ConstrucaoCivilDataTable tableConstrucaoCivil;

        private DadosIBSCBSDataTable tableDadosIBSCBS;

        private DestinatarioIBSCBSDataTable tableDestinatarioIBSCBS;

        private IdentificacaoIntermediarioDataTable tableIdentificacaoIntermediario;

        private IdentificacaoNFDataTable tableIdentificacaoNF;

        private ItensDataTable tableItens;

        private NfseCancelamentoDataTable tableNfseCancelamento;

        private NotaFiscalDataTable tableNotaFiscal;

        private OrgaoGeradorDataTable tableOrgaoGerador;

        private PrestadorDataTable tablePrestador;

        private RpsSubstituidoDataTable tableRpsSubstituido;

        private ServicoDataTable tableServico;

        private TomadorDataTable tableTomador;

        private ValoresDataTable tableValores;

        public DsDanfeNFSe() {
            this.BeginInit();
            this.InitClass();
            global::System.ComponentModel.CollectionChangeEventHandler schemaChangedHandler = new global::System.ComponentModel.CollectionChangeEventHandler(this.SchemaChanged);
            base.Tables.CollectionChanged += schemaChangedHandler;
            base.Relations.CollectionChanged += schemaChangedHandler;
            this.EndInit();
        }

        [global::System.ComponentModel.Browsable(false)]
        [global::System.ComponentModel.DesignerSerializationVisibility(global::System.ComponentModel.DesignerSerializationVisibility.Content)]
        public ConstrucaoCivilDataTable ConstrucaoCivil {
            get {
                return this.tableConstrucaoCivil;
            }
        }

        [global::System.ComponentModel.Browsable(false)]
        [global::System.ComponentModel.DesignerSerializationVisibility(global::System.ComponentModel.DesignerSerializationVisibility.Content)]
        public DadosIBSCBSDataTable DadosIBSCBS {
            get {
                return this.tableDadosIBSCBS;
            }
        }

        [global::System.ComponentModel.Browsable(false)]
        [global::System.ComponentModel.DesignerSerializationVisibility(global::System.ComponentModel.DesignerSerializationVisibility.Content)]
        public DestinatarioIBSCBSDataTable DestinatarioIBSCBS {
            get {
                return this.tableDestinatarioIBSCBS;
            }
        }

        [global::System.ComponentModel.Browsable(false)]
        [global::System.ComponentModel.DesignerSerializationVisibility(global::System.ComponentModel.DesignerSerializationVisibility.Content)]
        public IdentificacaoIntermediarioDataTable IdentificacaoIntermediario {
            get {
                return this.tableIdentificacaoIntermediario;
            }
        }

        [global::System.ComponentModel.Browsable(false)]
        [global::System.ComponentModel.DesignerSerializationVisibility(global::System.ComponentModel.DesignerSerializationVisibility.Content)]
        public IdentificacaoNFDataTable IdentificacaoNF {
            get {
                return this.tableIdentificacaoNF;
            }
        }

        [global::System.ComponentModel.Browsable(false)]
        [global::System.ComponentModel.DesignerSerializationVisibility(global::System.ComponentModel.DesignerSerializationVisibility.Content)]
        public ItensDataTable Itens {
            get {
                return this.tableItens;
            }
        }

        [global::System.ComponentModel.Browsable(false)]
        [global::System.ComponentModel.DesignerSerializationVisibility(global::System.ComponentModel.DesignerSerializationVisibility.Content)]
        public NfseCancelamentoDataTable NfseCancelamento {
            get {
                return this.tableNfseCancelamento;
            }
        }

        [global::System.ComponentModel.Browsable(false)]
        [global::System.ComponentModel.DesignerSerializationVisibility(global::System.ComponentModel.DesignerSerializationVisibility.Content)]
        public NotaFiscalDataTable NotaFiscal {
            get {
                return this.tableNotaFiscal;
            }
        }

        [global::System.ComponentModel.Browsable(false)]
        [global::System.ComponentModel.DesignerSerializationVisibility(global::System.ComponentModel.DesignerSerializationVisibility.Content)]
        public OrgaoGeradorDataTable OrgaoGerador {
            get {
                return this.tableOrgaoGerador;
            }
        }

        [global::System.ComponentModel.Browsable(false)]
        [global::System.ComponentModel.DesignerSerializationVisibility(global::System.ComponentModel.DesignerSerializationVisibility.Content)]
        public PrestadorDataTable Prestador {
            get {
                return this.tablePrestador;
            }
        }

        [global::System.ComponentModel.Browsable(false)]
        [global::System.ComponentModel.DesignerSerializationVisibility(global::System.ComponentModel.DesignerSerializationVisibility.Content)]
        public RpsSubstituidoDataTable RpsSubstituido {
            get {
                return this.tableRpsSubstituido;
            }
        }

        [global::System.ComponentModel.Browsable(false)]
        [global::System.ComponentModel.DesignerSerializationVisibility(global::System.ComponentModel.DesignerSerializationVisibility.Content)]
        public ServicoDataTable Servico {
            get {
                return this.tableServico;
            }
        }

        [global::System.ComponentModel.Browsable(false)]
        [global::System.ComponentModel.DesignerSerializationVisibility(global::System.ComponentModel.DesignerSerializationVisibility.Content)]
        public TomadorDataTable Tomador {
            get {
                return this.tableTomador;
            }
        }

        [global::System.ComponentModel.Browsable(false)]
        [global::System.ComponentModel.DesignerSerializationVisibility(global::System.ComponentModel.DesignerSerializationVisibility.Content)]
        public ValoresDataTable Valores {
            get {
                return this.tableValores;
            }
        }

        public override global::System.Data.DataSet Clone() {
            DsDanfeNFSe cln = ((DsDanfeNFSe)(base.Clone()));
            cln.InitVars();
            return cln;
        }

        internal void InitVars() {
            this.InitVars(true);
        }

        internal void InitVars(bool initTable) {
            this.tableConstrucaoCivil = ((ConstrucaoCivilDataTable)(base.Tables["ConstrucaoCivil"]));
            if ((initTable == true)) {
                if ((this.tableConstrucaoCivil != null)) {
                    this.tableConstrucaoCivil.InitVars();
                }
            }
            this.tableDadosIBSCBS = ((DadosIBSCBSDataTable)(base.Tables["DadosIBSCBS"]));
            if ((initTable == true)) {
                if ((this.tableDadosIBSCBS != null)) {
                    this.tableDadosIBSCBS.InitVars();
                }
            }
            this.tableDestinatarioIBSCBS = ((DestinatarioIBSCBSDataTable)(base.Tables["DestinatarioIBSCBS"]));
            if ((initTable == true)) {
                if ((this.tableDestinatarioIBSCBS != null)) {
                    this.tableDestinatarioIBSCBS.InitVars();
                }
            }
            this.tableIdentificacaoIntermediario = ((IdentificacaoIntermediarioDataTable)(base.Tables["IdentificacaoIntermediario"]));
            if ((initTable == true)) {
                if ((this.tableIdentificacaoIntermediario != null)) {
                    this.tableIdentificacaoIntermediario.InitVars();
                }
            }
            this.tableIdentificacaoNF = ((IdentificacaoNFDataTable)(base.Tables["IdentificacaoNF"]));
            if ((initTable == true)) {
                if ((this.tableIdentificacaoNF != null)) {
                    this.tableIdentificacaoNF.InitVars();
                }
            }
            this.tableItens = ((ItensDataTable)(base.Tables["Itens"]));
            if ((initTable == true)) {
                if ((this.tableItens != null)) {
                    this.tableItens.InitVars();
                }
            }
            this.tableNfseCancelamento = ((NfseCancelamentoDataTable)(base.Tables["NfseCancelamento"]));
            if ((initTable == true)) {
                if ((this.tableNfseCancelamento != null)) {
                    this.tableNfseCancelamento.InitVars();
                }
            }
            this.tableNotaFiscal = ((NotaFiscalDataTable)(base.Tables["NotaFiscal"]));
            if ((initTable == true)) {
                if ((this.tableNotaFiscal != null)) {
                    this.tableNotaFiscal.InitVars();
                }
            }
            this.tableOrgaoGerador = ((OrgaoGeradorDataTable)(base.Tables["OrgaoGerador"]));
            if ((initTable == true)) {
                if ((this.tableOrgaoGerador != null)) {
                    this.tableOrgaoGerador.InitVars();
                }
            }
            this.tablePrestador = ((PrestadorDataTable)(base.Tables["Prestador"]));
            if ((initTable == true)) {
                if ((this.tablePrestador != null)) {
                    this.tablePrestador.InitVars();
                }
            }
            this.tableRpsSubstituido = ((RpsSubstituidoDataTable)(base.Tables["RpsSubstituido"]));
            if ((initTable == true)) {
                if ((this.tableRpsSubstituido != null)) {
                    this.tableRpsSubstituido.InitVars();
                }
            }
            this.tableServico = ((ServicoDataTable)(base.Tables["Servico"]));
            if ((initTable == true)) {
                if ((this.tableServico != null)) {
                    this.tableServico.InitVars();
                }
            }
            this.tableTomador = ((TomadorDataTable)(base.Tables["Tomador"]));
            if ((initTable == true)) {
                if ((this.tableTomador != null)) {
                    this.tableTomador.InitVars();
                }
            }
            this.tableValores = ((ValoresDataTable)(base.Tables["Valores"]));
            if ((initTable == true)) {
                if ((this.tableValores != null)) {
                    this.tableValores.InitVars();
                }
            }
        }

        private void InitClass() {
            this.DataSetName = "DsDanfeNFSe";
            this.Prefix = "";
            this.Namespace = "http://tempuri.org/DsDanfeNFSe.xsd";
            this.EnforceConstraints = true;
            this.SchemaSerializationMode = global::System.Data.SchemaSerializationMode.IncludeSchema;
            this.tableConstrucaoCivil = new ConstrucaoCivilDataTable();
            base.Tables.Add(this.tableConstrucaoCivil);
            this.tableDadosIBSCBS = new DadosIBSCBSDataTable();
            base.Tables.Add(this.tableDadosIBSCBS);
            this.tableDestinatarioIBSCBS = new DestinatarioIBSCBSDataTable();
            base.Tables.Add(this.tableDestinatarioIBSCBS);
            this.tableIdentificacaoIntermediario = new IdentificacaoIntermediarioDataTable();
            base.Tables.Add(this.tableIdentificacaoIntermediario);
            this.tableIdentificacaoNF = new IdentificacaoNFDataTable();
            base.Tables.Add(this.tableIdentificacaoNF);
            this.tableItens = new ItensDataTable();
            base.Tables.Add(this.tableItens);
            this.tableNfseCancelamento = new NfseCancelamentoDataTable();
            base.Tables.Add(this.tableNfseCancelamento);
            this.tableNotaFiscal = new NotaFiscalDataTable();
            base.Tables.Add(this.tableNotaFiscal);
            this.tableOrgaoGerador = new OrgaoGeradorDataTable();
            base.Tables.Add(this.tableOrgaoGerador);
            this.tablePrestador = new PrestadorDataTable();
            base.Tables.Add(this.tablePrestador);
            this.tableRpsSubstituido = new RpsSubstituidoDataTable();
            base.Tables.Add(this.tableRpsSubstituido);
            this.tableServico = new ServicoDataTable();
            base.Tables.Add(this.tableServico);
            this.tableTomador = new TomadorDataTable();
            base.Tables.Add(this.tableTomador);
            this.tableValores = new ValoresDataTable();
            base.Tables.Add(this.tableValores);
        }

        private void SchemaChanged(object sender, global::System.ComponentModel.CollectionChangeEventArgs e) {
            if ((e.Action == global::System.ComponentModel.CollectionChangeAction.Remove)) {
                this.InitVars();
            }
        }

        public delegate void ConstrucaoCivilRowChangeEventHandler(object sender, ConstrucaoCivilRowChangeEvent e);

        /// <summary>
        ///Represents the strongly named DataTable class.
        ///</summary>
        [global::System.Serializable()]
        public partial class ConstrucaoCivilDataTable : global::System.Data.TypedTableBase<ConstrucaoCivilRow> {
            private global::System.Data.DataColumn columnIdNotaFiscal;

            public ConstrucaoCivilDataTable() {
                this.TableName = "ConstrucaoCivil";
                this.BeginInit();
                this.InitClass();
                this.EndInit();
            }

            internal ConstrucaoCivilDataTable(global::System.Data.DataTable table) {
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

            protected ConstrucaoCivilDataTable(global::System.Runtime.Serialization.SerializationInfo info, global::System.Runtime.Serialization.StreamingContext context) : 
                    base(info, context) {
                this.InitVars();
            }
            public global::System.Data.DataColumn IdNotaFiscalColumn { get { return this.columnIdNotaFiscal; } }

            [global::System.ComponentModel.Browsable(false)]
            public int Count {
                get {
                    return this.Rows.Count;
                }
            }

            public ConstrucaoCivilRow this[int index] {
                get {
                    return ((ConstrucaoCivilRow)(this.Rows[index]));
                }
            }

            public void AddConstrucaoCivilRow(ConstrucaoCivilRow row) {
                this.Rows.Add(row);
            }

            public override global::System.Data.DataTable Clone() {
                ConstrucaoCivilDataTable cln = ((ConstrucaoCivilDataTable)(base.Clone()));
                cln.InitVars();
                return cln;
            }

            protected override global::System.Data.DataTable CreateInstance() {
                return new ConstrucaoCivilDataTable();
            }

            internal void InitVars() {
                this.columnIdNotaFiscal = base.Columns["IdNotaFiscal"];
            }

            private void InitClass() {
                this.columnIdNotaFiscal = new global::System.Data.DataColumn("IdNotaFiscal", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnIdNotaFiscal);
            }

            public ConstrucaoCivilRow NewConstrucaoCivilRow() {
                return ((ConstrucaoCivilRow)(this.NewRow()));
            }

            protected override global::System.Data.DataRow NewRowFromBuilder(global::System.Data.DataRowBuilder builder) {
                return new ConstrucaoCivilRow(builder);
            }

            protected override global::System.Type GetRowType() {
                return typeof(ConstrucaoCivilRow);
            }
        }

        /// <summary>
        ///Represents strongly named DataRow class.
        ///</summary>
        public partial class ConstrucaoCivilRow : global::System.Data.DataRow {

            private ConstrucaoCivilDataTable tableConstrucaoCivil;

            internal ConstrucaoCivilRow(global::System.Data.DataRowBuilder rb) : 
                    base(rb) {
                this.tableConstrucaoCivil = ((ConstrucaoCivilDataTable)(this.Table));
            }
            public string IdNotaFiscal { get { return ((string)(this[this.tableConstrucaoCivil.IdNotaFiscalColumn])); } set { this[this.tableConstrucaoCivil.IdNotaFiscalColumn] = value; } }
        }

        /// <summary>
        ///Row event argument class
        ///</summary>
        public class ConstrucaoCivilRowChangeEvent : global::System.EventArgs {

            public ConstrucaoCivilRowChangeEvent(ConstrucaoCivilRow row, global::System.Data.DataRowAction action) {
                this.Row = row;
                this.Action = action;
            }

            public ConstrucaoCivilRow Row { get; private set; }

            public global::System.Data.DataRowAction Action { get; private set; }
        }

        public delegate void DadosIBSCBSRowChangeEventHandler(object sender, DadosIBSCBSRowChangeEvent e);

        /// <summary>
        ///Represents the strongly named DataTable class.
        ///</summary>
        [global::System.Serializable()]
        public partial class DadosIBSCBSDataTable : global::System.Data.TypedTableBase<DadosIBSCBSRow> {
            private global::System.Data.DataColumn columnIdNotaFiscal;

            public DadosIBSCBSDataTable() {
                this.TableName = "DadosIBSCBS";
                this.BeginInit();
                this.InitClass();
                this.EndInit();
            }

            internal DadosIBSCBSDataTable(global::System.Data.DataTable table) {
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

            protected DadosIBSCBSDataTable(global::System.Runtime.Serialization.SerializationInfo info, global::System.Runtime.Serialization.StreamingContext context) : 
                    base(info, context) {
                this.InitVars();
            }
            public global::System.Data.DataColumn IdNotaFiscalColumn { get { return this.columnIdNotaFiscal; } }

            [global::System.ComponentModel.Browsable(false)]
            public int Count {
                get {
                    return this.Rows.Count;
                }
            }

            public DadosIBSCBSRow this[int index] {
                get {
                    return ((DadosIBSCBSRow)(this.Rows[index]));
                }
            }

            public void AddDadosIBSCBSRow(DadosIBSCBSRow row) {
                this.Rows.Add(row);
            }

            public override global::System.Data.DataTable Clone() {
                DadosIBSCBSDataTable cln = ((DadosIBSCBSDataTable)(base.Clone()));
                cln.InitVars();
                return cln;
            }

            protected override global::System.Data.DataTable CreateInstance() {
                return new DadosIBSCBSDataTable();
            }

            internal void InitVars() {
                this.columnIdNotaFiscal = base.Columns["IdNotaFiscal"];
            }

            private void InitClass() {
                this.columnIdNotaFiscal = new global::System.Data.DataColumn("IdNotaFiscal", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnIdNotaFiscal);
            }

            public DadosIBSCBSRow NewDadosIBSCBSRow() {
                return ((DadosIBSCBSRow)(this.NewRow()));
            }

            protected override global::System.Data.DataRow NewRowFromBuilder(global::System.Data.DataRowBuilder builder) {
                return new DadosIBSCBSRow(builder);
            }

            protected override global::System.Type GetRowType() {
                return typeof(DadosIBSCBSRow);
            }
        }

        /// <summary>
        ///Represents strongly named DataRow class.
        ///</summary>
        public partial class DadosIBSCBSRow : global::System.Data.DataRow {

            private DadosIBSCBSDataTable tableDadosIBSCBS;

            internal DadosIBSCBSRow(global::System.Data.DataRowBuilder rb) : 
                    base(rb) {
                this.tableDadosIBSCBS = ((DadosIBSCBSDataTable)(this.Table));
            }
            public string IdNotaFiscal { get { return ((string)(this[this.tableDadosIBSCBS.IdNotaFiscalColumn])); } set { this[this.tableDadosIBSCBS.IdNotaFiscalColumn] = value; } }
        }

        /// <summary>
        ///Row event argument class
        ///</summary>
        public class DadosIBSCBSRowChangeEvent : global::System.EventArgs {

            public DadosIBSCBSRowChangeEvent(DadosIBSCBSRow row, global::System.Data.DataRowAction action) {
                this.Row = row;
                this.Action = action;
            }

            public DadosIBSCBSRow Row { get; private set; }

            public global::System.Data.DataRowAction Action { get; private set; }
        }

        public delegate void DestinatarioIBSCBSRowChangeEventHandler(object sender, DestinatarioIBSCBSRowChangeEvent e);

        /// <summary>
        ///Represents the strongly named DataTable class.
        ///</summary>
        [global::System.Serializable()]
        public partial class DestinatarioIBSCBSDataTable : global::System.Data.TypedTableBase<DestinatarioIBSCBSRow> {
            private global::System.Data.DataColumn columnIdNotaFiscal;

            public DestinatarioIBSCBSDataTable() {
                this.TableName = "DestinatarioIBSCBS";
                this.BeginInit();
                this.InitClass();
                this.EndInit();
            }

            internal DestinatarioIBSCBSDataTable(global::System.Data.DataTable table) {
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

            protected DestinatarioIBSCBSDataTable(global::System.Runtime.Serialization.SerializationInfo info, global::System.Runtime.Serialization.StreamingContext context) : 
                    base(info, context) {
                this.InitVars();
            }
            public global::System.Data.DataColumn IdNotaFiscalColumn { get { return this.columnIdNotaFiscal; } }

            [global::System.ComponentModel.Browsable(false)]
            public int Count {
                get {
                    return this.Rows.Count;
                }
            }

            public DestinatarioIBSCBSRow this[int index] {
                get {
                    return ((DestinatarioIBSCBSRow)(this.Rows[index]));
                }
            }

            public void AddDestinatarioIBSCBSRow(DestinatarioIBSCBSRow row) {
                this.Rows.Add(row);
            }

            public override global::System.Data.DataTable Clone() {
                DestinatarioIBSCBSDataTable cln = ((DestinatarioIBSCBSDataTable)(base.Clone()));
                cln.InitVars();
                return cln;
            }

            protected override global::System.Data.DataTable CreateInstance() {
                return new DestinatarioIBSCBSDataTable();
            }

            internal void InitVars() {
                this.columnIdNotaFiscal = base.Columns["IdNotaFiscal"];
            }

            private void InitClass() {
                this.columnIdNotaFiscal = new global::System.Data.DataColumn("IdNotaFiscal", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnIdNotaFiscal);
            }

            public DestinatarioIBSCBSRow NewDestinatarioIBSCBSRow() {
                return ((DestinatarioIBSCBSRow)(this.NewRow()));
            }

            protected override global::System.Data.DataRow NewRowFromBuilder(global::System.Data.DataRowBuilder builder) {
                return new DestinatarioIBSCBSRow(builder);
            }

            protected override global::System.Type GetRowType() {
                return typeof(DestinatarioIBSCBSRow);
            }
        }

        /// <summary>
        ///Represents strongly named DataRow class.
        ///</summary>
        public partial class DestinatarioIBSCBSRow : global::System.Data.DataRow {

            private DestinatarioIBSCBSDataTable tableDestinatarioIBSCBS;

            internal DestinatarioIBSCBSRow(global::System.Data.DataRowBuilder rb) : 
                    base(rb) {
                this.tableDestinatarioIBSCBS = ((DestinatarioIBSCBSDataTable)(this.Table));
            }
            public string IdNotaFiscal { get { return ((string)(this[this.tableDestinatarioIBSCBS.IdNotaFiscalColumn])); } set { this[this.tableDestinatarioIBSCBS.IdNotaFiscalColumn] = value; } }
        }

        /// <summary>
        ///Row event argument class
        ///</summary>
        public class DestinatarioIBSCBSRowChangeEvent : global::System.EventArgs {

            public DestinatarioIBSCBSRowChangeEvent(DestinatarioIBSCBSRow row, global::System.Data.DataRowAction action) {
                this.Row = row;
                this.Action = action;
            }

            public DestinatarioIBSCBSRow Row { get; private set; }

            public global::System.Data.DataRowAction Action { get; private set; }
        }

        public delegate void IdentificacaoIntermediarioRowChangeEventHandler(object sender, IdentificacaoIntermediarioRowChangeEvent e);

        /// <summary>
        ///Represents the strongly named DataTable class.
        ///</summary>
        [global::System.Serializable()]
        public partial class IdentificacaoIntermediarioDataTable : global::System.Data.TypedTableBase<IdentificacaoIntermediarioRow> {
            private global::System.Data.DataColumn columnIdNotaFiscal;

            public IdentificacaoIntermediarioDataTable() {
                this.TableName = "IdentificacaoIntermediario";
                this.BeginInit();
                this.InitClass();
                this.EndInit();
            }

            internal IdentificacaoIntermediarioDataTable(global::System.Data.DataTable table) {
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

            protected IdentificacaoIntermediarioDataTable(global::System.Runtime.Serialization.SerializationInfo info, global::System.Runtime.Serialization.StreamingContext context) : 
                    base(info, context) {
                this.InitVars();
            }
            public global::System.Data.DataColumn IdNotaFiscalColumn { get { return this.columnIdNotaFiscal; } }

            [global::System.ComponentModel.Browsable(false)]
            public int Count {
                get {
                    return this.Rows.Count;
                }
            }

            public IdentificacaoIntermediarioRow this[int index] {
                get {
                    return ((IdentificacaoIntermediarioRow)(this.Rows[index]));
                }
            }

            public void AddIdentificacaoIntermediarioRow(IdentificacaoIntermediarioRow row) {
                this.Rows.Add(row);
            }

            public override global::System.Data.DataTable Clone() {
                IdentificacaoIntermediarioDataTable cln = ((IdentificacaoIntermediarioDataTable)(base.Clone()));
                cln.InitVars();
                return cln;
            }

            protected override global::System.Data.DataTable CreateInstance() {
                return new IdentificacaoIntermediarioDataTable();
            }

            internal void InitVars() {
                this.columnIdNotaFiscal = base.Columns["IdNotaFiscal"];
            }

            private void InitClass() {
                this.columnIdNotaFiscal = new global::System.Data.DataColumn("IdNotaFiscal", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnIdNotaFiscal);
            }

            public IdentificacaoIntermediarioRow NewIdentificacaoIntermediarioRow() {
                return ((IdentificacaoIntermediarioRow)(this.NewRow()));
            }

            protected override global::System.Data.DataRow NewRowFromBuilder(global::System.Data.DataRowBuilder builder) {
                return new IdentificacaoIntermediarioRow(builder);
            }

            protected override global::System.Type GetRowType() {
                return typeof(IdentificacaoIntermediarioRow);
            }
        }

        /// <summary>
        ///Represents strongly named DataRow class.
        ///</summary>
        public partial class IdentificacaoIntermediarioRow : global::System.Data.DataRow {

            private IdentificacaoIntermediarioDataTable tableIdentificacaoIntermediario;

            internal IdentificacaoIntermediarioRow(global::System.Data.DataRowBuilder rb) : 
                    base(rb) {
                this.tableIdentificacaoIntermediario = ((IdentificacaoIntermediarioDataTable)(this.Table));
            }
            public string IdNotaFiscal { get { return ((string)(this[this.tableIdentificacaoIntermediario.IdNotaFiscalColumn])); } set { this[this.tableIdentificacaoIntermediario.IdNotaFiscalColumn] = value; } }
        }

        /// <summary>
        ///Row event argument class
        ///</summary>
        public class IdentificacaoIntermediarioRowChangeEvent : global::System.EventArgs {

            public IdentificacaoIntermediarioRowChangeEvent(IdentificacaoIntermediarioRow row, global::System.Data.DataRowAction action) {
                this.Row = row;
                this.Action = action;
            }

            public IdentificacaoIntermediarioRow Row { get; private set; }

            public global::System.Data.DataRowAction Action { get; private set; }
        }

        public delegate void IdentificacaoNFRowChangeEventHandler(object sender, IdentificacaoNFRowChangeEvent e);

        /// <summary>
        ///Represents the strongly named DataTable class.
        ///</summary>
        [global::System.Serializable()]
        public partial class IdentificacaoNFDataTable : global::System.Data.TypedTableBase<IdentificacaoNFRow> {
            private global::System.Data.DataColumn columnIdNotaFiscal;
            private global::System.Data.DataColumn columnCodigoVerificacao;
            private global::System.Data.DataColumn columnCompetencia;
            private global::System.Data.DataColumn columnDataEmissao;
            private global::System.Data.DataColumn columnIdNaturezaOperacao;
            private global::System.Data.DataColumn columnIncentivadorCultural;
            private global::System.Data.DataColumn columnNaturezaOperacao;
            private global::System.Data.DataColumn columnNumero;
            private global::System.Data.DataColumn columnNumeroRps;
            private global::System.Data.DataColumn columnOptanteSimplesNacional;
            private global::System.Data.DataColumn columnOutrasInformacoes;
            private global::System.Data.DataColumn columnRegimeEspecialTributacao;
            private global::System.Data.DataColumn columnSerie;
            private global::System.Data.DataColumn columnTipo;

            public IdentificacaoNFDataTable() {
                this.TableName = "IdentificacaoNF";
                this.BeginInit();
                this.InitClass();
                this.EndInit();
            }

            internal IdentificacaoNFDataTable(global::System.Data.DataTable table) {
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

            protected IdentificacaoNFDataTable(global::System.Runtime.Serialization.SerializationInfo info, global::System.Runtime.Serialization.StreamingContext context) : 
                    base(info, context) {
                this.InitVars();
            }
            public global::System.Data.DataColumn IdNotaFiscalColumn { get { return this.columnIdNotaFiscal; } }
            public global::System.Data.DataColumn CodigoVerificacaoColumn { get { return this.columnCodigoVerificacao; } }
            public global::System.Data.DataColumn CompetenciaColumn { get { return this.columnCompetencia; } }
            public global::System.Data.DataColumn DataEmissaoColumn { get { return this.columnDataEmissao; } }
            public global::System.Data.DataColumn IdNaturezaOperacaoColumn { get { return this.columnIdNaturezaOperacao; } }
            public global::System.Data.DataColumn IncentivadorCulturalColumn { get { return this.columnIncentivadorCultural; } }
            public global::System.Data.DataColumn NaturezaOperacaoColumn { get { return this.columnNaturezaOperacao; } }
            public global::System.Data.DataColumn NumeroColumn { get { return this.columnNumero; } }
            public global::System.Data.DataColumn NumeroRpsColumn { get { return this.columnNumeroRps; } }
            public global::System.Data.DataColumn OptanteSimplesNacionalColumn { get { return this.columnOptanteSimplesNacional; } }
            public global::System.Data.DataColumn OutrasInformacoesColumn { get { return this.columnOutrasInformacoes; } }
            public global::System.Data.DataColumn RegimeEspecialTributacaoColumn { get { return this.columnRegimeEspecialTributacao; } }
            public global::System.Data.DataColumn SerieColumn { get { return this.columnSerie; } }
            public global::System.Data.DataColumn TipoColumn { get { return this.columnTipo; } }

            [global::System.ComponentModel.Browsable(false)]
            public int Count {
                get {
                    return this.Rows.Count;
                }
            }

            public IdentificacaoNFRow this[int index] {
                get {
                    return ((IdentificacaoNFRow)(this.Rows[index]));
                }
            }

            public void AddIdentificacaoNFRow(IdentificacaoNFRow row) {
                this.Rows.Add(row);
            }

            public IdentificacaoNFRow FindByIdNotaFiscal(string IdNotaFiscal) {
                return ((IdentificacaoNFRow)(this.Rows.Find(new object[] {
                            IdNotaFiscal})));
            }

            public override global::System.Data.DataTable Clone() {
                IdentificacaoNFDataTable cln = ((IdentificacaoNFDataTable)(base.Clone()));
                cln.InitVars();
                return cln;
            }

            protected override global::System.Data.DataTable CreateInstance() {
                return new IdentificacaoNFDataTable();
            }

            internal void InitVars() {
                this.columnIdNotaFiscal = base.Columns["IdNotaFiscal"];
                this.columnCodigoVerificacao = base.Columns["CodigoVerificacao"];
                this.columnCompetencia = base.Columns["Competencia"];
                this.columnDataEmissao = base.Columns["DataEmissao"];
                this.columnIdNaturezaOperacao = base.Columns["IdNaturezaOperacao"];
                this.columnIncentivadorCultural = base.Columns["IncentivadorCultural"];
                this.columnNaturezaOperacao = base.Columns["NaturezaOperacao"];
                this.columnNumero = base.Columns["Numero"];
                this.columnNumeroRps = base.Columns["NumeroRps"];
                this.columnOptanteSimplesNacional = base.Columns["OptanteSimplesNacional"];
                this.columnOutrasInformacoes = base.Columns["OutrasInformacoes"];
                this.columnRegimeEspecialTributacao = base.Columns["RegimeEspecialTributacao"];
                this.columnSerie = base.Columns["Serie"];
                this.columnTipo = base.Columns["Tipo"];
            }

            private void InitClass() {
                this.columnIdNotaFiscal = new global::System.Data.DataColumn("IdNotaFiscal", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnIdNotaFiscal);
                this.columnCodigoVerificacao = new global::System.Data.DataColumn("CodigoVerificacao", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnCodigoVerificacao);
                this.columnCompetencia = new global::System.Data.DataColumn("Competencia", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnCompetencia);
                this.columnDataEmissao = new global::System.Data.DataColumn("DataEmissao", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnDataEmissao);
                this.columnIdNaturezaOperacao = new global::System.Data.DataColumn("IdNaturezaOperacao", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnIdNaturezaOperacao);
                this.columnIncentivadorCultural = new global::System.Data.DataColumn("IncentivadorCultural", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnIncentivadorCultural);
                this.columnNaturezaOperacao = new global::System.Data.DataColumn("NaturezaOperacao", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnNaturezaOperacao);
                this.columnNumero = new global::System.Data.DataColumn("Numero", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnNumero);
                this.columnNumeroRps = new global::System.Data.DataColumn("NumeroRps", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnNumeroRps);
                this.columnOptanteSimplesNacional = new global::System.Data.DataColumn("OptanteSimplesNacional", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnOptanteSimplesNacional);
                this.columnOutrasInformacoes = new global::System.Data.DataColumn("OutrasInformacoes", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnOutrasInformacoes);
                this.columnRegimeEspecialTributacao = new global::System.Data.DataColumn("RegimeEspecialTributacao", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnRegimeEspecialTributacao);
                this.columnSerie = new global::System.Data.DataColumn("Serie", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnSerie);
                this.columnTipo = new global::System.Data.DataColumn("Tipo", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnTipo);
                this.Constraints.Add(new global::System.Data.UniqueConstraint("Constraint1", new global::System.Data.DataColumn[] {
                                this.columnIdNotaFiscal}, true));
                this.columnIdNotaFiscal.AllowDBNull = false;
                this.columnIdNotaFiscal.Unique = true;
            }

            public IdentificacaoNFRow NewIdentificacaoNFRow() {
                return ((IdentificacaoNFRow)(this.NewRow()));
            }

            protected override global::System.Data.DataRow NewRowFromBuilder(global::System.Data.DataRowBuilder builder) {
                return new IdentificacaoNFRow(builder);
            }

            protected override global::System.Type GetRowType() {
                return typeof(IdentificacaoNFRow);
            }
        }

        /// <summary>
        ///Represents strongly named DataRow class.
        ///</summary>
        public partial class IdentificacaoNFRow : global::System.Data.DataRow {

            private IdentificacaoNFDataTable tableIdentificacaoNF;

            internal IdentificacaoNFRow(global::System.Data.DataRowBuilder rb) : 
                    base(rb) {
                this.tableIdentificacaoNF = ((IdentificacaoNFDataTable)(this.Table));
            }
            public string IdNotaFiscal { get { return ((string)(this[this.tableIdentificacaoNF.IdNotaFiscalColumn])); } set { this[this.tableIdentificacaoNF.IdNotaFiscalColumn] = value; } }
            public string CodigoVerificacao { get { return ((string)(this[this.tableIdentificacaoNF.CodigoVerificacaoColumn])); } set { this[this.tableIdentificacaoNF.CodigoVerificacaoColumn] = value; } }
            public string Competencia { get { return ((string)(this[this.tableIdentificacaoNF.CompetenciaColumn])); } set { this[this.tableIdentificacaoNF.CompetenciaColumn] = value; } }
            public string DataEmissao { get { return ((string)(this[this.tableIdentificacaoNF.DataEmissaoColumn])); } set { this[this.tableIdentificacaoNF.DataEmissaoColumn] = value; } }
            public string IdNaturezaOperacao { get { return ((string)(this[this.tableIdentificacaoNF.IdNaturezaOperacaoColumn])); } set { this[this.tableIdentificacaoNF.IdNaturezaOperacaoColumn] = value; } }
            public string IncentivadorCultural { get { return ((string)(this[this.tableIdentificacaoNF.IncentivadorCulturalColumn])); } set { this[this.tableIdentificacaoNF.IncentivadorCulturalColumn] = value; } }
            public string NaturezaOperacao { get { return ((string)(this[this.tableIdentificacaoNF.NaturezaOperacaoColumn])); } set { this[this.tableIdentificacaoNF.NaturezaOperacaoColumn] = value; } }
            public string Numero { get { return ((string)(this[this.tableIdentificacaoNF.NumeroColumn])); } set { this[this.tableIdentificacaoNF.NumeroColumn] = value; } }
            public string NumeroRps { get { return ((string)(this[this.tableIdentificacaoNF.NumeroRpsColumn])); } set { this[this.tableIdentificacaoNF.NumeroRpsColumn] = value; } }
            public string OptanteSimplesNacional { get { return ((string)(this[this.tableIdentificacaoNF.OptanteSimplesNacionalColumn])); } set { this[this.tableIdentificacaoNF.OptanteSimplesNacionalColumn] = value; } }
            public string OutrasInformacoes { get { return ((string)(this[this.tableIdentificacaoNF.OutrasInformacoesColumn])); } set { this[this.tableIdentificacaoNF.OutrasInformacoesColumn] = value; } }
            public string RegimeEspecialTributacao { get { return ((string)(this[this.tableIdentificacaoNF.RegimeEspecialTributacaoColumn])); } set { this[this.tableIdentificacaoNF.RegimeEspecialTributacaoColumn] = value; } }
            public string Serie { get { return ((string)(this[this.tableIdentificacaoNF.SerieColumn])); } set { this[this.tableIdentificacaoNF.SerieColumn] = value; } }
            public string Tipo { get { return ((string)(this[this.tableIdentificacaoNF.TipoColumn])); } set { this[this.tableIdentificacaoNF.TipoColumn] = value; } }
        }

        /// <summary>
        ///Row event argument class
        ///</summary>
        public class IdentificacaoNFRowChangeEvent : global::System.EventArgs {

            public IdentificacaoNFRowChangeEvent(IdentificacaoNFRow row, global::System.Data.DataRowAction action) {
                this.Row = row;
                this.Action = action;
            }

            public IdentificacaoNFRow Row { get; private set; }

            public global::System.Data.DataRowAction Action { get; private set; }
        }

        public delegate void ItensRowChangeEventHandler(object sender, ItensRowChangeEvent e);

        /// <summary>
        ///Represents the strongly named DataTable class.
        ///</summary>
        [global::System.Serializable()]
        public partial class ItensDataTable : global::System.Data.TypedTableBase<ItensRow> {
            private global::System.Data.DataColumn columnIdNotaFiscal;
            private global::System.Data.DataColumn columnDiscriminacao;
            private global::System.Data.DataColumn columnIdServico;
            private global::System.Data.DataColumn columnQuantidade;
            private global::System.Data.DataColumn columnValorTotal;
            private global::System.Data.DataColumn columnValorUnitario;

            public ItensDataTable() {
                this.TableName = "Itens";
                this.BeginInit();
                this.InitClass();
                this.EndInit();
            }

            internal ItensDataTable(global::System.Data.DataTable table) {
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

            protected ItensDataTable(global::System.Runtime.Serialization.SerializationInfo info, global::System.Runtime.Serialization.StreamingContext context) : 
                    base(info, context) {
                this.InitVars();
            }
            public global::System.Data.DataColumn IdNotaFiscalColumn { get { return this.columnIdNotaFiscal; } }
            public global::System.Data.DataColumn DiscriminacaoColumn { get { return this.columnDiscriminacao; } }
            public global::System.Data.DataColumn IdServicoColumn { get { return this.columnIdServico; } }
            public global::System.Data.DataColumn QuantidadeColumn { get { return this.columnQuantidade; } }
            public global::System.Data.DataColumn ValorTotalColumn { get { return this.columnValorTotal; } }
            public global::System.Data.DataColumn ValorUnitarioColumn { get { return this.columnValorUnitario; } }

            [global::System.ComponentModel.Browsable(false)]
            public int Count {
                get {
                    return this.Rows.Count;
                }
            }

            public ItensRow this[int index] {
                get {
                    return ((ItensRow)(this.Rows[index]));
                }
            }

            public void AddItensRow(ItensRow row) {
                this.Rows.Add(row);
            }

            public override global::System.Data.DataTable Clone() {
                ItensDataTable cln = ((ItensDataTable)(base.Clone()));
                cln.InitVars();
                return cln;
            }

            protected override global::System.Data.DataTable CreateInstance() {
                return new ItensDataTable();
            }

            internal void InitVars() {
                this.columnIdNotaFiscal = base.Columns["IdNotaFiscal"];
                this.columnDiscriminacao = base.Columns["Discriminacao"];
                this.columnIdServico = base.Columns["IdServico"];
                this.columnQuantidade = base.Columns["Quantidade"];
                this.columnValorTotal = base.Columns["ValorTotal"];
                this.columnValorUnitario = base.Columns["ValorUnitario"];
            }

            private void InitClass() {
                this.columnIdNotaFiscal = new global::System.Data.DataColumn("IdNotaFiscal", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnIdNotaFiscal);
                this.columnDiscriminacao = new global::System.Data.DataColumn("Discriminacao", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnDiscriminacao);
                this.columnIdServico = new global::System.Data.DataColumn("IdServico", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnIdServico);
                this.columnQuantidade = new global::System.Data.DataColumn("Quantidade", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnQuantidade);
                this.columnValorTotal = new global::System.Data.DataColumn("ValorTotal", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnValorTotal);
                this.columnValorUnitario = new global::System.Data.DataColumn("ValorUnitario", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnValorUnitario);
                this.Constraints.Add(new global::System.Data.UniqueConstraint("Constraint1", new global::System.Data.DataColumn[] {
                                this.columnIdServico, this.columnIdNotaFiscal}, true));
                this.columnIdServico.AllowDBNull = false;
                this.columnIdNotaFiscal.AllowDBNull = false;
            }

            public ItensRow NewItensRow() {
                return ((ItensRow)(this.NewRow()));
            }

            protected override global::System.Data.DataRow NewRowFromBuilder(global::System.Data.DataRowBuilder builder) {
                return new ItensRow(builder);
            }

            protected override global::System.Type GetRowType() {
                return typeof(ItensRow);
            }
        }

        /// <summary>
        ///Represents strongly named DataRow class.
        ///</summary>
        public partial class ItensRow : global::System.Data.DataRow {

            private ItensDataTable tableItens;

            internal ItensRow(global::System.Data.DataRowBuilder rb) : 
                    base(rb) {
                this.tableItens = ((ItensDataTable)(this.Table));
            }
            public string IdNotaFiscal { get { return ((string)(this[this.tableItens.IdNotaFiscalColumn])); } set { this[this.tableItens.IdNotaFiscalColumn] = value; } }
            public string Discriminacao { get { return ((string)(this[this.tableItens.DiscriminacaoColumn])); } set { this[this.tableItens.DiscriminacaoColumn] = value; } }
            public string IdServico { get { return ((string)(this[this.tableItens.IdServicoColumn])); } set { this[this.tableItens.IdServicoColumn] = value; } }
            public string Quantidade { get { return ((string)(this[this.tableItens.QuantidadeColumn])); } set { this[this.tableItens.QuantidadeColumn] = value; } }
            public string ValorTotal { get { return ((string)(this[this.tableItens.ValorTotalColumn])); } set { this[this.tableItens.ValorTotalColumn] = value; } }
            public string ValorUnitario { get { return ((string)(this[this.tableItens.ValorUnitarioColumn])); } set { this[this.tableItens.ValorUnitarioColumn] = value; } }
        }

        /// <summary>
        ///Row event argument class
        ///</summary>
        public class ItensRowChangeEvent : global::System.EventArgs {

            public ItensRowChangeEvent(ItensRow row, global::System.Data.DataRowAction action) {
                this.Row = row;
                this.Action = action;
            }

            public ItensRow Row { get; private set; }

            public global::System.Data.DataRowAction Action { get; private set; }
        }

        public delegate void NfseCancelamentoRowChangeEventHandler(object sender, NfseCancelamentoRowChangeEvent e);

        /// <summary>
        ///Represents the strongly named DataTable class.
        ///</summary>
        [global::System.Serializable()]
        public partial class NfseCancelamentoDataTable : global::System.Data.TypedTableBase<NfseCancelamentoRow> {
            private global::System.Data.DataColumn columnIdNotaFiscal;
            private global::System.Data.DataColumn columnMensagem;
            private global::System.Data.DataColumn columnSucesso;

            public NfseCancelamentoDataTable() {
                this.TableName = "NfseCancelamento";
                this.BeginInit();
                this.InitClass();
                this.EndInit();
            }

            internal NfseCancelamentoDataTable(global::System.Data.DataTable table) {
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

            protected NfseCancelamentoDataTable(global::System.Runtime.Serialization.SerializationInfo info, global::System.Runtime.Serialization.StreamingContext context) : 
                    base(info, context) {
                this.InitVars();
            }
            public global::System.Data.DataColumn IdNotaFiscalColumn { get { return this.columnIdNotaFiscal; } }
            public global::System.Data.DataColumn MensagemColumn { get { return this.columnMensagem; } }
            public global::System.Data.DataColumn SucessoColumn { get { return this.columnSucesso; } }

            [global::System.ComponentModel.Browsable(false)]
            public int Count {
                get {
                    return this.Rows.Count;
                }
            }

            public NfseCancelamentoRow this[int index] {
                get {
                    return ((NfseCancelamentoRow)(this.Rows[index]));
                }
            }

            public void AddNfseCancelamentoRow(NfseCancelamentoRow row) {
                this.Rows.Add(row);
            }

            public override global::System.Data.DataTable Clone() {
                NfseCancelamentoDataTable cln = ((NfseCancelamentoDataTable)(base.Clone()));
                cln.InitVars();
                return cln;
            }

            protected override global::System.Data.DataTable CreateInstance() {
                return new NfseCancelamentoDataTable();
            }

            internal void InitVars() {
                this.columnIdNotaFiscal = base.Columns["IdNotaFiscal"];
                this.columnMensagem = base.Columns["Mensagem"];
                this.columnSucesso = base.Columns["Sucesso"];
            }

            private void InitClass() {
                this.columnIdNotaFiscal = new global::System.Data.DataColumn("IdNotaFiscal", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnIdNotaFiscal);
                this.columnMensagem = new global::System.Data.DataColumn("Mensagem", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnMensagem);
                this.columnSucesso = new global::System.Data.DataColumn("Sucesso", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnSucesso);
            }

            public NfseCancelamentoRow NewNfseCancelamentoRow() {
                return ((NfseCancelamentoRow)(this.NewRow()));
            }

            protected override global::System.Data.DataRow NewRowFromBuilder(global::System.Data.DataRowBuilder builder) {
                return new NfseCancelamentoRow(builder);
            }

            protected override global::System.Type GetRowType() {
                return typeof(NfseCancelamentoRow);
            }
        }

        /// <summary>
        ///Represents strongly named DataRow class.
        ///</summary>
        public partial class NfseCancelamentoRow : global::System.Data.DataRow {

            private NfseCancelamentoDataTable tableNfseCancelamento;

            internal NfseCancelamentoRow(global::System.Data.DataRowBuilder rb) : 
                    base(rb) {
                this.tableNfseCancelamento = ((NfseCancelamentoDataTable)(this.Table));
            }
            public string IdNotaFiscal { get { return ((string)(this[this.tableNfseCancelamento.IdNotaFiscalColumn])); } set { this[this.tableNfseCancelamento.IdNotaFiscalColumn] = value; } }
            public string Mensagem { get { return ((string)(this[this.tableNfseCancelamento.MensagemColumn])); } set { this[this.tableNfseCancelamento.MensagemColumn] = value; } }
            public string Sucesso { get { return ((string)(this[this.tableNfseCancelamento.SucessoColumn])); } set { this[this.tableNfseCancelamento.SucessoColumn] = value; } }
        }

        /// <summary>
        ///Row event argument class
        ///</summary>
        public class NfseCancelamentoRowChangeEvent : global::System.EventArgs {

            public NfseCancelamentoRowChangeEvent(NfseCancelamentoRow row, global::System.Data.DataRowAction action) {
                this.Row = row;
                this.Action = action;
            }

            public NfseCancelamentoRow Row { get; private set; }

            public global::System.Data.DataRowAction Action { get; private set; }
        }

        public delegate void NotaFiscalRowChangeEventHandler(object sender, NotaFiscalRowChangeEvent e);

        /// <summary>
        ///Represents the strongly named DataTable class.
        ///</summary>
        [global::System.Serializable()]
        public partial class NotaFiscalDataTable : global::System.Data.TypedTableBase<NotaFiscalRow> {
            private global::System.Data.DataColumn columnIdNotaFiscal;
            private global::System.Data.DataColumn columnPagina;
            private global::System.Data.DataColumn columnTotalPaginas;

            public NotaFiscalDataTable() {
                this.TableName = "NotaFiscal";
                this.BeginInit();
                this.InitClass();
                this.EndInit();
            }

            internal NotaFiscalDataTable(global::System.Data.DataTable table) {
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

            protected NotaFiscalDataTable(global::System.Runtime.Serialization.SerializationInfo info, global::System.Runtime.Serialization.StreamingContext context) : 
                    base(info, context) {
                this.InitVars();
            }
            public global::System.Data.DataColumn IdNotaFiscalColumn { get { return this.columnIdNotaFiscal; } }
            public global::System.Data.DataColumn PaginaColumn { get { return this.columnPagina; } }
            public global::System.Data.DataColumn TotalPaginasColumn { get { return this.columnTotalPaginas; } }

            [global::System.ComponentModel.Browsable(false)]
            public int Count {
                get {
                    return this.Rows.Count;
                }
            }

            public NotaFiscalRow this[int index] {
                get {
                    return ((NotaFiscalRow)(this.Rows[index]));
                }
            }

            public void AddNotaFiscalRow(NotaFiscalRow row) {
                this.Rows.Add(row);
            }

            public NotaFiscalRow FindByIdNotaFiscal(string IdNotaFiscal) {
                return ((NotaFiscalRow)(this.Rows.Find(new object[] {
                            IdNotaFiscal})));
            }

            public override global::System.Data.DataTable Clone() {
                NotaFiscalDataTable cln = ((NotaFiscalDataTable)(base.Clone()));
                cln.InitVars();
                return cln;
            }

            protected override global::System.Data.DataTable CreateInstance() {
                return new NotaFiscalDataTable();
            }

            internal void InitVars() {
                this.columnIdNotaFiscal = base.Columns["IdNotaFiscal"];
                this.columnPagina = base.Columns["Pagina"];
                this.columnTotalPaginas = base.Columns["TotalPaginas"];
            }

            private void InitClass() {
                this.columnIdNotaFiscal = new global::System.Data.DataColumn("IdNotaFiscal", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnIdNotaFiscal);
                this.columnPagina = new global::System.Data.DataColumn("Pagina", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnPagina);
                this.columnTotalPaginas = new global::System.Data.DataColumn("TotalPaginas", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnTotalPaginas);
                this.Constraints.Add(new global::System.Data.UniqueConstraint("Constraint1", new global::System.Data.DataColumn[] {
                                this.columnIdNotaFiscal}, true));
                this.columnIdNotaFiscal.AllowDBNull = false;
                this.columnIdNotaFiscal.Unique = true;
            }

            public NotaFiscalRow NewNotaFiscalRow() {
                return ((NotaFiscalRow)(this.NewRow()));
            }

            protected override global::System.Data.DataRow NewRowFromBuilder(global::System.Data.DataRowBuilder builder) {
                return new NotaFiscalRow(builder);
            }

            protected override global::System.Type GetRowType() {
                return typeof(NotaFiscalRow);
            }
        }

        /// <summary>
        ///Represents strongly named DataRow class.
        ///</summary>
        public partial class NotaFiscalRow : global::System.Data.DataRow {

            private NotaFiscalDataTable tableNotaFiscal;

            internal NotaFiscalRow(global::System.Data.DataRowBuilder rb) : 
                    base(rb) {
                this.tableNotaFiscal = ((NotaFiscalDataTable)(this.Table));
            }
            public string IdNotaFiscal { get { return ((string)(this[this.tableNotaFiscal.IdNotaFiscalColumn])); } set { this[this.tableNotaFiscal.IdNotaFiscalColumn] = value; } }
            public string Pagina { get { return ((string)(this[this.tableNotaFiscal.PaginaColumn])); } set { this[this.tableNotaFiscal.PaginaColumn] = value; } }
            public string TotalPaginas { get { return ((string)(this[this.tableNotaFiscal.TotalPaginasColumn])); } set { this[this.tableNotaFiscal.TotalPaginasColumn] = value; } }
        }

        /// <summary>
        ///Row event argument class
        ///</summary>
        public class NotaFiscalRowChangeEvent : global::System.EventArgs {

            public NotaFiscalRowChangeEvent(NotaFiscalRow row, global::System.Data.DataRowAction action) {
                this.Row = row;
                this.Action = action;
            }

            public NotaFiscalRow Row { get; private set; }

            public global::System.Data.DataRowAction Action { get; private set; }
        }

        public delegate void OrgaoGeradorRowChangeEventHandler(object sender, OrgaoGeradorRowChangeEvent e);

        /// <summary>
        ///Represents the strongly named DataTable class.
        ///</summary>
        [global::System.Serializable()]
        public partial class OrgaoGeradorDataTable : global::System.Data.TypedTableBase<OrgaoGeradorRow> {
            private global::System.Data.DataColumn columnIdNotaFiscal;

            public OrgaoGeradorDataTable() {
                this.TableName = "OrgaoGerador";
                this.BeginInit();
                this.InitClass();
                this.EndInit();
            }

            internal OrgaoGeradorDataTable(global::System.Data.DataTable table) {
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

            protected OrgaoGeradorDataTable(global::System.Runtime.Serialization.SerializationInfo info, global::System.Runtime.Serialization.StreamingContext context) : 
                    base(info, context) {
                this.InitVars();
            }
            public global::System.Data.DataColumn IdNotaFiscalColumn { get { return this.columnIdNotaFiscal; } }

            [global::System.ComponentModel.Browsable(false)]
            public int Count {
                get {
                    return this.Rows.Count;
                }
            }

            public OrgaoGeradorRow this[int index] {
                get {
                    return ((OrgaoGeradorRow)(this.Rows[index]));
                }
            }

            public void AddOrgaoGeradorRow(OrgaoGeradorRow row) {
                this.Rows.Add(row);
            }

            public override global::System.Data.DataTable Clone() {
                OrgaoGeradorDataTable cln = ((OrgaoGeradorDataTable)(base.Clone()));
                cln.InitVars();
                return cln;
            }

            protected override global::System.Data.DataTable CreateInstance() {
                return new OrgaoGeradorDataTable();
            }

            internal void InitVars() {
                this.columnIdNotaFiscal = base.Columns["IdNotaFiscal"];
            }

            private void InitClass() {
                this.columnIdNotaFiscal = new global::System.Data.DataColumn("IdNotaFiscal", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnIdNotaFiscal);
            }

            public OrgaoGeradorRow NewOrgaoGeradorRow() {
                return ((OrgaoGeradorRow)(this.NewRow()));
            }

            protected override global::System.Data.DataRow NewRowFromBuilder(global::System.Data.DataRowBuilder builder) {
                return new OrgaoGeradorRow(builder);
            }

            protected override global::System.Type GetRowType() {
                return typeof(OrgaoGeradorRow);
            }
        }

        /// <summary>
        ///Represents strongly named DataRow class.
        ///</summary>
        public partial class OrgaoGeradorRow : global::System.Data.DataRow {

            private OrgaoGeradorDataTable tableOrgaoGerador;

            internal OrgaoGeradorRow(global::System.Data.DataRowBuilder rb) : 
                    base(rb) {
                this.tableOrgaoGerador = ((OrgaoGeradorDataTable)(this.Table));
            }
            public string IdNotaFiscal { get { return ((string)(this[this.tableOrgaoGerador.IdNotaFiscalColumn])); } set { this[this.tableOrgaoGerador.IdNotaFiscalColumn] = value; } }
        }

        /// <summary>
        ///Row event argument class
        ///</summary>
        public class OrgaoGeradorRowChangeEvent : global::System.EventArgs {

            public OrgaoGeradorRowChangeEvent(OrgaoGeradorRow row, global::System.Data.DataRowAction action) {
                this.Row = row;
                this.Action = action;
            }

            public OrgaoGeradorRow Row { get; private set; }

            public global::System.Data.DataRowAction Action { get; private set; }
        }

        public delegate void PrestadorRowChangeEventHandler(object sender, PrestadorRowChangeEvent e);

        /// <summary>
        ///Represents the strongly named DataTable class.
        ///</summary>
        [global::System.Serializable()]
        public partial class PrestadorDataTable : global::System.Data.TypedTableBase<PrestadorRow> {
            private global::System.Data.DataColumn columnIdNotaFiscal;
            private global::System.Data.DataColumn columnBairro;
            private global::System.Data.DataColumn columnCep;
            private global::System.Data.DataColumn columnCnpj;
            private global::System.Data.DataColumn columnCodMunicipio;
            private global::System.Data.DataColumn columnComplemento;
            private global::System.Data.DataColumn columnEmail;
            private global::System.Data.DataColumn columnEndereco;
            private global::System.Data.DataColumn columnImagem;
            private global::System.Data.DataColumn columnInscricaoMunicipal;
            private global::System.Data.DataColumn columnNomeFantasia;
            private global::System.Data.DataColumn columnNumero;
            private global::System.Data.DataColumn columnRazaoSocial;
            private global::System.Data.DataColumn columnTelefone;
            private global::System.Data.DataColumn columnUf;

            public PrestadorDataTable() {
                this.TableName = "Prestador";
                this.BeginInit();
                this.InitClass();
                this.EndInit();
            }

            internal PrestadorDataTable(global::System.Data.DataTable table) {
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

            protected PrestadorDataTable(global::System.Runtime.Serialization.SerializationInfo info, global::System.Runtime.Serialization.StreamingContext context) : 
                    base(info, context) {
                this.InitVars();
            }
            public global::System.Data.DataColumn IdNotaFiscalColumn { get { return this.columnIdNotaFiscal; } }
            public global::System.Data.DataColumn BairroColumn { get { return this.columnBairro; } }
            public global::System.Data.DataColumn CepColumn { get { return this.columnCep; } }
            public global::System.Data.DataColumn CnpjColumn { get { return this.columnCnpj; } }
            public global::System.Data.DataColumn CodMunicipioColumn { get { return this.columnCodMunicipio; } }
            public global::System.Data.DataColumn ComplementoColumn { get { return this.columnComplemento; } }
            public global::System.Data.DataColumn EmailColumn { get { return this.columnEmail; } }
            public global::System.Data.DataColumn EnderecoColumn { get { return this.columnEndereco; } }
            public global::System.Data.DataColumn ImagemColumn { get { return this.columnImagem; } }
            public global::System.Data.DataColumn InscricaoMunicipalColumn { get { return this.columnInscricaoMunicipal; } }
            public global::System.Data.DataColumn NomeFantasiaColumn { get { return this.columnNomeFantasia; } }
            public global::System.Data.DataColumn NumeroColumn { get { return this.columnNumero; } }
            public global::System.Data.DataColumn RazaoSocialColumn { get { return this.columnRazaoSocial; } }
            public global::System.Data.DataColumn TelefoneColumn { get { return this.columnTelefone; } }
            public global::System.Data.DataColumn UfColumn { get { return this.columnUf; } }

            [global::System.ComponentModel.Browsable(false)]
            public int Count {
                get {
                    return this.Rows.Count;
                }
            }

            public PrestadorRow this[int index] {
                get {
                    return ((PrestadorRow)(this.Rows[index]));
                }
            }

            public void AddPrestadorRow(PrestadorRow row) {
                this.Rows.Add(row);
            }

            public override global::System.Data.DataTable Clone() {
                PrestadorDataTable cln = ((PrestadorDataTable)(base.Clone()));
                cln.InitVars();
                return cln;
            }

            protected override global::System.Data.DataTable CreateInstance() {
                return new PrestadorDataTable();
            }

            internal void InitVars() {
                this.columnIdNotaFiscal = base.Columns["IdNotaFiscal"];
                this.columnBairro = base.Columns["Bairro"];
                this.columnCep = base.Columns["Cep"];
                this.columnCnpj = base.Columns["Cnpj"];
                this.columnCodMunicipio = base.Columns["CodMunicipio"];
                this.columnComplemento = base.Columns["Complemento"];
                this.columnEmail = base.Columns["Email"];
                this.columnEndereco = base.Columns["Endereco"];
                this.columnImagem = base.Columns["Imagem"];
                this.columnInscricaoMunicipal = base.Columns["InscricaoMunicipal"];
                this.columnNomeFantasia = base.Columns["NomeFantasia"];
                this.columnNumero = base.Columns["Numero"];
                this.columnRazaoSocial = base.Columns["RazaoSocial"];
                this.columnTelefone = base.Columns["Telefone"];
                this.columnUf = base.Columns["Uf"];
            }

            private void InitClass() {
                this.columnIdNotaFiscal = new global::System.Data.DataColumn("IdNotaFiscal", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnIdNotaFiscal);
                this.columnBairro = new global::System.Data.DataColumn("Bairro", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnBairro);
                this.columnCep = new global::System.Data.DataColumn("Cep", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnCep);
                this.columnCnpj = new global::System.Data.DataColumn("Cnpj", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnCnpj);
                this.columnCodMunicipio = new global::System.Data.DataColumn("CodMunicipio", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnCodMunicipio);
                this.columnComplemento = new global::System.Data.DataColumn("Complemento", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnComplemento);
                this.columnEmail = new global::System.Data.DataColumn("Email", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnEmail);
                this.columnEndereco = new global::System.Data.DataColumn("Endereco", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnEndereco);
                this.columnImagem = new global::System.Data.DataColumn("Imagem", typeof(byte[]), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnImagem);
                this.columnInscricaoMunicipal = new global::System.Data.DataColumn("InscricaoMunicipal", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnInscricaoMunicipal);
                this.columnNomeFantasia = new global::System.Data.DataColumn("NomeFantasia", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnNomeFantasia);
                this.columnNumero = new global::System.Data.DataColumn("Numero", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnNumero);
                this.columnRazaoSocial = new global::System.Data.DataColumn("RazaoSocial", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnRazaoSocial);
                this.columnTelefone = new global::System.Data.DataColumn("Telefone", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnTelefone);
                this.columnUf = new global::System.Data.DataColumn("Uf", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnUf);
            }

            public PrestadorRow NewPrestadorRow() {
                return ((PrestadorRow)(this.NewRow()));
            }

            protected override global::System.Data.DataRow NewRowFromBuilder(global::System.Data.DataRowBuilder builder) {
                return new PrestadorRow(builder);
            }

            protected override global::System.Type GetRowType() {
                return typeof(PrestadorRow);
            }
        }

        /// <summary>
        ///Represents strongly named DataRow class.
        ///</summary>
        public partial class PrestadorRow : global::System.Data.DataRow {

            private PrestadorDataTable tablePrestador;

            internal PrestadorRow(global::System.Data.DataRowBuilder rb) : 
                    base(rb) {
                this.tablePrestador = ((PrestadorDataTable)(this.Table));
            }
            public string IdNotaFiscal { get { return ((string)(this[this.tablePrestador.IdNotaFiscalColumn])); } set { this[this.tablePrestador.IdNotaFiscalColumn] = value; } }
            public string Bairro { get { return ((string)(this[this.tablePrestador.BairroColumn])); } set { this[this.tablePrestador.BairroColumn] = value; } }
            public string Cep { get { return ((string)(this[this.tablePrestador.CepColumn])); } set { this[this.tablePrestador.CepColumn] = value; } }
            public string Cnpj { get { return ((string)(this[this.tablePrestador.CnpjColumn])); } set { this[this.tablePrestador.CnpjColumn] = value; } }
            public string CodMunicipio { get { return ((string)(this[this.tablePrestador.CodMunicipioColumn])); } set { this[this.tablePrestador.CodMunicipioColumn] = value; } }
            public string Complemento { get { return ((string)(this[this.tablePrestador.ComplementoColumn])); } set { this[this.tablePrestador.ComplementoColumn] = value; } }
            public string Email { get { return ((string)(this[this.tablePrestador.EmailColumn])); } set { this[this.tablePrestador.EmailColumn] = value; } }
            public string Endereco { get { return ((string)(this[this.tablePrestador.EnderecoColumn])); } set { this[this.tablePrestador.EnderecoColumn] = value; } }
            public byte[] Imagem { get { return ((byte[])(this[this.tablePrestador.ImagemColumn])); } set { this[this.tablePrestador.ImagemColumn] = value; } }
            public string InscricaoMunicipal { get { return ((string)(this[this.tablePrestador.InscricaoMunicipalColumn])); } set { this[this.tablePrestador.InscricaoMunicipalColumn] = value; } }
            public string NomeFantasia { get { return ((string)(this[this.tablePrestador.NomeFantasiaColumn])); } set { this[this.tablePrestador.NomeFantasiaColumn] = value; } }
            public string Numero { get { return ((string)(this[this.tablePrestador.NumeroColumn])); } set { this[this.tablePrestador.NumeroColumn] = value; } }
            public string RazaoSocial { get { return ((string)(this[this.tablePrestador.RazaoSocialColumn])); } set { this[this.tablePrestador.RazaoSocialColumn] = value; } }
            public string Telefone { get { return ((string)(this[this.tablePrestador.TelefoneColumn])); } set { this[this.tablePrestador.TelefoneColumn] = value; } }
            public string Uf { get { return ((string)(this[this.tablePrestador.UfColumn])); } set { this[this.tablePrestador.UfColumn] = value; } }
        }

        /// <summary>
        ///Row event argument class
        ///</summary>
        public class PrestadorRowChangeEvent : global::System.EventArgs {

            public PrestadorRowChangeEvent(PrestadorRow row, global::System.Data.DataRowAction action) {
                this.Row = row;
                this.Action = action;
            }

            public PrestadorRow Row { get; private set; }

            public global::System.Data.DataRowAction Action { get; private set; }
        }

        public delegate void RpsSubstituidoRowChangeEventHandler(object sender, RpsSubstituidoRowChangeEvent e);

        /// <summary>
        ///Represents the strongly named DataTable class.
        ///</summary>
        [global::System.Serializable()]
        public partial class RpsSubstituidoDataTable : global::System.Data.TypedTableBase<RpsSubstituidoRow> {
            private global::System.Data.DataColumn columnIdNotaFiscal;

            public RpsSubstituidoDataTable() {
                this.TableName = "RpsSubstituido";
                this.BeginInit();
                this.InitClass();
                this.EndInit();
            }

            internal RpsSubstituidoDataTable(global::System.Data.DataTable table) {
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

            protected RpsSubstituidoDataTable(global::System.Runtime.Serialization.SerializationInfo info, global::System.Runtime.Serialization.StreamingContext context) : 
                    base(info, context) {
                this.InitVars();
            }
            public global::System.Data.DataColumn IdNotaFiscalColumn { get { return this.columnIdNotaFiscal; } }

            [global::System.ComponentModel.Browsable(false)]
            public int Count {
                get {
                    return this.Rows.Count;
                }
            }

            public RpsSubstituidoRow this[int index] {
                get {
                    return ((RpsSubstituidoRow)(this.Rows[index]));
                }
            }

            public void AddRpsSubstituidoRow(RpsSubstituidoRow row) {
                this.Rows.Add(row);
            }

            public override global::System.Data.DataTable Clone() {
                RpsSubstituidoDataTable cln = ((RpsSubstituidoDataTable)(base.Clone()));
                cln.InitVars();
                return cln;
            }

            protected override global::System.Data.DataTable CreateInstance() {
                return new RpsSubstituidoDataTable();
            }

            internal void InitVars() {
                this.columnIdNotaFiscal = base.Columns["IdNotaFiscal"];
            }

            private void InitClass() {
                this.columnIdNotaFiscal = new global::System.Data.DataColumn("IdNotaFiscal", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnIdNotaFiscal);
            }

            public RpsSubstituidoRow NewRpsSubstituidoRow() {
                return ((RpsSubstituidoRow)(this.NewRow()));
            }

            protected override global::System.Data.DataRow NewRowFromBuilder(global::System.Data.DataRowBuilder builder) {
                return new RpsSubstituidoRow(builder);
            }

            protected override global::System.Type GetRowType() {
                return typeof(RpsSubstituidoRow);
            }
        }

        /// <summary>
        ///Represents strongly named DataRow class.
        ///</summary>
        public partial class RpsSubstituidoRow : global::System.Data.DataRow {

            private RpsSubstituidoDataTable tableRpsSubstituido;

            internal RpsSubstituidoRow(global::System.Data.DataRowBuilder rb) : 
                    base(rb) {
                this.tableRpsSubstituido = ((RpsSubstituidoDataTable)(this.Table));
            }
            public string IdNotaFiscal { get { return ((string)(this[this.tableRpsSubstituido.IdNotaFiscalColumn])); } set { this[this.tableRpsSubstituido.IdNotaFiscalColumn] = value; } }
        }

        /// <summary>
        ///Row event argument class
        ///</summary>
        public class RpsSubstituidoRowChangeEvent : global::System.EventArgs {

            public RpsSubstituidoRowChangeEvent(RpsSubstituidoRow row, global::System.Data.DataRowAction action) {
                this.Row = row;
                this.Action = action;
            }

            public RpsSubstituidoRow Row { get; private set; }

            public global::System.Data.DataRowAction Action { get; private set; }
        }

        public delegate void ServicoRowChangeEventHandler(object sender, ServicoRowChangeEvent e);

        /// <summary>
        ///Represents the strongly named DataTable class.
        ///</summary>
        [global::System.Serializable()]
        public partial class ServicoDataTable : global::System.Data.TypedTableBase<ServicoRow> {
            private global::System.Data.DataColumn columnIdNotaFiscal;
            private global::System.Data.DataColumn columnCodCnae;
            private global::System.Data.DataColumn columnCodigoMunicipio;
            private global::System.Data.DataColumn columnCodigoTributacaoMunicipio;
            private global::System.Data.DataColumn columnDescricaoTributacao;
            private global::System.Data.DataColumn columnDiscriminacao;
            private global::System.Data.DataColumn columnIdServico;
            private global::System.Data.DataColumn columnItemListaServico;

            public ServicoDataTable() {
                this.TableName = "Servico";
                this.BeginInit();
                this.InitClass();
                this.EndInit();
            }

            internal ServicoDataTable(global::System.Data.DataTable table) {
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

            protected ServicoDataTable(global::System.Runtime.Serialization.SerializationInfo info, global::System.Runtime.Serialization.StreamingContext context) : 
                    base(info, context) {
                this.InitVars();
            }
            public global::System.Data.DataColumn IdNotaFiscalColumn { get { return this.columnIdNotaFiscal; } }
            public global::System.Data.DataColumn CodCnaeColumn { get { return this.columnCodCnae; } }
            public global::System.Data.DataColumn CodigoMunicipioColumn { get { return this.columnCodigoMunicipio; } }
            public global::System.Data.DataColumn CodigoTributacaoMunicipioColumn { get { return this.columnCodigoTributacaoMunicipio; } }
            public global::System.Data.DataColumn DescricaoTributacaoColumn { get { return this.columnDescricaoTributacao; } }
            public global::System.Data.DataColumn DiscriminacaoColumn { get { return this.columnDiscriminacao; } }
            public global::System.Data.DataColumn IdServicoColumn { get { return this.columnIdServico; } }
            public global::System.Data.DataColumn ItemListaServicoColumn { get { return this.columnItemListaServico; } }

            [global::System.ComponentModel.Browsable(false)]
            public int Count {
                get {
                    return this.Rows.Count;
                }
            }

            public ServicoRow this[int index] {
                get {
                    return ((ServicoRow)(this.Rows[index]));
                }
            }

            public void AddServicoRow(ServicoRow row) {
                this.Rows.Add(row);
            }

            public override global::System.Data.DataTable Clone() {
                ServicoDataTable cln = ((ServicoDataTable)(base.Clone()));
                cln.InitVars();
                return cln;
            }

            protected override global::System.Data.DataTable CreateInstance() {
                return new ServicoDataTable();
            }

            internal void InitVars() {
                this.columnIdNotaFiscal = base.Columns["IdNotaFiscal"];
                this.columnCodCnae = base.Columns["CodCnae"];
                this.columnCodigoMunicipio = base.Columns["CodigoMunicipio"];
                this.columnCodigoTributacaoMunicipio = base.Columns["CodigoTributacaoMunicipio"];
                this.columnDescricaoTributacao = base.Columns["DescricaoTributacao"];
                this.columnDiscriminacao = base.Columns["Discriminacao"];
                this.columnIdServico = base.Columns["IdServico"];
                this.columnItemListaServico = base.Columns["ItemListaServico"];
            }

            private void InitClass() {
                this.columnIdNotaFiscal = new global::System.Data.DataColumn("IdNotaFiscal", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnIdNotaFiscal);
                this.columnCodCnae = new global::System.Data.DataColumn("CodCnae", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnCodCnae);
                this.columnCodigoMunicipio = new global::System.Data.DataColumn("CodigoMunicipio", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnCodigoMunicipio);
                this.columnCodigoTributacaoMunicipio = new global::System.Data.DataColumn("CodigoTributacaoMunicipio", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnCodigoTributacaoMunicipio);
                this.columnDescricaoTributacao = new global::System.Data.DataColumn("DescricaoTributacao", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnDescricaoTributacao);
                this.columnDiscriminacao = new global::System.Data.DataColumn("Discriminacao", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnDiscriminacao);
                this.columnIdServico = new global::System.Data.DataColumn("IdServico", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnIdServico);
                this.columnItemListaServico = new global::System.Data.DataColumn("ItemListaServico", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnItemListaServico);
            }

            public ServicoRow NewServicoRow() {
                return ((ServicoRow)(this.NewRow()));
            }

            protected override global::System.Data.DataRow NewRowFromBuilder(global::System.Data.DataRowBuilder builder) {
                return new ServicoRow(builder);
            }

            protected override global::System.Type GetRowType() {
                return typeof(ServicoRow);
            }
        }

        /// <summary>
        ///Represents strongly named DataRow class.
        ///</summary>
        public partial class ServicoRow : global::System.Data.DataRow {

            private ServicoDataTable tableServico;

            internal ServicoRow(global::System.Data.DataRowBuilder rb) : 
                    base(rb) {
                this.tableServico = ((ServicoDataTable)(this.Table));
            }
            public string IdNotaFiscal { get { return ((string)(this[this.tableServico.IdNotaFiscalColumn])); } set { this[this.tableServico.IdNotaFiscalColumn] = value; } }
            public string CodCnae { get { return ((string)(this[this.tableServico.CodCnaeColumn])); } set { this[this.tableServico.CodCnaeColumn] = value; } }
            public string CodigoMunicipio { get { return ((string)(this[this.tableServico.CodigoMunicipioColumn])); } set { this[this.tableServico.CodigoMunicipioColumn] = value; } }
            public string CodigoTributacaoMunicipio { get { return ((string)(this[this.tableServico.CodigoTributacaoMunicipioColumn])); } set { this[this.tableServico.CodigoTributacaoMunicipioColumn] = value; } }
            public string DescricaoTributacao { get { return ((string)(this[this.tableServico.DescricaoTributacaoColumn])); } set { this[this.tableServico.DescricaoTributacaoColumn] = value; } }
            public string Discriminacao { get { return ((string)(this[this.tableServico.DiscriminacaoColumn])); } set { this[this.tableServico.DiscriminacaoColumn] = value; } }
            public string IdServico { get { return ((string)(this[this.tableServico.IdServicoColumn])); } set { this[this.tableServico.IdServicoColumn] = value; } }
            public string ItemListaServico { get { return ((string)(this[this.tableServico.ItemListaServicoColumn])); } set { this[this.tableServico.ItemListaServicoColumn] = value; } }
        }

        /// <summary>
        ///Row event argument class
        ///</summary>
        public class ServicoRowChangeEvent : global::System.EventArgs {

            public ServicoRowChangeEvent(ServicoRow row, global::System.Data.DataRowAction action) {
                this.Row = row;
                this.Action = action;
            }

            public ServicoRow Row { get; private set; }

            public global::System.Data.DataRowAction Action { get; private set; }
        }

        public delegate void TomadorRowChangeEventHandler(object sender, TomadorRowChangeEvent e);

        /// <summary>
        ///Represents the strongly named DataTable class.
        ///</summary>
        [global::System.Serializable()]
        public partial class TomadorDataTable : global::System.Data.TypedTableBase<TomadorRow> {
            private global::System.Data.DataColumn columnIdNotaFiscal;
            private global::System.Data.DataColumn columnBairro;
            private global::System.Data.DataColumn columnCNPJ_CPF;
            private global::System.Data.DataColumn columnCep;
            private global::System.Data.DataColumn columnCodMunicipio;
            private global::System.Data.DataColumn columnComplemento;
            private global::System.Data.DataColumn columnEmail;
            private global::System.Data.DataColumn columnEndereco;
            private global::System.Data.DataColumn columnInscricaoMunicipal;
            private global::System.Data.DataColumn columnNumero;
            private global::System.Data.DataColumn columnRazaoSocial;
            private global::System.Data.DataColumn columnTelefone;
            private global::System.Data.DataColumn columnUf;

            public TomadorDataTable() {
                this.TableName = "Tomador";
                this.BeginInit();
                this.InitClass();
                this.EndInit();
            }

            internal TomadorDataTable(global::System.Data.DataTable table) {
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

            protected TomadorDataTable(global::System.Runtime.Serialization.SerializationInfo info, global::System.Runtime.Serialization.StreamingContext context) : 
                    base(info, context) {
                this.InitVars();
            }
            public global::System.Data.DataColumn IdNotaFiscalColumn { get { return this.columnIdNotaFiscal; } }
            public global::System.Data.DataColumn BairroColumn { get { return this.columnBairro; } }
            public global::System.Data.DataColumn CNPJ_CPFColumn { get { return this.columnCNPJ_CPF; } }
            public global::System.Data.DataColumn CepColumn { get { return this.columnCep; } }
            public global::System.Data.DataColumn CodMunicipioColumn { get { return this.columnCodMunicipio; } }
            public global::System.Data.DataColumn ComplementoColumn { get { return this.columnComplemento; } }
            public global::System.Data.DataColumn EmailColumn { get { return this.columnEmail; } }
            public global::System.Data.DataColumn EnderecoColumn { get { return this.columnEndereco; } }
            public global::System.Data.DataColumn InscricaoMunicipalColumn { get { return this.columnInscricaoMunicipal; } }
            public global::System.Data.DataColumn NumeroColumn { get { return this.columnNumero; } }
            public global::System.Data.DataColumn RazaoSocialColumn { get { return this.columnRazaoSocial; } }
            public global::System.Data.DataColumn TelefoneColumn { get { return this.columnTelefone; } }
            public global::System.Data.DataColumn UfColumn { get { return this.columnUf; } }

            [global::System.ComponentModel.Browsable(false)]
            public int Count {
                get {
                    return this.Rows.Count;
                }
            }

            public TomadorRow this[int index] {
                get {
                    return ((TomadorRow)(this.Rows[index]));
                }
            }

            public void AddTomadorRow(TomadorRow row) {
                this.Rows.Add(row);
            }

            public override global::System.Data.DataTable Clone() {
                TomadorDataTable cln = ((TomadorDataTable)(base.Clone()));
                cln.InitVars();
                return cln;
            }

            protected override global::System.Data.DataTable CreateInstance() {
                return new TomadorDataTable();
            }

            internal void InitVars() {
                this.columnIdNotaFiscal = base.Columns["IdNotaFiscal"];
                this.columnBairro = base.Columns["Bairro"];
                this.columnCNPJ_CPF = base.Columns["CNPJ_CPF"];
                this.columnCep = base.Columns["Cep"];
                this.columnCodMunicipio = base.Columns["CodMunicipio"];
                this.columnComplemento = base.Columns["Complemento"];
                this.columnEmail = base.Columns["Email"];
                this.columnEndereco = base.Columns["Endereco"];
                this.columnInscricaoMunicipal = base.Columns["InscricaoMunicipal"];
                this.columnNumero = base.Columns["Numero"];
                this.columnRazaoSocial = base.Columns["RazaoSocial"];
                this.columnTelefone = base.Columns["Telefone"];
                this.columnUf = base.Columns["Uf"];
            }

            private void InitClass() {
                this.columnIdNotaFiscal = new global::System.Data.DataColumn("IdNotaFiscal", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnIdNotaFiscal);
                this.columnBairro = new global::System.Data.DataColumn("Bairro", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnBairro);
                this.columnCNPJ_CPF = new global::System.Data.DataColumn("CNPJ_CPF", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnCNPJ_CPF);
                this.columnCep = new global::System.Data.DataColumn("Cep", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnCep);
                this.columnCodMunicipio = new global::System.Data.DataColumn("CodMunicipio", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnCodMunicipio);
                this.columnComplemento = new global::System.Data.DataColumn("Complemento", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnComplemento);
                this.columnEmail = new global::System.Data.DataColumn("Email", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnEmail);
                this.columnEndereco = new global::System.Data.DataColumn("Endereco", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnEndereco);
                this.columnInscricaoMunicipal = new global::System.Data.DataColumn("InscricaoMunicipal", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnInscricaoMunicipal);
                this.columnNumero = new global::System.Data.DataColumn("Numero", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnNumero);
                this.columnRazaoSocial = new global::System.Data.DataColumn("RazaoSocial", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnRazaoSocial);
                this.columnTelefone = new global::System.Data.DataColumn("Telefone", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnTelefone);
                this.columnUf = new global::System.Data.DataColumn("Uf", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnUf);
            }

            public TomadorRow NewTomadorRow() {
                return ((TomadorRow)(this.NewRow()));
            }

            protected override global::System.Data.DataRow NewRowFromBuilder(global::System.Data.DataRowBuilder builder) {
                return new TomadorRow(builder);
            }

            protected override global::System.Type GetRowType() {
                return typeof(TomadorRow);
            }
        }

        /// <summary>
        ///Represents strongly named DataRow class.
        ///</summary>
        public partial class TomadorRow : global::System.Data.DataRow {

            private TomadorDataTable tableTomador;

            internal TomadorRow(global::System.Data.DataRowBuilder rb) : 
                    base(rb) {
                this.tableTomador = ((TomadorDataTable)(this.Table));
            }
            public string IdNotaFiscal { get { return ((string)(this[this.tableTomador.IdNotaFiscalColumn])); } set { this[this.tableTomador.IdNotaFiscalColumn] = value; } }
            public string Bairro { get { return ((string)(this[this.tableTomador.BairroColumn])); } set { this[this.tableTomador.BairroColumn] = value; } }
            public string CNPJ_CPF { get { return ((string)(this[this.tableTomador.CNPJ_CPFColumn])); } set { this[this.tableTomador.CNPJ_CPFColumn] = value; } }
            public string Cep { get { return ((string)(this[this.tableTomador.CepColumn])); } set { this[this.tableTomador.CepColumn] = value; } }
            public string CodMunicipio { get { return ((string)(this[this.tableTomador.CodMunicipioColumn])); } set { this[this.tableTomador.CodMunicipioColumn] = value; } }
            public string Complemento { get { return ((string)(this[this.tableTomador.ComplementoColumn])); } set { this[this.tableTomador.ComplementoColumn] = value; } }
            public string Email { get { return ((string)(this[this.tableTomador.EmailColumn])); } set { this[this.tableTomador.EmailColumn] = value; } }
            public string Endereco { get { return ((string)(this[this.tableTomador.EnderecoColumn])); } set { this[this.tableTomador.EnderecoColumn] = value; } }
            public string InscricaoMunicipal { get { return ((string)(this[this.tableTomador.InscricaoMunicipalColumn])); } set { this[this.tableTomador.InscricaoMunicipalColumn] = value; } }
            public string Numero { get { return ((string)(this[this.tableTomador.NumeroColumn])); } set { this[this.tableTomador.NumeroColumn] = value; } }
            public string RazaoSocial { get { return ((string)(this[this.tableTomador.RazaoSocialColumn])); } set { this[this.tableTomador.RazaoSocialColumn] = value; } }
            public string Telefone { get { return ((string)(this[this.tableTomador.TelefoneColumn])); } set { this[this.tableTomador.TelefoneColumn] = value; } }
            public string Uf { get { return ((string)(this[this.tableTomador.UfColumn])); } set { this[this.tableTomador.UfColumn] = value; } }
        }

        /// <summary>
        ///Row event argument class
        ///</summary>
        public class TomadorRowChangeEvent : global::System.EventArgs {

            public TomadorRowChangeEvent(TomadorRow row, global::System.Data.DataRowAction action) {
                this.Row = row;
                this.Action = action;
            }

            public TomadorRow Row { get; private set; }

            public global::System.Data.DataRowAction Action { get; private set; }
        }

        public delegate void ValoresRowChangeEventHandler(object sender, ValoresRowChangeEvent e);

        /// <summary>
        ///Represents the strongly named DataTable class.
        ///</summary>
        [global::System.Serializable()]
        public partial class ValoresDataTable : global::System.Data.TypedTableBase<ValoresRow> {
            private global::System.Data.DataColumn columnIdNotaFiscal;
            private global::System.Data.DataColumn columnAliquota;
            private global::System.Data.DataColumn columnBaseCalculo;
            private global::System.Data.DataColumn columnDescontoCondicionado;
            private global::System.Data.DataColumn columnDescontoIncondicionado;
            private global::System.Data.DataColumn columnIdServico;
            private global::System.Data.DataColumn columnIssRetido;
            private global::System.Data.DataColumn columnOutrasRetencoes;
            private global::System.Data.DataColumn columnValorCofins;
            private global::System.Data.DataColumn columnValorCsll;
            private global::System.Data.DataColumn columnValorDeducoes;
            private global::System.Data.DataColumn columnValorInss;
            private global::System.Data.DataColumn columnValorIr;
            private global::System.Data.DataColumn columnValorIss;
            private global::System.Data.DataColumn columnValorIssRetido;
            private global::System.Data.DataColumn columnValorLiquidoNfse;
            private global::System.Data.DataColumn columnValorPis;
            private global::System.Data.DataColumn columnValorServicos;

            public ValoresDataTable() {
                this.TableName = "Valores";
                this.BeginInit();
                this.InitClass();
                this.EndInit();
            }

            internal ValoresDataTable(global::System.Data.DataTable table) {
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

            protected ValoresDataTable(global::System.Runtime.Serialization.SerializationInfo info, global::System.Runtime.Serialization.StreamingContext context) : 
                    base(info, context) {
                this.InitVars();
            }
            public global::System.Data.DataColumn IdNotaFiscalColumn { get { return this.columnIdNotaFiscal; } }
            public global::System.Data.DataColumn AliquotaColumn { get { return this.columnAliquota; } }
            public global::System.Data.DataColumn BaseCalculoColumn { get { return this.columnBaseCalculo; } }
            public global::System.Data.DataColumn DescontoCondicionadoColumn { get { return this.columnDescontoCondicionado; } }
            public global::System.Data.DataColumn DescontoIncondicionadoColumn { get { return this.columnDescontoIncondicionado; } }
            public global::System.Data.DataColumn IdServicoColumn { get { return this.columnIdServico; } }
            public global::System.Data.DataColumn IssRetidoColumn { get { return this.columnIssRetido; } }
            public global::System.Data.DataColumn OutrasRetencoesColumn { get { return this.columnOutrasRetencoes; } }
            public global::System.Data.DataColumn ValorCofinsColumn { get { return this.columnValorCofins; } }
            public global::System.Data.DataColumn ValorCsllColumn { get { return this.columnValorCsll; } }
            public global::System.Data.DataColumn ValorDeducoesColumn { get { return this.columnValorDeducoes; } }
            public global::System.Data.DataColumn ValorInssColumn { get { return this.columnValorInss; } }
            public global::System.Data.DataColumn ValorIrColumn { get { return this.columnValorIr; } }
            public global::System.Data.DataColumn ValorIssColumn { get { return this.columnValorIss; } }
            public global::System.Data.DataColumn ValorIssRetidoColumn { get { return this.columnValorIssRetido; } }
            public global::System.Data.DataColumn ValorLiquidoNfseColumn { get { return this.columnValorLiquidoNfse; } }
            public global::System.Data.DataColumn ValorPisColumn { get { return this.columnValorPis; } }
            public global::System.Data.DataColumn ValorServicosColumn { get { return this.columnValorServicos; } }

            [global::System.ComponentModel.Browsable(false)]
            public int Count {
                get {
                    return this.Rows.Count;
                }
            }

            public ValoresRow this[int index] {
                get {
                    return ((ValoresRow)(this.Rows[index]));
                }
            }

            public void AddValoresRow(ValoresRow row) {
                this.Rows.Add(row);
            }

            public override global::System.Data.DataTable Clone() {
                ValoresDataTable cln = ((ValoresDataTable)(base.Clone()));
                cln.InitVars();
                return cln;
            }

            protected override global::System.Data.DataTable CreateInstance() {
                return new ValoresDataTable();
            }

            internal void InitVars() {
                this.columnIdNotaFiscal = base.Columns["IdNotaFiscal"];
                this.columnAliquota = base.Columns["Aliquota"];
                this.columnBaseCalculo = base.Columns["BaseCalculo"];
                this.columnDescontoCondicionado = base.Columns["DescontoCondicionado"];
                this.columnDescontoIncondicionado = base.Columns["DescontoIncondicionado"];
                this.columnIdServico = base.Columns["IdServico"];
                this.columnIssRetido = base.Columns["IssRetido"];
                this.columnOutrasRetencoes = base.Columns["OutrasRetencoes"];
                this.columnValorCofins = base.Columns["ValorCofins"];
                this.columnValorCsll = base.Columns["ValorCsll"];
                this.columnValorDeducoes = base.Columns["ValorDeducoes"];
                this.columnValorInss = base.Columns["ValorInss"];
                this.columnValorIr = base.Columns["ValorIr"];
                this.columnValorIss = base.Columns["ValorIss"];
                this.columnValorIssRetido = base.Columns["ValorIssRetido"];
                this.columnValorLiquidoNfse = base.Columns["ValorLiquidoNfse"];
                this.columnValorPis = base.Columns["ValorPis"];
                this.columnValorServicos = base.Columns["ValorServicos"];
            }

            private void InitClass() {
                this.columnIdNotaFiscal = new global::System.Data.DataColumn("IdNotaFiscal", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnIdNotaFiscal);
                this.columnAliquota = new global::System.Data.DataColumn("Aliquota", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnAliquota);
                this.columnBaseCalculo = new global::System.Data.DataColumn("BaseCalculo", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnBaseCalculo);
                this.columnDescontoCondicionado = new global::System.Data.DataColumn("DescontoCondicionado", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnDescontoCondicionado);
                this.columnDescontoIncondicionado = new global::System.Data.DataColumn("DescontoIncondicionado", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnDescontoIncondicionado);
                this.columnIdServico = new global::System.Data.DataColumn("IdServico", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnIdServico);
                this.columnIssRetido = new global::System.Data.DataColumn("IssRetido", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnIssRetido);
                this.columnOutrasRetencoes = new global::System.Data.DataColumn("OutrasRetencoes", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnOutrasRetencoes);
                this.columnValorCofins = new global::System.Data.DataColumn("ValorCofins", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnValorCofins);
                this.columnValorCsll = new global::System.Data.DataColumn("ValorCsll", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnValorCsll);
                this.columnValorDeducoes = new global::System.Data.DataColumn("ValorDeducoes", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnValorDeducoes);
                this.columnValorInss = new global::System.Data.DataColumn("ValorInss", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnValorInss);
                this.columnValorIr = new global::System.Data.DataColumn("ValorIr", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnValorIr);
                this.columnValorIss = new global::System.Data.DataColumn("ValorIss", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnValorIss);
                this.columnValorIssRetido = new global::System.Data.DataColumn("ValorIssRetido", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnValorIssRetido);
                this.columnValorLiquidoNfse = new global::System.Data.DataColumn("ValorLiquidoNfse", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnValorLiquidoNfse);
                this.columnValorPis = new global::System.Data.DataColumn("ValorPis", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnValorPis);
                this.columnValorServicos = new global::System.Data.DataColumn("ValorServicos", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnValorServicos);
            }

            public ValoresRow NewValoresRow() {
                return ((ValoresRow)(this.NewRow()));
            }

            protected override global::System.Data.DataRow NewRowFromBuilder(global::System.Data.DataRowBuilder builder) {
                return new ValoresRow(builder);
            }

            protected override global::System.Type GetRowType() {
                return typeof(ValoresRow);
            }
        }

        /// <summary>
        ///Represents strongly named DataRow class.
        ///</summary>
        public partial class ValoresRow : global::System.Data.DataRow {

            private ValoresDataTable tableValores;

            internal ValoresRow(global::System.Data.DataRowBuilder rb) : 
                    base(rb) {
                this.tableValores = ((ValoresDataTable)(this.Table));
            }
            public string IdNotaFiscal { get { return ((string)(this[this.tableValores.IdNotaFiscalColumn])); } set { this[this.tableValores.IdNotaFiscalColumn] = value; } }
            public string Aliquota { get { return ((string)(this[this.tableValores.AliquotaColumn])); } set { this[this.tableValores.AliquotaColumn] = value; } }
            public string BaseCalculo { get { return ((string)(this[this.tableValores.BaseCalculoColumn])); } set { this[this.tableValores.BaseCalculoColumn] = value; } }
            public string DescontoCondicionado { get { return ((string)(this[this.tableValores.DescontoCondicionadoColumn])); } set { this[this.tableValores.DescontoCondicionadoColumn] = value; } }
            public string DescontoIncondicionado { get { return ((string)(this[this.tableValores.DescontoIncondicionadoColumn])); } set { this[this.tableValores.DescontoIncondicionadoColumn] = value; } }
            public string IdServico { get { return ((string)(this[this.tableValores.IdServicoColumn])); } set { this[this.tableValores.IdServicoColumn] = value; } }
            public string IssRetido { get { return ((string)(this[this.tableValores.IssRetidoColumn])); } set { this[this.tableValores.IssRetidoColumn] = value; } }
            public string OutrasRetencoes { get { return ((string)(this[this.tableValores.OutrasRetencoesColumn])); } set { this[this.tableValores.OutrasRetencoesColumn] = value; } }
            public string ValorCofins { get { return ((string)(this[this.tableValores.ValorCofinsColumn])); } set { this[this.tableValores.ValorCofinsColumn] = value; } }
            public string ValorCsll { get { return ((string)(this[this.tableValores.ValorCsllColumn])); } set { this[this.tableValores.ValorCsllColumn] = value; } }
            public string ValorDeducoes { get { return ((string)(this[this.tableValores.ValorDeducoesColumn])); } set { this[this.tableValores.ValorDeducoesColumn] = value; } }
            public string ValorInss { get { return ((string)(this[this.tableValores.ValorInssColumn])); } set { this[this.tableValores.ValorInssColumn] = value; } }
            public string ValorIr { get { return ((string)(this[this.tableValores.ValorIrColumn])); } set { this[this.tableValores.ValorIrColumn] = value; } }
            public string ValorIss { get { return ((string)(this[this.tableValores.ValorIssColumn])); } set { this[this.tableValores.ValorIssColumn] = value; } }
            public string ValorIssRetido { get { return ((string)(this[this.tableValores.ValorIssRetidoColumn])); } set { this[this.tableValores.ValorIssRetidoColumn] = value; } }
            public string ValorLiquidoNfse { get { return ((string)(this[this.tableValores.ValorLiquidoNfseColumn])); } set { this[this.tableValores.ValorLiquidoNfseColumn] = value; } }
            public string ValorPis { get { return ((string)(this[this.tableValores.ValorPisColumn])); } set { this[this.tableValores.ValorPisColumn] = value; } }
            public string ValorServicos { get { return ((string)(this[this.tableValores.ValorServicosColumn])); } set { this[this.tableValores.ValorServicosColumn] = value; } }
        }

        /// <summary>
        ///Row event argument class
        ///</summary>
        public class ValoresRowChangeEvent : global::System.EventArgs {

            public ValoresRowChangeEvent(ValoresRow row, global::System.Data.DataRowAction action) {
                this.Row = row;
                this.Action = action;
            }

            public ValoresRow Row { get; private set; }

            public global::System.Data.DataRowAction Action { get; private set; }
        }
    }
}
