#pragma warning disable 1591

namespace MelleVik.Danfe.Relatorio {
    
    
    /// <summary>
    ///Represents a strongly typed in-memory cache of data.
    ///</summary>
    [global::System.Serializable()]
    [global::System.ComponentModel.DesignerCategoryAttribute("code")]
    [global::System.ComponentModel.ToolboxItem(true)]
    [global::System.Xml.Serialization.XmlSchemaProviderAttribute("GetTypedDataSetSchema")]
    [global::System.Xml.Serialization.XmlRootAttribute("DataSetDanfe")]
    [global::System.ComponentModel.Design.HelpKeywordAttribute("vs.data.DataSet")]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Design.TypedDataSetGenerator", "2.0.0.0")]
    public partial class DataSetDanfe : global::System.Data.DataSet {
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Design.TypedDataSetGenerator", "2.0.0.0")]
        [global::System.Serializable()]
        [global::System.Xml.Serialization.XmlSchemaProviderAttribute("GetTypedTableSchema")]
        public partial class IPIDataTable : global::System.Data.TypedTableBase<IPIRow> {
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public static global::System.Xml.Schema.XmlSchemaComplexType GetTypedTableSchema(global::System.Xml.Schema.XmlSchemaSet xs) {
                global::System.Xml.Schema.XmlSchemaComplexType type = new global::System.Xml.Schema.XmlSchemaComplexType();
                global::System.Xml.Schema.XmlSchemaSequence sequence = new global::System.Xml.Schema.XmlSchemaSequence();
                DataSetDanfe ds = new DataSetDanfe();
                global::System.Xml.Schema.XmlSchemaAny any1 = new global::System.Xml.Schema.XmlSchemaAny();
                any1.Namespace = "http://www.w3.org/2001/XMLSchema";
                any1.MinOccurs = new decimal(0);
                any1.MaxOccurs = decimal.MaxValue;
                any1.ProcessContents = global::System.Xml.Schema.XmlSchemaContentProcessing.Lax;
                sequence.Items.Add(any1);
                global::System.Xml.Schema.XmlSchemaAny any2 = new global::System.Xml.Schema.XmlSchemaAny();
                any2.Namespace = "urn:schemas-microsoft-com:xml-diffgram-v1";
                any2.MinOccurs = new decimal(1);
                any2.ProcessContents = global::System.Xml.Schema.XmlSchemaContentProcessing.Lax;
                sequence.Items.Add(any2);
                global::System.Xml.Schema.XmlSchemaAttribute attribute1 = new global::System.Xml.Schema.XmlSchemaAttribute();
                attribute1.Name = "namespace";
                attribute1.FixedValue = ds.Namespace;
                type.Attributes.Add(attribute1);
                global::System.Xml.Schema.XmlSchemaAttribute attribute2 = new global::System.Xml.Schema.XmlSchemaAttribute();
                attribute2.Name = "tableTypeName";
                attribute2.FixedValue = "IPIDataTable";
                type.Attributes.Add(attribute2);
                type.Particle = sequence;
                global::System.Xml.Schema.XmlSchema dsSchema = ds.GetSchemaSerializable();
                if (xs.Contains(dsSchema.TargetNamespace)) {
                    global::System.IO.MemoryStream s1 = new global::System.IO.MemoryStream();
                    global::System.IO.MemoryStream s2 = new global::System.IO.MemoryStream();
                    try {
                        global::System.Xml.Schema.XmlSchema schema = null;
                        dsSchema.Write(s1);
                        for (global::System.Collections.IEnumerator schemas = xs.Schemas(dsSchema.TargetNamespace).GetEnumerator(); schemas.MoveNext(); ) {
                            schema = ((global::System.Xml.Schema.XmlSchema)(schemas.Current));
                            s2.SetLength(0);
                            schema.Write(s2);
                            if ((s1.Length == s2.Length)) {
                                s1.Position = 0;
                                s2.Position = 0;
                                for (; ((s1.Position != s1.Length) 
                                            && (s1.ReadByte() == s2.ReadByte())); ) {
                                    ;
                                }
                                if ((s1.Position == s1.Length)) {
                                    return type;
                                }
                            }
                        }
                    }
                    finally {
                        if ((s1 != null)) {
                            s1.Close();
                        }
                        if ((s2 != null)) {
                            s2.Close();
                        }
                    }
                }
                xs.Add(dsSchema);
                return type;
            }
        }

