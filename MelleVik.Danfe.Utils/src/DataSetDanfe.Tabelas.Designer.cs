//------------------------------------------------------------------------------
// Typed DataSet DataSetDanfe: the table fields and the DataTable/DataRow classes of each table
//------------------------------------------------------------------------------

namespace MelleVik.Danfe.Utils {

    public partial class DataSetDanfe {

        private DestinatarioDataTable tableDestinatario;

        private DuplicatasDataTable tableDuplicatas;

        private EmitenteDataTable tableEmitente;

        private ExportacaoDataTable tableExportacao;

        private FaturaDataTable tableFatura;

        private ICMSDataTable tableICMS;

        private IPIDataTable tableIPI;

        private IdentificacaoNFDataTable tableIdentificacaoNF;

        private InformacaoAdicionalDataTable tableInformacaoAdicional;

        private ItensDataTable tableItens;

        private LacresDataTable tableLacres;

        private LocalEntregaDataTable tableLocalEntrega;

        private LocalRetiradaDataTable tableLocalRetirada;

        private NotaFiscalDataTable tableNotaFiscal;

        private ObservacoesDataTable tableObservacoes;

        private TotalICMSDataTable tableTotalICMS;

        private TotalISSQNDataTable tableTotalISSQN;

        private TotalRetencoesDataTable tableTotalRetencoes;

        private TransportadoraDataTable tableTransportadora;

        private VolumesDataTable tableVolumes;

        /// <summary>
        ///Represents the strongly named DataTable class.
        ///</summary>
        [global::System.Serializable()]
        public partial class DestinatarioDataTable : global::System.Data.TypedTableBase<DestinatarioRow> {
            private global::System.Data.DataColumn columnIdNotaFiscal;
            private global::System.Data.DataColumn columnCEP;
            private global::System.Data.DataColumn columnCNPJ_CPF;
            private global::System.Data.DataColumn columnIE;
            private global::System.Data.DataColumn columnISUF;
            private global::System.Data.DataColumn columnUF;
            private global::System.Data.DataColumn columncMun;
            private global::System.Data.DataColumn columncPais;
            private global::System.Data.DataColumn columneMail;
            private global::System.Data.DataColumn columnfone;
            private global::System.Data.DataColumn columnnro;
            private global::System.Data.DataColumn columnxBairro;
            private global::System.Data.DataColumn columnxCpl;
            private global::System.Data.DataColumn columnxLgr;
            private global::System.Data.DataColumn columnxMun;
            private global::System.Data.DataColumn columnxNome;
            private global::System.Data.DataColumn columnxPais;

            public DestinatarioDataTable() {
                this.TableName = "Destinatario";
                this.BeginInit();
                this.InitClass();
                this.EndInit();
            }

