namespace MelleVik.Danfe.Relatorio {
    public partial class DataSetDanfe : global::System.Data.DataSet {
        public partial class DestinatarioRow : global::System.Data.DataRow {
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public void SetUFNull() {
                this[this.tableDestinatario.UFColumn] = global::System.Convert.DBNull;
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public bool IsCEPNull() {
                return this.IsNull(this.tableDestinatario.CEPColumn);
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public void SetCEPNull() {
                this[this.tableDestinatario.CEPColumn] = global::System.Convert.DBNull;
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public bool IscPaisNull() {
                return this.IsNull(this.tableDestinatario.cPaisColumn);
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public void SetcPaisNull() {
                this[this.tableDestinatario.cPaisColumn] = global::System.Convert.DBNull;
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public bool IsxPaisNull() {
                return this.IsNull(this.tableDestinatario.xPaisColumn);
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public void SetxPaisNull() {
                this[this.tableDestinatario.xPaisColumn] = global::System.Convert.DBNull;
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public bool IsfoneNull() {
                return this.IsNull(this.tableDestinatario.foneColumn);
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public void SetfoneNull() {
                this[this.tableDestinatario.foneColumn] = global::System.Convert.DBNull;
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public bool IsIENull() {
                return this.IsNull(this.tableDestinatario.IEColumn);
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public void SetIENull() {
                this[this.tableDestinatario.IEColumn] = global::System.Convert.DBNull;
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public bool IsISUFNull() {
                return this.IsNull(this.tableDestinatario.ISUFColumn);
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public void SetISUFNull() {
                this[this.tableDestinatario.ISUFColumn] = global::System.Convert.DBNull;
            }
        }

        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Design.TypedDataSetGenerator", "2.0.0.0")]
        public class LocalRetiradaRow : global::System.Data.DataRow {
            
            private DataSetDanfe.LocalRetiradaDataTable tableLocalRetirada;
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            internal LocalRetiradaRow(global::System.Data.DataRowBuilder rb) : 
                    base(rb) {
                this.tableLocalRetirada = ((DataSetDanfe.LocalRetiradaDataTable)(this.Table));
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public string IdNotaFiscal {
                get {
                    return ((string)(this[this.tableLocalRetirada.IdNotaFiscalColumn]));
                }
                set {
                    this[this.tableLocalRetirada.IdNotaFiscalColumn] = value;
                }
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public string CNPJ {
                get {
                    try {
                        return ((string)(this[this.tableLocalRetirada.CNPJColumn]));
                    }
                    catch (global::System.InvalidCastException e) {
                        throw new global::System.Data.StrongTypingException("The value for column \'CNPJ\' in table \'LocalRetirada\' is DBNull.", e);
                    }
                }
                set {
                    this[this.tableLocalRetirada.CNPJColumn] = value;
                }
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public string xLgr {
                get {
                    try {
                        return ((string)(this[this.tableLocalRetirada.xLgrColumn]));
                    }
                    catch (global::System.InvalidCastException e) {
                        throw new global::System.Data.StrongTypingException("The value for column \'xLgr\' in table \'LocalRetirada\' is DBNull.", e);
                    }
                }
                set {
                    this[this.tableLocalRetirada.xLgrColumn] = value;
                }
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public string nro {
                get {
                    try {
                        return ((string)(this[this.tableLocalRetirada.nroColumn]));
                    }
                    catch (global::System.InvalidCastException e) {
                        throw new global::System.Data.StrongTypingException("The value for column \'nro\' in table \'LocalRetirada\' is DBNull.", e);
                    }
                }
                set {
                    this[this.tableLocalRetirada.nroColumn] = value;
                }
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public string xCpl {
                get {
                    try {
                        return ((string)(this[this.tableLocalRetirada.xCplColumn]));
                    }
                    catch (global::System.InvalidCastException e) {
                        throw new global::System.Data.StrongTypingException("The value for column \'xCpl\' in table \'LocalRetirada\' is DBNull.", e);
                    }
                }
                set {
                    this[this.tableLocalRetirada.xCplColumn] = value;
                }
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public string xBairro {
                get {
                    try {
                        return ((string)(this[this.tableLocalRetirada.xBairroColumn]));
                    }
                    catch (global::System.InvalidCastException e) {
                        throw new global::System.Data.StrongTypingException("The value for column \'xBairro\' in table \'LocalRetirada\' is DBNull.", e);
                    }
                }
                set {
                    this[this.tableLocalRetirada.xBairroColumn] = value;
                }
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public string cMun {
                get {
                    try {
                        return ((string)(this[this.tableLocalRetirada.cMunColumn]));
                    }
                    catch (global::System.InvalidCastException e) {
                        throw new global::System.Data.StrongTypingException("The value for column \'cMun\' in table \'LocalRetirada\' is DBNull.", e);
                    }
                }
                set {
                    this[this.tableLocalRetirada.cMunColumn] = value;
                }
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public string xMun {
                get {
                    try {
                        return ((string)(this[this.tableLocalRetirada.xMunColumn]));
                    }
                    catch (global::System.InvalidCastException e) {
                        throw new global::System.Data.StrongTypingException("The value for column \'xMun\' in table \'LocalRetirada\' is DBNull.", e);
                    }
                }
                set {
                    this[this.tableLocalRetirada.xMunColumn] = value;
                }
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public string UF {
                get {
                    try {
                        return ((string)(this[this.tableLocalRetirada.UFColumn]));
                    }
                    catch (global::System.InvalidCastException e) {
                        throw new global::System.Data.StrongTypingException("The value for column \'UF\' in table \'LocalRetirada\' is DBNull.", e);
                    }
                }
                set {
                    this[this.tableLocalRetirada.UFColumn] = value;
                }
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public DataSetDanfe.NotaFiscalRow NotaFiscalRow {
                get {
                    return ((DataSetDanfe.NotaFiscalRow)(this.GetParentRow(this.Table.ParentRelations["FK_NotaFiscal_LocalRetirada"])));
                }
                set {
                    this.SetParentRow(value, this.Table.ParentRelations["FK_NotaFiscal_LocalRetirada"]);
                }
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public bool IsCNPJNull() {
                return this.IsNull(this.tableLocalRetirada.CNPJColumn);
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public void SetCNPJNull() {
                this[this.tableLocalRetirada.CNPJColumn] = global::System.Convert.DBNull;
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public bool IsxLgrNull() {
                return this.IsNull(this.tableLocalRetirada.xLgrColumn);
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public void SetxLgrNull() {
                this[this.tableLocalRetirada.xLgrColumn] = global::System.Convert.DBNull;
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public bool IsnroNull() {
                return this.IsNull(this.tableLocalRetirada.nroColumn);
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public void SetnroNull() {
                this[this.tableLocalRetirada.nroColumn] = global::System.Convert.DBNull;
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public bool IsxCplNull() {
                return this.IsNull(this.tableLocalRetirada.xCplColumn);
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public void SetxCplNull() {
                this[this.tableLocalRetirada.xCplColumn] = global::System.Convert.DBNull;
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public bool IsxBairroNull() {
                return this.IsNull(this.tableLocalRetirada.xBairroColumn);
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public void SetxBairroNull() {
                this[this.tableLocalRetirada.xBairroColumn] = global::System.Convert.DBNull;
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public bool IscMunNull() {
                return this.IsNull(this.tableLocalRetirada.cMunColumn);
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public void SetcMunNull() {
                this[this.tableLocalRetirada.cMunColumn] = global::System.Convert.DBNull;
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public bool IsxMunNull() {
                return this.IsNull(this.tableLocalRetirada.xMunColumn);
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public void SetxMunNull() {
                this[this.tableLocalRetirada.xMunColumn] = global::System.Convert.DBNull;
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public bool IsUFNull() {
                return this.IsNull(this.tableLocalRetirada.UFColumn);
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public void SetUFNull() {
                this[this.tableLocalRetirada.UFColumn] = global::System.Convert.DBNull;
            }
        }

        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Design.TypedDataSetGenerator", "2.0.0.0")]
        public class LocalEntregaRow : global::System.Data.DataRow {
            
            private DataSetDanfe.LocalEntregaDataTable tableLocalEntrega;
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            internal LocalEntregaRow(global::System.Data.DataRowBuilder rb) : 
                    base(rb) {
                this.tableLocalEntrega = ((DataSetDanfe.LocalEntregaDataTable)(this.Table));
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public string IdNotaFiscal {
                get {
                    return ((string)(this[this.tableLocalEntrega.IdNotaFiscalColumn]));
                }
                set {
                    this[this.tableLocalEntrega.IdNotaFiscalColumn] = value;
                }
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public string CNPJ {
                get {
                    try {
                        return ((string)(this[this.tableLocalEntrega.CNPJColumn]));
                    }
                    catch (global::System.InvalidCastException e) {
                        throw new global::System.Data.StrongTypingException("The value for column \'CNPJ\' in table \'LocalEntrega\' is DBNull.", e);
                    }
                }
                set {
                    this[this.tableLocalEntrega.CNPJColumn] = value;
                }
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public string xLgr {
                get {
                    try {
                        return ((string)(this[this.tableLocalEntrega.xLgrColumn]));
                    }
                    catch (global::System.InvalidCastException e) {
                        throw new global::System.Data.StrongTypingException("The value for column \'xLgr\' in table \'LocalEntrega\' is DBNull.", e);
                    }
                }
                set {
                    this[this.tableLocalEntrega.xLgrColumn] = value;
                }
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public string nro {
                get {
                    try {
                        return ((string)(this[this.tableLocalEntrega.nroColumn]));
                    }
                    catch (global::System.InvalidCastException e) {
                        throw new global::System.Data.StrongTypingException("The value for column \'nro\' in table \'LocalEntrega\' is DBNull.", e);
                    }
                }
                set {
                    this[this.tableLocalEntrega.nroColumn] = value;
                }
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public string xCpl {
                get {
                    try {
                        return ((string)(this[this.tableLocalEntrega.xCplColumn]));
                    }
                    catch (global::System.InvalidCastException e) {
                        throw new global::System.Data.StrongTypingException("The value for column \'xCpl\' in table \'LocalEntrega\' is DBNull.", e);
                    }
                }
                set {
                    this[this.tableLocalEntrega.xCplColumn] = value;
                }
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public string xBairro {
                get {
                    try {
                        return ((string)(this[this.tableLocalEntrega.xBairroColumn]));
                    }
                    catch (global::System.InvalidCastException e) {
                        throw new global::System.Data.StrongTypingException("The value for column \'xBairro\' in table \'LocalEntrega\' is DBNull.", e);
                    }
                }
                set {
                    this[this.tableLocalEntrega.xBairroColumn] = value;
                }
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public string cMun {
                get {
                    try {
                        return ((string)(this[this.tableLocalEntrega.cMunColumn]));
                    }
                    catch (global::System.InvalidCastException e) {
                        throw new global::System.Data.StrongTypingException("The value for column \'cMun\' in table \'LocalEntrega\' is DBNull.", e);
                    }
                }
                set {
                    this[this.tableLocalEntrega.cMunColumn] = value;
                }
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public string xMun {
                get {
                    try {
                        return ((string)(this[this.tableLocalEntrega.xMunColumn]));
                    }
                    catch (global::System.InvalidCastException e) {
                        throw new global::System.Data.StrongTypingException("The value for column \'xMun\' in table \'LocalEntrega\' is DBNull.", e);
                    }
                }
                set {
                    this[this.tableLocalEntrega.xMunColumn] = value;
                }
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public string UF {
                get {
                    try {
                        return ((string)(this[this.tableLocalEntrega.UFColumn]));
                    }
                    catch (global::System.InvalidCastException e) {
                        throw new global::System.Data.StrongTypingException("The value for column \'UF\' in table \'LocalEntrega\' is DBNull.", e);
                    }
                }
                set {
                    this[this.tableLocalEntrega.UFColumn] = value;
                }
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public DataSetDanfe.NotaFiscalRow NotaFiscalRow {
                get {
                    return ((DataSetDanfe.NotaFiscalRow)(this.GetParentRow(this.Table.ParentRelations["FK_NotaFiscal_LocalEntrega"])));
                }
                set {
                    this.SetParentRow(value, this.Table.ParentRelations["FK_NotaFiscal_LocalEntrega"]);
                }
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public bool IsCNPJNull() {
                return this.IsNull(this.tableLocalEntrega.CNPJColumn);
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public void SetCNPJNull() {
                this[this.tableLocalEntrega.CNPJColumn] = global::System.Convert.DBNull;
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public bool IsxLgrNull() {
                return this.IsNull(this.tableLocalEntrega.xLgrColumn);
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public void SetxLgrNull() {
                this[this.tableLocalEntrega.xLgrColumn] = global::System.Convert.DBNull;
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public bool IsnroNull() {
                return this.IsNull(this.tableLocalEntrega.nroColumn);
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public void SetnroNull() {
                this[this.tableLocalEntrega.nroColumn] = global::System.Convert.DBNull;
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public bool IsxCplNull() {
                return this.IsNull(this.tableLocalEntrega.xCplColumn);
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public void SetxCplNull() {
                this[this.tableLocalEntrega.xCplColumn] = global::System.Convert.DBNull;
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public bool IsxBairroNull() {
                return this.IsNull(this.tableLocalEntrega.xBairroColumn);
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public void SetxBairroNull() {
                this[this.tableLocalEntrega.xBairroColumn] = global::System.Convert.DBNull;
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public bool IscMunNull() {
                return this.IsNull(this.tableLocalEntrega.cMunColumn);
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public void SetcMunNull() {
                this[this.tableLocalEntrega.cMunColumn] = global::System.Convert.DBNull;
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public bool IsxMunNull() {
                return this.IsNull(this.tableLocalEntrega.xMunColumn);
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public void SetxMunNull() {
                this[this.tableLocalEntrega.xMunColumn] = global::System.Convert.DBNull;
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public bool IsUFNull() {
                return this.IsNull(this.tableLocalEntrega.UFColumn);
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public void SetUFNull() {
                this[this.tableLocalEntrega.UFColumn] = global::System.Convert.DBNull;
            }
        }

        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Design.TypedDataSetGenerator", "2.0.0.0")]
        public partial class ItensRow : global::System.Data.DataRow {
            
            private ItensDataTable tableItens;
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            internal ItensRow(global::System.Data.DataRowBuilder rb) : 
                    base(rb) {
                this.tableItens = ((ItensDataTable)(this.Table));
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public string IdProduto {
                get {
                    return ((string)(this[this.tableItens.IdProdutoColumn]));
                }
                set {
                    this[this.tableItens.IdProdutoColumn] = value;
                }
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public string cProd {
                get {
                    try {
                        return ((string)(this[this.tableItens.cProdColumn]));
                    }
                    catch (global::System.InvalidCastException e) {
                        throw new global::System.Data.StrongTypingException("The value for column \'cProd\' in table \'Itens\' is DBNull.", e);
                    }
                }
                set {
                    this[this.tableItens.cProdColumn] = value;
                }
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public string cEAN {
                get {
                    try {
                        return ((string)(this[this.tableItens.cEANColumn]));
                    }
                    catch (global::System.InvalidCastException e) {
                        throw new global::System.Data.StrongTypingException("The value for column \'cEAN\' in table \'Itens\' is DBNull.", e);
                    }
                }
                set {
                    this[this.tableItens.cEANColumn] = value;
                }
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public string xProd {
                get {
                    try {
                        return ((string)(this[this.tableItens.xProdColumn]));
                    }
                    catch (global::System.InvalidCastException e) {
                        throw new global::System.Data.StrongTypingException("The value for column \'xProd\' in table \'Itens\' is DBNull.", e);
                    }
                }
                set {
                    this[this.tableItens.xProdColumn] = value;
                }
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public string NCM {
                get {
                    try {
                        return ((string)(this[this.tableItens.NCMColumn]));
                    }
                    catch (global::System.InvalidCastException e) {
                        throw new global::System.Data.StrongTypingException("The value for column \'NCM\' in table \'Itens\' is DBNull.", e);
                    }
                }
                set {
                    this[this.tableItens.NCMColumn] = value;
                }
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public string EXTIPI {
                get {
                    try {
                        return ((string)(this[this.tableItens.EXTIPIColumn]));
                    }
                    catch (global::System.InvalidCastException e) {
                        throw new global::System.Data.StrongTypingException("The value for column \'EXTIPI\' in table \'Itens\' is DBNull.", e);
                    }
                }
                set {
                    this[this.tableItens.EXTIPIColumn] = value;
                }
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public string genero {
                get {
                    try {
                        return ((string)(this[this.tableItens.generoColumn]));
                    }
                    catch (global::System.InvalidCastException e) {
                        throw new global::System.Data.StrongTypingException("The value for column \'genero\' in table \'Itens\' is DBNull.", e);
                    }
                }
                set {
                    this[this.tableItens.generoColumn] = value;
                }
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public string CFOP {
                get {
                    try {
                        return ((string)(this[this.tableItens.CFOPColumn]));
                    }
                    catch (global::System.InvalidCastException e) {
                        throw new global::System.Data.StrongTypingException("The value for column \'CFOP\' in table \'Itens\' is DBNull.", e);
                    }
                }
                set {
                    this[this.tableItens.CFOPColumn] = value;
                }
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public string uCom {
                get {
                    try {
                        return ((string)(this[this.tableItens.uComColumn]));
                    }
                    catch (global::System.InvalidCastException e) {
                        throw new global::System.Data.StrongTypingException("The value for column \'uCom\' in table \'Itens\' is DBNull.", e);
                    }
                }
                set {
                    this[this.tableItens.uComColumn] = value;
                }
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public string qCom {
                get {
                    try {
                        return ((string)(this[this.tableItens.qComColumn]));
                    }
                    catch (global::System.InvalidCastException e) {
                        throw new global::System.Data.StrongTypingException("The value for column \'qCom\' in table \'Itens\' is DBNull.", e);
                    }
                }
                set {
                    this[this.tableItens.qComColumn] = value;
                }
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public string vUnCom {
                get {
                    try {
                        return ((string)(this[this.tableItens.vUnComColumn]));
                    }
                    catch (global::System.InvalidCastException e) {
                        throw new global::System.Data.StrongTypingException("The value for column \'vUnCom\' in table \'Itens\' is DBNull.", e);
                    }
                }
                set {
                    this[this.tableItens.vUnComColumn] = value;
                }
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public string vProd {
                get {
                    try {
                        return ((string)(this[this.tableItens.vProdColumn]));
                    }
                    catch (global::System.InvalidCastException e) {
                        throw new global::System.Data.StrongTypingException("The value for column \'vProd\' in table \'Itens\' is DBNull.", e);
                    }
                }
                set {
                    this[this.tableItens.vProdColumn] = value;
                }
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public string cEANTrib {
                get {
                    try {
                        return ((string)(this[this.tableItens.cEANTribColumn]));
                    }
                    catch (global::System.InvalidCastException e) {
                        throw new global::System.Data.StrongTypingException("The value for column \'cEANTrib\' in table \'Itens\' is DBNull.", e);
                    }
                }
                set {
                    this[this.tableItens.cEANTribColumn] = value;
                }
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public string uTrib {
                get {
                    try {
                        return ((string)(this[this.tableItens.uTribColumn]));
                    }
                    catch (global::System.InvalidCastException e) {
                        throw new global::System.Data.StrongTypingException("The value for column \'uTrib\' in table \'Itens\' is DBNull.", e);
                    }
                }
                set {
                    this[this.tableItens.uTribColumn] = value;
                }
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public string qTrib {
                get {
                    try {
                        return ((string)(this[this.tableItens.qTribColumn]));
                    }
                    catch (global::System.InvalidCastException e) {
                        throw new global::System.Data.StrongTypingException("The value for column \'qTrib\' in table \'Itens\' is DBNull.", e);
                    }
                }
                set {
                    this[this.tableItens.qTribColumn] = value;
                }
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public string vUnTrib {
                get {
                    try {
                        return ((string)(this[this.tableItens.vUnTribColumn]));
                    }
                    catch (global::System.InvalidCastException e) {
                        throw new global::System.Data.StrongTypingException("The value for column \'vUnTrib\' in table \'Itens\' is DBNull.", e);
                    }
                }
                set {
                    this[this.tableItens.vUnTribColumn] = value;
                }
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public string vFrete {
                get {
                    try {
                        return ((string)(this[this.tableItens.vFreteColumn]));
                    }
                    catch (global::System.InvalidCastException e) {
                        throw new global::System.Data.StrongTypingException("The value for column \'vFrete\' in table \'Itens\' is DBNull.", e);
                    }
                }
                set {
                    this[this.tableItens.vFreteColumn] = value;
                }
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public string vSeg {
                get {
                    try {
                        return ((string)(this[this.tableItens.vSegColumn]));
                    }
                    catch (global::System.InvalidCastException e) {
                        throw new global::System.Data.StrongTypingException("The value for column \'vSeg\' in table \'Itens\' is DBNull.", e);
                    }
                }
                set {
                    this[this.tableItens.vSegColumn] = value;
                }
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public string vDesc {
                get {
                    try {
                        return ((string)(this[this.tableItens.vDescColumn]));
                    }
                    catch (global::System.InvalidCastException e) {
                        throw new global::System.Data.StrongTypingException("The value for column \'vDesc\' in table \'Itens\' is DBNull.", e);
                    }
                }
                set {
                    this[this.tableItens.vDescColumn] = value;
                }
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public string InformacaoAdicional {
                get {
                    if ((this.IsInformacaoAdicionalNull() == true)) {
                        return string.Empty;
                    }
                    else {
                        return ((string)(this[this.tableItens.InformacaoAdicionalColumn]));
                    }
                }
                set {
                    this[this.tableItens.InformacaoAdicionalColumn] = value;
                }
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public int Ordem {
                get {
                    try {
                        return ((int)(this[this.tableItens.OrdemColumn]));
                    }
                    catch (global::System.InvalidCastException e) {
                        throw new global::System.Data.StrongTypingException("The value for column \'Ordem\' in table \'Itens\' is DBNull.", e);
                    }
                }
                set {
                    this[this.tableItens.OrdemColumn] = value;
                }
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public string IdNotaFiscal {
                get {
                    try {
                        return ((string)(this[this.tableItens.IdNotaFiscalColumn]));
                    }
                    catch (global::System.InvalidCastException e) {
                        throw new global::System.Data.StrongTypingException("The value for column \'IdNotaFiscal\' in table \'Itens\' is DBNull.", e);
                    }
                }
                set {
                    this[this.tableItens.IdNotaFiscalColumn] = value;
                }
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public bool IscProdNull() {
                return this.IsNull(this.tableItens.cProdColumn);
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public void SetcProdNull() {
                this[this.tableItens.cProdColumn] = global::System.Convert.DBNull;
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public bool IscEANNull() {
                return this.IsNull(this.tableItens.cEANColumn);
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public void SetcEANNull() {
                this[this.tableItens.cEANColumn] = global::System.Convert.DBNull;
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public bool IsxProdNull() {
                return this.IsNull(this.tableItens.xProdColumn);
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public void SetxProdNull() {
                this[this.tableItens.xProdColumn] = global::System.Convert.DBNull;
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public bool IsNCMNull() {
                return this.IsNull(this.tableItens.NCMColumn);
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public void SetNCMNull() {
                this[this.tableItens.NCMColumn] = global::System.Convert.DBNull;
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public bool IsEXTIPINull() {
                return this.IsNull(this.tableItens.EXTIPIColumn);
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public void SetEXTIPINull() {
                this[this.tableItens.EXTIPIColumn] = global::System.Convert.DBNull;
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public bool IsgeneroNull() {
                return this.IsNull(this.tableItens.generoColumn);
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public void SetgeneroNull() {
                this[this.tableItens.generoColumn] = global::System.Convert.DBNull;
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public bool IsCFOPNull() {
                return this.IsNull(this.tableItens.CFOPColumn);
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public void SetCFOPNull() {
                this[this.tableItens.CFOPColumn] = global::System.Convert.DBNull;
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public bool IsuComNull() {
                return this.IsNull(this.tableItens.uComColumn);
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public void SetuComNull() {
                this[this.tableItens.uComColumn] = global::System.Convert.DBNull;
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public bool IsqComNull() {
                return this.IsNull(this.tableItens.qComColumn);
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public void SetqComNull() {
                this[this.tableItens.qComColumn] = global::System.Convert.DBNull;
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public bool IsvUnComNull() {
                return this.IsNull(this.tableItens.vUnComColumn);
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public void SetvUnComNull() {
                this[this.tableItens.vUnComColumn] = global::System.Convert.DBNull;
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public bool IsvProdNull() {
                return this.IsNull(this.tableItens.vProdColumn);
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public void SetvProdNull() {
                this[this.tableItens.vProdColumn] = global::System.Convert.DBNull;
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public bool IscEANTribNull() {
                return this.IsNull(this.tableItens.cEANTribColumn);
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public void SetcEANTribNull() {
                this[this.tableItens.cEANTribColumn] = global::System.Convert.DBNull;
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public bool IsuTribNull() {
                return this.IsNull(this.tableItens.uTribColumn);
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public void SetuTribNull() {
                this[this.tableItens.uTribColumn] = global::System.Convert.DBNull;
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public bool IsqTribNull() {
                return this.IsNull(this.tableItens.qTribColumn);
            }
        }
    }
}

#pragma warning restore 1591
