#pragma warning disable 1591

namespace MelleVik.Danfe.Relatorio {
    
    
    /// <summary>
    ///Represents a strongly typed in-memory cache of data.
    ///</summary>
    public partial class DataSetDanfe : global::System.Data.DataSet {
        /// <summary>
        ///Represents strongly named DataRow class.
        ///</summary>
        public partial class VolumesRow : global::System.Data.DataRow {

            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public NotaFiscalRow NotaFiscalRow {
                get {
                    return ((NotaFiscalRow)(this.GetParentRow(this.Table.ParentRelations["FK_NotaFiscal_Volumes"])));
                }
                set {
                    this.SetParentRow(value, this.Table.ParentRelations["FK_NotaFiscal_Volumes"]);
                }
            }

            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public bool IsqVolNull() {
                return this.IsNull(this.tableVolumes.qVolColumn);
            }

            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public void SetqVolNull() {
                this[this.tableVolumes.qVolColumn] = global::System.Convert.DBNull;
            }

            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public bool IsespNull() {
                return this.IsNull(this.tableVolumes.espColumn);
            }

            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public void SetespNull() {
                this[this.tableVolumes.espColumn] = global::System.Convert.DBNull;
            }

            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public bool IsmarcaNull() {
                return this.IsNull(this.tableVolumes.marcaColumn);
            }

            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public void SetmarcaNull() {
                this[this.tableVolumes.marcaColumn] = global::System.Convert.DBNull;
            }

            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public bool IsnVolNull() {
                return this.IsNull(this.tableVolumes.nVolColumn);
            }

            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public void SetnVolNull() {
                this[this.tableVolumes.nVolColumn] = global::System.Convert.DBNull;
            }

            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public bool IspesoLNull() {
                return this.IsNull(this.tableVolumes.pesoLColumn);
            }

            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public void SetpesoLNull() {
                this[this.tableVolumes.pesoLColumn] = global::System.Convert.DBNull;
            }

            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public bool IspesoBNull() {
                return this.IsNull(this.tableVolumes.pesoBColumn);
            }

            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public void SetpesoBNull() {
                this[this.tableVolumes.pesoBColumn] = global::System.Convert.DBNull;
            }

            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public LacresRow[] GetLacresRows() {
                if ((this.Table.ChildRelations["FK_Volumes_Lacres"] == null)) {
                    return new LacresRow[0];
                }
                else {
                    return ((LacresRow[])(this.GetChildRows(this.Table.ChildRelations["FK_Volumes_Lacres"])));
                }
            }
        }
        
