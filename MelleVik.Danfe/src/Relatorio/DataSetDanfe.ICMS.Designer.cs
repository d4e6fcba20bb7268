namespace MelleVik.Danfe.Relatorio {


    /// <summary>
    ///Represents a strongly typed in-memory cache of data.
    ///</summary>
    public partial class DataSetDanfe : global::System.Data.DataSet {
        public partial class ItensRow : global::System.Data.DataRow {

            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public void SetqTribNull() {
                this[this.tableItens.qTribColumn] = global::System.Convert.DBNull;
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public bool IsvUnTribNull() {
                return this.IsNull(this.tableItens.vUnTribColumn);
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public void SetvUnTribNull() {
                this[this.tableItens.vUnTribColumn] = global::System.Convert.DBNull;
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public bool IsvFreteNull() {
                return this.IsNull(this.tableItens.vFreteColumn);
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public void SetvFreteNull() {
                this[this.tableItens.vFreteColumn] = global::System.Convert.DBNull;
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public bool IsvSegNull() {
                return this.IsNull(this.tableItens.vSegColumn);
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public void SetvSegNull() {
                this[this.tableItens.vSegColumn] = global::System.Convert.DBNull;
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public bool IsvDescNull() {
                return this.IsNull(this.tableItens.vDescColumn);
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public void SetvDescNull() {
                this[this.tableItens.vDescColumn] = global::System.Convert.DBNull;
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public bool IsInformacaoAdicionalNull() {
                return this.IsNull(this.tableItens.InformacaoAdicionalColumn);
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public void SetInformacaoAdicionalNull() {
                this[this.tableItens.InformacaoAdicionalColumn] = global::System.Convert.DBNull;
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public bool IsOrdemNull() {
                return this.IsNull(this.tableItens.OrdemColumn);
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public void SetOrdemNull() {
                this[this.tableItens.OrdemColumn] = global::System.Convert.DBNull;
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public bool IsIdNotaFiscalNull() {
                return this.IsNull(this.tableItens.IdNotaFiscalColumn);
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public void SetIdNotaFiscalNull() {
                this[this.tableItens.IdNotaFiscalColumn] = global::System.Convert.DBNull;
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public ICMSRow[] GetICMSRows() {
                if ((this.Table.ChildRelations["FK_Itens_ICMS"] == null)) {
                    return new ICMSRow[0];
                }
                else {
                    return ((ICMSRow[])(base.GetChildRows(this.Table.ChildRelations["FK_Itens_ICMS"])));
                }
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public IPIRow[] GetIPIRows() {
                if ((this.Table.ChildRelations["Itens_IPI"] == null)) {
                    return new IPIRow[0];
                }
                else {
                    return ((IPIRow[])(base.GetChildRows(this.Table.ChildRelations["Itens_IPI"])));
                }
            }
        }
        
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Design.TypedDataSetGenerator", "2.0.0.0")]
        public class ICMSRow : global::System.Data.DataRow {
            private ICMSDataTable tableICMS;

            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            internal ICMSRow(global::System.Data.DataRowBuilder rb) : 
                    base(rb) {
                this.tableICMS = ((ICMSDataTable)(this.Table));
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public string IdProduto {
                get {
                    return ((string)(this[this.tableICMS.IdProdutoColumn]));
                }
                set {
                    this[this.tableICMS.IdProdutoColumn] = value;
                }
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public string orig {
                get {
                    try {
                        return ((string)(this[this.tableICMS.origColumn]));
                    }
                    catch (global::System.InvalidCastException e) {
                        throw new global::System.Data.StrongTypingException("The value for column \'orig\' in table \'ICMS\' is DBNull.", e);
                    }
                }
                set {
                    this[this.tableICMS.origColumn] = value;
                }
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public string CST {
                get {
                    try {
                        return ((string)(this[this.tableICMS.CSTColumn]));
                    }
                    catch (global::System.InvalidCastException e) {
                        throw new global::System.Data.StrongTypingException("The value for column \'CST\' in table \'ICMS\' is DBNull.", e);
                    }
                }
                set {
                    this[this.tableICMS.CSTColumn] = value;
                }
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public string modBC {
                get {
                    try {
                        return ((string)(this[this.tableICMS.modBCColumn]));
                    }
                    catch (global::System.InvalidCastException e) {
                        throw new global::System.Data.StrongTypingException("The value for column \'modBC\' in table \'ICMS\' is DBNull.", e);
                    }
                }
                set {
                    this[this.tableICMS.modBCColumn] = value;
                }
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public string vBC {
                get {
                    try {
                        return ((string)(this[this.tableICMS.vBCColumn]));
                    }
                    catch (global::System.InvalidCastException e) {
                        throw new global::System.Data.StrongTypingException("The value for column \'vBC\' in table \'ICMS\' is DBNull.", e);
                    }
                }
                set {
                    this[this.tableICMS.vBCColumn] = value;
                }
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public string pICMS {
                get {
                    try {
                        return ((string)(this[this.tableICMS.pICMSColumn]));
                    }
                    catch (global::System.InvalidCastException e) {
                        throw new global::System.Data.StrongTypingException("The value for column \'pICMS\' in table \'ICMS\' is DBNull.", e);
                    }
                }
                set {
                    this[this.tableICMS.pICMSColumn] = value;
                }
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public string vICMS {
                get {
                    try {
                        return ((string)(this[this.tableICMS.vICMSColumn]));
                    }
                    catch (global::System.InvalidCastException e) {
                        throw new global::System.Data.StrongTypingException("The value for column \'vICMS\' in table \'ICMS\' is DBNull.", e);
                    }
                }
                set {
                    this[this.tableICMS.vICMSColumn] = value;
                }
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public string modBCST {
                get {
                    try {
                        return ((string)(this[this.tableICMS.modBCSTColumn]));
                    }
                    catch (global::System.InvalidCastException e) {
                        throw new global::System.Data.StrongTypingException("The value for column \'modBCST\' in table \'ICMS\' is DBNull.", e);
                    }
                }
                set {
                    this[this.tableICMS.modBCSTColumn] = value;
                }
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public string pMVAST {
                get {
                    try {
                        return ((string)(this[this.tableICMS.pMVASTColumn]));
                    }
                    catch (global::System.InvalidCastException e) {
                        throw new global::System.Data.StrongTypingException("The value for column \'pMVAST\' in table \'ICMS\' is DBNull.", e);
                    }
                }
                set {
                    this[this.tableICMS.pMVASTColumn] = value;
                }
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public string pRedBCST {
                get {
                    try {
                        return ((string)(this[this.tableICMS.pRedBCSTColumn]));
                    }
                    catch (global::System.InvalidCastException e) {
                        throw new global::System.Data.StrongTypingException("The value for column \'pRedBCST\' in table \'ICMS\' is DBNull.", e);
                    }
                }
                set {
                    this[this.tableICMS.pRedBCSTColumn] = value;
                }
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public string vBCST {
                get {
                    try {
                        return ((string)(this[this.tableICMS.vBCSTColumn]));
                    }
                    catch (global::System.InvalidCastException e) {
                        throw new global::System.Data.StrongTypingException("The value for column \'vBCST\' in table \'ICMS\' is DBNull.", e);
                    }
                }
                set {
                    this[this.tableICMS.vBCSTColumn] = value;
                }
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public string pICMSST {
                get {
                    try {
                        return ((string)(this[this.tableICMS.pICMSSTColumn]));
                    }
                    catch (global::System.InvalidCastException e) {
                        throw new global::System.Data.StrongTypingException("The value for column \'pICMSST\' in table \'ICMS\' is DBNull.", e);
                    }
                }
                set {
                    this[this.tableICMS.pICMSSTColumn] = value;
                }
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public string vICMSST {
                get {
                    try {
                        return ((string)(this[this.tableICMS.vICMSSTColumn]));
                    }
                    catch (global::System.InvalidCastException e) {
                        throw new global::System.Data.StrongTypingException("The value for column \'vICMSST\' in table \'ICMS\' is DBNull.", e);
                    }
                }
                set {
                    this[this.tableICMS.vICMSSTColumn] = value;
                }
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public string pRedBC {
                get {
                    try {
                        return ((string)(this[this.tableICMS.pRedBCColumn]));
                    }
                    catch (global::System.InvalidCastException e) {
                        throw new global::System.Data.StrongTypingException("The value for column \'pRedBC\' in table \'ICMS\' is DBNull.", e);
                    }
                }
                set {
                    this[this.tableICMS.pRedBCColumn] = value;
                }
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public ItensRow ItensRow {
                get {
                    return ((ItensRow)(this.GetParentRow(this.Table.ParentRelations["FK_Itens_ICMS"])));
                }
                set {
                    this.SetParentRow(value, this.Table.ParentRelations["FK_Itens_ICMS"]);
                }
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public bool IsorigNull() {
                return this.IsNull(this.tableICMS.origColumn);
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public void SetorigNull() {
                this[this.tableICMS.origColumn] = global::System.Convert.DBNull;
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public bool IsCSTNull() {
                return this.IsNull(this.tableICMS.CSTColumn);
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public void SetCSTNull() {
                this[this.tableICMS.CSTColumn] = global::System.Convert.DBNull;
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public bool IsmodBCNull() {
                return this.IsNull(this.tableICMS.modBCColumn);
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public void SetmodBCNull() {
                this[this.tableICMS.modBCColumn] = global::System.Convert.DBNull;
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public bool IsvBCNull() {
                return this.IsNull(this.tableICMS.vBCColumn);
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public void SetvBCNull() {
                this[this.tableICMS.vBCColumn] = global::System.Convert.DBNull;
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public bool IspICMSNull() {
                return this.IsNull(this.tableICMS.pICMSColumn);
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public void SetpICMSNull() {
                this[this.tableICMS.pICMSColumn] = global::System.Convert.DBNull;
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public bool IsvICMSNull() {
                return this.IsNull(this.tableICMS.vICMSColumn);
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public void SetvICMSNull() {
                this[this.tableICMS.vICMSColumn] = global::System.Convert.DBNull;
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public bool IsmodBCSTNull() {
                return this.IsNull(this.tableICMS.modBCSTColumn);
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public void SetmodBCSTNull() {
                this[this.tableICMS.modBCSTColumn] = global::System.Convert.DBNull;
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public bool IspMVASTNull() {
                return this.IsNull(this.tableICMS.pMVASTColumn);
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public void SetpMVASTNull() {
                this[this.tableICMS.pMVASTColumn] = global::System.Convert.DBNull;
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public bool IspRedBCSTNull() {
                return this.IsNull(this.tableICMS.pRedBCSTColumn);
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public void SetpRedBCSTNull() {
                this[this.tableICMS.pRedBCSTColumn] = global::System.Convert.DBNull;
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public bool IsvBCSTNull() {
                return this.IsNull(this.tableICMS.vBCSTColumn);
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public void SetvBCSTNull() {
                this[this.tableICMS.vBCSTColumn] = global::System.Convert.DBNull;
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public bool IspICMSSTNull() {
                return this.IsNull(this.tableICMS.pICMSSTColumn);
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public void SetpICMSSTNull() {
                this[this.tableICMS.pICMSSTColumn] = global::System.Convert.DBNull;
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public bool IsvICMSSTNull() {
                return this.IsNull(this.tableICMS.vICMSSTColumn);
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public void SetvICMSSTNull() {
                this[this.tableICMS.vICMSSTColumn] = global::System.Convert.DBNull;
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public bool IspRedBCNull() {
                return this.IsNull(this.tableICMS.pRedBCColumn);
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public void SetpRedBCNull() {
                this[this.tableICMS.pRedBCColumn] = global::System.Convert.DBNull;
            }
        }
        
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Design.TypedDataSetGenerator", "2.0.0.0")]
        public class TotalICMSRow : global::System.Data.DataRow {
            private TotalICMSDataTable tableTotalICMS;

            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            internal TotalICMSRow(global::System.Data.DataRowBuilder rb) : 
                    base(rb) {
                this.tableTotalICMS = ((TotalICMSDataTable)(this.Table));
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public string IdNotaFiscal {
                get {
                    return ((string)(this[this.tableTotalICMS.IdNotaFiscalColumn]));
                }
                set {
                    this[this.tableTotalICMS.IdNotaFiscalColumn] = value;
                }
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public string vBC {
                get {
                    try {
                        return ((string)(this[this.tableTotalICMS.vBCColumn]));
                    }
                    catch (global::System.InvalidCastException e) {
                        throw new global::System.Data.StrongTypingException("The value for column \'vBC\' in table \'TotalICMS\' is DBNull.", e);
                    }
                }
                set {
                    this[this.tableTotalICMS.vBCColumn] = value;
                }
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public string vICMS {
                get {
                    try {
                        return ((string)(this[this.tableTotalICMS.vICMSColumn]));
                    }
                    catch (global::System.InvalidCastException e) {
                        throw new global::System.Data.StrongTypingException("The value for column \'vICMS\' in table \'TotalICMS\' is DBNull.", e);
                    }
                }
                set {
                    this[this.tableTotalICMS.vICMSColumn] = value;
                }
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public string vBCST {
                get {
                    try {
                        return ((string)(this[this.tableTotalICMS.vBCSTColumn]));
                    }
                    catch (global::System.InvalidCastException e) {
                        throw new global::System.Data.StrongTypingException("The value for column \'vBCST\' in table \'TotalICMS\' is DBNull.", e);
                    }
                }
                set {
                    this[this.tableTotalICMS.vBCSTColumn] = value;
                }
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public string vST {
                get {
                    try {
                        return ((string)(this[this.tableTotalICMS.vSTColumn]));
                    }
                    catch (global::System.InvalidCastException e) {
                        throw new global::System.Data.StrongTypingException("The value for column \'vST\' in table \'TotalICMS\' is DBNull.", e);
                    }
                }
                set {
                    this[this.tableTotalICMS.vSTColumn] = value;
                }
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public string vProd {
                get {
                    try {
                        return ((string)(this[this.tableTotalICMS.vProdColumn]));
                    }
                    catch (global::System.InvalidCastException e) {
                        throw new global::System.Data.StrongTypingException("The value for column \'vProd\' in table \'TotalICMS\' is DBNull.", e);
                    }
                }
                set {
                    this[this.tableTotalICMS.vProdColumn] = value;
                }
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public string vFrete {
                get {
                    try {
                        return ((string)(this[this.tableTotalICMS.vFreteColumn]));
                    }
                    catch (global::System.InvalidCastException e) {
                        throw new global::System.Data.StrongTypingException("The value for column \'vFrete\' in table \'TotalICMS\' is DBNull.", e);
                    }
                }
                set {
                    this[this.tableTotalICMS.vFreteColumn] = value;
                }
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public string vSeg {
                get {
                    try {
                        return ((string)(this[this.tableTotalICMS.vSegColumn]));
                    }
                    catch (global::System.InvalidCastException e) {
                        throw new global::System.Data.StrongTypingException("The value for column \'vSeg\' in table \'TotalICMS\' is DBNull.", e);
                    }
                }
                set {
                    this[this.tableTotalICMS.vSegColumn] = value;
                }
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public string vDesc {
                get {
                    try {
                        return ((string)(this[this.tableTotalICMS.vDescColumn]));
                    }
                    catch (global::System.InvalidCastException e) {
                        throw new global::System.Data.StrongTypingException("The value for column \'vDesc\' in table \'TotalICMS\' is DBNull.", e);
                    }
                }
                set {
                    this[this.tableTotalICMS.vDescColumn] = value;
                }
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public string vII {
                get {
                    try {
                        return ((string)(this[this.tableTotalICMS.vIIColumn]));
                    }
                    catch (global::System.InvalidCastException e) {
                        throw new global::System.Data.StrongTypingException("The value for column \'vII\' in table \'TotalICMS\' is DBNull.", e);
                    }
                }
                set {
                    this[this.tableTotalICMS.vIIColumn] = value;
                }
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public string vIPI {
                get {
                    try {
                        return ((string)(this[this.tableTotalICMS.vIPIColumn]));
                    }
                    catch (global::System.InvalidCastException e) {
                        throw new global::System.Data.StrongTypingException("The value for column \'vIPI\' in table \'TotalICMS\' is DBNull.", e);
                    }
                }
                set {
                    this[this.tableTotalICMS.vIPIColumn] = value;
                }
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public string vPIS {
                get {
                    try {
                        return ((string)(this[this.tableTotalICMS.vPISColumn]));
                    }
                    catch (global::System.InvalidCastException e) {
                        throw new global::System.Data.StrongTypingException("The value for column \'vPIS\' in table \'TotalICMS\' is DBNull.", e);
                    }
                }
                set {
                    this[this.tableTotalICMS.vPISColumn] = value;
                }
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public string vCOFINS {
                get {
                    try {
                        return ((string)(this[this.tableTotalICMS.vCOFINSColumn]));
                    }
                    catch (global::System.InvalidCastException e) {
                        throw new global::System.Data.StrongTypingException("The value for column \'vCOFINS\' in table \'TotalICMS\' is DBNull.", e);
                    }
                }
                set {
                    this[this.tableTotalICMS.vCOFINSColumn] = value;
                }
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public string vOutro {
                get {
                    try {
                        return ((string)(this[this.tableTotalICMS.vOutroColumn]));
                    }
                    catch (global::System.InvalidCastException e) {
                        throw new global::System.Data.StrongTypingException("The value for column \'vOutro\' in table \'TotalICMS\' is DBNull.", e);
                    }
                }
                set {
                    this[this.tableTotalICMS.vOutroColumn] = value;
                }
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public string vNF {
                get {
                    try {
                        return ((string)(this[this.tableTotalICMS.vNFColumn]));
                    }
                    catch (global::System.InvalidCastException e) {
                        throw new global::System.Data.StrongTypingException("The value for column \'vNF\' in table \'TotalICMS\' is DBNull.", e);
                    }
                }
                set {
                    this[this.tableTotalICMS.vNFColumn] = value;
                }
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public NotaFiscalRow NotaFiscalRow {
                get {
                    return ((NotaFiscalRow)(this.GetParentRow(this.Table.ParentRelations["FK_NotaFiscal_TotalICMS"])));
                }
                set {
                    this.SetParentRow(value, this.Table.ParentRelations["FK_NotaFiscal_TotalICMS"]);
                }
            }

            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public bool IsvBCNull() {
                return this.IsNull(this.tableTotalICMS.vBCColumn);
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public void SetvBCNull() {
                this[this.tableTotalICMS.vBCColumn] = global::System.Convert.DBNull;
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public bool IsvICMSNull() {
                return this.IsNull(this.tableTotalICMS.vICMSColumn);
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public void SetvICMSNull() {
                this[this.tableTotalICMS.vICMSColumn] = global::System.Convert.DBNull;
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public bool IsvBCSTNull() {
                return this.IsNull(this.tableTotalICMS.vBCSTColumn);
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public void SetvBCSTNull() {
                this[this.tableTotalICMS.vBCSTColumn] = global::System.Convert.DBNull;
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public bool IsvSTNull() {
                return this.IsNull(this.tableTotalICMS.vSTColumn);
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public void SetvSTNull() {
                this[this.tableTotalICMS.vSTColumn] = global::System.Convert.DBNull;
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public bool IsvProdNull() {
                return this.IsNull(this.tableTotalICMS.vProdColumn);
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public void SetvProdNull() {
                this[this.tableTotalICMS.vProdColumn] = global::System.Convert.DBNull;
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public bool IsvFreteNull() {
                return this.IsNull(this.tableTotalICMS.vFreteColumn);
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public void SetvFreteNull() {
                this[this.tableTotalICMS.vFreteColumn] = global::System.Convert.DBNull;
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public bool IsvSegNull() {
                return this.IsNull(this.tableTotalICMS.vSegColumn);
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public void SetvSegNull() {
                this[this.tableTotalICMS.vSegColumn] = global::System.Convert.DBNull;
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public bool IsvDescNull() {
                return this.IsNull(this.tableTotalICMS.vDescColumn);
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public void SetvDescNull() {
                this[this.tableTotalICMS.vDescColumn] = global::System.Convert.DBNull;
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public bool IsvIINull() {
                return this.IsNull(this.tableTotalICMS.vIIColumn);
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public void SetvIINull() {
                this[this.tableTotalICMS.vIIColumn] = global::System.Convert.DBNull;
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public bool IsvIPINull() {
                return this.IsNull(this.tableTotalICMS.vIPIColumn);
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public void SetvIPINull() {
                this[this.tableTotalICMS.vIPIColumn] = global::System.Convert.DBNull;
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public bool IsvPISNull() {
                return this.IsNull(this.tableTotalICMS.vPISColumn);
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public void SetvPISNull() {
                this[this.tableTotalICMS.vPISColumn] = global::System.Convert.DBNull;
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public bool IsvCOFINSNull() {
                return this.IsNull(this.tableTotalICMS.vCOFINSColumn);
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public void SetvCOFINSNull() {
                this[this.tableTotalICMS.vCOFINSColumn] = global::System.Convert.DBNull;
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public bool IsvOutroNull() {
                return this.IsNull(this.tableTotalICMS.vOutroColumn);
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public void SetvOutroNull() {
                this[this.tableTotalICMS.vOutroColumn] = global::System.Convert.DBNull;
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public bool IsvNFNull() {
                return this.IsNull(this.tableTotalICMS.vNFColumn);
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public void SetvNFNull() {
                this[this.tableTotalICMS.vNFColumn] = global::System.Convert.DBNull;
            }
        }
        
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Design.TypedDataSetGenerator", "2.0.0.0")]
        public partial class TotalISSQNRow : global::System.Data.DataRow {
            private TotalISSQNDataTable tableTotalISSQN;

            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            internal TotalISSQNRow(global::System.Data.DataRowBuilder rb) : 
                    base(rb) {
                this.tableTotalISSQN = ((TotalISSQNDataTable)(this.Table));
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public string IdNotaFiscal {
                get {
                    return ((string)(this[this.tableTotalISSQN.IdNotaFiscalColumn]));
                }
                set {
                    this[this.tableTotalISSQN.IdNotaFiscalColumn] = value;
                }
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public string vServ {
                get {
                    try {
                        return ((string)(this[this.tableTotalISSQN.vServColumn]));
                    }
                    catch (global::System.InvalidCastException e) {
                        throw new global::System.Data.StrongTypingException("The value for column \'vServ\' in table \'TotalISSQN\' is DBNull.", e);
                    }
                }
                set {
                    this[this.tableTotalISSQN.vServColumn] = value;
                }
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public string vBC {
                get {
                    try {
                        return ((string)(this[this.tableTotalISSQN.vBCColumn]));
                    }
                    catch (global::System.InvalidCastException e) {
                        throw new global::System.Data.StrongTypingException("The value for column \'vBC\' in table \'TotalISSQN\' is DBNull.", e);
                    }
                }
                set {
                    this[this.tableTotalISSQN.vBCColumn] = value;
                }
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public string vISS {
                get {
                    try {
                        return ((string)(this[this.tableTotalISSQN.vISSColumn]));
                    }
                    catch (global::System.InvalidCastException e) {
                        throw new global::System.Data.StrongTypingException("The value for column \'vISS\' in table \'TotalISSQN\' is DBNull.", e);
                    }
                }
                set {
                    this[this.tableTotalISSQN.vISSColumn] = value;
                }
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public string vPIS {
                get {
                    try {
                        return ((string)(this[this.tableTotalISSQN.vPISColumn]));
                    }
                    catch (global::System.InvalidCastException e) {
                        throw new global::System.Data.StrongTypingException("The value for column \'vPIS\' in table \'TotalISSQN\' is DBNull.", e);
                    }
                }
                set {
                    this[this.tableTotalISSQN.vPISColumn] = value;
                }
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public string vCOFINS {
                get {
                    try {
                        return ((string)(this[this.tableTotalISSQN.vCOFINSColumn]));
                    }
                    catch (global::System.InvalidCastException e) {
                        throw new global::System.Data.StrongTypingException("The value for column \'vCOFINS\' in table \'TotalISSQN\' is DBNull.", e);
                    }
                }
                set {
                    this[this.tableTotalISSQN.vCOFINSColumn] = value;
                }
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public NotaFiscalRow NotaFiscalRow {
                get {
                    return ((NotaFiscalRow)(this.GetParentRow(this.Table.ParentRelations["FK_NotaFiscal_TotalISSQN"])));
                }
                set {
                    this.SetParentRow(value, this.Table.ParentRelations["FK_NotaFiscal_TotalISSQN"]);
                }
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public bool IsvServNull() {
                return this.IsNull(this.tableTotalISSQN.vServColumn);
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public void SetvServNull() {
                this[this.tableTotalISSQN.vServColumn] = global::System.Convert.DBNull;
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public bool IsvBCNull() {
                return this.IsNull(this.tableTotalISSQN.vBCColumn);
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public void SetvBCNull() {
                this[this.tableTotalISSQN.vBCColumn] = global::System.Convert.DBNull;
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public bool IsvISSNull() {
                return this.IsNull(this.tableTotalISSQN.vISSColumn);
            }
        }
    }
}

#pragma warning restore 1591
