//------------------------------------------------------------------------------
// Typed DataSet DataSetGnre: the GNRE guide table filled by ProcessadorRelatorioGNRE
//------------------------------------------------------------------------------

namespace MelleVik.Danfe.Utils {

    /// <summary>
    ///Represents a strongly typed in-memory cache of data.
    ///</summary>
    [global::System.Serializable()]
    [global::System.ComponentModel.DesignerCategoryAttribute("code")]
    [global::System.ComponentModel.ToolboxItem(true)]
    [global::System.Xml.Serialization.XmlRootAttribute("DataSetGnre")]
    public partial class DataSetGnre : global::System.Data.DataSet {

        private GuiaDataTable tableGuia;

        public DataSetGnre() {
            this.BeginInit();
            this.InitClass();
            global::System.ComponentModel.CollectionChangeEventHandler schemaChangedHandler = new global::System.ComponentModel.CollectionChangeEventHandler(this.SchemaChanged);
            base.Tables.CollectionChanged += schemaChangedHandler;
            base.Relations.CollectionChanged += schemaChangedHandler;
            this.EndInit();
        }

        [global::System.ComponentModel.Browsable(false)]
        [global::System.ComponentModel.DesignerSerializationVisibility(global::System.ComponentModel.DesignerSerializationVisibility.Content)]
        public GuiaDataTable Guia {
            get {
                return this.tableGuia;
            }
        }

        public override global::System.Data.DataSet Clone() {
            DataSetGnre cln = ((DataSetGnre)(base.Clone()));
            cln.InitVars();
            return cln;
        }

        internal void InitVars() {
            this.InitVars(true);
        }

        internal void InitVars(bool initTable) {
            this.tableGuia = ((GuiaDataTable)(base.Tables["Guia"]));
            if ((initTable == true)) {
                if ((this.tableGuia != null)) {
                    this.tableGuia.InitVars();
                }
            }
        }

        private void InitClass() {
            this.DataSetName = "DataSetGnre";
            this.Prefix = "";
            this.Namespace = "http://tempuri.org/DataSetGnre.xsd";
            this.EnforceConstraints = true;
            this.SchemaSerializationMode = global::System.Data.SchemaSerializationMode.IncludeSchema;
            this.tableGuia = new GuiaDataTable();
            base.Tables.Add(this.tableGuia);
        }

        private void SchemaChanged(object sender, global::System.ComponentModel.CollectionChangeEventArgs e) {
            if ((e.Action == global::System.ComponentModel.CollectionChangeAction.Remove)) {
                this.InitVars();
            }
        }

        public delegate void GuiaRowChangeEventHandler(object sender, GuiaRowChangeEvent e);

        /// <summary>
        ///Represents the strongly named DataTable class.
        ///</summary>
        [global::System.Serializable()]
        public partial class GuiaDataTable : global::System.Data.TypedTableBase<GuiaRow> {
            private global::System.Data.DataColumn columnAtualizacaoMonetaria;
            private global::System.Data.DataColumn columnCepEmitente;
            private global::System.Data.DataColumn columnCnpjCpfDestinatario;
            private global::System.Data.DataColumn columnCnpjCpfEmitente;
            private global::System.Data.DataColumn columnCodigoBarra;
            private global::System.Data.DataColumn columnCodigoReceita;
            private global::System.Data.DataColumn columnConvenioProtocolo;
            private global::System.Data.DataColumn columnDocumentoOrigem;
            private global::System.Data.DataColumn columnDtVencimento;
            private global::System.Data.DataColumn columnEnderecoEmitente;
            private global::System.Data.DataColumn columnFoneEmitente;
            private global::System.Data.DataColumn columnJuros;
            private global::System.Data.DataColumn columnLinhaDigitavel;
            private global::System.Data.DataColumn columnMulta;
            private global::System.Data.DataColumn columnMunicipioDestinatario;
            private global::System.Data.DataColumn columnMunicipioEmitente;
            private global::System.Data.DataColumn columnNumeroControle;
            private global::System.Data.DataColumn columnParcela;
            private global::System.Data.DataColumn columnPeriodoReferencia;
            private global::System.Data.DataColumn columnProduto;
            private global::System.Data.DataColumn columnRazaoSocialDestinatario;
            private global::System.Data.DataColumn columnRazaoSocialEmitente;
            private global::System.Data.DataColumn columnTotalReceber;
            private global::System.Data.DataColumn columnUfEmitente;
            private global::System.Data.DataColumn columnUfFavorecida;
            private global::System.Data.DataColumn columnValorPrincipal;