            internal DestinatarioDataTable(global::System.Data.DataTable table) {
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

            protected DestinatarioDataTable(global::System.Runtime.Serialization.SerializationInfo info, global::System.Runtime.Serialization.StreamingContext context) : 
                    base(info, context) {
                this.InitVars();
            }
            public global::System.Data.DataColumn IdNotaFiscalColumn { get { return this.columnIdNotaFiscal; } }
            public global::System.Data.DataColumn CEPColumn { get { return this.columnCEP; } }
            public global::System.Data.DataColumn CNPJ_CPFColumn { get { return this.columnCNPJ_CPF; } }
            public global::System.Data.DataColumn IEColumn { get { return this.columnIE; } }
            public global::System.Data.DataColumn ISUFColumn { get { return this.columnISUF; } }
            public global::System.Data.DataColumn UFColumn { get { return this.columnUF; } }
            public global::System.Data.DataColumn cMunColumn { get { return this.columncMun; } }
            public global::System.Data.DataColumn cPaisColumn { get { return this.columncPais; } }
            public global::System.Data.DataColumn eMailColumn { get { return this.columneMail; } }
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

            public DestinatarioRow this[int index] {
                get {
                    return ((DestinatarioRow)(this.Rows[index]));
                }
            }

            public void AddDestinatarioRow(DestinatarioRow row) {
                this.Rows.Add(row);
            }

            public override global::System.Data.DataTable Clone() {
                DestinatarioDataTable cln = ((DestinatarioDataTable)(base.Clone()));
                cln.InitVars();
                return cln;
            }

            protected override global::System.Data.DataTable CreateInstance() {
                return new DestinatarioDataTable();
            }

            internal void InitVars() {
                this.columnIdNotaFiscal = base.Columns["IdNotaFiscal"];
                this.columnCEP = base.Columns["CEP"];
                this.columnCNPJ_CPF = base.Columns["CNPJ_CPF"];
                this.columnIE = base.Columns["IE"];
                this.columnISUF = base.Columns["ISUF"];
                this.columnUF = base.Columns["UF"];
                this.columncMun = base.Columns["cMun"];
                this.columncPais = base.Columns["cPais"];
                this.columneMail = base.Columns["eMail"];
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
                this.columnIdNotaFiscal = new global::System.Data.DataColumn("IdNotaFiscal", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnIdNotaFiscal);
                this.columnCEP = new global::System.Data.DataColumn("CEP", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnCEP);
                this.columnCNPJ_CPF = new global::System.Data.DataColumn("CNPJ_CPF", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnCNPJ_CPF);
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
                this.columneMail = new global::System.Data.DataColumn("eMail", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columneMail);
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

            public DestinatarioRow NewDestinatarioRow() {
                return ((DestinatarioRow)(this.NewRow()));
            }

            protected override global::System.Data.DataRow NewRowFromBuilder(global::System.Data.DataRowBuilder builder) {
                return new DestinatarioRow(builder);
            }

            protected override global::System.Type GetRowType() {
                return typeof(DestinatarioRow);
            }
        }

        /// <summary>
        ///Represents strongly named DataRow class.
        ///</summary>
        public partial class DestinatarioRow : global::System.Data.DataRow {

            private DestinatarioDataTable tableDestinatario;

            internal DestinatarioRow(global::System.Data.DataRowBuilder rb) : 
                    base(rb) {
                this.tableDestinatario = ((DestinatarioDataTable)(this.Table));
            }
            public string IdNotaFiscal { get { return ((string)(this[this.tableDestinatario.IdNotaFiscalColumn])); } set { this[this.tableDestinatario.IdNotaFiscalColumn] = value; } }
            public string CEP { get { return ((string)(this[this.tableDestinatario.CEPColumn])); } set { this[this.tableDestinatario.CEPColumn] = value; } }
            public string CNPJ_CPF { get { return ((string)(this[this.tableDestinatario.CNPJ_CPFColumn])); } set { this[this.tableDestinatario.CNPJ_CPFColumn] = value; } }
            public string IE { get { return ((string)(this[this.tableDestinatario.IEColumn])); } set { this[this.tableDestinatario.IEColumn] = value; } }
            public string ISUF { get { return ((string)(this[this.tableDestinatario.ISUFColumn])); } set { this[this.tableDestinatario.ISUFColumn] = value; } }
            public string UF { get { return ((string)(this[this.tableDestinatario.UFColumn])); } set { this[this.tableDestinatario.UFColumn] = value; } }
            public string cMun { get { return ((string)(this[this.tableDestinatario.cMunColumn])); } set { this[this.tableDestinatario.cMunColumn] = value; } }
            public string cPais { get { return ((string)(this[this.tableDestinatario.cPaisColumn])); } set { this[this.tableDestinatario.cPaisColumn] = value; } }
            public string eMail { get { return ((string)(this[this.tableDestinatario.eMailColumn])); } set { this[this.tableDestinatario.eMailColumn] = value; } }
            public string fone { get { return ((string)(this[this.tableDestinatario.foneColumn])); } set { this[this.tableDestinatario.foneColumn] = value; } }
            public string nro { get { return ((string)(this[this.tableDestinatario.nroColumn])); } set { this[this.tableDestinatario.nroColumn] = value; } }
            public string xBairro { get { return ((string)(this[this.tableDestinatario.xBairroColumn])); } set { this[this.tableDestinatario.xBairroColumn] = value; } }
            public string xCpl { get { return ((string)(this[this.tableDestinatario.xCplColumn])); } set { this[this.tableDestinatario.xCplColumn] = value; } }
            public string xLgr { get { return ((string)(this[this.tableDestinatario.xLgrColumn])); } set { this[this.tableDestinatario.xLgrColumn] = value; } }
            public string xMun { get { return ((string)(this[this.tableDestinatario.xMunColumn])); } set { this[this.tableDestinatario.xMunColumn] = value; } }
            public string xNome { get { return ((string)(this[this.tableDestinatario.xNomeColumn])); } set { this[this.tableDestinatario.xNomeColumn] = value; } }
            public string xPais { get { return ((string)(this[this.tableDestinatario.xPaisColumn])); } set { this[this.tableDestinatario.xPaisColumn] = value; } }
        }

        /// <summary>
        ///Row event argument class
        ///</summary>
        public class DestinatarioRowChangeEvent : global::System.EventArgs {

            public DestinatarioRowChangeEvent(DestinatarioRow row, global::System.Data.DataRowAction action) {
                this.Row = row;
                this.Action = action;
            }

            public DestinatarioRow Row { get; private set; }

            public global::System.Data.DataRowAction Action { get; private set; }
        }

        /// <summary>
        ///Represents the strongly named DataTable class.
        ///</summary>
        [global::System.Serializable()]
        public partial class DuplicatasDataTable : global::System.Data.TypedTableBase<DuplicatasRow> {
            private global::System.Data.DataColumn columnIdNotaFiscal;
            private global::System.Data.DataColumn columnIdDuplicata;
            private global::System.Data.DataColumn columndVenc;
            private global::System.Data.DataColumn columnnDup;
            private global::System.Data.DataColumn columnvDup;

            public DuplicatasDataTable() {
                this.TableName = "Duplicatas";
                this.BeginInit();
                this.InitClass();
                this.EndInit();
            }

            internal DuplicatasDataTable(global::System.Data.DataTable table) {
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

            protected DuplicatasDataTable(global::System.Runtime.Serialization.SerializationInfo info, global::System.Runtime.Serialization.StreamingContext context) : 
                    base(info, context) {
                this.InitVars();
            }
            public global::System.Data.DataColumn IdNotaFiscalColumn { get { return this.columnIdNotaFiscal; } }
            public global::System.Data.DataColumn IdDuplicataColumn { get { return this.columnIdDuplicata; } }
            public global::System.Data.DataColumn dVencColumn { get { return this.columndVenc; } }
            public global::System.Data.DataColumn nDupColumn { get { return this.columnnDup; } }
            public global::System.Data.DataColumn vDupColumn { get { return this.columnvDup; } }

            [global::System.ComponentModel.Browsable(false)]
            public int Count {
                get {
                    return this.Rows.Count;
                }
            }

            public DuplicatasRow this[int index] {
                get {
                    return ((DuplicatasRow)(this.Rows[index]));
                }
            }

            public void AddDuplicatasRow(DuplicatasRow row) {
                this.Rows.Add(row);
            }

            public override global::System.Data.DataTable Clone() {
                DuplicatasDataTable cln = ((DuplicatasDataTable)(base.Clone()));
                cln.InitVars();
                return cln;
            }

            protected override global::System.Data.DataTable CreateInstance() {
                return new DuplicatasDataTable();
            }

            internal void InitVars() {
                this.columnIdNotaFiscal = base.Columns["IdNotaFiscal"];
                this.columnIdDuplicata = base.Columns["IdDuplicata"];
                this.columndVenc = base.Columns["dVenc"];
                this.columnnDup = base.Columns["nDup"];
                this.columnvDup = base.Columns["vDup"];
            }

            private void InitClass() {
                this.columnIdNotaFiscal = new global::System.Data.DataColumn("IdNotaFiscal", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnIdNotaFiscal);
                this.columnIdDuplicata = new global::System.Data.DataColumn("IdDuplicata", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnIdDuplicata);
                this.columndVenc = new global::System.Data.DataColumn("dVenc", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columndVenc);
                this.columnnDup = new global::System.Data.DataColumn("nDup", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnnDup);
                this.columnvDup = new global::System.Data.DataColumn("vDup", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnvDup);
            }

            public DuplicatasRow NewDuplicatasRow() {
                return ((DuplicatasRow)(this.NewRow()));
            }

            protected override global::System.Data.DataRow NewRowFromBuilder(global::System.Data.DataRowBuilder builder) {
                return new DuplicatasRow(builder);
            }

            protected override global::System.Type GetRowType() {
                return typeof(DuplicatasRow);
            }
        }

        /// <summary>
        ///Represents strongly named DataRow class.
        ///</summary>
        public partial class DuplicatasRow : global::System.Data.DataRow {

            private DuplicatasDataTable tableDuplicatas;

            internal DuplicatasRow(global::System.Data.DataRowBuilder rb) : 
                    base(rb) {
                this.tableDuplicatas = ((DuplicatasDataTable)(this.Table));
            }
            public string IdNotaFiscal { get { return ((string)(this[this.tableDuplicatas.IdNotaFiscalColumn])); } set { this[this.tableDuplicatas.IdNotaFiscalColumn] = value; } }
            public string IdDuplicata { get { return ((string)(this[this.tableDuplicatas.IdDuplicataColumn])); } set { this[this.tableDuplicatas.IdDuplicataColumn] = value; } }
            public string dVenc { get { return ((string)(this[this.tableDuplicatas.dVencColumn])); } set { this[this.tableDuplicatas.dVencColumn] = value; } }
            public string nDup { get { return ((string)(this[this.tableDuplicatas.nDupColumn])); } set { this[this.tableDuplicatas.nDupColumn] = value; } }
            public string vDup { get { return ((string)(this[this.tableDuplicatas.vDupColumn])); } set { this[this.tableDuplicatas.vDupColumn] = value; } }
        }

        /// <summary>
        ///Row event argument class
        ///</summary>
        public class DuplicatasRowChangeEvent : global::System.EventArgs {

            public DuplicatasRowChangeEvent(DuplicatasRow row, global::System.Data.DataRowAction action) {
                this.Row = row;
                this.Action = action;
            }

            public DuplicatasRow Row { get; private set; }

            public global::System.Data.DataRowAction Action { get; private set; }
        }

        /// <summary>
        ///Represents the strongly named DataTable class.
        ///</summary>
        [global::System.Serializable()]
        public partial class EmitenteDataTable : global::System.Data.TypedTableBase<EmitenteRow> {
            private global::System.Data.DataColumn columnIdNotaFiscal;
            private global::System.Data.DataColumn columnCEP;
            private global::System.Data.DataColumn columnCNAE;
            private global::System.Data.DataColumn columnCNPJ_CPF;
            private global::System.Data.DataColumn columnCRT;
            private global::System.Data.DataColumn columnIE;
            private global::System.Data.DataColumn columnIEST;
            private global::System.Data.DataColumn columnIM;
            private global::System.Data.DataColumn columnImagem;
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

            public EmitenteDataTable() {
                this.TableName = "Emitente";
                this.BeginInit();
                this.InitClass();
                this.EndInit();
            }

            internal EmitenteDataTable(global::System.Data.DataTable table) {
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

            protected EmitenteDataTable(global::System.Runtime.Serialization.SerializationInfo info, global::System.Runtime.Serialization.StreamingContext context) : 
                    base(info, context) {
                this.InitVars();
            }
            public global::System.Data.DataColumn IdNotaFiscalColumn { get { return this.columnIdNotaFiscal; } }
            public global::System.Data.DataColumn CEPColumn { get { return this.columnCEP; } }
            public global::System.Data.DataColumn CNAEColumn { get { return this.columnCNAE; } }
            public global::System.Data.DataColumn CNPJ_CPFColumn { get { return this.columnCNPJ_CPF; } }
            public global::System.Data.DataColumn CRTColumn { get { return this.columnCRT; } }
            public global::System.Data.DataColumn IEColumn { get { return this.columnIE; } }
            public global::System.Data.DataColumn IESTColumn { get { return this.columnIEST; } }
            public global::System.Data.DataColumn IMColumn { get { return this.columnIM; } }
            public global::System.Data.DataColumn ImagemColumn { get { return this.columnImagem; } }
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

            public EmitenteRow this[int index] {
                get {
                    return ((EmitenteRow)(this.Rows[index]));
                }
            }

            public void AddEmitenteRow(EmitenteRow row) {
                this.Rows.Add(row);
            }

            public override global::System.Data.DataTable Clone() {
                EmitenteDataTable cln = ((EmitenteDataTable)(base.Clone()));
                cln.InitVars();
                return cln;
            }

            protected override global::System.Data.DataTable CreateInstance() {
                return new EmitenteDataTable();
            }

            internal void InitVars() {
                this.columnIdNotaFiscal = base.Columns["IdNotaFiscal"];
                this.columnCEP = base.Columns["CEP"];
                this.columnCNAE = base.Columns["CNAE"];
                this.columnCNPJ_CPF = base.Columns["CNPJ_CPF"];
                this.columnCRT = base.Columns["CRT"];
                this.columnIE = base.Columns["IE"];
                this.columnIEST = base.Columns["IEST"];
                this.columnIM = base.Columns["IM"];
                this.columnImagem = base.Columns["Imagem"];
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
                this.columnIdNotaFiscal = new global::System.Data.DataColumn("IdNotaFiscal", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnIdNotaFiscal);
                this.columnCEP = new global::System.Data.DataColumn("CEP", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnCEP);
                this.columnCNAE = new global::System.Data.DataColumn("CNAE", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnCNAE);
                this.columnCNPJ_CPF = new global::System.Data.DataColumn("CNPJ_CPF", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnCNPJ_CPF);
                this.columnCRT = new global::System.Data.DataColumn("CRT", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnCRT);
                this.columnIE = new global::System.Data.DataColumn("IE", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnIE);
                this.columnIEST = new global::System.Data.DataColumn("IEST", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnIEST);
                this.columnIM = new global::System.Data.DataColumn("IM", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnIM);
                this.columnImagem = new global::System.Data.DataColumn("Imagem", typeof(byte[]), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnImagem);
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

            public EmitenteRow NewEmitenteRow() {
                return ((EmitenteRow)(this.NewRow()));
            }

            protected override global::System.Data.DataRow NewRowFromBuilder(global::System.Data.DataRowBuilder builder) {
                return new EmitenteRow(builder);
            }

            protected override global::System.Type GetRowType() {
                return typeof(EmitenteRow);
            }
        }

        /// <summary>
        ///Represents strongly named DataRow class.
        ///</summary>
        public partial class EmitenteRow : global::System.Data.DataRow {

            private EmitenteDataTable tableEmitente;

            internal EmitenteRow(global::System.Data.DataRowBuilder rb) : 
                    base(rb) {
                this.tableEmitente = ((EmitenteDataTable)(this.Table));
            }
            public string IdNotaFiscal { get { return ((string)(this[this.tableEmitente.IdNotaFiscalColumn])); } set { this[this.tableEmitente.IdNotaFiscalColumn] = value; } }
            public string CEP { get { return ((string)(this[this.tableEmitente.CEPColumn])); } set { this[this.tableEmitente.CEPColumn] = value; } }
            public string CNAE { get { return ((string)(this[this.tableEmitente.CNAEColumn])); } set { this[this.tableEmitente.CNAEColumn] = value; } }
            public string CNPJ_CPF { get { return ((string)(this[this.tableEmitente.CNPJ_CPFColumn])); } set { this[this.tableEmitente.CNPJ_CPFColumn] = value; } }
            public string CRT { get { return ((string)(this[this.tableEmitente.CRTColumn])); } set { this[this.tableEmitente.CRTColumn] = value; } }
            public string IE { get { return ((string)(this[this.tableEmitente.IEColumn])); } set { this[this.tableEmitente.IEColumn] = value; } }
            public string IEST { get { return ((string)(this[this.tableEmitente.IESTColumn])); } set { this[this.tableEmitente.IESTColumn] = value; } }
            public string IM { get { return ((string)(this[this.tableEmitente.IMColumn])); } set { this[this.tableEmitente.IMColumn] = value; } }
            public byte[] Imagem { get { return ((byte[])(this[this.tableEmitente.ImagemColumn])); } set { this[this.tableEmitente.ImagemColumn] = value; } }
            public string UF { get { return ((string)(this[this.tableEmitente.UFColumn])); } set { this[this.tableEmitente.UFColumn] = value; } }
            public string cMun { get { return ((string)(this[this.tableEmitente.cMunColumn])); } set { this[this.tableEmitente.cMunColumn] = value; } }
            public string cPais { get { return ((string)(this[this.tableEmitente.cPaisColumn])); } set { this[this.tableEmitente.cPaisColumn] = value; } }
            public string fone { get { return ((string)(this[this.tableEmitente.foneColumn])); } set { this[this.tableEmitente.foneColumn] = value; } }
            public string nro { get { return ((string)(this[this.tableEmitente.nroColumn])); } set { this[this.tableEmitente.nroColumn] = value; } }
            public string xBairro { get { return ((string)(this[this.tableEmitente.xBairroColumn])); } set { this[this.tableEmitente.xBairroColumn] = value; } }
            public string xCpl { get { return ((string)(this[this.tableEmitente.xCplColumn])); } set { this[this.tableEmitente.xCplColumn] = value; } }
            public string xFant { get { return ((string)(this[this.tableEmitente.xFantColumn])); } set { this[this.tableEmitente.xFantColumn] = value; } }
            public string xLgr { get { return ((string)(this[this.tableEmitente.xLgrColumn])); } set { this[this.tableEmitente.xLgrColumn] = value; } }
            public string xMun { get { return ((string)(this[this.tableEmitente.xMunColumn])); } set { this[this.tableEmitente.xMunColumn] = value; } }
            public string xNome { get { return ((string)(this[this.tableEmitente.xNomeColumn])); } set { this[this.tableEmitente.xNomeColumn] = value; } }
            public string xPais { get { return ((string)(this[this.tableEmitente.xPaisColumn])); } set { this[this.tableEmitente.xPaisColumn] = value; } }
        }

        /// <summary>
        ///Row event argument class
        ///</summary>
        public class EmitenteRowChangeEvent : global::System.EventArgs {

            public EmitenteRowChangeEvent(EmitenteRow row, global::System.Data.DataRowAction action) {
                this.Row = row;
                this.Action = action;
            }

            public EmitenteRow Row { get; private set; }

            public global::System.Data.DataRowAction Action { get; private set; }
        }

        /// <summary>
        ///Represents the strongly named DataTable class.
        ///</summary>
        [global::System.Serializable()]
        public partial class ExportacaoDataTable : global::System.Data.TypedTableBase<ExportacaoRow> {
            private global::System.Data.DataColumn columnIdNotaFiscal;
            private global::System.Data.DataColumn columnUFEmbarq;
            private global::System.Data.DataColumn columnxLocEmbarq;

            public ExportacaoDataTable() {
                this.TableName = "Exportacao";
                this.BeginInit();
                this.InitClass();
                this.EndInit();
            }

            internal ExportacaoDataTable(global::System.Data.DataTable table) {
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

            protected ExportacaoDataTable(global::System.Runtime.Serialization.SerializationInfo info, global::System.Runtime.Serialization.StreamingContext context) : 
                    base(info, context) {
                this.InitVars();
            }
            public global::System.Data.DataColumn IdNotaFiscalColumn { get { return this.columnIdNotaFiscal; } }
            public global::System.Data.DataColumn UFEmbarqColumn { get { return this.columnUFEmbarq; } }
            public global::System.Data.DataColumn xLocEmbarqColumn { get { return this.columnxLocEmbarq; } }

            [global::System.ComponentModel.Browsable(false)]
            public int Count {
                get {
                    return this.Rows.Count;
                }
            }

            public ExportacaoRow this[int index] {
                get {
                    return ((ExportacaoRow)(this.Rows[index]));
                }
            }

            public void AddExportacaoRow(ExportacaoRow row) {
                this.Rows.Add(row);
            }

            public override global::System.Data.DataTable Clone() {
                ExportacaoDataTable cln = ((ExportacaoDataTable)(base.Clone()));
                cln.InitVars();
                return cln;
            }

            protected override global::System.Data.DataTable CreateInstance() {
                return new ExportacaoDataTable();
            }

            internal void InitVars() {
                this.columnIdNotaFiscal = base.Columns["IdNotaFiscal"];
                this.columnUFEmbarq = base.Columns["UFEmbarq"];
                this.columnxLocEmbarq = base.Columns["xLocEmbarq"];
            }

            private void InitClass() {
                this.columnIdNotaFiscal = new global::System.Data.DataColumn("IdNotaFiscal", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnIdNotaFiscal);
                this.columnUFEmbarq = new global::System.Data.DataColumn("UFEmbarq", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnUFEmbarq);
                this.columnxLocEmbarq = new global::System.Data.DataColumn("xLocEmbarq", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnxLocEmbarq);
            }

            public ExportacaoRow NewExportacaoRow() {
                return ((ExportacaoRow)(this.NewRow()));
            }

            protected override global::System.Data.DataRow NewRowFromBuilder(global::System.Data.DataRowBuilder builder) {
                return new ExportacaoRow(builder);
            }

            protected override global::System.Type GetRowType() {
                return typeof(ExportacaoRow);
            }
        }

        /// <summary>
        ///Represents strongly named DataRow class.
        ///</summary>
        public partial class ExportacaoRow : global::System.Data.DataRow {

            private ExportacaoDataTable tableExportacao;

            internal ExportacaoRow(global::System.Data.DataRowBuilder rb) : 
                    base(rb) {
                this.tableExportacao = ((ExportacaoDataTable)(this.Table));
            }
            public string IdNotaFiscal { get { return ((string)(this[this.tableExportacao.IdNotaFiscalColumn])); } set { this[this.tableExportacao.IdNotaFiscalColumn] = value; } }
            public string UFEmbarq { get { return ((string)(this[this.tableExportacao.UFEmbarqColumn])); } set { this[this.tableExportacao.UFEmbarqColumn] = value; } }
            public string xLocEmbarq { get { return ((string)(this[this.tableExportacao.xLocEmbarqColumn])); } set { this[this.tableExportacao.xLocEmbarqColumn] = value; } }
        }

        /// <summary>
        ///Row event argument class
        ///</summary>
        public class ExportacaoRowChangeEvent : global::System.EventArgs {

            public ExportacaoRowChangeEvent(ExportacaoRow row, global::System.Data.DataRowAction action) {
                this.Row = row;
                this.Action = action;
            }

            public ExportacaoRow Row { get; private set; }

            public global::System.Data.DataRowAction Action { get; private set; }
        }

        /// <summary>
        ///Represents the strongly named DataTable class.
        ///</summary>
        [global::System.Serializable()]
        public partial class FaturaDataTable : global::System.Data.TypedTableBase<FaturaRow> {
            private global::System.Data.DataColumn columnIdNotaFiscal;
            private global::System.Data.DataColumn columnnFat;
            private global::System.Data.DataColumn columnvDesc;
            private global::System.Data.DataColumn columnvLiq;
            private global::System.Data.DataColumn columnvOrig;

            public FaturaDataTable() {
                this.TableName = "Fatura";
                this.BeginInit();
                this.InitClass();
                this.EndInit();
            }

            internal FaturaDataTable(global::System.Data.DataTable table) {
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

            protected FaturaDataTable(global::System.Runtime.Serialization.SerializationInfo info, global::System.Runtime.Serialization.StreamingContext context) : 
                    base(info, context) {
                this.InitVars();
            }
            public global::System.Data.DataColumn IdNotaFiscalColumn { get { return this.columnIdNotaFiscal; } }
            public global::System.Data.DataColumn nFatColumn { get { return this.columnnFat; } }
            public global::System.Data.DataColumn vDescColumn { get { return this.columnvDesc; } }
            public global::System.Data.DataColumn vLiqColumn { get { return this.columnvLiq; } }
            public global::System.Data.DataColumn vOrigColumn { get { return this.columnvOrig; } }

            [global::System.ComponentModel.Browsable(false)]
            public int Count {
                get {
                    return this.Rows.Count;
                }
            }

            public FaturaRow this[int index] {
                get {
                    return ((FaturaRow)(this.Rows[index]));
                }
            }

            public void AddFaturaRow(FaturaRow row) {
                this.Rows.Add(row);
            }

            public override global::System.Data.DataTable Clone() {
                FaturaDataTable cln = ((FaturaDataTable)(base.Clone()));
                cln.InitVars();
                return cln;
            }

            protected override global::System.Data.DataTable CreateInstance() {
                return new FaturaDataTable();
            }

            internal void InitVars() {
                this.columnIdNotaFiscal = base.Columns["IdNotaFiscal"];
                this.columnnFat = base.Columns["nFat"];
                this.columnvDesc = base.Columns["vDesc"];
                this.columnvLiq = base.Columns["vLiq"];
                this.columnvOrig = base.Columns["vOrig"];
            }

            private void InitClass() {
                this.columnIdNotaFiscal = new global::System.Data.DataColumn("IdNotaFiscal", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnIdNotaFiscal);
                this.columnnFat = new global::System.Data.DataColumn("nFat", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnnFat);
                this.columnvDesc = new global::System.Data.DataColumn("vDesc", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnvDesc);
                this.columnvLiq = new global::System.Data.DataColumn("vLiq", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnvLiq);
                this.columnvOrig = new global::System.Data.DataColumn("vOrig", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnvOrig);
            }

            public FaturaRow NewFaturaRow() {
                return ((FaturaRow)(this.NewRow()));
            }

            protected override global::System.Data.DataRow NewRowFromBuilder(global::System.Data.DataRowBuilder builder) {
                return new FaturaRow(builder);
            }

            protected override global::System.Type GetRowType() {
                return typeof(FaturaRow);
            }
        }

        /// <summary>
        ///Represents strongly named DataRow class.
        ///</summary>
        public partial class FaturaRow : global::System.Data.DataRow {

            private FaturaDataTable tableFatura;

            internal FaturaRow(global::System.Data.DataRowBuilder rb) : 
                    base(rb) {
                this.tableFatura = ((FaturaDataTable)(this.Table));
            }
            public string IdNotaFiscal { get { return ((string)(this[this.tableFatura.IdNotaFiscalColumn])); } set { this[this.tableFatura.IdNotaFiscalColumn] = value; } }
            public string nFat { get { return ((string)(this[this.tableFatura.nFatColumn])); } set { this[this.tableFatura.nFatColumn] = value; } }
            public string vDesc { get { return ((string)(this[this.tableFatura.vDescColumn])); } set { this[this.tableFatura.vDescColumn] = value; } }
            public string vLiq { get { return ((string)(this[this.tableFatura.vLiqColumn])); } set { this[this.tableFatura.vLiqColumn] = value; } }
            public string vOrig { get { return ((string)(this[this.tableFatura.vOrigColumn])); } set { this[this.tableFatura.vOrigColumn] = value; } }
        }

        /// <summary>
        ///Row event argument class
        ///</summary>
        public class FaturaRowChangeEvent : global::System.EventArgs {

            public FaturaRowChangeEvent(FaturaRow row, global::System.Data.DataRowAction action) {
                this.Row = row;
                this.Action = action;
            }

            public FaturaRow Row { get; private set; }

            public global::System.Data.DataRowAction Action { get; private set; }
        }

        /// <summary>
        ///Represents the strongly named DataTable class.
        ///</summary>
        [global::System.Serializable()]
        public partial class ICMSDataTable : global::System.Data.TypedTableBase<ICMSRow> {
            private global::System.Data.DataColumn columnCST;
            private global::System.Data.DataColumn columnIdProduto;
            private global::System.Data.DataColumn columnmodBC;
            private global::System.Data.DataColumn columnmodBCST;
            private global::System.Data.DataColumn columnorig;
            private global::System.Data.DataColumn columnpICMS;
            private global::System.Data.DataColumn columnpICMSST;
            private global::System.Data.DataColumn columnpMVAST;
            private global::System.Data.DataColumn columnpRedBC;
            private global::System.Data.DataColumn columnpRedBCST;
            private global::System.Data.DataColumn columnvBC;
            private global::System.Data.DataColumn columnvBCST;
            private global::System.Data.DataColumn columnvICMS;
            private global::System.Data.DataColumn columnvICMSST;

            public ICMSDataTable() {
                this.TableName = "ICMS";
                this.BeginInit();
                this.InitClass();
                this.EndInit();
            }

            internal ICMSDataTable(global::System.Data.DataTable table) {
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

            protected ICMSDataTable(global::System.Runtime.Serialization.SerializationInfo info, global::System.Runtime.Serialization.StreamingContext context) : 
                    base(info, context) {
                this.InitVars();
            }
            public global::System.Data.DataColumn CSTColumn { get { return this.columnCST; } }
            public global::System.Data.DataColumn IdProdutoColumn { get { return this.columnIdProduto; } }
            public global::System.Data.DataColumn modBCColumn { get { return this.columnmodBC; } }
            public global::System.Data.DataColumn modBCSTColumn { get { return this.columnmodBCST; } }
            public global::System.Data.DataColumn origColumn { get { return this.columnorig; } }
            public global::System.Data.DataColumn pICMSColumn { get { return this.columnpICMS; } }
            public global::System.Data.DataColumn pICMSSTColumn { get { return this.columnpICMSST; } }
            public global::System.Data.DataColumn pMVASTColumn { get { return this.columnpMVAST; } }
            public global::System.Data.DataColumn pRedBCColumn { get { return this.columnpRedBC; } }
            public global::System.Data.DataColumn pRedBCSTColumn { get { return this.columnpRedBCST; } }
            public global::System.Data.DataColumn vBCColumn { get { return this.columnvBC; } }
            public global::System.Data.DataColumn vBCSTColumn { get { return this.columnvBCST; } }
            public global::System.Data.DataColumn vICMSColumn { get { return this.columnvICMS; } }
            public global::System.Data.DataColumn vICMSSTColumn { get { return this.columnvICMSST; } }

            [global::System.ComponentModel.Browsable(false)]
            public int Count {
                get {
                    return this.Rows.Count;
                }
            }

            public ICMSRow this[int index] {
                get {
                    return ((ICMSRow)(this.Rows[index]));
                }
            }

            public void AddICMSRow(ICMSRow row) {
                this.Rows.Add(row);
            }

            public override global::System.Data.DataTable Clone() {
                ICMSDataTable cln = ((ICMSDataTable)(base.Clone()));
                cln.InitVars();
                return cln;
            }

            protected override global::System.Data.DataTable CreateInstance() {
                return new ICMSDataTable();
            }

            internal void InitVars() {
                this.columnCST = base.Columns["CST"];
                this.columnIdProduto = base.Columns["IdProduto"];
                this.columnmodBC = base.Columns["modBC"];
                this.columnmodBCST = base.Columns["modBCST"];
                this.columnorig = base.Columns["orig"];
                this.columnpICMS = base.Columns["pICMS"];
                this.columnpICMSST = base.Columns["pICMSST"];
                this.columnpMVAST = base.Columns["pMVAST"];
                this.columnpRedBC = base.Columns["pRedBC"];
                this.columnpRedBCST = base.Columns["pRedBCST"];
                this.columnvBC = base.Columns["vBC"];
                this.columnvBCST = base.Columns["vBCST"];
                this.columnvICMS = base.Columns["vICMS"];
                this.columnvICMSST = base.Columns["vICMSST"];
            }

            private void InitClass() {
                this.columnCST = new global::System.Data.DataColumn("CST", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnCST);
                this.columnIdProduto = new global::System.Data.DataColumn("IdProduto", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnIdProduto);
                this.columnmodBC = new global::System.Data.DataColumn("modBC", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnmodBC);
                this.columnmodBCST = new global::System.Data.DataColumn("modBCST", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnmodBCST);
                this.columnorig = new global::System.Data.DataColumn("orig", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnorig);
                this.columnpICMS = new global::System.Data.DataColumn("pICMS", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnpICMS);
                this.columnpICMSST = new global::System.Data.DataColumn("pICMSST", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnpICMSST);
                this.columnpMVAST = new global::System.Data.DataColumn("pMVAST", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnpMVAST);
                this.columnpRedBC = new global::System.Data.DataColumn("pRedBC", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnpRedBC);
                this.columnpRedBCST = new global::System.Data.DataColumn("pRedBCST", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnpRedBCST);
                this.columnvBC = new global::System.Data.DataColumn("vBC", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnvBC);
                this.columnvBCST = new global::System.Data.DataColumn("vBCST", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnvBCST);
                this.columnvICMS = new global::System.Data.DataColumn("vICMS", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnvICMS);
                this.columnvICMSST = new global::System.Data.DataColumn("vICMSST", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnvICMSST);
            }

            public ICMSRow NewICMSRow() {
                return ((ICMSRow)(this.NewRow()));
            }

            protected override global::System.Data.DataRow NewRowFromBuilder(global::System.Data.DataRowBuilder builder) {
                return new ICMSRow(builder);
            }

            protected override global::System.Type GetRowType() {
                return typeof(ICMSRow);
            }
        }

        /// <summary>
        ///Represents strongly named DataRow class.
        ///</summary>
        public partial class ICMSRow : global::System.Data.DataRow {

            private ICMSDataTable tableICMS;

            internal ICMSRow(global::System.Data.DataRowBuilder rb) : 
                    base(rb) {
                this.tableICMS = ((ICMSDataTable)(this.Table));
            }
            public string CST { get { return ((string)(this[this.tableICMS.CSTColumn])); } set { this[this.tableICMS.CSTColumn] = value; } }
            public string IdProduto { get { return ((string)(this[this.tableICMS.IdProdutoColumn])); } set { this[this.tableICMS.IdProdutoColumn] = value; } }
            public string modBC { get { return ((string)(this[this.tableICMS.modBCColumn])); } set { this[this.tableICMS.modBCColumn] = value; } }
            public string modBCST { get { return ((string)(this[this.tableICMS.modBCSTColumn])); } set { this[this.tableICMS.modBCSTColumn] = value; } }
            public string orig { get { return ((string)(this[this.tableICMS.origColumn])); } set { this[this.tableICMS.origColumn] = value; } }
            public string pICMS { get { return ((string)(this[this.tableICMS.pICMSColumn])); } set { this[this.tableICMS.pICMSColumn] = value; } }
            public string pICMSST { get { return ((string)(this[this.tableICMS.pICMSSTColumn])); } set { this[this.tableICMS.pICMSSTColumn] = value; } }
            public string pMVAST { get { return ((string)(this[this.tableICMS.pMVASTColumn])); } set { this[this.tableICMS.pMVASTColumn] = value; } }
            public string pRedBC { get { return ((string)(this[this.tableICMS.pRedBCColumn])); } set { this[this.tableICMS.pRedBCColumn] = value; } }
            public string pRedBCST { get { return ((string)(this[this.tableICMS.pRedBCSTColumn])); } set { this[this.tableICMS.pRedBCSTColumn] = value; } }
            public string vBC { get { return ((string)(this[this.tableICMS.vBCColumn])); } set { this[this.tableICMS.vBCColumn] = value; } }
            public string vBCST { get { return ((string)(this[this.tableICMS.vBCSTColumn])); } set { this[this.tableICMS.vBCSTColumn] = value; } }
            public string vICMS { get { return ((string)(this[this.tableICMS.vICMSColumn])); } set { this[this.tableICMS.vICMSColumn] = value; } }
            public string vICMSST { get { return ((string)(this[this.tableICMS.vICMSSTColumn])); } set { this[this.tableICMS.vICMSSTColumn] = value; } }
        }

        /// <summary>
        ///Row event argument class
        ///</summary>
        public class ICMSRowChangeEvent : global::System.EventArgs {

            public ICMSRowChangeEvent(ICMSRow row, global::System.Data.DataRowAction action) {
                this.Row = row;
                this.Action = action;
            }

            public ICMSRow Row { get; private set; }

            public global::System.Data.DataRowAction Action { get; private set; }
        }

        /// <summary>
        ///Represents the strongly named DataTable class.
        ///</summary>
        [global::System.Serializable()]
        public partial class IPIDataTable : global::System.Data.TypedTableBase<IPIRow> {
            private global::System.Data.DataColumn columnCNPJProd;
            private global::System.Data.DataColumn columnCST;
            private global::System.Data.DataColumn columnIdProduto;
            private global::System.Data.DataColumn columncEnq;
            private global::System.Data.DataColumn columncSelo;
            private global::System.Data.DataColumn columnclEnq;
            private global::System.Data.DataColumn columnpIPI;
            private global::System.Data.DataColumn columnqSelo;
            private global::System.Data.DataColumn columnqUnid;
            private global::System.Data.DataColumn columnvBC;
            private global::System.Data.DataColumn columnvIPI;
            private global::System.Data.DataColumn columnvUnid;

            public IPIDataTable() {
                this.TableName = "IPI";
                this.BeginInit();
                this.InitClass();
                this.EndInit();
            }

            internal IPIDataTable(global::System.Data.DataTable table) {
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

            protected IPIDataTable(global::System.Runtime.Serialization.SerializationInfo info, global::System.Runtime.Serialization.StreamingContext context) : 
                    base(info, context) {
                this.InitVars();
            }
            public global::System.Data.DataColumn CNPJProdColumn { get { return this.columnCNPJProd; } }
            public global::System.Data.DataColumn CSTColumn { get { return this.columnCST; } }
            public global::System.Data.DataColumn IdProdutoColumn { get { return this.columnIdProduto; } }
            public global::System.Data.DataColumn cEnqColumn { get { return this.columncEnq; } }
            public global::System.Data.DataColumn cSeloColumn { get { return this.columncSelo; } }
            public global::System.Data.DataColumn clEnqColumn { get { return this.columnclEnq; } }
            public global::System.Data.DataColumn pIPIColumn { get { return this.columnpIPI; } }
            public global::System.Data.DataColumn qSeloColumn { get { return this.columnqSelo; } }
            public global::System.Data.DataColumn qUnidColumn { get { return this.columnqUnid; } }
            public global::System.Data.DataColumn vBCColumn { get { return this.columnvBC; } }
            public global::System.Data.DataColumn vIPIColumn { get { return this.columnvIPI; } }
            public global::System.Data.DataColumn vUnidColumn { get { return this.columnvUnid; } }

            [global::System.ComponentModel.Browsable(false)]
            public int Count {
                get {
                    return this.Rows.Count;
                }
            }

            public IPIRow this[int index] {
                get {
                    return ((IPIRow)(this.Rows[index]));
                }
            }

            public void AddIPIRow(IPIRow row) {
                this.Rows.Add(row);
            }

            public override global::System.Data.DataTable Clone() {
                IPIDataTable cln = ((IPIDataTable)(base.Clone()));
                cln.InitVars();
                return cln;
            }

            protected override global::System.Data.DataTable CreateInstance() {
                return new IPIDataTable();
            }

            internal void InitVars() {
                this.columnCNPJProd = base.Columns["CNPJProd"];
                this.columnCST = base.Columns["CST"];
                this.columnIdProduto = base.Columns["IdProduto"];
                this.columncEnq = base.Columns["cEnq"];
                this.columncSelo = base.Columns["cSelo"];
                this.columnclEnq = base.Columns["clEnq"];
                this.columnpIPI = base.Columns["pIPI"];
                this.columnqSelo = base.Columns["qSelo"];
                this.columnqUnid = base.Columns["qUnid"];
                this.columnvBC = base.Columns["vBC"];
                this.columnvIPI = base.Columns["vIPI"];
                this.columnvUnid = base.Columns["vUnid"];
            }

            private void InitClass() {
                this.columnCNPJProd = new global::System.Data.DataColumn("CNPJProd", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnCNPJProd);
                this.columnCST = new global::System.Data.DataColumn("CST", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnCST);
                this.columnIdProduto = new global::System.Data.DataColumn("IdProduto", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnIdProduto);
                this.columncEnq = new global::System.Data.DataColumn("cEnq", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columncEnq);
                this.columncSelo = new global::System.Data.DataColumn("cSelo", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columncSelo);
                this.columnclEnq = new global::System.Data.DataColumn("clEnq", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnclEnq);
                this.columnpIPI = new global::System.Data.DataColumn("pIPI", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnpIPI);
                this.columnqSelo = new global::System.Data.DataColumn("qSelo", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnqSelo);
                this.columnqUnid = new global::System.Data.DataColumn("qUnid", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnqUnid);
                this.columnvBC = new global::System.Data.DataColumn("vBC", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnvBC);
                this.columnvIPI = new global::System.Data.DataColumn("vIPI", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnvIPI);
                this.columnvUnid = new global::System.Data.DataColumn("vUnid", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnvUnid);
            }

            public IPIRow NewIPIRow() {
                return ((IPIRow)(this.NewRow()));
            }

            protected override global::System.Data.DataRow NewRowFromBuilder(global::System.Data.DataRowBuilder builder) {
                return new IPIRow(builder);
            }

            protected override global::System.Type GetRowType() {
                return typeof(IPIRow);
            }
        }

        /// <summary>
        ///Represents strongly named DataRow class.
        ///</summary>
        public partial class IPIRow : global::System.Data.DataRow {

            private IPIDataTable tableIPI;

            internal IPIRow(global::System.Data.DataRowBuilder rb) : 
                    base(rb) {
                this.tableIPI = ((IPIDataTable)(this.Table));
            }
            public string CNPJProd { get { return ((string)(this[this.tableIPI.CNPJProdColumn])); } set { this[this.tableIPI.CNPJProdColumn] = value; } }
            public string CST { get { return ((string)(this[this.tableIPI.CSTColumn])); } set { this[this.tableIPI.CSTColumn] = value; } }
            public string IdProduto { get { return ((string)(this[this.tableIPI.IdProdutoColumn])); } set { this[this.tableIPI.IdProdutoColumn] = value; } }
            public string cEnq { get { return ((string)(this[this.tableIPI.cEnqColumn])); } set { this[this.tableIPI.cEnqColumn] = value; } }
            public string cSelo { get { return ((string)(this[this.tableIPI.cSeloColumn])); } set { this[this.tableIPI.cSeloColumn] = value; } }
            public string clEnq { get { return ((string)(this[this.tableIPI.clEnqColumn])); } set { this[this.tableIPI.clEnqColumn] = value; } }
            public string pIPI { get { return ((string)(this[this.tableIPI.pIPIColumn])); } set { this[this.tableIPI.pIPIColumn] = value; } }
            public string qSelo { get { return ((string)(this[this.tableIPI.qSeloColumn])); } set { this[this.tableIPI.qSeloColumn] = value; } }
            public string qUnid { get { return ((string)(this[this.tableIPI.qUnidColumn])); } set { this[this.tableIPI.qUnidColumn] = value; } }
            public string vBC { get { return ((string)(this[this.tableIPI.vBCColumn])); } set { this[this.tableIPI.vBCColumn] = value; } }
            public string vIPI { get { return ((string)(this[this.tableIPI.vIPIColumn])); } set { this[this.tableIPI.vIPIColumn] = value; } }
            public string vUnid { get { return ((string)(this[this.tableIPI.vUnidColumn])); } set { this[this.tableIPI.vUnidColumn] = value; } }
        }

        /// <summary>
        ///Row event argument class
        ///</summary>
        public class IPIRowChangeEvent : global::System.EventArgs {

            public IPIRowChangeEvent(IPIRow row, global::System.Data.DataRowAction action) {
                this.Row = row;
                this.Action = action;
            }

            public IPIRow Row { get; private set; }

            public global::System.Data.DataRowAction Action { get; private set; }
        }

        /// <summary>
        ///Represents the strongly named DataTable class.
        ///</summary>
        [global::System.Serializable()]
        public partial class IdentificacaoNFDataTable : global::System.Data.TypedTableBase<IdentificacaoNFRow> {
            private global::System.Data.DataColumn columnIdNotaFiscal;
            private global::System.Data.DataColumn columnCodigoBarraNumeroNota;
            private global::System.Data.DataColumn columnCopyright;
            private global::System.Data.DataColumn columncDV;
            private global::System.Data.DataColumn columncMunFG;
            private global::System.Data.DataColumn columncNF;
            private global::System.Data.DataColumn columncUF;
            private global::System.Data.DataColumn columndEmi;
            private global::System.Data.DataColumn columndSaiEmi;
            private global::System.Data.DataColumn columnfinNFe;
            private global::System.Data.DataColumn columnhSaiEmi;
            private global::System.Data.DataColumn columnindPag;
            private global::System.Data.DataColumn columnmod;
            private global::System.Data.DataColumn columnnNF;
            private global::System.Data.DataColumn columnnatOp;
            private global::System.Data.DataColumn columnprocEmi;
            private global::System.Data.DataColumn columnserie;
            private global::System.Data.DataColumn columntpAmb;
            private global::System.Data.DataColumn columntpEmis;
            private global::System.Data.DataColumn columntpImp;
            private global::System.Data.DataColumn columntpNF;
            private global::System.Data.DataColumn columnverProc;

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
            public global::System.Data.DataColumn CodigoBarraNumeroNotaColumn { get { return this.columnCodigoBarraNumeroNota; } }
            public global::System.Data.DataColumn CopyrightColumn { get { return this.columnCopyright; } }
            public global::System.Data.DataColumn cDVColumn { get { return this.columncDV; } }
            public global::System.Data.DataColumn cMunFGColumn { get { return this.columncMunFG; } }
            public global::System.Data.DataColumn cNFColumn { get { return this.columncNF; } }
            public global::System.Data.DataColumn cUFColumn { get { return this.columncUF; } }
            public global::System.Data.DataColumn dEmiColumn { get { return this.columndEmi; } }
            public global::System.Data.DataColumn dSaiEmiColumn { get { return this.columndSaiEmi; } }
            public global::System.Data.DataColumn finNFeColumn { get { return this.columnfinNFe; } }
            public global::System.Data.DataColumn hSaiEmiColumn { get { return this.columnhSaiEmi; } }
            public global::System.Data.DataColumn indPagColumn { get { return this.columnindPag; } }
            public global::System.Data.DataColumn modColumn { get { return this.columnmod; } }
            public global::System.Data.DataColumn nNFColumn { get { return this.columnnNF; } }
            public global::System.Data.DataColumn natOpColumn { get { return this.columnnatOp; } }
            public global::System.Data.DataColumn procEmiColumn { get { return this.columnprocEmi; } }
            public global::System.Data.DataColumn serieColumn { get { return this.columnserie; } }
            public global::System.Data.DataColumn tpAmbColumn { get { return this.columntpAmb; } }
            public global::System.Data.DataColumn tpEmisColumn { get { return this.columntpEmis; } }
            public global::System.Data.DataColumn tpImpColumn { get { return this.columntpImp; } }
            public global::System.Data.DataColumn tpNFColumn { get { return this.columntpNF; } }
            public global::System.Data.DataColumn verProcColumn { get { return this.columnverProc; } }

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
                this.columnCodigoBarraNumeroNota = base.Columns["CodigoBarraNumeroNota"];
                this.columnCopyright = base.Columns["Copyright"];
                this.columncDV = base.Columns["cDV"];
                this.columncMunFG = base.Columns["cMunFG"];
                this.columncNF = base.Columns["cNF"];
                this.columncUF = base.Columns["cUF"];
                this.columndEmi = base.Columns["dEmi"];
                this.columndSaiEmi = base.Columns["dSaiEmi"];
                this.columnfinNFe = base.Columns["finNFe"];
                this.columnhSaiEmi = base.Columns["hSaiEmi"];
                this.columnindPag = base.Columns["indPag"];
                this.columnmod = base.Columns["mod"];
                this.columnnNF = base.Columns["nNF"];
                this.columnnatOp = base.Columns["natOp"];
                this.columnprocEmi = base.Columns["procEmi"];
                this.columnserie = base.Columns["serie"];
                this.columntpAmb = base.Columns["tpAmb"];
                this.columntpEmis = base.Columns["tpEmis"];
                this.columntpImp = base.Columns["tpImp"];
                this.columntpNF = base.Columns["tpNF"];
                this.columnverProc = base.Columns["verProc"];
            }

            private void InitClass() {
                this.columnIdNotaFiscal = new global::System.Data.DataColumn("IdNotaFiscal", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnIdNotaFiscal);
                this.columnCodigoBarraNumeroNota = new global::System.Data.DataColumn("CodigoBarraNumeroNota", typeof(byte[]), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnCodigoBarraNumeroNota);
                this.columnCopyright = new global::System.Data.DataColumn("Copyright", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnCopyright);
                this.columncDV = new global::System.Data.DataColumn("cDV", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columncDV);
                this.columncMunFG = new global::System.Data.DataColumn("cMunFG", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columncMunFG);
                this.columncNF = new global::System.Data.DataColumn("cNF", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columncNF);
                this.columncUF = new global::System.Data.DataColumn("cUF", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columncUF);
                this.columndEmi = new global::System.Data.DataColumn("dEmi", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columndEmi);
                this.columndSaiEmi = new global::System.Data.DataColumn("dSaiEmi", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columndSaiEmi);
                this.columnfinNFe = new global::System.Data.DataColumn("finNFe", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnfinNFe);
                this.columnhSaiEmi = new global::System.Data.DataColumn("hSaiEmi", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnhSaiEmi);
                this.columnindPag = new global::System.Data.DataColumn("indPag", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnindPag);
                this.columnmod = new global::System.Data.DataColumn("mod", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnmod);
                this.columnnNF = new global::System.Data.DataColumn("nNF", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnnNF);
                this.columnnatOp = new global::System.Data.DataColumn("natOp", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnnatOp);
                this.columnprocEmi = new global::System.Data.DataColumn("procEmi", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnprocEmi);
                this.columnserie = new global::System.Data.DataColumn("serie", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnserie);
                this.columntpAmb = new global::System.Data.DataColumn("tpAmb", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columntpAmb);
                this.columntpEmis = new global::System.Data.DataColumn("tpEmis", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columntpEmis);
                this.columntpImp = new global::System.Data.DataColumn("tpImp", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columntpImp);
                this.columntpNF = new global::System.Data.DataColumn("tpNF", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columntpNF);
                this.columnverProc = new global::System.Data.DataColumn("verProc", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnverProc);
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
            public byte[] CodigoBarraNumeroNota { get { return ((byte[])(this[this.tableIdentificacaoNF.CodigoBarraNumeroNotaColumn])); } set { this[this.tableIdentificacaoNF.CodigoBarraNumeroNotaColumn] = value; } }
            public string Copyright { get { return ((string)(this[this.tableIdentificacaoNF.CopyrightColumn])); } set { this[this.tableIdentificacaoNF.CopyrightColumn] = value; } }
            public string cDV { get { return ((string)(this[this.tableIdentificacaoNF.cDVColumn])); } set { this[this.tableIdentificacaoNF.cDVColumn] = value; } }
            public string cMunFG { get { return ((string)(this[this.tableIdentificacaoNF.cMunFGColumn])); } set { this[this.tableIdentificacaoNF.cMunFGColumn] = value; } }
            public string cNF { get { return ((string)(this[this.tableIdentificacaoNF.cNFColumn])); } set { this[this.tableIdentificacaoNF.cNFColumn] = value; } }
            public string cUF { get { return ((string)(this[this.tableIdentificacaoNF.cUFColumn])); } set { this[this.tableIdentificacaoNF.cUFColumn] = value; } }
            public string dEmi { get { return ((string)(this[this.tableIdentificacaoNF.dEmiColumn])); } set { this[this.tableIdentificacaoNF.dEmiColumn] = value; } }
            public string dSaiEmi { get { return ((string)(this[this.tableIdentificacaoNF.dSaiEmiColumn])); } set { this[this.tableIdentificacaoNF.dSaiEmiColumn] = value; } }
            public string finNFe { get { return ((string)(this[this.tableIdentificacaoNF.finNFeColumn])); } set { this[this.tableIdentificacaoNF.finNFeColumn] = value; } }
            public string hSaiEmi { get { return ((string)(this[this.tableIdentificacaoNF.hSaiEmiColumn])); } set { this[this.tableIdentificacaoNF.hSaiEmiColumn] = value; } }
            public string indPag { get { return ((string)(this[this.tableIdentificacaoNF.indPagColumn])); } set { this[this.tableIdentificacaoNF.indPagColumn] = value; } }
            public string mod { get { return ((string)(this[this.tableIdentificacaoNF.modColumn])); } set { this[this.tableIdentificacaoNF.modColumn] = value; } }
            public string nNF { get { return ((string)(this[this.tableIdentificacaoNF.nNFColumn])); } set { this[this.tableIdentificacaoNF.nNFColumn] = value; } }
            public string natOp { get { return ((string)(this[this.tableIdentificacaoNF.natOpColumn])); } set { this[this.tableIdentificacaoNF.natOpColumn] = value; } }
            public string procEmi { get { return ((string)(this[this.tableIdentificacaoNF.procEmiColumn])); } set { this[this.tableIdentificacaoNF.procEmiColumn] = value; } }
            public string serie { get { return ((string)(this[this.tableIdentificacaoNF.serieColumn])); } set { this[this.tableIdentificacaoNF.serieColumn] = value; } }
            public string tpAmb { get { return ((string)(this[this.tableIdentificacaoNF.tpAmbColumn])); } set { this[this.tableIdentificacaoNF.tpAmbColumn] = value; } }
            public string tpEmis { get { return ((string)(this[this.tableIdentificacaoNF.tpEmisColumn])); } set { this[this.tableIdentificacaoNF.tpEmisColumn] = value; } }
            public string tpImp { get { return ((string)(this[this.tableIdentificacaoNF.tpImpColumn])); } set { this[this.tableIdentificacaoNF.tpImpColumn] = value; } }
            public string tpNF { get { return ((string)(this[this.tableIdentificacaoNF.tpNFColumn])); } set { this[this.tableIdentificacaoNF.tpNFColumn] = value; } }
            public string verProc { get { return ((string)(this[this.tableIdentificacaoNF.verProcColumn])); } set { this[this.tableIdentificacaoNF.verProcColumn] = value; } }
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

        /// <summary>
        ///Represents the strongly named DataTable class.
        ///</summary>
        [global::System.Serializable()]
        public partial class InformacaoAdicionalDataTable : global::System.Data.TypedTableBase<InformacaoAdicionalRow> {
            private global::System.Data.DataColumn columnIdNotaFiscal;
            private global::System.Data.DataColumn columnObservacaoCorpoNota;
            private global::System.Data.DataColumn columninfCpl;

            public InformacaoAdicionalDataTable() {
                this.TableName = "InformacaoAdicional";
                this.BeginInit();
                this.InitClass();
                this.EndInit();
            }

            internal InformacaoAdicionalDataTable(global::System.Data.DataTable table) {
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

            protected InformacaoAdicionalDataTable(global::System.Runtime.Serialization.SerializationInfo info, global::System.Runtime.Serialization.StreamingContext context) : 
                    base(info, context) {
                this.InitVars();
            }
            public global::System.Data.DataColumn IdNotaFiscalColumn { get { return this.columnIdNotaFiscal; } }
            public global::System.Data.DataColumn ObservacaoCorpoNotaColumn { get { return this.columnObservacaoCorpoNota; } }
            public global::System.Data.DataColumn infCplColumn { get { return this.columninfCpl; } }

            [global::System.ComponentModel.Browsable(false)]
            public int Count {
                get {
                    return this.Rows.Count;
                }
            }

            public InformacaoAdicionalRow this[int index] {
                get {
                    return ((InformacaoAdicionalRow)(this.Rows[index]));
                }
            }

            public void AddInformacaoAdicionalRow(InformacaoAdicionalRow row) {
                this.Rows.Add(row);
            }

            public override global::System.Data.DataTable Clone() {
                InformacaoAdicionalDataTable cln = ((InformacaoAdicionalDataTable)(base.Clone()));
                cln.InitVars();
                return cln;
            }

            protected override global::System.Data.DataTable CreateInstance() {
                return new InformacaoAdicionalDataTable();
            }

            internal void InitVars() {
                this.columnIdNotaFiscal = base.Columns["IdNotaFiscal"];
                this.columnObservacaoCorpoNota = base.Columns["ObservacaoCorpoNota"];
                this.columninfCpl = base.Columns["infCpl"];
            }

            private void InitClass() {
                this.columnIdNotaFiscal = new global::System.Data.DataColumn("IdNotaFiscal", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnIdNotaFiscal);
                this.columnObservacaoCorpoNota = new global::System.Data.DataColumn("ObservacaoCorpoNota", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnObservacaoCorpoNota);
                this.columninfCpl = new global::System.Data.DataColumn("infCpl", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columninfCpl);
            }

            public InformacaoAdicionalRow NewInformacaoAdicionalRow() {
                return ((InformacaoAdicionalRow)(this.NewRow()));
            }

            protected override global::System.Data.DataRow NewRowFromBuilder(global::System.Data.DataRowBuilder builder) {
                return new InformacaoAdicionalRow(builder);
            }

            protected override global::System.Type GetRowType() {
                return typeof(InformacaoAdicionalRow);
            }
        }

        /// <summary>
        ///Represents strongly named DataRow class.
        ///</summary>
        public partial class InformacaoAdicionalRow : global::System.Data.DataRow {

            private InformacaoAdicionalDataTable tableInformacaoAdicional;

            internal InformacaoAdicionalRow(global::System.Data.DataRowBuilder rb) : 
                    base(rb) {
                this.tableInformacaoAdicional = ((InformacaoAdicionalDataTable)(this.Table));
            }
            public string IdNotaFiscal { get { return ((string)(this[this.tableInformacaoAdicional.IdNotaFiscalColumn])); } set { this[this.tableInformacaoAdicional.IdNotaFiscalColumn] = value; } }
            public string ObservacaoCorpoNota { get { return ((string)(this[this.tableInformacaoAdicional.ObservacaoCorpoNotaColumn])); } set { this[this.tableInformacaoAdicional.ObservacaoCorpoNotaColumn] = value; } }
            public string infCpl { get { return ((string)(this[this.tableInformacaoAdicional.infCplColumn])); } set { this[this.tableInformacaoAdicional.infCplColumn] = value; } }
        }

        /// <summary>
        ///Row event argument class
        ///</summary>
        public class InformacaoAdicionalRowChangeEvent : global::System.EventArgs {

            public InformacaoAdicionalRowChangeEvent(InformacaoAdicionalRow row, global::System.Data.DataRowAction action) {
                this.Row = row;
                this.Action = action;
            }

            public InformacaoAdicionalRow Row { get; private set; }

            public global::System.Data.DataRowAction Action { get; private set; }
        }

        /// <summary>
        ///Represents the strongly named DataTable class.
        ///</summary>
        [global::System.Serializable()]
        public partial class ItensDataTable : global::System.Data.TypedTableBase<ItensRow> {
            private global::System.Data.DataColumn columnIdNotaFiscal;
            private global::System.Data.DataColumn columnCFOP;
            private global::System.Data.DataColumn columnCampoOrdenacao;
            private global::System.Data.DataColumn columnEXTIPI;
            private global::System.Data.DataColumn columnIdProduto;
            private global::System.Data.DataColumn columnIdProdutoReferencia;
            private global::System.Data.DataColumn columnInformacaoAdicional;
            private global::System.Data.DataColumn columnNCM;
            private global::System.Data.DataColumn columnOrdem;
            private global::System.Data.DataColumn columnOrdemCodProduto;
            private global::System.Data.DataColumn columncEAN;
            private global::System.Data.DataColumn columncEANTrib;
            private global::System.Data.DataColumn columncProd;
            private global::System.Data.DataColumn columngenero;
            private global::System.Data.DataColumn columnqCom;
            private global::System.Data.DataColumn columnqTrib;
            private global::System.Data.DataColumn columnuCom;
            private global::System.Data.DataColumn columnuTrib;
            private global::System.Data.DataColumn columnvDesc;
            private global::System.Data.DataColumn columnvFrete;
            private global::System.Data.DataColumn columnvProd;
            private global::System.Data.DataColumn columnvSeg;
            private global::System.Data.DataColumn columnvTotTrib;
            private global::System.Data.DataColumn columnvUnCom;
            private global::System.Data.DataColumn columnvUnTrib;
            private global::System.Data.DataColumn columnxProd;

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
            public global::System.Data.DataColumn CFOPColumn { get { return this.columnCFOP; } }
            public global::System.Data.DataColumn CampoOrdenacaoColumn { get { return this.columnCampoOrdenacao; } }
            public global::System.Data.DataColumn EXTIPIColumn { get { return this.columnEXTIPI; } }
            public global::System.Data.DataColumn IdProdutoColumn { get { return this.columnIdProduto; } }
            public global::System.Data.DataColumn IdProdutoReferenciaColumn { get { return this.columnIdProdutoReferencia; } }
            public global::System.Data.DataColumn InformacaoAdicionalColumn { get { return this.columnInformacaoAdicional; } }
            public global::System.Data.DataColumn NCMColumn { get { return this.columnNCM; } }
            public global::System.Data.DataColumn OrdemColumn { get { return this.columnOrdem; } }
            public global::System.Data.DataColumn OrdemCodProdutoColumn { get { return this.columnOrdemCodProduto; } }
            public global::System.Data.DataColumn cEANColumn { get { return this.columncEAN; } }
            public global::System.Data.DataColumn cEANTribColumn { get { return this.columncEANTrib; } }
            public global::System.Data.DataColumn cProdColumn { get { return this.columncProd; } }
            public global::System.Data.DataColumn generoColumn { get { return this.columngenero; } }
            public global::System.Data.DataColumn qComColumn { get { return this.columnqCom; } }
            public global::System.Data.DataColumn qTribColumn { get { return this.columnqTrib; } }
            public global::System.Data.DataColumn uComColumn { get { return this.columnuCom; } }
            public global::System.Data.DataColumn uTribColumn { get { return this.columnuTrib; } }
            public global::System.Data.DataColumn vDescColumn { get { return this.columnvDesc; } }
            public global::System.Data.DataColumn vFreteColumn { get { return this.columnvFrete; } }
            public global::System.Data.DataColumn vProdColumn { get { return this.columnvProd; } }
            public global::System.Data.DataColumn vSegColumn { get { return this.columnvSeg; } }
            public global::System.Data.DataColumn vTotTribColumn { get { return this.columnvTotTrib; } }
            public global::System.Data.DataColumn vUnComColumn { get { return this.columnvUnCom; } }
            public global::System.Data.DataColumn vUnTribColumn { get { return this.columnvUnTrib; } }
            public global::System.Data.DataColumn xProdColumn { get { return this.columnxProd; } }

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
                this.columnCFOP = base.Columns["CFOP"];
                this.columnCampoOrdenacao = base.Columns["CampoOrdenacao"];
                this.columnEXTIPI = base.Columns["EXTIPI"];
                this.columnIdProduto = base.Columns["IdProduto"];
                this.columnIdProdutoReferencia = base.Columns["IdProdutoReferencia"];
                this.columnInformacaoAdicional = base.Columns["InformacaoAdicional"];
                this.columnNCM = base.Columns["NCM"];
                this.columnOrdem = base.Columns["Ordem"];
                this.columnOrdemCodProduto = base.Columns["OrdemCodProduto"];
                this.columncEAN = base.Columns["cEAN"];
                this.columncEANTrib = base.Columns["cEANTrib"];
                this.columncProd = base.Columns["cProd"];
                this.columngenero = base.Columns["genero"];
                this.columnqCom = base.Columns["qCom"];
                this.columnqTrib = base.Columns["qTrib"];
                this.columnuCom = base.Columns["uCom"];
                this.columnuTrib = base.Columns["uTrib"];
                this.columnvDesc = base.Columns["vDesc"];
                this.columnvFrete = base.Columns["vFrete"];
                this.columnvProd = base.Columns["vProd"];
                this.columnvSeg = base.Columns["vSeg"];
                this.columnvTotTrib = base.Columns["vTotTrib"];
                this.columnvUnCom = base.Columns["vUnCom"];
                this.columnvUnTrib = base.Columns["vUnTrib"];
                this.columnxProd = base.Columns["xProd"];
            }

            private void InitClass() {
                this.columnIdNotaFiscal = new global::System.Data.DataColumn("IdNotaFiscal", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnIdNotaFiscal);
                this.columnCFOP = new global::System.Data.DataColumn("CFOP", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnCFOP);
                this.columnCampoOrdenacao = new global::System.Data.DataColumn("CampoOrdenacao", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnCampoOrdenacao);
                this.columnEXTIPI = new global::System.Data.DataColumn("EXTIPI", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnEXTIPI);
                this.columnIdProduto = new global::System.Data.DataColumn("IdProduto", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnIdProduto);
                this.columnIdProdutoReferencia = new global::System.Data.DataColumn("IdProdutoReferencia", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnIdProdutoReferencia);
                this.columnInformacaoAdicional = new global::System.Data.DataColumn("InformacaoAdicional", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnInformacaoAdicional);
                this.columnNCM = new global::System.Data.DataColumn("NCM", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnNCM);
                this.columnOrdem = new global::System.Data.DataColumn("Ordem", typeof(int), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnOrdem);
                this.columnOrdemCodProduto = new global::System.Data.DataColumn("OrdemCodProduto", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnOrdemCodProduto);
                this.columncEAN = new global::System.Data.DataColumn("cEAN", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columncEAN);
                this.columncEANTrib = new global::System.Data.DataColumn("cEANTrib", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columncEANTrib);
                this.columncProd = new global::System.Data.DataColumn("cProd", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columncProd);
                this.columngenero = new global::System.Data.DataColumn("genero", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columngenero);
                this.columnqCom = new global::System.Data.DataColumn("qCom", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnqCom);
                this.columnqTrib = new global::System.Data.DataColumn("qTrib", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnqTrib);
                this.columnuCom = new global::System.Data.DataColumn("uCom", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnuCom);
                this.columnuTrib = new global::System.Data.DataColumn("uTrib", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnuTrib);
                this.columnvDesc = new global::System.Data.DataColumn("vDesc", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnvDesc);
                this.columnvFrete = new global::System.Data.DataColumn("vFrete", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnvFrete);
                this.columnvProd = new global::System.Data.DataColumn("vProd", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnvProd);
                this.columnvSeg = new global::System.Data.DataColumn("vSeg", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnvSeg);
                this.columnvTotTrib = new global::System.Data.DataColumn("vTotTrib", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnvTotTrib);
                this.columnvUnCom = new global::System.Data.DataColumn("vUnCom", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnvUnCom);
                this.columnvUnTrib = new global::System.Data.DataColumn("vUnTrib", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnvUnTrib);
                this.columnxProd = new global::System.Data.DataColumn("xProd", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnxProd);
                this.Constraints.Add(new global::System.Data.UniqueConstraint("Constraint1", new global::System.Data.DataColumn[] {
                                this.columnIdProduto}, true));
                this.columnIdProduto.AllowDBNull = false;
                this.columnIdProduto.Unique = true;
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
            public string CFOP { get { return ((string)(this[this.tableItens.CFOPColumn])); } set { this[this.tableItens.CFOPColumn] = value; } }
            public string CampoOrdenacao { get { return ((string)(this[this.tableItens.CampoOrdenacaoColumn])); } set { this[this.tableItens.CampoOrdenacaoColumn] = value; } }
            public string EXTIPI { get { return ((string)(this[this.tableItens.EXTIPIColumn])); } set { this[this.tableItens.EXTIPIColumn] = value; } }
            public string IdProduto { get { return ((string)(this[this.tableItens.IdProdutoColumn])); } set { this[this.tableItens.IdProdutoColumn] = value; } }
            public string IdProdutoReferencia { get { return ((string)(this[this.tableItens.IdProdutoReferenciaColumn])); } set { this[this.tableItens.IdProdutoReferenciaColumn] = value; } }
            public string InformacaoAdicional { get { return ((string)(this[this.tableItens.InformacaoAdicionalColumn])); } set { this[this.tableItens.InformacaoAdicionalColumn] = value; } }
            public string NCM { get { return ((string)(this[this.tableItens.NCMColumn])); } set { this[this.tableItens.NCMColumn] = value; } }
            public int Ordem { get { return ((int)(this[this.tableItens.OrdemColumn])); } set { this[this.tableItens.OrdemColumn] = value; } }
            public string OrdemCodProduto { get { return ((string)(this[this.tableItens.OrdemCodProdutoColumn])); } set { this[this.tableItens.OrdemCodProdutoColumn] = value; } }
            public string cEAN { get { return ((string)(this[this.tableItens.cEANColumn])); } set { this[this.tableItens.cEANColumn] = value; } }
            public string cEANTrib { get { return ((string)(this[this.tableItens.cEANTribColumn])); } set { this[this.tableItens.cEANTribColumn] = value; } }
            public string cProd { get { return ((string)(this[this.tableItens.cProdColumn])); } set { this[this.tableItens.cProdColumn] = value; } }
            public string genero { get { return ((string)(this[this.tableItens.generoColumn])); } set { this[this.tableItens.generoColumn] = value; } }
            public string qCom { get { return ((string)(this[this.tableItens.qComColumn])); } set { this[this.tableItens.qComColumn] = value; } }
            public string qTrib { get { return ((string)(this[this.tableItens.qTribColumn])); } set { this[this.tableItens.qTribColumn] = value; } }
            public string uCom { get { return ((string)(this[this.tableItens.uComColumn])); } set { this[this.tableItens.uComColumn] = value; } }
            public string uTrib { get { return ((string)(this[this.tableItens.uTribColumn])); } set { this[this.tableItens.uTribColumn] = value; } }
            public string vDesc { get { return ((string)(this[this.tableItens.vDescColumn])); } set { this[this.tableItens.vDescColumn] = value; } }
            public string vFrete { get { return ((string)(this[this.tableItens.vFreteColumn])); } set { this[this.tableItens.vFreteColumn] = value; } }
            public string vProd { get { return ((string)(this[this.tableItens.vProdColumn])); } set { this[this.tableItens.vProdColumn] = value; } }
            public string vSeg { get { return ((string)(this[this.tableItens.vSegColumn])); } set { this[this.tableItens.vSegColumn] = value; } }
            public string vTotTrib { get { return ((string)(this[this.tableItens.vTotTribColumn])); } set { this[this.tableItens.vTotTribColumn] = value; } }
            public string vUnCom { get { return ((string)(this[this.tableItens.vUnComColumn])); } set { this[this.tableItens.vUnComColumn] = value; } }
            public string vUnTrib { get { return ((string)(this[this.tableItens.vUnTribColumn])); } set { this[this.tableItens.vUnTribColumn] = value; } }
            public string xProd { get { return ((string)(this[this.tableItens.xProdColumn])); } set { this[this.tableItens.xProdColumn] = value; } }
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

        /// <summary>
        ///Represents the strongly named DataTable class.
        ///</summary>
        [global::System.Serializable()]
        public partial class LacresDataTable : global::System.Data.TypedTableBase<LacresRow> {
            private global::System.Data.DataColumn columnIdNotaFiscal;
            private global::System.Data.DataColumn columnIdLacre;
            private global::System.Data.DataColumn columnIdVolume;
            private global::System.Data.DataColumn columnnLacre;

            public LacresDataTable() {
                this.TableName = "Lacres";
                this.BeginInit();
                this.InitClass();
                this.EndInit();
            }

            internal LacresDataTable(global::System.Data.DataTable table) {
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

            protected LacresDataTable(global::System.Runtime.Serialization.SerializationInfo info, global::System.Runtime.Serialization.StreamingContext context) : 
                    base(info, context) {
                this.InitVars();
            }
            public global::System.Data.DataColumn IdNotaFiscalColumn { get { return this.columnIdNotaFiscal; } }
            public global::System.Data.DataColumn IdLacreColumn { get { return this.columnIdLacre; } }
            public global::System.Data.DataColumn IdVolumeColumn { get { return this.columnIdVolume; } }
            public global::System.Data.DataColumn nLacreColumn { get { return this.columnnLacre; } }

            [global::System.ComponentModel.Browsable(false)]
            public int Count {
                get {
                    return this.Rows.Count;
                }
            }

            public LacresRow this[int index] {
                get {
                    return ((LacresRow)(this.Rows[index]));
                }
            }

            public void AddLacresRow(LacresRow row) {
                this.Rows.Add(row);
            }

            public override global::System.Data.DataTable Clone() {
                LacresDataTable cln = ((LacresDataTable)(base.Clone()));
                cln.InitVars();
                return cln;
            }

            protected override global::System.Data.DataTable CreateInstance() {
                return new LacresDataTable();
            }

            internal void InitVars() {
                this.columnIdNotaFiscal = base.Columns["IdNotaFiscal"];
                this.columnIdLacre = base.Columns["IdLacre"];
                this.columnIdVolume = base.Columns["IdVolume"];
                this.columnnLacre = base.Columns["nLacre"];
            }

            private void InitClass() {
                this.columnIdNotaFiscal = new global::System.Data.DataColumn("IdNotaFiscal", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnIdNotaFiscal);
                this.columnIdLacre = new global::System.Data.DataColumn("IdLacre", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnIdLacre);
                this.columnIdVolume = new global::System.Data.DataColumn("IdVolume", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnIdVolume);
                this.columnnLacre = new global::System.Data.DataColumn("nLacre", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnnLacre);
            }

            public LacresRow NewLacresRow() {
                return ((LacresRow)(this.NewRow()));
            }

            protected override global::System.Data.DataRow NewRowFromBuilder(global::System.Data.DataRowBuilder builder) {
                return new LacresRow(builder);
            }

            protected override global::System.Type GetRowType() {
                return typeof(LacresRow);
            }
        }

        /// <summary>
        ///Represents strongly named DataRow class.
        ///</summary>
        public partial class LacresRow : global::System.Data.DataRow {

            private LacresDataTable tableLacres;

            internal LacresRow(global::System.Data.DataRowBuilder rb) : 
                    base(rb) {
                this.tableLacres = ((LacresDataTable)(this.Table));
            }
            public string IdNotaFiscal { get { return ((string)(this[this.tableLacres.IdNotaFiscalColumn])); } set { this[this.tableLacres.IdNotaFiscalColumn] = value; } }
            public string IdLacre { get { return ((string)(this[this.tableLacres.IdLacreColumn])); } set { this[this.tableLacres.IdLacreColumn] = value; } }
            public string IdVolume { get { return ((string)(this[this.tableLacres.IdVolumeColumn])); } set { this[this.tableLacres.IdVolumeColumn] = value; } }
            public string nLacre { get { return ((string)(this[this.tableLacres.nLacreColumn])); } set { this[this.tableLacres.nLacreColumn] = value; } }
        }

        /// <summary>
        ///Row event argument class
        ///</summary>
        public class LacresRowChangeEvent : global::System.EventArgs {

            public LacresRowChangeEvent(LacresRow row, global::System.Data.DataRowAction action) {
                this.Row = row;
                this.Action = action;
            }

            public LacresRow Row { get; private set; }

            public global::System.Data.DataRowAction Action { get; private set; }
        }

        /// <summary>
        ///Represents the strongly named DataTable class.
        ///</summary>
        [global::System.Serializable()]
        public partial class LocalEntregaDataTable : global::System.Data.TypedTableBase<LocalEntregaRow> {
            private global::System.Data.DataColumn columnIdNotaFiscal;
            private global::System.Data.DataColumn columnCEP;
            private global::System.Data.DataColumn columnCNPJ;
            private global::System.Data.DataColumn columnIE;
            private global::System.Data.DataColumn columnUF;
            private global::System.Data.DataColumn columncMun;
            private global::System.Data.DataColumn columncPais;
            private global::System.Data.DataColumn columnemail;
            private global::System.Data.DataColumn columnfone;
            private global::System.Data.DataColumn columnnro;
            private global::System.Data.DataColumn columnxBairro;
            private global::System.Data.DataColumn columnxCpl;
            private global::System.Data.DataColumn columnxLgr;
            private global::System.Data.DataColumn columnxMun;
            private global::System.Data.DataColumn columnxNome;
            private global::System.Data.DataColumn columnxPais;

            public LocalEntregaDataTable() {
                this.TableName = "LocalEntrega";
                this.BeginInit();
                this.InitClass();
                this.EndInit();
            }

            internal LocalEntregaDataTable(global::System.Data.DataTable table) {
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

            protected LocalEntregaDataTable(global::System.Runtime.Serialization.SerializationInfo info, global::System.Runtime.Serialization.StreamingContext context) : 
                    base(info, context) {
                this.InitVars();
            }
            public global::System.Data.DataColumn IdNotaFiscalColumn { get { return this.columnIdNotaFiscal; } }
            public global::System.Data.DataColumn CEPColumn { get { return this.columnCEP; } }
            public global::System.Data.DataColumn CNPJColumn { get { return this.columnCNPJ; } }
            public global::System.Data.DataColumn IEColumn { get { return this.columnIE; } }
            public global::System.Data.DataColumn UFColumn { get { return this.columnUF; } }
            public global::System.Data.DataColumn cMunColumn { get { return this.columncMun; } }
            public global::System.Data.DataColumn cPaisColumn { get { return this.columncPais; } }
            public global::System.Data.DataColumn emailColumn { get { return this.columnemail; } }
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

            public LocalEntregaRow this[int index] {
                get {
                    return ((LocalEntregaRow)(this.Rows[index]));
                }
            }

            public void AddLocalEntregaRow(LocalEntregaRow row) {
                this.Rows.Add(row);
            }

            public override global::System.Data.DataTable Clone() {
                LocalEntregaDataTable cln = ((LocalEntregaDataTable)(base.Clone()));
                cln.InitVars();
                return cln;
            }

            protected override global::System.Data.DataTable CreateInstance() {
                return new LocalEntregaDataTable();
            }

            internal void InitVars() {
                this.columnIdNotaFiscal = base.Columns["IdNotaFiscal"];
                this.columnCEP = base.Columns["CEP"];
                this.columnCNPJ = base.Columns["CNPJ"];
                this.columnIE = base.Columns["IE"];
                this.columnUF = base.Columns["UF"];
                this.columncMun = base.Columns["cMun"];
                this.columncPais = base.Columns["cPais"];
                this.columnemail = base.Columns["email"];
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
                this.columnIdNotaFiscal = new global::System.Data.DataColumn("IdNotaFiscal", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnIdNotaFiscal);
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
                this.columnemail = new global::System.Data.DataColumn("email", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnemail);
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

            public LocalEntregaRow NewLocalEntregaRow() {
                return ((LocalEntregaRow)(this.NewRow()));
            }

            protected override global::System.Data.DataRow NewRowFromBuilder(global::System.Data.DataRowBuilder builder) {
                return new LocalEntregaRow(builder);
            }

            protected override global::System.Type GetRowType() {
                return typeof(LocalEntregaRow);
            }
        }

        /// <summary>
        ///Represents strongly named DataRow class.
        ///</summary>
        public partial class LocalEntregaRow : global::System.Data.DataRow {

            private LocalEntregaDataTable tableLocalEntrega;

            internal LocalEntregaRow(global::System.Data.DataRowBuilder rb) : 
                    base(rb) {
                this.tableLocalEntrega = ((LocalEntregaDataTable)(this.Table));
            }
            public string IdNotaFiscal { get { return ((string)(this[this.tableLocalEntrega.IdNotaFiscalColumn])); } set { this[this.tableLocalEntrega.IdNotaFiscalColumn] = value; } }
            public string CEP { get { return ((string)(this[this.tableLocalEntrega.CEPColumn])); } set { this[this.tableLocalEntrega.CEPColumn] = value; } }
            public string CNPJ { get { return ((string)(this[this.tableLocalEntrega.CNPJColumn])); } set { this[this.tableLocalEntrega.CNPJColumn] = value; } }
            public string IE { get { return ((string)(this[this.tableLocalEntrega.IEColumn])); } set { this[this.tableLocalEntrega.IEColumn] = value; } }
            public string UF { get { return ((string)(this[this.tableLocalEntrega.UFColumn])); } set { this[this.tableLocalEntrega.UFColumn] = value; } }
            public string cMun { get { return ((string)(this[this.tableLocalEntrega.cMunColumn])); } set { this[this.tableLocalEntrega.cMunColumn] = value; } }
            public string cPais { get { return ((string)(this[this.tableLocalEntrega.cPaisColumn])); } set { this[this.tableLocalEntrega.cPaisColumn] = value; } }
            public string email { get { return ((string)(this[this.tableLocalEntrega.emailColumn])); } set { this[this.tableLocalEntrega.emailColumn] = value; } }
            public string fone { get { return ((string)(this[this.tableLocalEntrega.foneColumn])); } set { this[this.tableLocalEntrega.foneColumn] = value; } }
            public string nro { get { return ((string)(this[this.tableLocalEntrega.nroColumn])); } set { this[this.tableLocalEntrega.nroColumn] = value; } }
            public string xBairro { get { return ((string)(this[this.tableLocalEntrega.xBairroColumn])); } set { this[this.tableLocalEntrega.xBairroColumn] = value; } }
            public string xCpl { get { return ((string)(this[this.tableLocalEntrega.xCplColumn])); } set { this[this.tableLocalEntrega.xCplColumn] = value; } }
            public string xLgr { get { return ((string)(this[this.tableLocalEntrega.xLgrColumn])); } set { this[this.tableLocalEntrega.xLgrColumn] = value; } }
            public string xMun { get { return ((string)(this[this.tableLocalEntrega.xMunColumn])); } set { this[this.tableLocalEntrega.xMunColumn] = value; } }
            public string xNome { get { return ((string)(this[this.tableLocalEntrega.xNomeColumn])); } set { this[this.tableLocalEntrega.xNomeColumn] = value; } }
            public string xPais { get { return ((string)(this[this.tableLocalEntrega.xPaisColumn])); } set { this[this.tableLocalEntrega.xPaisColumn] = value; } }
        }

        /// <summary>
        ///Row event argument class
        ///</summary>
        public class LocalEntregaRowChangeEvent : global::System.EventArgs {

            public LocalEntregaRowChangeEvent(LocalEntregaRow row, global::System.Data.DataRowAction action) {
                this.Row = row;
                this.Action = action;
            }

            public LocalEntregaRow Row { get; private set; }

            public global::System.Data.DataRowAction Action { get; private set; }
        }

        /// <summary>
        ///Represents the strongly named DataTable class.
        ///</summary>
        [global::System.Serializable()]
        public partial class LocalRetiradaDataTable : global::System.Data.TypedTableBase<LocalRetiradaRow> {
            private global::System.Data.DataColumn columnIdNotaFiscal;
            private global::System.Data.DataColumn columnCNPJ;
            private global::System.Data.DataColumn columnUF;
            private global::System.Data.DataColumn columncMun;
            private global::System.Data.DataColumn columnnro;
            private global::System.Data.DataColumn columnxBairro;
            private global::System.Data.DataColumn columnxCpl;
            private global::System.Data.DataColumn columnxLgr;
            private global::System.Data.DataColumn columnxMun;

            public LocalRetiradaDataTable() {
                this.TableName = "LocalRetirada";
                this.BeginInit();
                this.InitClass();
                this.EndInit();
            }

            internal LocalRetiradaDataTable(global::System.Data.DataTable table) {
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

            protected LocalRetiradaDataTable(global::System.Runtime.Serialization.SerializationInfo info, global::System.Runtime.Serialization.StreamingContext context) : 
                    base(info, context) {
                this.InitVars();
            }
            public global::System.Data.DataColumn IdNotaFiscalColumn { get { return this.columnIdNotaFiscal; } }
            public global::System.Data.DataColumn CNPJColumn { get { return this.columnCNPJ; } }
            public global::System.Data.DataColumn UFColumn { get { return this.columnUF; } }
            public global::System.Data.DataColumn cMunColumn { get { return this.columncMun; } }
            public global::System.Data.DataColumn nroColumn { get { return this.columnnro; } }
            public global::System.Data.DataColumn xBairroColumn { get { return this.columnxBairro; } }
            public global::System.Data.DataColumn xCplColumn { get { return this.columnxCpl; } }
            public global::System.Data.DataColumn xLgrColumn { get { return this.columnxLgr; } }
            public global::System.Data.DataColumn xMunColumn { get { return this.columnxMun; } }

            [global::System.ComponentModel.Browsable(false)]
            public int Count {
                get {
                    return this.Rows.Count;
                }
            }

            public LocalRetiradaRow this[int index] {
                get {
                    return ((LocalRetiradaRow)(this.Rows[index]));
                }
            }

            public void AddLocalRetiradaRow(LocalRetiradaRow row) {
                this.Rows.Add(row);
            }

            public override global::System.Data.DataTable Clone() {
                LocalRetiradaDataTable cln = ((LocalRetiradaDataTable)(base.Clone()));
                cln.InitVars();
                return cln;
            }

            protected override global::System.Data.DataTable CreateInstance() {
                return new LocalRetiradaDataTable();
            }

            internal void InitVars() {
                this.columnIdNotaFiscal = base.Columns["IdNotaFiscal"];
                this.columnCNPJ = base.Columns["CNPJ"];
                this.columnUF = base.Columns["UF"];
                this.columncMun = base.Columns["cMun"];
                this.columnnro = base.Columns["nro"];
                this.columnxBairro = base.Columns["xBairro"];
                this.columnxCpl = base.Columns["xCpl"];
                this.columnxLgr = base.Columns["xLgr"];
                this.columnxMun = base.Columns["xMun"];
            }

            private void InitClass() {
                this.columnIdNotaFiscal = new global::System.Data.DataColumn("IdNotaFiscal", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnIdNotaFiscal);
                this.columnCNPJ = new global::System.Data.DataColumn("CNPJ", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnCNPJ);
                this.columnUF = new global::System.Data.DataColumn("UF", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnUF);
                this.columncMun = new global::System.Data.DataColumn("cMun", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columncMun);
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
            }

            public LocalRetiradaRow NewLocalRetiradaRow() {
                return ((LocalRetiradaRow)(this.NewRow()));
            }

            protected override global::System.Data.DataRow NewRowFromBuilder(global::System.Data.DataRowBuilder builder) {
                return new LocalRetiradaRow(builder);
            }

            protected override global::System.Type GetRowType() {
                return typeof(LocalRetiradaRow);
            }
        }

        /// <summary>
        ///Represents strongly named DataRow class.
        ///</summary>
        public partial class LocalRetiradaRow : global::System.Data.DataRow {

            private LocalRetiradaDataTable tableLocalRetirada;

            internal LocalRetiradaRow(global::System.Data.DataRowBuilder rb) : 
                    base(rb) {
                this.tableLocalRetirada = ((LocalRetiradaDataTable)(this.Table));
            }
            public string IdNotaFiscal { get { return ((string)(this[this.tableLocalRetirada.IdNotaFiscalColumn])); } set { this[this.tableLocalRetirada.IdNotaFiscalColumn] = value; } }
            public string CNPJ { get { return ((string)(this[this.tableLocalRetirada.CNPJColumn])); } set { this[this.tableLocalRetirada.CNPJColumn] = value; } }
            public string UF { get { return ((string)(this[this.tableLocalRetirada.UFColumn])); } set { this[this.tableLocalRetirada.UFColumn] = value; } }
            public string cMun { get { return ((string)(this[this.tableLocalRetirada.cMunColumn])); } set { this[this.tableLocalRetirada.cMunColumn] = value; } }
            public string nro { get { return ((string)(this[this.tableLocalRetirada.nroColumn])); } set { this[this.tableLocalRetirada.nroColumn] = value; } }
            public string xBairro { get { return ((string)(this[this.tableLocalRetirada.xBairroColumn])); } set { this[this.tableLocalRetirada.xBairroColumn] = value; } }
            public string xCpl { get { return ((string)(this[this.tableLocalRetirada.xCplColumn])); } set { this[this.tableLocalRetirada.xCplColumn] = value; } }
            public string xLgr { get { return ((string)(this[this.tableLocalRetirada.xLgrColumn])); } set { this[this.tableLocalRetirada.xLgrColumn] = value; } }
            public string xMun { get { return ((string)(this[this.tableLocalRetirada.xMunColumn])); } set { this[this.tableLocalRetirada.xMunColumn] = value; } }
        }

        /// <summary>
        ///Row event argument class
        ///</summary>
        public class LocalRetiradaRowChangeEvent : global::System.EventArgs {

            public LocalRetiradaRowChangeEvent(LocalRetiradaRow row, global::System.Data.DataRowAction action) {
                this.Row = row;
                this.Action = action;
            }

            public LocalRetiradaRow Row { get; private set; }

            public global::System.Data.DataRowAction Action { get; private set; }
        }

        /// <summary>
        ///Represents the strongly named DataTable class.
        ///</summary>
        [global::System.Serializable()]
        public partial class NotaFiscalDataTable : global::System.Data.TypedTableBase<NotaFiscalRow> {
            private global::System.Data.DataColumn columnIdNotaFiscal;
            private global::System.Data.DataColumn columnChaveAcesso;
            private global::System.Data.DataColumn columnChaveAcessoContingencia;
            private global::System.Data.DataColumn columnCodigoBarraChaveAcesso;
            private global::System.Data.DataColumn columnCodigoBarraChaveAcessoContingencia;
            private global::System.Data.DataColumn columnDataRecebimento;
            private global::System.Data.DataColumn columnExibirMensagem;
            private global::System.Data.DataColumn columnMensagem;
            private global::System.Data.DataColumn columnNumeroProtocolo;
            private global::System.Data.DataColumn columnPagina;
            private global::System.Data.DataColumn columnTotalPaginas;
            private global::System.Data.DataColumn columnVersaoLayout;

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
            public global::System.Data.DataColumn ChaveAcessoColumn { get { return this.columnChaveAcesso; } }
            public global::System.Data.DataColumn ChaveAcessoContingenciaColumn { get { return this.columnChaveAcessoContingencia; } }
            public global::System.Data.DataColumn CodigoBarraChaveAcessoColumn { get { return this.columnCodigoBarraChaveAcesso; } }
            public global::System.Data.DataColumn CodigoBarraChaveAcessoContingenciaColumn { get { return this.columnCodigoBarraChaveAcessoContingencia; } }
            public global::System.Data.DataColumn DataRecebimentoColumn { get { return this.columnDataRecebimento; } }
            public global::System.Data.DataColumn ExibirMensagemColumn { get { return this.columnExibirMensagem; } }
            public global::System.Data.DataColumn MensagemColumn { get { return this.columnMensagem; } }
            public global::System.Data.DataColumn NumeroProtocoloColumn { get { return this.columnNumeroProtocolo; } }
            public global::System.Data.DataColumn PaginaColumn { get { return this.columnPagina; } }
            public global::System.Data.DataColumn TotalPaginasColumn { get { return this.columnTotalPaginas; } }
            public global::System.Data.DataColumn VersaoLayoutColumn { get { return this.columnVersaoLayout; } }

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
                this.columnChaveAcesso = base.Columns["ChaveAcesso"];
                this.columnChaveAcessoContingencia = base.Columns["ChaveAcessoContingencia"];
                this.columnCodigoBarraChaveAcesso = base.Columns["CodigoBarraChaveAcesso"];
                this.columnCodigoBarraChaveAcessoContingencia = base.Columns["CodigoBarraChaveAcessoContingencia"];
                this.columnDataRecebimento = base.Columns["DataRecebimento"];
                this.columnExibirMensagem = base.Columns["ExibirMensagem"];
                this.columnMensagem = base.Columns["Mensagem"];
                this.columnNumeroProtocolo = base.Columns["NumeroProtocolo"];
                this.columnPagina = base.Columns["Pagina"];
                this.columnTotalPaginas = base.Columns["TotalPaginas"];
                this.columnVersaoLayout = base.Columns["VersaoLayout"];
            }

            private void InitClass() {
                this.columnIdNotaFiscal = new global::System.Data.DataColumn("IdNotaFiscal", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnIdNotaFiscal);
                this.columnChaveAcesso = new global::System.Data.DataColumn("ChaveAcesso", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnChaveAcesso);
                this.columnChaveAcessoContingencia = new global::System.Data.DataColumn("ChaveAcessoContingencia", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnChaveAcessoContingencia);
                this.columnCodigoBarraChaveAcesso = new global::System.Data.DataColumn("CodigoBarraChaveAcesso", typeof(byte[]), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnCodigoBarraChaveAcesso);
                this.columnCodigoBarraChaveAcessoContingencia = new global::System.Data.DataColumn("CodigoBarraChaveAcessoContingencia", typeof(byte[]), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnCodigoBarraChaveAcessoContingencia);
                this.columnDataRecebimento = new global::System.Data.DataColumn("DataRecebimento", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnDataRecebimento);
                this.columnExibirMensagem = new global::System.Data.DataColumn("ExibirMensagem", typeof(bool), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnExibirMensagem);
                this.columnMensagem = new global::System.Data.DataColumn("Mensagem", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnMensagem);
                this.columnNumeroProtocolo = new global::System.Data.DataColumn("NumeroProtocolo", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnNumeroProtocolo);
                this.columnPagina = new global::System.Data.DataColumn("Pagina", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnPagina);
                this.columnTotalPaginas = new global::System.Data.DataColumn("TotalPaginas", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnTotalPaginas);
                this.columnVersaoLayout = new global::System.Data.DataColumn("VersaoLayout", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnVersaoLayout);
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
            public string ChaveAcesso { get { return ((string)(this[this.tableNotaFiscal.ChaveAcessoColumn])); } set { this[this.tableNotaFiscal.ChaveAcessoColumn] = value; } }
            public string ChaveAcessoContingencia { get { return ((string)(this[this.tableNotaFiscal.ChaveAcessoContingenciaColumn])); } set { this[this.tableNotaFiscal.ChaveAcessoContingenciaColumn] = value; } }
            public byte[] CodigoBarraChaveAcesso { get { return ((byte[])(this[this.tableNotaFiscal.CodigoBarraChaveAcessoColumn])); } set { this[this.tableNotaFiscal.CodigoBarraChaveAcessoColumn] = value; } }
            public byte[] CodigoBarraChaveAcessoContingencia { get { return ((byte[])(this[this.tableNotaFiscal.CodigoBarraChaveAcessoContingenciaColumn])); } set { this[this.tableNotaFiscal.CodigoBarraChaveAcessoContingenciaColumn] = value; } }
            public string DataRecebimento { get { return ((string)(this[this.tableNotaFiscal.DataRecebimentoColumn])); } set { this[this.tableNotaFiscal.DataRecebimentoColumn] = value; } }
            public bool ExibirMensagem { get { return ((bool)(this[this.tableNotaFiscal.ExibirMensagemColumn])); } set { this[this.tableNotaFiscal.ExibirMensagemColumn] = value; } }
            public string Mensagem { get { return ((string)(this[this.tableNotaFiscal.MensagemColumn])); } set { this[this.tableNotaFiscal.MensagemColumn] = value; } }
            public string NumeroProtocolo { get { return ((string)(this[this.tableNotaFiscal.NumeroProtocoloColumn])); } set { this[this.tableNotaFiscal.NumeroProtocoloColumn] = value; } }
            public string Pagina { get { return ((string)(this[this.tableNotaFiscal.PaginaColumn])); } set { this[this.tableNotaFiscal.PaginaColumn] = value; } }
            public string TotalPaginas { get { return ((string)(this[this.tableNotaFiscal.TotalPaginasColumn])); } set { this[this.tableNotaFiscal.TotalPaginasColumn] = value; } }
            public string VersaoLayout { get { return ((string)(this[this.tableNotaFiscal.VersaoLayoutColumn])); } set { this[this.tableNotaFiscal.VersaoLayoutColumn] = value; } }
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

        /// <summary>
        ///Represents the strongly named DataTable class.
        ///</summary>
        [global::System.Serializable()]
        public partial class ObservacoesDataTable : global::System.Data.TypedTableBase<ObservacoesRow> {
            private global::System.Data.DataColumn columnIdNotaFiscal;
            private global::System.Data.DataColumn columnIdObservacao;
            private global::System.Data.DataColumn columnxCampo;
            private global::System.Data.DataColumn columnxTexto;

            public ObservacoesDataTable() {
                this.TableName = "Observacoes";
                this.BeginInit();
                this.InitClass();
                this.EndInit();
            }

            internal ObservacoesDataTable(global::System.Data.DataTable table) {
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

            protected ObservacoesDataTable(global::System.Runtime.Serialization.SerializationInfo info, global::System.Runtime.Serialization.StreamingContext context) : 
                    base(info, context) {
                this.InitVars();
            }
            public global::System.Data.DataColumn IdNotaFiscalColumn { get { return this.columnIdNotaFiscal; } }
            public global::System.Data.DataColumn IdObservacaoColumn { get { return this.columnIdObservacao; } }
            public global::System.Data.DataColumn xCampoColumn { get { return this.columnxCampo; } }
            public global::System.Data.DataColumn xTextoColumn { get { return this.columnxTexto; } }

            [global::System.ComponentModel.Browsable(false)]
            public int Count {
                get {
                    return this.Rows.Count;
                }
            }

            public ObservacoesRow this[int index] {
                get {
                    return ((ObservacoesRow)(this.Rows[index]));
                }
            }

            public void AddObservacoesRow(ObservacoesRow row) {
                this.Rows.Add(row);
            }

            public override global::System.Data.DataTable Clone() {
                ObservacoesDataTable cln = ((ObservacoesDataTable)(base.Clone()));
                cln.InitVars();
                return cln;
            }

            protected override global::System.Data.DataTable CreateInstance() {
                return new ObservacoesDataTable();
            }

            internal void InitVars() {
                this.columnIdNotaFiscal = base.Columns["IdNotaFiscal"];
                this.columnIdObservacao = base.Columns["IdObservacao"];
                this.columnxCampo = base.Columns["xCampo"];
                this.columnxTexto = base.Columns["xTexto"];
            }

            private void InitClass() {
                this.columnIdNotaFiscal = new global::System.Data.DataColumn("IdNotaFiscal", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnIdNotaFiscal);
                this.columnIdObservacao = new global::System.Data.DataColumn("IdObservacao", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnIdObservacao);
                this.columnxCampo = new global::System.Data.DataColumn("xCampo", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnxCampo);
                this.columnxTexto = new global::System.Data.DataColumn("xTexto", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnxTexto);
            }

            public ObservacoesRow NewObservacoesRow() {
                return ((ObservacoesRow)(this.NewRow()));
            }

            protected override global::System.Data.DataRow NewRowFromBuilder(global::System.Data.DataRowBuilder builder) {
                return new ObservacoesRow(builder);
            }

            protected override global::System.Type GetRowType() {
                return typeof(ObservacoesRow);
            }
        }

        /// <summary>
        ///Represents strongly named DataRow class.
        ///</summary>
        public partial class ObservacoesRow : global::System.Data.DataRow {

            private ObservacoesDataTable tableObservacoes;

            internal ObservacoesRow(global::System.Data.DataRowBuilder rb) : 
                    base(rb) {
                this.tableObservacoes = ((ObservacoesDataTable)(this.Table));
            }
            public string IdNotaFiscal { get { return ((string)(this[this.tableObservacoes.IdNotaFiscalColumn])); } set { this[this.tableObservacoes.IdNotaFiscalColumn] = value; } }
            public string IdObservacao { get { return ((string)(this[this.tableObservacoes.IdObservacaoColumn])); } set { this[this.tableObservacoes.IdObservacaoColumn] = value; } }
            public string xCampo { get { return ((string)(this[this.tableObservacoes.xCampoColumn])); } set { this[this.tableObservacoes.xCampoColumn] = value; } }
            public string xTexto { get { return ((string)(this[this.tableObservacoes.xTextoColumn])); } set { this[this.tableObservacoes.xTextoColumn] = value; } }
        }

        /// <summary>
        ///Row event argument class
        ///</summary>
        public class ObservacoesRowChangeEvent : global::System.EventArgs {

            public ObservacoesRowChangeEvent(ObservacoesRow row, global::System.Data.DataRowAction action) {
                this.Row = row;
                this.Action = action;
            }

            public ObservacoesRow Row { get; private set; }

            public global::System.Data.DataRowAction Action { get; private set; }
        }

        /// <summary>
        ///Represents the strongly named DataTable class.
        ///</summary>
        [global::System.Serializable()]
        public partial class TotalICMSDataTable : global::System.Data.TypedTableBase<TotalICMSRow> {
            private global::System.Data.DataColumn columnIdNotaFiscal;
            private global::System.Data.DataColumn columnvBC;
            private global::System.Data.DataColumn columnvBCIRRF;
            private global::System.Data.DataColumn columnvBCST;
            private global::System.Data.DataColumn columnvCOFINS;
            private global::System.Data.DataColumn columnvDesc;
            private global::System.Data.DataColumn columnvFCP;
            private global::System.Data.DataColumn columnvFCPST;
            private global::System.Data.DataColumn columnvFrete;
            private global::System.Data.DataColumn columnvICMS;
            private global::System.Data.DataColumn columnvICMSDeson;
            private global::System.Data.DataColumn columnvII;
            private global::System.Data.DataColumn columnvIPI;
            private global::System.Data.DataColumn columnvIPIDevol;
            private global::System.Data.DataColumn columnvIRRF;
            private global::System.Data.DataColumn columnvNF;
            private global::System.Data.DataColumn columnvOutro;
            private global::System.Data.DataColumn columnvPIS;
            private global::System.Data.DataColumn columnvProd;
            private global::System.Data.DataColumn columnvST;
            private global::System.Data.DataColumn columnvSTDetalhado;
            private global::System.Data.DataColumn columnvSeg;
            private global::System.Data.DataColumn columnvTotTrib;

            public TotalICMSDataTable() {
                this.TableName = "TotalICMS";
                this.BeginInit();
                this.InitClass();
                this.EndInit();
            }

            internal TotalICMSDataTable(global::System.Data.DataTable table) {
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

            protected TotalICMSDataTable(global::System.Runtime.Serialization.SerializationInfo info, global::System.Runtime.Serialization.StreamingContext context) : 
                    base(info, context) {
                this.InitVars();
            }
            public global::System.Data.DataColumn IdNotaFiscalColumn { get { return this.columnIdNotaFiscal; } }
            public global::System.Data.DataColumn vBCColumn { get { return this.columnvBC; } }
            public global::System.Data.DataColumn vBCIRRFColumn { get { return this.columnvBCIRRF; } }
            public global::System.Data.DataColumn vBCSTColumn { get { return this.columnvBCST; } }
            public global::System.Data.DataColumn vCOFINSColumn { get { return this.columnvCOFINS; } }
            public global::System.Data.DataColumn vDescColumn { get { return this.columnvDesc; } }
            public global::System.Data.DataColumn vFCPColumn { get { return this.columnvFCP; } }
            public global::System.Data.DataColumn vFCPSTColumn { get { return this.columnvFCPST; } }
            public global::System.Data.DataColumn vFreteColumn { get { return this.columnvFrete; } }
            public global::System.Data.DataColumn vICMSColumn { get { return this.columnvICMS; } }
            public global::System.Data.DataColumn vICMSDesonColumn { get { return this.columnvICMSDeson; } }
            public global::System.Data.DataColumn vIIColumn { get { return this.columnvII; } }
            public global::System.Data.DataColumn vIPIColumn { get { return this.columnvIPI; } }
            public global::System.Data.DataColumn vIPIDevolColumn { get { return this.columnvIPIDevol; } }
            public global::System.Data.DataColumn vIRRFColumn { get { return this.columnvIRRF; } }
            public global::System.Data.DataColumn vNFColumn { get { return this.columnvNF; } }
            public global::System.Data.DataColumn vOutroColumn { get { return this.columnvOutro; } }
            public global::System.Data.DataColumn vPISColumn { get { return this.columnvPIS; } }
            public global::System.Data.DataColumn vProdColumn { get { return this.columnvProd; } }
            public global::System.Data.DataColumn vSTColumn { get { return this.columnvST; } }
            public global::System.Data.DataColumn vSTDetalhadoColumn { get { return this.columnvSTDetalhado; } }
            public global::System.Data.DataColumn vSegColumn { get { return this.columnvSeg; } }
            public global::System.Data.DataColumn vTotTribColumn { get { return this.columnvTotTrib; } }

            [global::System.ComponentModel.Browsable(false)]
            public int Count {
                get {
                    return this.Rows.Count;
                }
            }

            public TotalICMSRow this[int index] {
                get {
                    return ((TotalICMSRow)(this.Rows[index]));
                }
            }

            public void AddTotalICMSRow(TotalICMSRow row) {
                this.Rows.Add(row);
            }

            public override global::System.Data.DataTable Clone() {
                TotalICMSDataTable cln = ((TotalICMSDataTable)(base.Clone()));
                cln.InitVars();
                return cln;
            }

            protected override global::System.Data.DataTable CreateInstance() {
                return new TotalICMSDataTable();
            }

            internal void InitVars() {
                this.columnIdNotaFiscal = base.Columns["IdNotaFiscal"];
                this.columnvBC = base.Columns["vBC"];
                this.columnvBCIRRF = base.Columns["vBCIRRF"];
                this.columnvBCST = base.Columns["vBCST"];
                this.columnvCOFINS = base.Columns["vCOFINS"];
                this.columnvDesc = base.Columns["vDesc"];
                this.columnvFCP = base.Columns["vFCP"];
                this.columnvFCPST = base.Columns["vFCPST"];
                this.columnvFrete = base.Columns["vFrete"];
                this.columnvICMS = base.Columns["vICMS"];
                this.columnvICMSDeson = base.Columns["vICMSDeson"];
                this.columnvII = base.Columns["vII"];
                this.columnvIPI = base.Columns["vIPI"];
                this.columnvIPIDevol = base.Columns["vIPIDevol"];
                this.columnvIRRF = base.Columns["vIRRF"];
                this.columnvNF = base.Columns["vNF"];
                this.columnvOutro = base.Columns["vOutro"];
                this.columnvPIS = base.Columns["vPIS"];
                this.columnvProd = base.Columns["vProd"];
                this.columnvST = base.Columns["vST"];
                this.columnvSTDetalhado = base.Columns["vSTDetalhado"];
                this.columnvSeg = base.Columns["vSeg"];
                this.columnvTotTrib = base.Columns["vTotTrib"];
            }

            private void InitClass() {
                this.columnIdNotaFiscal = new global::System.Data.DataColumn("IdNotaFiscal", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnIdNotaFiscal);
                this.columnvBC = new global::System.Data.DataColumn("vBC", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnvBC);
                this.columnvBCIRRF = new global::System.Data.DataColumn("vBCIRRF", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnvBCIRRF);
                this.columnvBCST = new global::System.Data.DataColumn("vBCST", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnvBCST);
                this.columnvCOFINS = new global::System.Data.DataColumn("vCOFINS", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnvCOFINS);
                this.columnvDesc = new global::System.Data.DataColumn("vDesc", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnvDesc);
                this.columnvFCP = new global::System.Data.DataColumn("vFCP", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnvFCP);
                this.columnvFCPST = new global::System.Data.DataColumn("vFCPST", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnvFCPST);
                this.columnvFrete = new global::System.Data.DataColumn("vFrete", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnvFrete);
                this.columnvICMS = new global::System.Data.DataColumn("vICMS", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnvICMS);
                this.columnvICMSDeson = new global::System.Data.DataColumn("vICMSDeson", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnvICMSDeson);
                this.columnvII = new global::System.Data.DataColumn("vII", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnvII);
                this.columnvIPI = new global::System.Data.DataColumn("vIPI", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnvIPI);
                this.columnvIPIDevol = new global::System.Data.DataColumn("vIPIDevol", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnvIPIDevol);
                this.columnvIRRF = new global::System.Data.DataColumn("vIRRF", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnvIRRF);
                this.columnvNF = new global::System.Data.DataColumn("vNF", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnvNF);
                this.columnvOutro = new global::System.Data.DataColumn("vOutro", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnvOutro);
                this.columnvPIS = new global::System.Data.DataColumn("vPIS", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnvPIS);
                this.columnvProd = new global::System.Data.DataColumn("vProd", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnvProd);
                this.columnvST = new global::System.Data.DataColumn("vST", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnvST);
                this.columnvSTDetalhado = new global::System.Data.DataColumn("vSTDetalhado", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnvSTDetalhado);
                this.columnvSeg = new global::System.Data.DataColumn("vSeg", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnvSeg);
                this.columnvTotTrib = new global::System.Data.DataColumn("vTotTrib", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnvTotTrib);
            }

            public TotalICMSRow NewTotalICMSRow() {
                return ((TotalICMSRow)(this.NewRow()));
            }

            protected override global::System.Data.DataRow NewRowFromBuilder(global::System.Data.DataRowBuilder builder) {
                return new TotalICMSRow(builder);
            }

            protected override global::System.Type GetRowType() {
                return typeof(TotalICMSRow);
            }
        }

        /// <summary>
        ///Represents strongly named DataRow class.
        ///</summary>
        public partial class TotalICMSRow : global::System.Data.DataRow {

            private TotalICMSDataTable tableTotalICMS;

            internal TotalICMSRow(global::System.Data.DataRowBuilder rb) : 
                    base(rb) {
                this.tableTotalICMS = ((TotalICMSDataTable)(this.Table));
            }
            public string IdNotaFiscal { get { return ((string)(this[this.tableTotalICMS.IdNotaFiscalColumn])); } set { this[this.tableTotalICMS.IdNotaFiscalColumn] = value; } }
            public string vBC { get { return ((string)(this[this.tableTotalICMS.vBCColumn])); } set { this[this.tableTotalICMS.vBCColumn] = value; } }
            public string vBCIRRF { get { return ((string)(this[this.tableTotalICMS.vBCIRRFColumn])); } set { this[this.tableTotalICMS.vBCIRRFColumn] = value; } }
            public string vBCST { get { return ((string)(this[this.tableTotalICMS.vBCSTColumn])); } set { this[this.tableTotalICMS.vBCSTColumn] = value; } }
            public string vCOFINS { get { return ((string)(this[this.tableTotalICMS.vCOFINSColumn])); } set { this[this.tableTotalICMS.vCOFINSColumn] = value; } }
            public string vDesc { get { return ((string)(this[this.tableTotalICMS.vDescColumn])); } set { this[this.tableTotalICMS.vDescColumn] = value; } }
            public string vFCP { get { return ((string)(this[this.tableTotalICMS.vFCPColumn])); } set { this[this.tableTotalICMS.vFCPColumn] = value; } }
            public string vFCPST { get { return ((string)(this[this.tableTotalICMS.vFCPSTColumn])); } set { this[this.tableTotalICMS.vFCPSTColumn] = value; } }
            public string vFrete { get { return ((string)(this[this.tableTotalICMS.vFreteColumn])); } set { this[this.tableTotalICMS.vFreteColumn] = value; } }
            public string vICMS { get { return ((string)(this[this.tableTotalICMS.vICMSColumn])); } set { this[this.tableTotalICMS.vICMSColumn] = value; } }
            public string vICMSDeson { get { return ((string)(this[this.tableTotalICMS.vICMSDesonColumn])); } set { this[this.tableTotalICMS.vICMSDesonColumn] = value; } }
            public string vII { get { return ((string)(this[this.tableTotalICMS.vIIColumn])); } set { this[this.tableTotalICMS.vIIColumn] = value; } }
            public string vIPI { get { return ((string)(this[this.tableTotalICMS.vIPIColumn])); } set { this[this.tableTotalICMS.vIPIColumn] = value; } }
            public string vIPIDevol { get { return ((string)(this[this.tableTotalICMS.vIPIDevolColumn])); } set { this[this.tableTotalICMS.vIPIDevolColumn] = value; } }
            public string vIRRF { get { return ((string)(this[this.tableTotalICMS.vIRRFColumn])); } set { this[this.tableTotalICMS.vIRRFColumn] = value; } }
            public string vNF { get { return ((string)(this[this.tableTotalICMS.vNFColumn])); } set { this[this.tableTotalICMS.vNFColumn] = value; } }
            public string vOutro { get { return ((string)(this[this.tableTotalICMS.vOutroColumn])); } set { this[this.tableTotalICMS.vOutroColumn] = value; } }
            public string vPIS { get { return ((string)(this[this.tableTotalICMS.vPISColumn])); } set { this[this.tableTotalICMS.vPISColumn] = value; } }
            public string vProd { get { return ((string)(this[this.tableTotalICMS.vProdColumn])); } set { this[this.tableTotalICMS.vProdColumn] = value; } }
            public string vST { get { return ((string)(this[this.tableTotalICMS.vSTColumn])); } set { this[this.tableTotalICMS.vSTColumn] = value; } }
            public string vSTDetalhado { get { return ((string)(this[this.tableTotalICMS.vSTDetalhadoColumn])); } set { this[this.tableTotalICMS.vSTDetalhadoColumn] = value; } }
            public string vSeg { get { return ((string)(this[this.tableTotalICMS.vSegColumn])); } set { this[this.tableTotalICMS.vSegColumn] = value; } }
            public string vTotTrib { get { return ((string)(this[this.tableTotalICMS.vTotTribColumn])); } set { this[this.tableTotalICMS.vTotTribColumn] = value; } }
        }

        /// <summary>
        ///Row event argument class
        ///</summary>
        public class TotalICMSRowChangeEvent : global::System.EventArgs {

            public TotalICMSRowChangeEvent(TotalICMSRow row, global::System.Data.DataRowAction action) {
                this.Row = row;
                this.Action = action;
            }

            public TotalICMSRow Row { get; private set; }

            public global::System.Data.DataRowAction Action { get; private set; }
        }

        /// <summary>
        ///Represents the strongly named DataTable class.
        ///</summary>
        [global::System.Serializable()]
        public partial class TotalISSQNDataTable : global::System.Data.TypedTableBase<TotalISSQNRow> {
            private global::System.Data.DataColumn columnIdNotaFiscal;
            private global::System.Data.DataColumn columnvBC;
            private global::System.Data.DataColumn columnvCOFINS;
            private global::System.Data.DataColumn columnvISS;
            private global::System.Data.DataColumn columnvPIS;
            private global::System.Data.DataColumn columnvServ;

            public TotalISSQNDataTable() {
                this.TableName = "TotalISSQN";
                this.BeginInit();
                this.InitClass();
                this.EndInit();
            }

            internal TotalISSQNDataTable(global::System.Data.DataTable table) {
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

            protected TotalISSQNDataTable(global::System.Runtime.Serialization.SerializationInfo info, global::System.Runtime.Serialization.StreamingContext context) : 
                    base(info, context) {
                this.InitVars();
            }
            public global::System.Data.DataColumn IdNotaFiscalColumn { get { return this.columnIdNotaFiscal; } }
            public global::System.Data.DataColumn vBCColumn { get { return this.columnvBC; } }
            public global::System.Data.DataColumn vCOFINSColumn { get { return this.columnvCOFINS; } }
            public global::System.Data.DataColumn vISSColumn { get { return this.columnvISS; } }
            public global::System.Data.DataColumn vPISColumn { get { return this.columnvPIS; } }
            public global::System.Data.DataColumn vServColumn { get { return this.columnvServ; } }

            [global::System.ComponentModel.Browsable(false)]
            public int Count {
                get {
                    return this.Rows.Count;
                }
            }

            public TotalISSQNRow this[int index] {
                get {
                    return ((TotalISSQNRow)(this.Rows[index]));
                }
            }

            public void AddTotalISSQNRow(TotalISSQNRow row) {
                this.Rows.Add(row);
            }

            public override global::System.Data.DataTable Clone() {
                TotalISSQNDataTable cln = ((TotalISSQNDataTable)(base.Clone()));
                cln.InitVars();
                return cln;
            }

            protected override global::System.Data.DataTable CreateInstance() {
                return new TotalISSQNDataTable();
            }

            internal void InitVars() {
                this.columnIdNotaFiscal = base.Columns["IdNotaFiscal"];
                this.columnvBC = base.Columns["vBC"];
                this.columnvCOFINS = base.Columns["vCOFINS"];
                this.columnvISS = base.Columns["vISS"];
                this.columnvPIS = base.Columns["vPIS"];
                this.columnvServ = base.Columns["vServ"];
            }

            private void InitClass() {
                this.columnIdNotaFiscal = new global::System.Data.DataColumn("IdNotaFiscal", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnIdNotaFiscal);
                this.columnvBC = new global::System.Data.DataColumn("vBC", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnvBC);
                this.columnvCOFINS = new global::System.Data.DataColumn("vCOFINS", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnvCOFINS);
                this.columnvISS = new global::System.Data.DataColumn("vISS", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnvISS);
                this.columnvPIS = new global::System.Data.DataColumn("vPIS", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnvPIS);
                this.columnvServ = new global::System.Data.DataColumn("vServ", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnvServ);
            }

            public TotalISSQNRow NewTotalISSQNRow() {
                return ((TotalISSQNRow)(this.NewRow()));
            }

            protected override global::System.Data.DataRow NewRowFromBuilder(global::System.Data.DataRowBuilder builder) {
                return new TotalISSQNRow(builder);
            }

            protected override global::System.Type GetRowType() {
                return typeof(TotalISSQNRow);
            }
        }

        /// <summary>
        ///Represents strongly named DataRow class.
        ///</summary>
        public partial class TotalISSQNRow : global::System.Data.DataRow {

            private TotalISSQNDataTable tableTotalISSQN;

            internal TotalISSQNRow(global::System.Data.DataRowBuilder rb) : 
                    base(rb) {
                this.tableTotalISSQN = ((TotalISSQNDataTable)(this.Table));
            }
            public string IdNotaFiscal { get { return ((string)(this[this.tableTotalISSQN.IdNotaFiscalColumn])); } set { this[this.tableTotalISSQN.IdNotaFiscalColumn] = value; } }
            public string vBC { get { return ((string)(this[this.tableTotalISSQN.vBCColumn])); } set { this[this.tableTotalISSQN.vBCColumn] = value; } }
            public string vCOFINS { get { return ((string)(this[this.tableTotalISSQN.vCOFINSColumn])); } set { this[this.tableTotalISSQN.vCOFINSColumn] = value; } }
            public string vISS { get { return ((string)(this[this.tableTotalISSQN.vISSColumn])); } set { this[this.tableTotalISSQN.vISSColumn] = value; } }
            public string vPIS { get { return ((string)(this[this.tableTotalISSQN.vPISColumn])); } set { this[this.tableTotalISSQN.vPISColumn] = value; } }
            public string vServ { get { return ((string)(this[this.tableTotalISSQN.vServColumn])); } set { this[this.tableTotalISSQN.vServColumn] = value; } }
        }

        /// <summary>
        ///Row event argument class
        ///</summary>
        public class TotalISSQNRowChangeEvent : global::System.EventArgs {

            public TotalISSQNRowChangeEvent(TotalISSQNRow row, global::System.Data.DataRowAction action) {
                this.Row = row;
                this.Action = action;
            }

            public TotalISSQNRow Row { get; private set; }

            public global::System.Data.DataRowAction Action { get; private set; }
        }

        /// <summary>
        ///Represents the strongly named DataTable class.
        ///</summary>
        [global::System.Serializable()]
        public partial class TotalRetencoesDataTable : global::System.Data.TypedTableBase<TotalRetencoesRow> {
            private global::System.Data.DataColumn columnIdNotaFiscal;
            private global::System.Data.DataColumn columnvBCIRRF;
            private global::System.Data.DataColumn columnvBCRetPrev;
            private global::System.Data.DataColumn columnvIRRF;
            private global::System.Data.DataColumn columnvRetCOFINS;
            private global::System.Data.DataColumn columnvRetCSLL;
            private global::System.Data.DataColumn columnvRetPIS;
            private global::System.Data.DataColumn columnvRetPrev;

            public TotalRetencoesDataTable() {
                this.TableName = "TotalRetencoes";
                this.BeginInit();
                this.InitClass();
                this.EndInit();
            }

            internal TotalRetencoesDataTable(global::System.Data.DataTable table) {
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

            protected TotalRetencoesDataTable(global::System.Runtime.Serialization.SerializationInfo info, global::System.Runtime.Serialization.StreamingContext context) : 
                    base(info, context) {
                this.InitVars();
            }
            public global::System.Data.DataColumn IdNotaFiscalColumn { get { return this.columnIdNotaFiscal; } }
            public global::System.Data.DataColumn vBCIRRFColumn { get { return this.columnvBCIRRF; } }
            public global::System.Data.DataColumn vBCRetPrevColumn { get { return this.columnvBCRetPrev; } }
            public global::System.Data.DataColumn vIRRFColumn { get { return this.columnvIRRF; } }
            public global::System.Data.DataColumn vRetCOFINSColumn { get { return this.columnvRetCOFINS; } }
            public global::System.Data.DataColumn vRetCSLLColumn { get { return this.columnvRetCSLL; } }
            public global::System.Data.DataColumn vRetPISColumn { get { return this.columnvRetPIS; } }
            public global::System.Data.DataColumn vRetPrevColumn { get { return this.columnvRetPrev; } }

            [global::System.ComponentModel.Browsable(false)]
            public int Count {
                get {
                    return this.Rows.Count;
                }
            }

            public TotalRetencoesRow this[int index] {
                get {
                    return ((TotalRetencoesRow)(this.Rows[index]));
                }
            }

            public void AddTotalRetencoesRow(TotalRetencoesRow row) {
                this.Rows.Add(row);
            }

            public override global::System.Data.DataTable Clone() {
                TotalRetencoesDataTable cln = ((TotalRetencoesDataTable)(base.Clone()));
                cln.InitVars();
                return cln;
            }

            protected override global::System.Data.DataTable CreateInstance() {
                return new TotalRetencoesDataTable();
            }

            internal void InitVars() {
                this.columnIdNotaFiscal = base.Columns["IdNotaFiscal"];
                this.columnvBCIRRF = base.Columns["vBCIRRF"];
                this.columnvBCRetPrev = base.Columns["vBCRetPrev"];
                this.columnvIRRF = base.Columns["vIRRF"];
                this.columnvRetCOFINS = base.Columns["vRetCOFINS"];
                this.columnvRetCSLL = base.Columns["vRetCSLL"];
                this.columnvRetPIS = base.Columns["vRetPIS"];
                this.columnvRetPrev = base.Columns["vRetPrev"];
            }

            private void InitClass() {
                this.columnIdNotaFiscal = new global::System.Data.DataColumn("IdNotaFiscal", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnIdNotaFiscal);
                this.columnvBCIRRF = new global::System.Data.DataColumn("vBCIRRF", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnvBCIRRF);
                this.columnvBCRetPrev = new global::System.Data.DataColumn("vBCRetPrev", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnvBCRetPrev);
                this.columnvIRRF = new global::System.Data.DataColumn("vIRRF", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnvIRRF);
                this.columnvRetCOFINS = new global::System.Data.DataColumn("vRetCOFINS", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnvRetCOFINS);
                this.columnvRetCSLL = new global::System.Data.DataColumn("vRetCSLL", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnvRetCSLL);
                this.columnvRetPIS = new global::System.Data.DataColumn("vRetPIS", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnvRetPIS);
                this.columnvRetPrev = new global::System.Data.DataColumn("vRetPrev", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnvRetPrev);
            }

            public TotalRetencoesRow NewTotalRetencoesRow() {
                return ((TotalRetencoesRow)(this.NewRow()));
            }

            protected override global::System.Data.DataRow NewRowFromBuilder(global::System.Data.DataRowBuilder builder) {
                return new TotalRetencoesRow(builder);
            }

            protected override global::System.Type GetRowType() {
                return typeof(TotalRetencoesRow);
            }
        }

        /// <summary>
        ///Represents strongly named DataRow class.
        ///</summary>
        public partial class TotalRetencoesRow : global::System.Data.DataRow {

            private TotalRetencoesDataTable tableTotalRetencoes;

            internal TotalRetencoesRow(global::System.Data.DataRowBuilder rb) : 
                    base(rb) {
                this.tableTotalRetencoes = ((TotalRetencoesDataTable)(this.Table));
            }
            public string IdNotaFiscal { get { return ((string)(this[this.tableTotalRetencoes.IdNotaFiscalColumn])); } set { this[this.tableTotalRetencoes.IdNotaFiscalColumn] = value; } }
            public string vBCIRRF { get { return ((string)(this[this.tableTotalRetencoes.vBCIRRFColumn])); } set { this[this.tableTotalRetencoes.vBCIRRFColumn] = value; } }
            public string vBCRetPrev { get { return ((string)(this[this.tableTotalRetencoes.vBCRetPrevColumn])); } set { this[this.tableTotalRetencoes.vBCRetPrevColumn] = value; } }
            public string vIRRF { get { return ((string)(this[this.tableTotalRetencoes.vIRRFColumn])); } set { this[this.tableTotalRetencoes.vIRRFColumn] = value; } }
            public string vRetCOFINS { get { return ((string)(this[this.tableTotalRetencoes.vRetCOFINSColumn])); } set { this[this.tableTotalRetencoes.vRetCOFINSColumn] = value; } }
            public string vRetCSLL { get { return ((string)(this[this.tableTotalRetencoes.vRetCSLLColumn])); } set { this[this.tableTotalRetencoes.vRetCSLLColumn] = value; } }
            public string vRetPIS { get { return ((string)(this[this.tableTotalRetencoes.vRetPISColumn])); } set { this[this.tableTotalRetencoes.vRetPISColumn] = value; } }
            public string vRetPrev { get { return ((string)(this[this.tableTotalRetencoes.vRetPrevColumn])); } set { this[this.tableTotalRetencoes.vRetPrevColumn] = value; } }
        }

        /// <summary>
        ///Row event argument class
        ///</summary>
        public class TotalRetencoesRowChangeEvent : global::System.EventArgs {

            public TotalRetencoesRowChangeEvent(TotalRetencoesRow row, global::System.Data.DataRowAction action) {
                this.Row = row;
                this.Action = action;
            }

            public TotalRetencoesRow Row { get; private set; }

            public global::System.Data.DataRowAction Action { get; private set; }
        }

        /// <summary>
        ///Represents the strongly named DataTable class.
        ///</summary>
        [global::System.Serializable()]
        public partial class TransportadoraDataTable : global::System.Data.TypedTableBase<TransportadoraRow> {
            private global::System.Data.DataColumn columnIdNotaFiscal;
            private global::System.Data.DataColumn columnCFOP;
            private global::System.Data.DataColumn columnCNPJ_CPF;
            private global::System.Data.DataColumn columnDescritivoFrete;
            private global::System.Data.DataColumn columnIE;
            private global::System.Data.DataColumn columnUF;
            private global::System.Data.DataColumn columncMunFG;
            private global::System.Data.DataColumn columnmodFrete;
            private global::System.Data.DataColumn columnpICMSRet;
            private global::System.Data.DataColumn columnreboque1Placa;
            private global::System.Data.DataColumn columnreboque1RNTC;
            private global::System.Data.DataColumn columnreboque1UF;
            private global::System.Data.DataColumn columnreboque2Placa;
            private global::System.Data.DataColumn columnreboque2RNTC;
            private global::System.Data.DataColumn columnreboque2UF;
            private global::System.Data.DataColumn columnvBCRet;
            private global::System.Data.DataColumn columnvICMSRet;
            private global::System.Data.DataColumn columnvServ;
            private global::System.Data.DataColumn columnveicTranspPlaca;
            private global::System.Data.DataColumn columnveicTranspRNTC;
            private global::System.Data.DataColumn columnveicTranspUF;
            private global::System.Data.DataColumn columnxEnder;
            private global::System.Data.DataColumn columnxMun;
            private global::System.Data.DataColumn columnxNome;

            public TransportadoraDataTable() {
                this.TableName = "Transportadora";
                this.BeginInit();
                this.InitClass();
                this.EndInit();
            }

            internal TransportadoraDataTable(global::System.Data.DataTable table) {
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

            protected TransportadoraDataTable(global::System.Runtime.Serialization.SerializationInfo info, global::System.Runtime.Serialization.StreamingContext context) : 
                    base(info, context) {
                this.InitVars();
            }
            public global::System.Data.DataColumn IdNotaFiscalColumn { get { return this.columnIdNotaFiscal; } }
            public global::System.Data.DataColumn CFOPColumn { get { return this.columnCFOP; } }
            public global::System.Data.DataColumn CNPJ_CPFColumn { get { return this.columnCNPJ_CPF; } }
            public global::System.Data.DataColumn DescritivoFreteColumn { get { return this.columnDescritivoFrete; } }
            public global::System.Data.DataColumn IEColumn { get { return this.columnIE; } }
            public global::System.Data.DataColumn UFColumn { get { return this.columnUF; } }
            public global::System.Data.DataColumn cMunFGColumn { get { return this.columncMunFG; } }
            public global::System.Data.DataColumn modFreteColumn { get { return this.columnmodFrete; } }
            public global::System.Data.DataColumn pICMSRetColumn { get { return this.columnpICMSRet; } }
            public global::System.Data.DataColumn reboque1PlacaColumn { get { return this.columnreboque1Placa; } }
            public global::System.Data.DataColumn reboque1RNTCColumn { get { return this.columnreboque1RNTC; } }
            public global::System.Data.DataColumn reboque1UFColumn { get { return this.columnreboque1UF; } }
            public global::System.Data.DataColumn reboque2PlacaColumn { get { return this.columnreboque2Placa; } }
            public global::System.Data.DataColumn reboque2RNTCColumn { get { return this.columnreboque2RNTC; } }
            public global::System.Data.DataColumn reboque2UFColumn { get { return this.columnreboque2UF; } }
            public global::System.Data.DataColumn vBCRetColumn { get { return this.columnvBCRet; } }
            public global::System.Data.DataColumn vICMSRetColumn { get { return this.columnvICMSRet; } }
            public global::System.Data.DataColumn vServColumn { get { return this.columnvServ; } }
            public global::System.Data.DataColumn veicTranspPlacaColumn { get { return this.columnveicTranspPlaca; } }
            public global::System.Data.DataColumn veicTranspRNTCColumn { get { return this.columnveicTranspRNTC; } }
            public global::System.Data.DataColumn veicTranspUFColumn { get { return this.columnveicTranspUF; } }
            public global::System.Data.DataColumn xEnderColumn { get { return this.columnxEnder; } }
            public global::System.Data.DataColumn xMunColumn { get { return this.columnxMun; } }
            public global::System.Data.DataColumn xNomeColumn { get { return this.columnxNome; } }

            [global::System.ComponentModel.Browsable(false)]
            public int Count {
                get {
                    return this.Rows.Count;
                }
            }

            public TransportadoraRow this[int index] {
                get {
                    return ((TransportadoraRow)(this.Rows[index]));
                }
            }

            public void AddTransportadoraRow(TransportadoraRow row) {
                this.Rows.Add(row);
            }

            public override global::System.Data.DataTable Clone() {
                TransportadoraDataTable cln = ((TransportadoraDataTable)(base.Clone()));
                cln.InitVars();
                return cln;
            }

            protected override global::System.Data.DataTable CreateInstance() {
                return new TransportadoraDataTable();
            }

            internal void InitVars() {
                this.columnIdNotaFiscal = base.Columns["IdNotaFiscal"];
                this.columnCFOP = base.Columns["CFOP"];
                this.columnCNPJ_CPF = base.Columns["CNPJ_CPF"];
                this.columnDescritivoFrete = base.Columns["DescritivoFrete"];
                this.columnIE = base.Columns["IE"];
                this.columnUF = base.Columns["UF"];
                this.columncMunFG = base.Columns["cMunFG"];
                this.columnmodFrete = base.Columns["modFrete"];
                this.columnpICMSRet = base.Columns["pICMSRet"];
                this.columnreboque1Placa = base.Columns["reboque1Placa"];
                this.columnreboque1RNTC = base.Columns["reboque1RNTC"];
                this.columnreboque1UF = base.Columns["reboque1UF"];
                this.columnreboque2Placa = base.Columns["reboque2Placa"];
                this.columnreboque2RNTC = base.Columns["reboque2RNTC"];
                this.columnreboque2UF = base.Columns["reboque2UF"];
                this.columnvBCRet = base.Columns["vBCRet"];
                this.columnvICMSRet = base.Columns["vICMSRet"];
                this.columnvServ = base.Columns["vServ"];
                this.columnveicTranspPlaca = base.Columns["veicTranspPlaca"];
                this.columnveicTranspRNTC = base.Columns["veicTranspRNTC"];
                this.columnveicTranspUF = base.Columns["veicTranspUF"];
                this.columnxEnder = base.Columns["xEnder"];
                this.columnxMun = base.Columns["xMun"];
                this.columnxNome = base.Columns["xNome"];
            }

            private void InitClass() {
                this.columnIdNotaFiscal = new global::System.Data.DataColumn("IdNotaFiscal", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnIdNotaFiscal);
                this.columnCFOP = new global::System.Data.DataColumn("CFOP", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnCFOP);
                this.columnCNPJ_CPF = new global::System.Data.DataColumn("CNPJ_CPF", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnCNPJ_CPF);
                this.columnDescritivoFrete = new global::System.Data.DataColumn("DescritivoFrete", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnDescritivoFrete);
                this.columnIE = new global::System.Data.DataColumn("IE", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnIE);
                this.columnUF = new global::System.Data.DataColumn("UF", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnUF);
                this.columncMunFG = new global::System.Data.DataColumn("cMunFG", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columncMunFG);
                this.columnmodFrete = new global::System.Data.DataColumn("modFrete", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnmodFrete);
                this.columnpICMSRet = new global::System.Data.DataColumn("pICMSRet", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnpICMSRet);
                this.columnreboque1Placa = new global::System.Data.DataColumn("reboque1Placa", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnreboque1Placa);
                this.columnreboque1RNTC = new global::System.Data.DataColumn("reboque1RNTC", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnreboque1RNTC);
                this.columnreboque1UF = new global::System.Data.DataColumn("reboque1UF", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnreboque1UF);
                this.columnreboque2Placa = new global::System.Data.DataColumn("reboque2Placa", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnreboque2Placa);
                this.columnreboque2RNTC = new global::System.Data.DataColumn("reboque2RNTC", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnreboque2RNTC);
                this.columnreboque2UF = new global::System.Data.DataColumn("reboque2UF", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnreboque2UF);
                this.columnvBCRet = new global::System.Data.DataColumn("vBCRet", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnvBCRet);
                this.columnvICMSRet = new global::System.Data.DataColumn("vICMSRet", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnvICMSRet);
                this.columnvServ = new global::System.Data.DataColumn("vServ", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnvServ);
                this.columnveicTranspPlaca = new global::System.Data.DataColumn("veicTranspPlaca", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnveicTranspPlaca);
                this.columnveicTranspRNTC = new global::System.Data.DataColumn("veicTranspRNTC", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnveicTranspRNTC);
                this.columnveicTranspUF = new global::System.Data.DataColumn("veicTranspUF", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnveicTranspUF);
                this.columnxEnder = new global::System.Data.DataColumn("xEnder", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnxEnder);
                this.columnxMun = new global::System.Data.DataColumn("xMun", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnxMun);
                this.columnxNome = new global::System.Data.DataColumn("xNome", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnxNome);
            }

            public TransportadoraRow NewTransportadoraRow() {
                return ((TransportadoraRow)(this.NewRow()));
            }

            protected override global::System.Data.DataRow NewRowFromBuilder(global::System.Data.DataRowBuilder builder) {
                return new TransportadoraRow(builder);
            }

            protected override global::System.Type GetRowType() {
                return typeof(TransportadoraRow);
            }
        }

        /// <summary>
        ///Represents strongly named DataRow class.
        ///</summary>
        public partial class TransportadoraRow : global::System.Data.DataRow {

            private TransportadoraDataTable tableTransportadora;

            internal TransportadoraRow(global::System.Data.DataRowBuilder rb) : 
                    base(rb) {
                this.tableTransportadora = ((TransportadoraDataTable)(this.Table));
            }
            public string IdNotaFiscal { get { return ((string)(this[this.tableTransportadora.IdNotaFiscalColumn])); } set { this[this.tableTransportadora.IdNotaFiscalColumn] = value; } }
            public string CFOP { get { return ((string)(this[this.tableTransportadora.CFOPColumn])); } set { this[this.tableTransportadora.CFOPColumn] = value; } }
            public string CNPJ_CPF { get { return ((string)(this[this.tableTransportadora.CNPJ_CPFColumn])); } set { this[this.tableTransportadora.CNPJ_CPFColumn] = value; } }
            public string DescritivoFrete { get { return ((string)(this[this.tableTransportadora.DescritivoFreteColumn])); } set { this[this.tableTransportadora.DescritivoFreteColumn] = value; } }
            public string IE { get { return ((string)(this[this.tableTransportadora.IEColumn])); } set { this[this.tableTransportadora.IEColumn] = value; } }
            public string UF { get { return ((string)(this[this.tableTransportadora.UFColumn])); } set { this[this.tableTransportadora.UFColumn] = value; } }
            public string cMunFG { get { return ((string)(this[this.tableTransportadora.cMunFGColumn])); } set { this[this.tableTransportadora.cMunFGColumn] = value; } }
            public string modFrete { get { return ((string)(this[this.tableTransportadora.modFreteColumn])); } set { this[this.tableTransportadora.modFreteColumn] = value; } }
            public string pICMSRet { get { return ((string)(this[this.tableTransportadora.pICMSRetColumn])); } set { this[this.tableTransportadora.pICMSRetColumn] = value; } }
            public string reboque1Placa { get { return ((string)(this[this.tableTransportadora.reboque1PlacaColumn])); } set { this[this.tableTransportadora.reboque1PlacaColumn] = value; } }
            public string reboque1RNTC { get { return ((string)(this[this.tableTransportadora.reboque1RNTCColumn])); } set { this[this.tableTransportadora.reboque1RNTCColumn] = value; } }
            public string reboque1UF { get { return ((string)(this[this.tableTransportadora.reboque1UFColumn])); } set { this[this.tableTransportadora.reboque1UFColumn] = value; } }
            public string reboque2Placa { get { return ((string)(this[this.tableTransportadora.reboque2PlacaColumn])); } set { this[this.tableTransportadora.reboque2PlacaColumn] = value; } }
            public string reboque2RNTC { get { return ((string)(this[this.tableTransportadora.reboque2RNTCColumn])); } set { this[this.tableTransportadora.reboque2RNTCColumn] = value; } }
            public string reboque2UF { get { return ((string)(this[this.tableTransportadora.reboque2UFColumn])); } set { this[this.tableTransportadora.reboque2UFColumn] = value; } }
            public string vBCRet { get { return ((string)(this[this.tableTransportadora.vBCRetColumn])); } set { this[this.tableTransportadora.vBCRetColumn] = value; } }
            public string vICMSRet { get { return ((string)(this[this.tableTransportadora.vICMSRetColumn])); } set { this[this.tableTransportadora.vICMSRetColumn] = value; } }
            public string vServ { get { return ((string)(this[this.tableTransportadora.vServColumn])); } set { this[this.tableTransportadora.vServColumn] = value; } }
            public string veicTranspPlaca { get { return ((string)(this[this.tableTransportadora.veicTranspPlacaColumn])); } set { this[this.tableTransportadora.veicTranspPlacaColumn] = value; } }
            public string veicTranspRNTC { get { return ((string)(this[this.tableTransportadora.veicTranspRNTCColumn])); } set { this[this.tableTransportadora.veicTranspRNTCColumn] = value; } }
            public string veicTranspUF { get { return ((string)(this[this.tableTransportadora.veicTranspUFColumn])); } set { this[this.tableTransportadora.veicTranspUFColumn] = value; } }
            public string xEnder { get { return ((string)(this[this.tableTransportadora.xEnderColumn])); } set { this[this.tableTransportadora.xEnderColumn] = value; } }
            public string xMun { get { return ((string)(this[this.tableTransportadora.xMunColumn])); } set { this[this.tableTransportadora.xMunColumn] = value; } }
            public string xNome { get { return ((string)(this[this.tableTransportadora.xNomeColumn])); } set { this[this.tableTransportadora.xNomeColumn] = value; } }
        }

        /// <summary>
        ///Row event argument class
        ///</summary>
        public class TransportadoraRowChangeEvent : global::System.EventArgs {

            public TransportadoraRowChangeEvent(TransportadoraRow row, global::System.Data.DataRowAction action) {
                this.Row = row;
                this.Action = action;
            }

            public TransportadoraRow Row { get; private set; }

            public global::System.Data.DataRowAction Action { get; private set; }
        }

        /// <summary>
        ///Represents the strongly named DataTable class.
        ///</summary>
        [global::System.Serializable()]
        public partial class VolumesDataTable : global::System.Data.TypedTableBase<VolumesRow> {
            private global::System.Data.DataColumn columnIdNotaFiscal;
            private global::System.Data.DataColumn columnIdVolume;
            private global::System.Data.DataColumn columnesp;
            private global::System.Data.DataColumn columnmarca;
            private global::System.Data.DataColumn columnnVol;
            private global::System.Data.DataColumn columnpesoB;
            private global::System.Data.DataColumn columnpesoL;
            private global::System.Data.DataColumn columnqVol;

            public VolumesDataTable() {
                this.TableName = "Volumes";
                this.BeginInit();
                this.InitClass();
                this.EndInit();
            }

            internal VolumesDataTable(global::System.Data.DataTable table) {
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

            protected VolumesDataTable(global::System.Runtime.Serialization.SerializationInfo info, global::System.Runtime.Serialization.StreamingContext context) : 
                    base(info, context) {
                this.InitVars();
            }
            public global::System.Data.DataColumn IdNotaFiscalColumn { get { return this.columnIdNotaFiscal; } }
            public global::System.Data.DataColumn IdVolumeColumn { get { return this.columnIdVolume; } }
            public global::System.Data.DataColumn espColumn { get { return this.columnesp; } }
            public global::System.Data.DataColumn marcaColumn { get { return this.columnmarca; } }
            public global::System.Data.DataColumn nVolColumn { get { return this.columnnVol; } }
            public global::System.Data.DataColumn pesoBColumn { get { return this.columnpesoB; } }
            public global::System.Data.DataColumn pesoLColumn { get { return this.columnpesoL; } }
            public global::System.Data.DataColumn qVolColumn { get { return this.columnqVol; } }

            [global::System.ComponentModel.Browsable(false)]
            public int Count {
                get {
                    return this.Rows.Count;
                }
            }

            public VolumesRow this[int index] {
                get {
                    return ((VolumesRow)(this.Rows[index]));
                }
            }

            public void AddVolumesRow(VolumesRow row) {
                this.Rows.Add(row);
            }

            public override global::System.Data.DataTable Clone() {
                VolumesDataTable cln = ((VolumesDataTable)(base.Clone()));
                cln.InitVars();
                return cln;
            }

            protected override global::System.Data.DataTable CreateInstance() {
                return new VolumesDataTable();
            }

            internal void InitVars() {
                this.columnIdNotaFiscal = base.Columns["IdNotaFiscal"];
                this.columnIdVolume = base.Columns["IdVolume"];
                this.columnesp = base.Columns["esp"];
                this.columnmarca = base.Columns["marca"];
                this.columnnVol = base.Columns["nVol"];
                this.columnpesoB = base.Columns["pesoB"];
                this.columnpesoL = base.Columns["pesoL"];
                this.columnqVol = base.Columns["qVol"];
            }

            private void InitClass() {
                this.columnIdNotaFiscal = new global::System.Data.DataColumn("IdNotaFiscal", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnIdNotaFiscal);
                this.columnIdVolume = new global::System.Data.DataColumn("IdVolume", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnIdVolume);
                this.columnesp = new global::System.Data.DataColumn("esp", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnesp);
                this.columnmarca = new global::System.Data.DataColumn("marca", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnmarca);
                this.columnnVol = new global::System.Data.DataColumn("nVol", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnnVol);
                this.columnpesoB = new global::System.Data.DataColumn("pesoB", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnpesoB);
                this.columnpesoL = new global::System.Data.DataColumn("pesoL", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnpesoL);
                this.columnqVol = new global::System.Data.DataColumn("qVol", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnqVol);
            }

            public VolumesRow NewVolumesRow() {
                return ((VolumesRow)(this.NewRow()));
            }

            protected override global::System.Data.DataRow NewRowFromBuilder(global::System.Data.DataRowBuilder builder) {
                return new VolumesRow(builder);
            }

            protected override global::System.Type GetRowType() {
                return typeof(VolumesRow);
            }
        }

        /// <summary>
        ///Represents strongly named DataRow class.
        ///</summary>
        public partial class VolumesRow : global::System.Data.DataRow {

            private VolumesDataTable tableVolumes;

            internal VolumesRow(global::System.Data.DataRowBuilder rb) : 
                    base(rb) {
                this.tableVolumes = ((VolumesDataTable)(this.Table));
            }
            public string IdNotaFiscal { get { return ((string)(this[this.tableVolumes.IdNotaFiscalColumn])); } set { this[this.tableVolumes.IdNotaFiscalColumn] = value; } }
            public string IdVolume { get { return ((string)(this[this.tableVolumes.IdVolumeColumn])); } set { this[this.tableVolumes.IdVolumeColumn] = value; } }
            public string esp { get { return ((string)(this[this.tableVolumes.espColumn])); } set { this[this.tableVolumes.espColumn] = value; } }
            public string marca { get { return ((string)(this[this.tableVolumes.marcaColumn])); } set { this[this.tableVolumes.marcaColumn] = value; } }
            public string nVol { get { return ((string)(this[this.tableVolumes.nVolColumn])); } set { this[this.tableVolumes.nVolColumn] = value; } }
            public string pesoB { get { return ((string)(this[this.tableVolumes.pesoBColumn])); } set { this[this.tableVolumes.pesoBColumn] = value; } }
            public string pesoL { get { return ((string)(this[this.tableVolumes.pesoLColumn])); } set { this[this.tableVolumes.pesoLColumn] = value; } }
            public string qVol { get { return ((string)(this[this.tableVolumes.qVolColumn])); } set { this[this.tableVolumes.qVolColumn] = value; } }
        }

        /// <summary>
        ///Row event argument class
        ///</summary>
        public class VolumesRowChangeEvent : global::System.EventArgs {

            public VolumesRowChangeEvent(VolumesRow row, global::System.Data.DataRowAction action) {
                this.Row = row;
                this.Action = action;
            }

            public VolumesRow Row { get; private set; }

            public global::System.Data.DataRowAction Action { get; private set; }
        }
    }
}