        /// <summary>
        ///Represents strongly named DataRow class.
        ///</summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Design.TypedDataSetGenerator", "2.0.0.0")]
        public class LacresRow : global::System.Data.DataRow {
            private LacresDataTable tableLacres;

            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            internal LacresRow(global::System.Data.DataRowBuilder rb) : 
                    base(rb) {
                this.tableLacres = ((LacresDataTable)(this.Table));
            }

            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public string IdNotaFiscal {
                get {
                    return ((string)(this[this.tableLacres.IdNotaFiscalColumn]));
                }
                set {
                    this[this.tableLacres.IdNotaFiscalColumn] = value;
                }
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public string IdVolume {
                get {
                    return ((string)(this[this.tableLacres.IdVolumeColumn]));
                }
                set {
                    this[this.tableLacres.IdVolumeColumn] = value;
                }
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public string IdLacre {
                get {
                    return ((string)(this[this.tableLacres.IdLacreColumn]));
                }
                set {
                    this[this.tableLacres.IdLacreColumn] = value;
                }
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public string nLacre {
                get {
                    try {
                        return ((string)(this[this.tableLacres.nLacreColumn]));
                    }
                    catch (global::System.InvalidCastException e) {
                        throw new global::System.Data.StrongTypingException("The value for column \'nLacre\' in table \'Lacres\' is DBNull.", e);
                    }
                }
                set {
                    this[this.tableLacres.nLacreColumn] = value;
                }
            }

            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public VolumesRow VolumesRowParent {
                get {
                    return ((VolumesRow)(this.GetParentRow(this.Table.ParentRelations["FK_Volumes_Lacres"])));
                }
                set {
                    this.SetParentRow(value, this.Table.ParentRelations["FK_Volumes_Lacres"]);
                }
            }

            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public bool IsnLacreNull() {
                return this.IsNull(this.tableLacres.nLacreColumn);
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public void SetnLacreNull() {
                this[this.tableLacres.nLacreColumn] = global::System.Convert.DBNull;
            }
        }
        
        /// <summary>
        ///Represents strongly named DataRow class.
        ///</summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Design.TypedDataSetGenerator", "2.0.0.0")]
        public class FaturaRow : global::System.Data.DataRow {
            private FaturaDataTable tableFatura;

            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            internal FaturaRow(global::System.Data.DataRowBuilder rb) : 
                    base(rb) {
                this.tableFatura = ((FaturaDataTable)(this.Table));
            }

            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public string IdNotaFiscal {
                get {
                    return ((string)(this[this.tableFatura.IdNotaFiscalColumn]));
                }
                set {
                    this[this.tableFatura.IdNotaFiscalColumn] = value;
                }
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public string nFat {
                get {
                    try {
                        return ((string)(this[this.tableFatura.nFatColumn]));
                    }
                    catch (global::System.InvalidCastException e) {
                        throw new global::System.Data.StrongTypingException("The value for column \'nFat\' in table \'Fatura\' is DBNull.", e);
                    }
                }
                set {
                    this[this.tableFatura.nFatColumn] = value;
                }
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public string vOrig {
                get {
                    try {
                        return ((string)(this[this.tableFatura.vOrigColumn]));
                    }
                    catch (global::System.InvalidCastException e) {
                        throw new global::System.Data.StrongTypingException("The value for column \'vOrig\' in table \'Fatura\' is DBNull.", e);
                    }
                }
                set {
                    this[this.tableFatura.vOrigColumn] = value;
                }
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public string vDesc {
                get {
                    try {
                        return ((string)(this[this.tableFatura.vDescColumn]));
                    }
                    catch (global::System.InvalidCastException e) {
                        throw new global::System.Data.StrongTypingException("The value for column \'vDesc\' in table \'Fatura\' is DBNull.", e);
                    }
                }
                set {
                    this[this.tableFatura.vDescColumn] = value;
                }
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public string vLiq {
                get {
                    try {
                        return ((string)(this[this.tableFatura.vLiqColumn]));
                    }
                    catch (global::System.InvalidCastException e) {
                        throw new global::System.Data.StrongTypingException("The value for column \'vLiq\' in table \'Fatura\' is DBNull.", e);
                    }
                }
                set {
                    this[this.tableFatura.vLiqColumn] = value;
                }
            }

            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public NotaFiscalRow NotaFiscalRow {
                get {
                    return ((NotaFiscalRow)(this.GetParentRow(this.Table.ParentRelations["FK_NotaFiscal_Fatura"])));
                }
                set {
                    this.SetParentRow(value, this.Table.ParentRelations["FK_NotaFiscal_Fatura"]);
                }
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public bool IsnFatNull() {
                return this.IsNull(this.tableFatura.nFatColumn);
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public void SetnFatNull() {
                this[this.tableFatura.nFatColumn] = global::System.Convert.DBNull;
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public bool IsvOrigNull() {
                return this.IsNull(this.tableFatura.vOrigColumn);
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public void SetvOrigNull() {
                this[this.tableFatura.vOrigColumn] = global::System.Convert.DBNull;
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public bool IsvDescNull() {
                return this.IsNull(this.tableFatura.vDescColumn);
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public void SetvDescNull() {
                this[this.tableFatura.vDescColumn] = global::System.Convert.DBNull;
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public bool IsvLiqNull() {
                return this.IsNull(this.tableFatura.vLiqColumn);
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public void SetvLiqNull() {
                this[this.tableFatura.vLiqColumn] = global::System.Convert.DBNull;
            }
        }
        
        /// <summary>
        ///Represents strongly named DataRow class.
        ///</summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Design.TypedDataSetGenerator", "2.0.0.0")]
        public class DuplicatasRow : global::System.Data.DataRow {
            private DuplicatasDataTable tableDuplicatas;

            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            internal DuplicatasRow(global::System.Data.DataRowBuilder rb) : 
                    base(rb) {
                this.tableDuplicatas = ((DuplicatasDataTable)(this.Table));
            }

            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public string IdNotaFiscal {
                get {
                    return ((string)(this[this.tableDuplicatas.IdNotaFiscalColumn]));
                }
                set {
                    this[this.tableDuplicatas.IdNotaFiscalColumn] = value;
                }
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public string IdDuplicata {
                get {
                    return ((string)(this[this.tableDuplicatas.IdDuplicataColumn]));
                }
                set {
                    this[this.tableDuplicatas.IdDuplicataColumn] = value;
                }
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public string nDup {
                get {
                    try {
                        return ((string)(this[this.tableDuplicatas.nDupColumn]));
                    }
                    catch (global::System.InvalidCastException e) {
                        throw new global::System.Data.StrongTypingException("The value for column \'nDup\' in table \'Duplicatas\' is DBNull.", e);
                    }
                }
                set {
                    this[this.tableDuplicatas.nDupColumn] = value;
                }
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public string dVenc {
                get {
                    try {
                        return ((string)(this[this.tableDuplicatas.dVencColumn]));
                    }
                    catch (global::System.InvalidCastException e) {
                        throw new global::System.Data.StrongTypingException("The value for column \'dVenc\' in table \'Duplicatas\' is DBNull.", e);
                    }
                }
                set {
                    this[this.tableDuplicatas.dVencColumn] = value;
                }
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public string vDup {
                get {
                    try {
                        return ((string)(this[this.tableDuplicatas.vDupColumn]));
                    }
                    catch (global::System.InvalidCastException e) {
                        throw new global::System.Data.StrongTypingException("The value for column \'vDup\' in table \'Duplicatas\' is DBNull.", e);
                    }
                }
                set {
                    this[this.tableDuplicatas.vDupColumn] = value;
                }
            }

            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public NotaFiscalRow NotaFiscalRow {
                get {
                    return ((NotaFiscalRow)(this.GetParentRow(this.Table.ParentRelations["FK_NotaFiscal_Duplicatas"])));
                }
                set {
                    this.SetParentRow(value, this.Table.ParentRelations["FK_NotaFiscal_Duplicatas"]);
                }
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public bool IsnDupNull() {
                return this.IsNull(this.tableDuplicatas.nDupColumn);
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public void SetnDupNull() {
                this[this.tableDuplicatas.nDupColumn] = global::System.Convert.DBNull;
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public bool IsdVencNull() {
                return this.IsNull(this.tableDuplicatas.dVencColumn);
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public void SetdVencNull() {
                this[this.tableDuplicatas.dVencColumn] = global::System.Convert.DBNull;
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public bool IsvDupNull() {
                return this.IsNull(this.tableDuplicatas.vDupColumn);
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public void SetvDupNull() {
                this[this.tableDuplicatas.vDupColumn] = global::System.Convert.DBNull;
            }
        }
        
        /// <summary>
        ///Represents strongly named DataRow class.
        ///</summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Design.TypedDataSetGenerator", "2.0.0.0")]
        public class InformacaoAdicionalRow : global::System.Data.DataRow {
            private InformacaoAdicionalDataTable tableInformacaoAdicional;

            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            internal InformacaoAdicionalRow(global::System.Data.DataRowBuilder rb) : 
                    base(rb) {
                this.tableInformacaoAdicional = ((InformacaoAdicionalDataTable)(this.Table));
            }

            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public string IdNotaFiscal {
                get {
                    return ((string)(this[this.tableInformacaoAdicional.IdNotaFiscalColumn]));
                }
                set {
                    this[this.tableInformacaoAdicional.IdNotaFiscalColumn] = value;
                }
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public string infCpl {
                get {
                    try {
                        return ((string)(this[this.tableInformacaoAdicional.infCplColumn]));
                    }
                    catch (global::System.InvalidCastException e) {
                        throw new global::System.Data.StrongTypingException("The value for column \'infCpl\' in table \'InformacaoAdicional\' is DBNull.", e);
                    }
                }
                set {
                    this[this.tableInformacaoAdicional.infCplColumn] = value;
                }
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public string ObservacaoCorpoNota {
                get {
                    if ((this.IsObservacaoCorpoNotaNull() == true)) {
                        return string.Empty;
                    }
                    else {
                        return ((string)(this[this.tableInformacaoAdicional.ObservacaoCorpoNotaColumn]));
                    }
                }
                set {
                    this[this.tableInformacaoAdicional.ObservacaoCorpoNotaColumn] = value;
                }
            }

            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public NotaFiscalRow NotaFiscalRow {
                get {
                    return ((NotaFiscalRow)(this.GetParentRow(this.Table.ParentRelations["FK_NotaFiscal_InformacaoAdicional"])));
                }
                set {
                    this.SetParentRow(value, this.Table.ParentRelations["FK_NotaFiscal_InformacaoAdicional"]);
                }
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public bool IsinfCplNull() {
                return this.IsNull(this.tableInformacaoAdicional.infCplColumn);
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public void SetinfCplNull() {
                this[this.tableInformacaoAdicional.infCplColumn] = global::System.Convert.DBNull;
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public bool IsObservacaoCorpoNotaNull() {
                return this.IsNull(this.tableInformacaoAdicional.ObservacaoCorpoNotaColumn);
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public void SetObservacaoCorpoNotaNull() {
                this[this.tableInformacaoAdicional.ObservacaoCorpoNotaColumn] = global::System.Convert.DBNull;
            }
        }
        
        /// <summary>
        ///Represents strongly named DataRow class.
        ///</summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Design.TypedDataSetGenerator", "2.0.0.0")]
        public class ObservacoesRow : global::System.Data.DataRow {
            private ObservacoesDataTable tableObservacoes;

            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            internal ObservacoesRow(global::System.Data.DataRowBuilder rb) : 
                    base(rb) {
                this.tableObservacoes = ((ObservacoesDataTable)(this.Table));
            }

            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public string IdNotaFiscal {
                get {
                    return ((string)(this[this.tableObservacoes.IdNotaFiscalColumn]));
                }
                set {
                    this[this.tableObservacoes.IdNotaFiscalColumn] = value;
                }
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public string IdObservacao {
                get {
                    return ((string)(this[this.tableObservacoes.IdObservacaoColumn]));
                }
                set {
                    this[this.tableObservacoes.IdObservacaoColumn] = value;
                }
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public string xCampo {
                get {
                    try {
                        return ((string)(this[this.tableObservacoes.xCampoColumn]));
                    }
                    catch (global::System.InvalidCastException e) {
                        throw new global::System.Data.StrongTypingException("The value for column \'xCampo\' in table \'Observacoes\' is DBNull.", e);
                    }
                }
                set {
                    this[this.tableObservacoes.xCampoColumn] = value;
                }
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public string xTexto {
                get {
                    try {
                        return ((string)(this[this.tableObservacoes.xTextoColumn]));
                    }
                    catch (global::System.InvalidCastException e) {
                        throw new global::System.Data.StrongTypingException("The value for column \'xTexto\' in table \'Observacoes\' is DBNull.", e);
                    }
                }
                set {
                    this[this.tableObservacoes.xTextoColumn] = value;
                }
            }

            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public NotaFiscalRow NotaFiscalRow {
                get {
                    return ((NotaFiscalRow)(this.GetParentRow(this.Table.ParentRelations["FK_NotaFiscal_Observacoes"])));
                }
                set {
                    this.SetParentRow(value, this.Table.ParentRelations["FK_NotaFiscal_Observacoes"]);
                }
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public bool IsxCampoNull() {
                return this.IsNull(this.tableObservacoes.xCampoColumn);
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public void SetxCampoNull() {
                this[this.tableObservacoes.xCampoColumn] = global::System.Convert.DBNull;
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public bool IsxTextoNull() {
                return this.IsNull(this.tableObservacoes.xTextoColumn);
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public void SetxTextoNull() {
                this[this.tableObservacoes.xTextoColumn] = global::System.Convert.DBNull;
            }
        }
        
        /// <summary>
        ///Represents strongly named DataRow class.
        ///</summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Design.TypedDataSetGenerator", "2.0.0.0")]
        public class ExportacaoRow : global::System.Data.DataRow {
            private ExportacaoDataTable tableExportacao;

            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            internal ExportacaoRow(global::System.Data.DataRowBuilder rb) : 
                    base(rb) {
                this.tableExportacao = ((ExportacaoDataTable)(this.Table));
            }

            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public string IdNotaFiscal {
                get {
                    return ((string)(this[this.tableExportacao.IdNotaFiscalColumn]));
                }
                set {
                    this[this.tableExportacao.IdNotaFiscalColumn] = value;
                }
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public string UFEmbarq {
                get {
                    try {
                        return ((string)(this[this.tableExportacao.UFEmbarqColumn]));
                    }
                    catch (global::System.InvalidCastException e) {
                        throw new global::System.Data.StrongTypingException("The value for column \'UFEmbarq\' in table \'Exportacao\' is DBNull.", e);
                    }
                }
                set {
                    this[this.tableExportacao.UFEmbarqColumn] = value;
                }
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public string xLocEmbarq {
                get {
                    try {
                        return ((string)(this[this.tableExportacao.xLocEmbarqColumn]));
                    }
                    catch (global::System.InvalidCastException e) {
                        throw new global::System.Data.StrongTypingException("The value for column \'xLocEmbarq\' in table \'Exportacao\' is DBNull.", e);
                    }
                }
                set {
                    this[this.tableExportacao.xLocEmbarqColumn] = value;
                }
            }

            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public NotaFiscalRow NotaFiscalRow {
                get {
                    return ((NotaFiscalRow)(this.GetParentRow(this.Table.ParentRelations["FK_NotaFiscal_Exportacao"])));
                }
                set {
                    this.SetParentRow(value, this.Table.ParentRelations["FK_NotaFiscal_Exportacao"]);
                }
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public bool IsUFEmbarqNull() {
                return this.IsNull(this.tableExportacao.UFEmbarqColumn);
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public void SetUFEmbarqNull() {
                this[this.tableExportacao.UFEmbarqColumn] = global::System.Convert.DBNull;
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public bool IsxLocEmbarqNull() {
                return this.IsNull(this.tableExportacao.xLocEmbarqColumn);
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public void SetxLocEmbarqNull() {
                this[this.tableExportacao.xLocEmbarqColumn] = global::System.Convert.DBNull;
            }
        }
        
        /// <summary>
        ///Represents strongly named DataRow class.
        ///</summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Design.TypedDataSetGenerator", "2.0.0.0")]
        public partial class IPIRow : global::System.Data.DataRow {
            private IPIDataTable tableIPI;

            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            internal IPIRow(global::System.Data.DataRowBuilder rb) : 
                    base(rb) {
                this.tableIPI = ((IPIDataTable)(this.Table));
            }

            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public string IdProduto {
                get {
                    return ((string)(this[this.tableIPI.IdProdutoColumn]));
                }
                set {
                    this[this.tableIPI.IdProdutoColumn] = value;
                }
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public string clEnq {
                get {
                    try {
                        return ((string)(this[this.tableIPI.clEnqColumn]));
                    }
                    catch (global::System.InvalidCastException e) {
                        throw new global::System.Data.StrongTypingException("The value for column \'clEnq\' in table \'IPI\' is DBNull.", e);
                    }
                }
                set {
                    this[this.tableIPI.clEnqColumn] = value;
                }
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public string CNPJProd {
                get {
                    try {
                        return ((string)(this[this.tableIPI.CNPJProdColumn]));
                    }
                    catch (global::System.InvalidCastException e) {
                        throw new global::System.Data.StrongTypingException("The value for column \'CNPJProd\' in table \'IPI\' is DBNull.", e);
                    }
                }
                set {
                    this[this.tableIPI.CNPJProdColumn] = value;
                }
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public string cSelo {
                get {
                    try {
                        return ((string)(this[this.tableIPI.cSeloColumn]));
                    }
                    catch (global::System.InvalidCastException e) {
                        throw new global::System.Data.StrongTypingException("The value for column \'cSelo\' in table \'IPI\' is DBNull.", e);
                    }
                }
                set {
                    this[this.tableIPI.cSeloColumn] = value;
                }
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public string qSelo {
                get {
                    try {
                        return ((string)(this[this.tableIPI.qSeloColumn]));
                    }
                    catch (global::System.InvalidCastException e) {
                        throw new global::System.Data.StrongTypingException("The value for column \'qSelo\' in table \'IPI\' is DBNull.", e);
                    }
                }
                set {
                    this[this.tableIPI.qSeloColumn] = value;
                }
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public string cEnq {
                get {
                    try {
                        return ((string)(this[this.tableIPI.cEnqColumn]));
                    }
                    catch (global::System.InvalidCastException e) {
                        throw new global::System.Data.StrongTypingException("The value for column \'cEnq\' in table \'IPI\' is DBNull.", e);
                    }
                }
                set {
                    this[this.tableIPI.cEnqColumn] = value;
                }
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public string CST {
                get {
                    try {
                        return ((string)(this[this.tableIPI.CSTColumn]));
                    }
                    catch (global::System.InvalidCastException e) {
                        throw new global::System.Data.StrongTypingException("The value for column \'CST\' in table \'IPI\' is DBNull.", e);
                    }
                }
                set {
                    this[this.tableIPI.CSTColumn] = value;
                }
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public string vBC {
                get {
                    try {
                        return ((string)(this[this.tableIPI.vBCColumn]));
                    }
                    catch (global::System.InvalidCastException e) {
                        throw new global::System.Data.StrongTypingException("The value for column \'vBC\' in table \'IPI\' is DBNull.", e);
                    }
                }
                set {
                    this[this.tableIPI.vBCColumn] = value;
                }
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public string qUnid {
                get {
                    try {
                        return ((string)(this[this.tableIPI.qUnidColumn]));
                    }
                    catch (global::System.InvalidCastException e) {
                        throw new global::System.Data.StrongTypingException("The value for column \'qUnid\' in table \'IPI\' is DBNull.", e);
                    }
                }
                set {
                    this[this.tableIPI.qUnidColumn] = value;
                }
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public string vUnid {
                get {
                    try {
                        return ((string)(this[this.tableIPI.vUnidColumn]));
                    }
                    catch (global::System.InvalidCastException e) {
                        throw new global::System.Data.StrongTypingException("The value for column \'vUnid\' in table \'IPI\' is DBNull.", e);
                    }
                }
                set {
                    this[this.tableIPI.vUnidColumn] = value;
                }
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public string pIPI {
                get {
                    try {
                        return ((string)(this[this.tableIPI.pIPIColumn]));
                    }
                    catch (global::System.InvalidCastException e) {
                        throw new global::System.Data.StrongTypingException("The value for column \'pIPI\' in table \'IPI\' is DBNull.", e);
                    }
                }
                set {
                    this[this.tableIPI.pIPIColumn] = value;
                }
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public string vIPI {
                get {
                    try {
                        return ((string)(this[this.tableIPI.vIPIColumn]));
                    }
                    catch (global::System.InvalidCastException e) {
                        throw new global::System.Data.StrongTypingException("The value for column \'vIPI\' in table \'IPI\' is DBNull.", e);
                    }
                }
                set {
                    this[this.tableIPI.vIPIColumn] = value;
                }
            }

            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public ItensRow ItensRow {
                get {
                    return ((ItensRow)(this.GetParentRow(this.Table.ParentRelations["Itens_IPI"])));
                }
                set {
                    this.SetParentRow(value, this.Table.ParentRelations["Itens_IPI"]);
                }
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public bool IsclEnqNull() {
                return this.IsNull(this.tableIPI.clEnqColumn);
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public void SetclEnqNull() {
                this[this.tableIPI.clEnqColumn] = global::System.Convert.DBNull;
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public bool IsCNPJProdNull() {
                return this.IsNull(this.tableIPI.CNPJProdColumn);
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public void SetCNPJProdNull() {
                this[this.tableIPI.CNPJProdColumn] = global::System.Convert.DBNull;
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public bool IscSeloNull() {
                return this.IsNull(this.tableIPI.cSeloColumn);
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public void SetcSeloNull() {
                this[this.tableIPI.cSeloColumn] = global::System.Convert.DBNull;
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public bool IsqSeloNull() {
                return this.IsNull(this.tableIPI.qSeloColumn);
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public void SetqSeloNull() {
                this[this.tableIPI.qSeloColumn] = global::System.Convert.DBNull;
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public bool IscEnqNull() {
                return this.IsNull(this.tableIPI.cEnqColumn);
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public void SetcEnqNull() {
                this[this.tableIPI.cEnqColumn] = global::System.Convert.DBNull;
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public bool IsCSTNull() {
                return this.IsNull(this.tableIPI.CSTColumn);
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public void SetCSTNull() {
                this[this.tableIPI.CSTColumn] = global::System.Convert.DBNull;
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public bool IsvBCNull() {
                return this.IsNull(this.tableIPI.vBCColumn);
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public void SetvBCNull() {
                this[this.tableIPI.vBCColumn] = global::System.Convert.DBNull;
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public bool IsqUnidNull() {
                return this.IsNull(this.tableIPI.qUnidColumn);
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public void SetqUnidNull() {
                this[this.tableIPI.qUnidColumn] = global::System.Convert.DBNull;
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public bool IsvUnidNull() {
                return this.IsNull(this.tableIPI.vUnidColumn);
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public void SetvUnidNull() {
                this[this.tableIPI.vUnidColumn] = global::System.Convert.DBNull;
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public bool IspIPINull() {
                return this.IsNull(this.tableIPI.pIPIColumn);
            }
        }
    }
}

#pragma warning restore 1591