            public GuiaDataTable() {
                this.TableName = "Guia";
                this.BeginInit();
                this.InitClass();
                this.EndInit();
            }

            internal GuiaDataTable(global::System.Data.DataTable table) {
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

            protected GuiaDataTable(global::System.Runtime.Serialization.SerializationInfo info, global::System.Runtime.Serialization.StreamingContext context) : 
                    base(info, context) {
                this.InitVars();
            }
            public global::System.Data.DataColumn AtualizacaoMonetariaColumn { get { return this.columnAtualizacaoMonetaria; } }
            public global::System.Data.DataColumn CepEmitenteColumn { get { return this.columnCepEmitente; } }
            public global::System.Data.DataColumn CnpjCpfDestinatarioColumn { get { return this.columnCnpjCpfDestinatario; } }
            public global::System.Data.DataColumn CnpjCpfEmitenteColumn { get { return this.columnCnpjCpfEmitente; } }
            public global::System.Data.DataColumn CodigoBarraColumn { get { return this.columnCodigoBarra; } }
            public global::System.Data.DataColumn CodigoReceitaColumn { get { return this.columnCodigoReceita; } }
            public global::System.Data.DataColumn ConvenioProtocoloColumn { get { return this.columnConvenioProtocolo; } }
            public global::System.Data.DataColumn DocumentoOrigemColumn { get { return this.columnDocumentoOrigem; } }
            public global::System.Data.DataColumn DtVencimentoColumn { get { return this.columnDtVencimento; } }
            public global::System.Data.DataColumn EnderecoEmitenteColumn { get { return this.columnEnderecoEmitente; } }
            public global::System.Data.DataColumn FoneEmitenteColumn { get { return this.columnFoneEmitente; } }
            public global::System.Data.DataColumn JurosColumn { get { return this.columnJuros; } }
            public global::System.Data.DataColumn LinhaDigitavelColumn { get { return this.columnLinhaDigitavel; } }
            public global::System.Data.DataColumn MultaColumn { get { return this.columnMulta; } }
            public global::System.Data.DataColumn MunicipioDestinatarioColumn { get { return this.columnMunicipioDestinatario; } }
            public global::System.Data.DataColumn MunicipioEmitenteColumn { get { return this.columnMunicipioEmitente; } }
            public global::System.Data.DataColumn NumeroControleColumn { get { return this.columnNumeroControle; } }
            public global::System.Data.DataColumn ParcelaColumn { get { return this.columnParcela; } }
            public global::System.Data.DataColumn PeriodoReferenciaColumn { get { return this.columnPeriodoReferencia; } }
            public global::System.Data.DataColumn ProdutoColumn { get { return this.columnProduto; } }
            public global::System.Data.DataColumn RazaoSocialDestinatarioColumn { get { return this.columnRazaoSocialDestinatario; } }
            public global::System.Data.DataColumn RazaoSocialEmitenteColumn { get { return this.columnRazaoSocialEmitente; } }
            public global::System.Data.DataColumn TotalReceberColumn { get { return this.columnTotalReceber; } }
            public global::System.Data.DataColumn UfEmitenteColumn { get { return this.columnUfEmitente; } }
            public global::System.Data.DataColumn UfFavorecidaColumn { get { return this.columnUfFavorecida; } }
            public global::System.Data.DataColumn ValorPrincipalColumn { get { return this.columnValorPrincipal; } }

            [global::System.ComponentModel.Browsable(false)]
            public int Count {
                get {
                    return this.Rows.Count;
                }
            }

            public GuiaRow this[int index] {
                get {
                    return ((GuiaRow)(this.Rows[index]));
                }
            }

            public void AddGuiaRow(GuiaRow row) {
                this.Rows.Add(row);
            }

            public override global::System.Data.DataTable Clone() {
                GuiaDataTable cln = ((GuiaDataTable)(base.Clone()));
                cln.InitVars();
                return cln;
            }

            protected override global::System.Data.DataTable CreateInstance() {
                return new GuiaDataTable();
            }

            internal void InitVars() {
                this.columnAtualizacaoMonetaria = base.Columns["AtualizacaoMonetaria"];
                this.columnCepEmitente = base.Columns["CepEmitente"];
                this.columnCnpjCpfDestinatario = base.Columns["CnpjCpfDestinatario"];
                this.columnCnpjCpfEmitente = base.Columns["CnpjCpfEmitente"];
                this.columnCodigoBarra = base.Columns["CodigoBarra"];
                this.columnCodigoReceita = base.Columns["CodigoReceita"];
                this.columnConvenioProtocolo = base.Columns["ConvenioProtocolo"];
                this.columnDocumentoOrigem = base.Columns["DocumentoOrigem"];
                this.columnDtVencimento = base.Columns["DtVencimento"];
                this.columnEnderecoEmitente = base.Columns["EnderecoEmitente"];
                this.columnFoneEmitente = base.Columns["FoneEmitente"];
                this.columnJuros = base.Columns["Juros"];
                this.columnLinhaDigitavel = base.Columns["LinhaDigitavel"];
                this.columnMulta = base.Columns["Multa"];
                this.columnMunicipioDestinatario = base.Columns["MunicipioDestinatario"];
                this.columnMunicipioEmitente = base.Columns["MunicipioEmitente"];
                this.columnNumeroControle = base.Columns["NumeroControle"];
                this.columnParcela = base.Columns["Parcela"];
                this.columnPeriodoReferencia = base.Columns["PeriodoReferencia"];
                this.columnProduto = base.Columns["Produto"];
                this.columnRazaoSocialDestinatario = base.Columns["RazaoSocialDestinatario"];
                this.columnRazaoSocialEmitente = base.Columns["RazaoSocialEmitente"];
                this.columnTotalReceber = base.Columns["TotalReceber"];
                this.columnUfEmitente = base.Columns["UfEmitente"];
                this.columnUfFavorecida = base.Columns["UfFavorecida"];
                this.columnValorPrincipal = base.Columns["ValorPrincipal"];
            }

            private void InitClass() {
                this.columnAtualizacaoMonetaria = new global::System.Data.DataColumn("AtualizacaoMonetaria", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnAtualizacaoMonetaria);
                this.columnCepEmitente = new global::System.Data.DataColumn("CepEmitente", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnCepEmitente);
                this.columnCnpjCpfDestinatario = new global::System.Data.DataColumn("CnpjCpfDestinatario", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnCnpjCpfDestinatario);
                this.columnCnpjCpfEmitente = new global::System.Data.DataColumn("CnpjCpfEmitente", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnCnpjCpfEmitente);
                this.columnCodigoBarra = new global::System.Data.DataColumn("CodigoBarra", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnCodigoBarra);
                this.columnCodigoReceita = new global::System.Data.DataColumn("CodigoReceita", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnCodigoReceita);
                this.columnConvenioProtocolo = new global::System.Data.DataColumn("ConvenioProtocolo", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnConvenioProtocolo);
                this.columnDocumentoOrigem = new global::System.Data.DataColumn("DocumentoOrigem", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnDocumentoOrigem);
                this.columnDtVencimento = new global::System.Data.DataColumn("DtVencimento", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnDtVencimento);
                this.columnEnderecoEmitente = new global::System.Data.DataColumn("EnderecoEmitente", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnEnderecoEmitente);
                this.columnFoneEmitente = new global::System.Data.DataColumn("FoneEmitente", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnFoneEmitente);
                this.columnJuros = new global::System.Data.DataColumn("Juros", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnJuros);
                this.columnLinhaDigitavel = new global::System.Data.DataColumn("LinhaDigitavel", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnLinhaDigitavel);
                this.columnMulta = new global::System.Data.DataColumn("Multa", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnMulta);
                this.columnMunicipioDestinatario = new global::System.Data.DataColumn("MunicipioDestinatario", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnMunicipioDestinatario);
                this.columnMunicipioEmitente = new global::System.Data.DataColumn("MunicipioEmitente", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnMunicipioEmitente);
                this.columnNumeroControle = new global::System.Data.DataColumn("NumeroControle", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnNumeroControle);
                this.columnParcela = new global::System.Data.DataColumn("Parcela", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnParcela);
                this.columnPeriodoReferencia = new global::System.Data.DataColumn("PeriodoReferencia", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnPeriodoReferencia);
                this.columnProduto = new global::System.Data.DataColumn("Produto", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnProduto);
                this.columnRazaoSocialDestinatario = new global::System.Data.DataColumn("RazaoSocialDestinatario", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnRazaoSocialDestinatario);
                this.columnRazaoSocialEmitente = new global::System.Data.DataColumn("RazaoSocialEmitente", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnRazaoSocialEmitente);
                this.columnTotalReceber = new global::System.Data.DataColumn("TotalReceber", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnTotalReceber);
                this.columnUfEmitente = new global::System.Data.DataColumn("UfEmitente", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnUfEmitente);
                this.columnUfFavorecida = new global::System.Data.DataColumn("UfFavorecida", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnUfFavorecida);
                this.columnValorPrincipal = new global::System.Data.DataColumn("ValorPrincipal", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnValorPrincipal);
            }

            public GuiaRow NewGuiaRow() {
                return ((GuiaRow)(this.NewRow()));
            }

            protected override global::System.Data.DataRow NewRowFromBuilder(global::System.Data.DataRowBuilder builder) {
                return new GuiaRow(builder);
            }

            protected override global::System.Type GetRowType() {
                return typeof(GuiaRow);
            }
        }