        /// <summary>
        ///Represents strongly named DataRow class.
        ///</summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Design.TypedDataSetGenerator", "2.0.0.0")]
        public class NotaFiscalRow : global::System.Data.DataRow {
            
            private NotaFiscalDataTable tableNotaFiscal;
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            internal NotaFiscalRow(global::System.Data.DataRowBuilder rb) : 
                    base(rb) {
                this.tableNotaFiscal = ((NotaFiscalDataTable)(this.Table));
            }
                        
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public string IdNotaFiscal {
                get {
                    return ((string)(this[this.tableNotaFiscal.IdNotaFiscalColumn]));
                }
                set {
                    this[this.tableNotaFiscal.IdNotaFiscalColumn] = value;
                }
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public string ChaveAcesso {
                get {
                    try {
                        return ((string)(this[this.tableNotaFiscal.ChaveAcessoColumn]));
                    }
                    catch (global::System.InvalidCastException e) {
                        throw new global::System.Data.StrongTypingException("The value for column \'ChaveAcesso\' in table \'NotaFiscal\' is DBNull.", e);
                    }
                }
                set {
                    this[this.tableNotaFiscal.ChaveAcessoColumn] = value;
                }
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public string VersaoLayout {
                get {
                    try {
                        return ((string)(this[this.tableNotaFiscal.VersaoLayoutColumn]));
                    }
                    catch (global::System.InvalidCastException e) {
                        throw new global::System.Data.StrongTypingException("The value for column \'VersaoLayout\' in table \'NotaFiscal\' is DBNull.", e);
                    }
                }
                set {
                    this[this.tableNotaFiscal.VersaoLayoutColumn] = value;
                }
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public string Pagina {
                get {
                    return ((string)(this[this.tableNotaFiscal.PaginaColumn]));
                }
                set {
                    this[this.tableNotaFiscal.PaginaColumn] = value;
                }
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public string ChaveAcessoContingencia {
                get {
                    try {
                        return ((string)(this[this.tableNotaFiscal.ChaveAcessoContingenciaColumn]));
                    }
                    catch (global::System.InvalidCastException e) {
                        throw new global::System.Data.StrongTypingException("The value for column \'ChaveAcessoContingencia\' in table \'NotaFiscal\' is DBNull.", e);
                    }
                }
                set {
                    this[this.tableNotaFiscal.ChaveAcessoContingenciaColumn] = value;
                }
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public string DataRecebimento {
                get {
                    try {
                        return ((string)(this[this.tableNotaFiscal.DataRecebimentoColumn]));
                    }
                    catch (global::System.InvalidCastException e) {
                        throw new global::System.Data.StrongTypingException("The value for column \'DataRecebimento\' in table \'NotaFiscal\' is DBNull.", e);
                    }
                }
                set {
                    this[this.tableNotaFiscal.DataRecebimentoColumn] = value;
                }
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public string NumeroProtocolo {
                get {
                    try {
                        return ((string)(this[this.tableNotaFiscal.NumeroProtocoloColumn]));
                    }
                    catch (global::System.InvalidCastException e) {
                        throw new global::System.Data.StrongTypingException("The value for column \'NumeroProtocolo\' in table \'NotaFiscal\' is DBNull.", e);
                    }
                }
                set {
                    this[this.tableNotaFiscal.NumeroProtocoloColumn] = value;
                }
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public byte[] CodigoBarraChaveAcesso {
                get {
                    try {
                        return ((byte[])(this[this.tableNotaFiscal.CodigoBarraChaveAcessoColumn]));
                    }
                    catch (global::System.InvalidCastException e) {
                        throw new global::System.Data.StrongTypingException("The value for column \'CodigoBarraChaveAcesso\' in table \'NotaFiscal\' is DBNull.", e);
                    }
                }
                set {
                    this[this.tableNotaFiscal.CodigoBarraChaveAcessoColumn] = value;
                }
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public byte[] CodigoBarraChaveAcessoContingencia {
                get {
                    try {
                        return ((byte[])(this[this.tableNotaFiscal.CodigoBarraChaveAcessoContingenciaColumn]));
                    }
                    catch (global::System.InvalidCastException e) {
                        throw new global::System.Data.StrongTypingException("The value for column \'CodigoBarraChaveAcessoContingencia\' in table \'NotaFiscal\' is DBNull.", e);
                    }
                }
                set {
                    this[this.tableNotaFiscal.CodigoBarraChaveAcessoContingenciaColumn] = value;
                }
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public string TotalPaginas {
                get {
                    if (this.IsTotalPaginasNull()) {
                        return string.Empty;
                    }
                    else {
                        return ((string)(this[this.tableNotaFiscal.TotalPaginasColumn]));
                    }
                }
                set {
                    this[this.tableNotaFiscal.TotalPaginasColumn] = value;
                }
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public bool IsChaveAcessoNull() {
                return this.IsNull(this.tableNotaFiscal.ChaveAcessoColumn);
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public void SetChaveAcessoNull() {
                this[this.tableNotaFiscal.ChaveAcessoColumn] = global::System.Convert.DBNull;
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public bool IsVersaoLayoutNull() {
                return this.IsNull(this.tableNotaFiscal.VersaoLayoutColumn);
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public void SetVersaoLayoutNull() {
                this[this.tableNotaFiscal.VersaoLayoutColumn] = global::System.Convert.DBNull;
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public bool IsChaveAcessoContingenciaNull() {
                return this.IsNull(this.tableNotaFiscal.ChaveAcessoContingenciaColumn);
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public void SetChaveAcessoContingenciaNull() {
                this[this.tableNotaFiscal.ChaveAcessoContingenciaColumn] = global::System.Convert.DBNull;
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public bool IsDataRecebimentoNull() {
                return this.IsNull(this.tableNotaFiscal.DataRecebimentoColumn);
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public void SetDataRecebimentoNull() {
                this[this.tableNotaFiscal.DataRecebimentoColumn] = global::System.Convert.DBNull;
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public bool IsNumeroProtocoloNull() {
                return this.IsNull(this.tableNotaFiscal.NumeroProtocoloColumn);
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public void SetNumeroProtocoloNull() {
                this[this.tableNotaFiscal.NumeroProtocoloColumn] = global::System.Convert.DBNull;
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public bool IsCodigoBarraChaveAcessoNull() {
                return this.IsNull(this.tableNotaFiscal.CodigoBarraChaveAcessoColumn);
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public void SetCodigoBarraChaveAcessoNull() {
                this[this.tableNotaFiscal.CodigoBarraChaveAcessoColumn] = global::System.Convert.DBNull;
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public bool IsCodigoBarraChaveAcessoContingenciaNull() {
                return this.IsNull(this.tableNotaFiscal.CodigoBarraChaveAcessoContingenciaColumn);
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public void SetCodigoBarraChaveAcessoContingenciaNull() {
                this[this.tableNotaFiscal.CodigoBarraChaveAcessoContingenciaColumn] = global::System.Convert.DBNull;
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public bool IsTotalPaginasNull() {
                return this.IsNull(this.tableNotaFiscal.TotalPaginasColumn);
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public void SetTotalPaginasNull() {
                this[this.tableNotaFiscal.TotalPaginasColumn] = global::System.Convert.DBNull;
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public ExportacaoRow[] GetExportacaoRows() {
                if ((this.Table.ChildRelations["FK_NotaFiscal_Exportacao"] == null)) {
                    return new ExportacaoRow[0];
                }
                else {
                    return ((ExportacaoRow[])(base.GetChildRows(this.Table.ChildRelations["FK_NotaFiscal_Exportacao"])));
                }
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public ObservacoesRow[] GetObservacoesRows() {
                if ((this.Table.ChildRelations["FK_NotaFiscal_Observacoes"] == null)) {
                    return new ObservacoesRow[0];
                }
                else {
                    return ((ObservacoesRow[])(base.GetChildRows(this.Table.ChildRelations["FK_NotaFiscal_Observacoes"])));
                }
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public InformacaoAdicionalRow[] GetInformacaoAdicionalRows() {
                if ((this.Table.ChildRelations["FK_NotaFiscal_InformacaoAdicional"] == null)) {
                    return new InformacaoAdicionalRow[0];
                }
                else {
                    return ((InformacaoAdicionalRow[])(base.GetChildRows(this.Table.ChildRelations["FK_NotaFiscal_InformacaoAdicional"])));
                }
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public DuplicatasRow[] GetDuplicatasRows() {
                if ((this.Table.ChildRelations["FK_NotaFiscal_Duplicatas"] == null)) {
                    return new DuplicatasRow[0];
                }
                else {
                    return ((DuplicatasRow[])(base.GetChildRows(this.Table.ChildRelations["FK_NotaFiscal_Duplicatas"])));
                }
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public FaturaRow[] GetFaturaRows() {
                if ((this.Table.ChildRelations["FK_NotaFiscal_Fatura"] == null)) {
                    return new FaturaRow[0];
                }
                else {
                    return ((FaturaRow[])(base.GetChildRows(this.Table.ChildRelations["FK_NotaFiscal_Fatura"])));
                }
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public VolumesRow[] GetVolumesRows() {
                if ((this.Table.ChildRelations["FK_NotaFiscal_Volumes"] == null)) {
                    return new VolumesRow[0];
                }
                else {
                    return ((VolumesRow[])(base.GetChildRows(this.Table.ChildRelations["FK_NotaFiscal_Volumes"])));
                }
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public TransportadoraRow[] GetTransportadoraRows() {
                if ((this.Table.ChildRelations["FK_NotaFiscal_Transportadora"] == null)) {
                    return new TransportadoraRow[0];
                }
                else {
                    return ((TransportadoraRow[])(base.GetChildRows(this.Table.ChildRelations["FK_NotaFiscal_Transportadora"])));
                }
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public TotalRetencoesRow[] GetTotalRetencoesRows() {
                if ((this.Table.ChildRelations["FK_NotaFiscal_TotalRetencoes"] == null)) {
                    return new TotalRetencoesRow[0];
                }
                else {
                    return ((TotalRetencoesRow[])(base.GetChildRows(this.Table.ChildRelations["FK_NotaFiscal_TotalRetencoes"])));
                }
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public TotalISSQNRow[] GetTotalISSQNRows() {
                if ((this.Table.ChildRelations["FK_NotaFiscal_TotalISSQN"] == null)) {
                    return new TotalISSQNRow[0];
                }
                else {
                    return ((TotalISSQNRow[])(base.GetChildRows(this.Table.ChildRelations["FK_NotaFiscal_TotalISSQN"])));
                }
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public TotalICMSRow[] GetTotalICMSRows() {
                if ((this.Table.ChildRelations["FK_NotaFiscal_TotalICMS"] == null)) {
                    return new TotalICMSRow[0];
                }
                else {
                    return ((TotalICMSRow[])(base.GetChildRows(this.Table.ChildRelations["FK_NotaFiscal_TotalICMS"])));
                }
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public LocalEntregaRow[] GetLocalEntregaRows() {
                if ((this.Table.ChildRelations["FK_NotaFiscal_LocalEntrega"] == null)) {
                    return new LocalEntregaRow[0];
                }
                else {
                    return ((LocalEntregaRow[])(base.GetChildRows(this.Table.ChildRelations["FK_NotaFiscal_LocalEntrega"])));
                }
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public LocalRetiradaRow[] GetLocalRetiradaRows() {
                if ((this.Table.ChildRelations["FK_NotaFiscal_LocalRetirada"] == null)) {
                    return new LocalRetiradaRow[0];
                }
                else {
                    return ((LocalRetiradaRow[])(base.GetChildRows(this.Table.ChildRelations["FK_NotaFiscal_LocalRetirada"])));
                }
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public DestinatarioRow[] GetDestinatarioRows() {
                if ((this.Table.ChildRelations["FK_NotaFiscal_Destinatario"] == null)) {
                    return new DestinatarioRow[0];
                }
                else {
                    return ((DestinatarioRow[])(base.GetChildRows(this.Table.ChildRelations["FK_NotaFiscal_Destinatario"])));
                }
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public EmitenteRow[] GetEmitenteRows() {
                if ((this.Table.ChildRelations["FK_NotaFiscal_Emitente"] == null)) {
                    return new EmitenteRow[0];
                }
                else {
                    return ((EmitenteRow[])(base.GetChildRows(this.Table.ChildRelations["FK_NotaFiscal_Emitente"])));
                }
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public IdentificacaoNFRow[] GetIdentificacaoNFRows() {
                if ((this.Table.ChildRelations["FK_NotaFiscal_IdentificacaoNF"] == null)) {
                    return new IdentificacaoNFRow[0];
                }
                else {
                    return ((IdentificacaoNFRow[])(base.GetChildRows(this.Table.ChildRelations["FK_NotaFiscal_IdentificacaoNF"])));
                }
            }
        }

        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Design.TypedDataSetGenerator", "2.0.0.0")]
        public partial class IdentificacaoNFRow : global::System.Data.DataRow {
            
            private IdentificacaoNFDataTable tableIdentificacaoNF;
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            internal IdentificacaoNFRow(global::System.Data.DataRowBuilder rb) : 
                    base(rb) {
                this.tableIdentificacaoNF = ((IdentificacaoNFDataTable)(this.Table));
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public string IdNotaFiscal {
                get {
                    return ((string)(this[this.tableIdentificacaoNF.IdNotaFiscalColumn]));
                }
                set {
                    this[this.tableIdentificacaoNF.IdNotaFiscalColumn] = value;
                }
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public string cUF {
                get {
                    try {
                        return ((string)(this[this.tableIdentificacaoNF.cUFColumn]));
                    }
                    catch (global::System.InvalidCastException e) {
                        throw new global::System.Data.StrongTypingException("The value for column \'cUF\' in table \'IdentificacaoNF\' is DBNull.", e);
                    }
                }
                set {
                    this[this.tableIdentificacaoNF.cUFColumn] = value;
                }
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public string cNF {
                get {
                    try {
                        return ((string)(this[this.tableIdentificacaoNF.cNFColumn]));
                    }
                    catch (global::System.InvalidCastException e) {
                        throw new global::System.Data.StrongTypingException("The value for column \'cNF\' in table \'IdentificacaoNF\' is DBNull.", e);
                    }
                }
                set {
                    this[this.tableIdentificacaoNF.cNFColumn] = value;
                }
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public string natOp {
                get {
                    try {
                        return ((string)(this[this.tableIdentificacaoNF.natOpColumn]));
                    }
                    catch (global::System.InvalidCastException e) {
                        throw new global::System.Data.StrongTypingException("The value for column \'natOp\' in table \'IdentificacaoNF\' is DBNull.", e);
                    }
                }
                set {
                    this[this.tableIdentificacaoNF.natOpColumn] = value;
                }
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public string indPag {
                get {
                    try {
                        return ((string)(this[this.tableIdentificacaoNF.indPagColumn]));
                    }
                    catch (global::System.InvalidCastException e) {
                        throw new global::System.Data.StrongTypingException("The value for column \'indPag\' in table \'IdentificacaoNF\' is DBNull.", e);
                    }
                }
                set {
                    this[this.tableIdentificacaoNF.indPagColumn] = value;
                }
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public string mod {
                get {
                    try {
                        return ((string)(this[this.tableIdentificacaoNF.modColumn]));
                    }
                    catch (global::System.InvalidCastException e) {
                        throw new global::System.Data.StrongTypingException("The value for column \'mod\' in table \'IdentificacaoNF\' is DBNull.", e);
                    }
                }
                set {
                    this[this.tableIdentificacaoNF.modColumn] = value;
                }
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public string serie {
                get {
                    try {
                        return ((string)(this[this.tableIdentificacaoNF.serieColumn]));
                    }
                    catch (global::System.InvalidCastException e) {
                        throw new global::System.Data.StrongTypingException("The value for column \'serie\' in table \'IdentificacaoNF\' is DBNull.", e);
                    }
                }
                set {
                    this[this.tableIdentificacaoNF.serieColumn] = value;
                }
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public string nNF {
                get {
                    try {
                        return ((string)(this[this.tableIdentificacaoNF.nNFColumn]));
                    }
                    catch (global::System.InvalidCastException e) {
                        throw new global::System.Data.StrongTypingException("The value for column \'nNF\' in table \'IdentificacaoNF\' is DBNull.", e);
                    }
                }
                set {
                    this[this.tableIdentificacaoNF.nNFColumn] = value;
                }
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public string dEmi {
                get {
                    try {
                        return ((string)(this[this.tableIdentificacaoNF.dEmiColumn]));
                    }
                    catch (global::System.InvalidCastException e) {
                        throw new global::System.Data.StrongTypingException("The value for column \'dEmi\' in table \'IdentificacaoNF\' is DBNull.", e);
                    }
                }
                set {
                    this[this.tableIdentificacaoNF.dEmiColumn] = value;
                }
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public string dSaiEmi {
                get {
                    try {
                        return ((string)(this[this.tableIdentificacaoNF.dSaiEmiColumn]));
                    }
                    catch (global::System.InvalidCastException e) {
                        throw new global::System.Data.StrongTypingException("The value for column \'dSaiEmi\' in table \'IdentificacaoNF\' is DBNull.", e);
                    }
                }
                set {
                    this[this.tableIdentificacaoNF.dSaiEmiColumn] = value;
                }
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public string tpNF {
                get {
                    try {
                        return ((string)(this[this.tableIdentificacaoNF.tpNFColumn]));
                    }
                    catch (global::System.InvalidCastException e) {
                        throw new global::System.Data.StrongTypingException("The value for column \'tpNF\' in table \'IdentificacaoNF\' is DBNull.", e);
                    }
                }
                set {
                    this[this.tableIdentificacaoNF.tpNFColumn] = value;
                }
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public string cMunFG {
                get {
                    try {
                        return ((string)(this[this.tableIdentificacaoNF.cMunFGColumn]));
                    }
                    catch (global::System.InvalidCastException e) {
                        throw new global::System.Data.StrongTypingException("The value for column \'cMunFG\' in table \'IdentificacaoNF\' is DBNull.", e);
                    }
                }
                set {
                    this[this.tableIdentificacaoNF.cMunFGColumn] = value;
                }
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public string tpImp {
                get {
                    try {
                        return ((string)(this[this.tableIdentificacaoNF.tpImpColumn]));
                    }
                    catch (global::System.InvalidCastException e) {
                        throw new global::System.Data.StrongTypingException("The value for column \'tpImp\' in table \'IdentificacaoNF\' is DBNull.", e);
                    }
                }
                set {
                    this[this.tableIdentificacaoNF.tpImpColumn] = value;
                }
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public string tpEmis {
                get {
                    try {
                        return ((string)(this[this.tableIdentificacaoNF.tpEmisColumn]));
                    }
                    catch (global::System.InvalidCastException e) {
                        throw new global::System.Data.StrongTypingException("The value for column \'tpEmis\' in table \'IdentificacaoNF\' is DBNull.", e);
                    }
                }
                set {
                    this[this.tableIdentificacaoNF.tpEmisColumn] = value;
                }
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public string cDV {
                get {
                    try {
                        return ((string)(this[this.tableIdentificacaoNF.cDVColumn]));
                    }
                    catch (global::System.InvalidCastException e) {
                        throw new global::System.Data.StrongTypingException("The value for column \'cDV\' in table \'IdentificacaoNF\' is DBNull.", e);
                    }
                }
                set {
                    this[this.tableIdentificacaoNF.cDVColumn] = value;
                }
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public string tpAmb {
                get {
                    try {
                        return ((string)(this[this.tableIdentificacaoNF.tpAmbColumn]));
                    }
                    catch (global::System.InvalidCastException e) {
                        throw new global::System.Data.StrongTypingException("The value for column \'tpAmb\' in table \'IdentificacaoNF\' is DBNull.", e);
                    }
                }
                set {
                    this[this.tableIdentificacaoNF.tpAmbColumn] = value;
                }
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public string finNFe {
                get {
                    try {
                        return ((string)(this[this.tableIdentificacaoNF.finNFeColumn]));
                    }
                    catch (global::System.InvalidCastException e) {
                        throw new global::System.Data.StrongTypingException("The value for column \'finNFe\' in table \'IdentificacaoNF\' is DBNull.", e);
                    }
                }
                set {
                    this[this.tableIdentificacaoNF.finNFeColumn] = value;
                }
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public string procEmi {
                get {
                    try {
                        return ((string)(this[this.tableIdentificacaoNF.procEmiColumn]));
                    }
                    catch (global::System.InvalidCastException e) {
                        throw new global::System.Data.StrongTypingException("The value for column \'procEmi\' in table \'IdentificacaoNF\' is DBNull.", e);
                    }
                }
                set {
                    this[this.tableIdentificacaoNF.procEmiColumn] = value;
                }
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public string verProc {
                get {
                    try {
                        return ((string)(this[this.tableIdentificacaoNF.verProcColumn]));
                    }
                    catch (global::System.InvalidCastException e) {
                        throw new global::System.Data.StrongTypingException("The value for column \'verProc\' in table \'IdentificacaoNF\' is DBNull.", e);
                    }
                }
                set {
                    this[this.tableIdentificacaoNF.verProcColumn] = value;
                }
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public string hSaiEmi {
                get {
                    try {
                        return ((string)(this[this.tableIdentificacaoNF.hSaiEmiColumn]));
                    }
                    catch (global::System.InvalidCastException e) {
                        throw new global::System.Data.StrongTypingException("The value for column \'hSaiEmi\' in table \'IdentificacaoNF\' is DBNull.", e);
                    }
                }
                set {
                    this[this.tableIdentificacaoNF.hSaiEmiColumn] = value;
                }
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public NotaFiscalRow NotaFiscalRow {
                get {
                    return ((NotaFiscalRow)(this.GetParentRow(this.Table.ParentRelations["FK_NotaFiscal_IdentificacaoNF"])));
                }
                set {
                    this.SetParentRow(value, this.Table.ParentRelations["FK_NotaFiscal_IdentificacaoNF"]);
                }
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public bool IscUFNull() {
                return this.IsNull(this.tableIdentificacaoNF.cUFColumn);
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public void SetcUFNull() {
                this[this.tableIdentificacaoNF.cUFColumn] = global::System.Convert.DBNull;
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public bool IscNFNull() {
                return this.IsNull(this.tableIdentificacaoNF.cNFColumn);
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public void SetcNFNull() {
                this[this.tableIdentificacaoNF.cNFColumn] = global::System.Convert.DBNull;
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public bool IsnatOpNull() {
                return this.IsNull(this.tableIdentificacaoNF.natOpColumn);
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public void SetnatOpNull() {
                this[this.tableIdentificacaoNF.natOpColumn] = global::System.Convert.DBNull;
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public bool IsindPagNull() {
                return this.IsNull(this.tableIdentificacaoNF.indPagColumn);
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public void SetindPagNull() {
                this[this.tableIdentificacaoNF.indPagColumn] = global::System.Convert.DBNull;
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public bool IsmodNull() {
                return this.IsNull(this.tableIdentificacaoNF.modColumn);
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public void SetmodNull() {
                this[this.tableIdentificacaoNF.modColumn] = global::System.Convert.DBNull;
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public bool IsserieNull() {
                return this.IsNull(this.tableIdentificacaoNF.serieColumn);
            }
        }
    }
}

#pragma warning restore 1591