        /// <summary>
        ///Represents strongly named DataRow class.
        ///</summary>
        public partial class GuiaRow : global::System.Data.DataRow {

            private GuiaDataTable tableGuia;

            internal GuiaRow(global::System.Data.DataRowBuilder rb) : 
                    base(rb) {
                this.tableGuia = ((GuiaDataTable)(this.Table));
            }
            public string AtualizacaoMonetaria { get { return ((string)(this[this.tableGuia.AtualizacaoMonetariaColumn])); } set { this[this.tableGuia.AtualizacaoMonetariaColumn] = value; } }
            public string CepEmitente { get { return ((string)(this[this.tableGuia.CepEmitenteColumn])); } set { this[this.tableGuia.CepEmitenteColumn] = value; } }
            public string CnpjCpfDestinatario { get { return ((string)(this[this.tableGuia.CnpjCpfDestinatarioColumn])); } set { this[this.tableGuia.CnpjCpfDestinatarioColumn] = value; } }
            public string CnpjCpfEmitente { get { return ((string)(this[this.tableGuia.CnpjCpfEmitenteColumn])); } set { this[this.tableGuia.CnpjCpfEmitenteColumn] = value; } }
            public string CodigoBarra { get { return ((string)(this[this.tableGuia.CodigoBarraColumn])); } set { this[this.tableGuia.CodigoBarraColumn] = value; } }
            public string CodigoReceita { get { return ((string)(this[this.tableGuia.CodigoReceitaColumn])); } set { this[this.tableGuia.CodigoReceitaColumn] = value; } }
            public string ConvenioProtocolo { get { return ((string)(this[this.tableGuia.ConvenioProtocoloColumn])); } set { this[this.tableGuia.ConvenioProtocoloColumn] = value; } }
            public string DocumentoOrigem { get { return ((string)(this[this.tableGuia.DocumentoOrigemColumn])); } set { this[this.tableGuia.DocumentoOrigemColumn] = value; } }
            public string DtVencimento { get { return ((string)(this[this.tableGuia.DtVencimentoColumn])); } set { this[this.tableGuia.DtVencimentoColumn] = value; } }
            public string EnderecoEmitente { get { return ((string)(this[this.tableGuia.EnderecoEmitenteColumn])); } set { this[this.tableGuia.EnderecoEmitenteColumn] = value; } }
            public string FoneEmitente { get { return ((string)(this[this.tableGuia.FoneEmitenteColumn])); } set { this[this.tableGuia.FoneEmitenteColumn] = value; } }
            public string Juros { get { return ((string)(this[this.tableGuia.JurosColumn])); } set { this[this.tableGuia.JurosColumn] = value; } }
            public string LinhaDigitavel { get { return ((string)(this[this.tableGuia.LinhaDigitavelColumn])); } set { this[this.tableGuia.LinhaDigitavelColumn] = value; } }
            public string Multa { get { return ((string)(this[this.tableGuia.MultaColumn])); } set { this[this.tableGuia.MultaColumn] = value; } }
            public string MunicipioDestinatario { get { return ((string)(this[this.tableGuia.MunicipioDestinatarioColumn])); } set { this[this.tableGuia.MunicipioDestinatarioColumn] = value; } }
            public string MunicipioEmitente { get { return ((string)(this[this.tableGuia.MunicipioEmitenteColumn])); } set { this[this.tableGuia.MunicipioEmitenteColumn] = value; } }
            public string NumeroControle { get { return ((string)(this[this.tableGuia.NumeroControleColumn])); } set { this[this.tableGuia.NumeroControleColumn] = value; } }
            public string Parcela { get { return ((string)(this[this.tableGuia.ParcelaColumn])); } set { this[this.tableGuia.ParcelaColumn] = value; } }
            public string PeriodoReferencia { get { return ((string)(this[this.tableGuia.PeriodoReferenciaColumn])); } set { this[this.tableGuia.PeriodoReferenciaColumn] = value; } }
            public string Produto { get { return ((string)(this[this.tableGuia.ProdutoColumn])); } set { this[this.tableGuia.ProdutoColumn] = value; } }
            public string RazaoSocialDestinatario { get { return ((string)(this[this.tableGuia.RazaoSocialDestinatarioColumn])); } set { this[this.tableGuia.RazaoSocialDestinatarioColumn] = value; } }
            public string RazaoSocialEmitente { get { return ((string)(this[this.tableGuia.RazaoSocialEmitenteColumn])); } set { this[this.tableGuia.RazaoSocialEmitenteColumn] = value; } }
            public string TotalReceber { get { return ((string)(this[this.tableGuia.TotalReceberColumn])); } set { this[this.tableGuia.TotalReceberColumn] = value; } }
            public string UfEmitente { get { return ((string)(this[this.tableGuia.UfEmitenteColumn])); } set { this[this.tableGuia.UfEmitenteColumn] = value; } }
            public string UfFavorecida { get { return ((string)(this[this.tableGuia.UfFavorecidaColumn])); } set { this[this.tableGuia.UfFavorecidaColumn] = value; } }
            public string ValorPrincipal { get { return ((string)(this[this.tableGuia.ValorPrincipalColumn])); } set { this[this.tableGuia.ValorPrincipalColumn] = value; } }
        }

        /// <summary>
        ///Row event argument class
        ///</summary>
        public class GuiaRowChangeEvent : global::System.EventArgs {

            public GuiaRowChangeEvent(GuiaRow row, global::System.Data.DataRowAction action) {
                this.Row = row;
                this.Action = action;
            }

            public GuiaRow Row { get; private set; }

            public global::System.Data.DataRowAction Action { get; private set; }
        }
    }
}
