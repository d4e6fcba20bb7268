namespace MelleVik.Danfe.Relatorio {
    /// <summary>
    ///Represents a strongly typed in-memory cache of data.
    ///</summary>
    public partial class DataSetDanfe : global::System.Data.DataSet {
        /// <summary>
        ///Represents strongly named DataRow class.
        ///</summary>
        public partial class TotalISSQNRow : global::System.Data.DataRow {

            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public void SetvISSNull() {
                this[this.tableTotalISSQN.vISSColumn] = global::System.Convert.DBNull;
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public bool IsvPISNull() {
                return this.IsNull(this.tableTotalISSQN.vPISColumn);
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public void SetvPISNull() {
                this[this.tableTotalISSQN.vPISColumn] = global::System.Convert.DBNull;
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public bool IsvCOFINSNull() {
                return this.IsNull(this.tableTotalISSQN.vCOFINSColumn);
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public void SetvCOFINSNull() {
                this[this.tableTotalISSQN.vCOFINSColumn] = global::System.Convert.DBNull;
            }
        }
        
        /// <summary>
        ///Represents strongly named DataRow class.
        ///</summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Design.TypedDataSetGenerator", "2.0.0.0")]
        public class TotalRetencoesRow : global::System.Data.DataRow {
            
            private TotalRetencoesDataTable tableTotalRetencoes;

            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            internal TotalRetencoesRow(global::System.Data.DataRowBuilder rb) : 
                    base(rb) {
                this.tableTotalRetencoes = ((TotalRetencoesDataTable)(this.Table));
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public string IdNotaFiscal {
                get {
                    return ((string)(this[this.tableTotalRetencoes.IdNotaFiscalColumn]));
                }
                set {
                    this[this.tableTotalRetencoes.IdNotaFiscalColumn] = value;
                }
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public string vRetPIS {
                get {
                    try {
                        return ((string)(this[this.tableTotalRetencoes.vRetPISColumn]));
                    }
                    catch (global::System.InvalidCastException e) {
                        throw new global::System.Data.StrongTypingException("The value for column \'vRetPIS\' in table \'TotalRetencoes\' is DBNull.", e);
                    }
                }
                set {
                    this[this.tableTotalRetencoes.vRetPISColumn] = value;
                }
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public string vRetCOFINS {
                get {
                    try {
                        return ((string)(this[this.tableTotalRetencoes.vRetCOFINSColumn]));
                    }
                    catch (global::System.InvalidCastException e) {
                        throw new global::System.Data.StrongTypingException("The value for column \'vRetCOFINS\' in table \'TotalRetencoes\' is DBNull.", e);
                    }
                }
                set {
                    this[this.tableTotalRetencoes.vRetCOFINSColumn] = value;
                }
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public string vRetCSLL {
                get {
                    try {
                        return ((string)(this[this.tableTotalRetencoes.vRetCSLLColumn]));
                    }
                    catch (global::System.InvalidCastException e) {
                        throw new global::System.Data.StrongTypingException("The value for column \'vRetCSLL\' in table \'TotalRetencoes\' is DBNull.", e);
                    }
                }
                set {
                    this[this.tableTotalRetencoes.vRetCSLLColumn] = value;
                }
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public string vBCIRRF {
                get {
                    try {
                        return ((string)(this[this.tableTotalRetencoes.vBCIRRFColumn]));
                    }
                    catch (global::System.InvalidCastException e) {
                        throw new global::System.Data.StrongTypingException("The value for column \'vBCIRRF\' in table \'TotalRetencoes\' is DBNull.", e);
                    }
                }
                set {
                    this[this.tableTotalRetencoes.vBCIRRFColumn] = value;
                }
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public string vIRRF {
                get {
                    try {
                        return ((string)(this[this.tableTotalRetencoes.vIRRFColumn]));
                    }
                    catch (global::System.InvalidCastException e) {
                        throw new global::System.Data.StrongTypingException("The value for column \'vIRRF\' in table \'TotalRetencoes\' is DBNull.", e);
                    }
                }
                set {
                    this[this.tableTotalRetencoes.vIRRFColumn] = value;
                }
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public string vBCRetPrev {
                get {
                    try {
                        return ((string)(this[this.tableTotalRetencoes.vBCRetPrevColumn]));
                    }
                    catch (global::System.InvalidCastException e) {
                        throw new global::System.Data.StrongTypingException("The value for column \'vBCRetPrev\' in table \'TotalRetencoes\' is DBNull.", e);
                    }
                }
                set {
                    this[this.tableTotalRetencoes.vBCRetPrevColumn] = value;
                }
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public string vRetPrev {
                get {
                    try {
                        return ((string)(this[this.tableTotalRetencoes.vRetPrevColumn]));
                    }
                    catch (global::System.InvalidCastException e) {
                        throw new global::System.Data.StrongTypingException("The value for column \'vRetPrev\' in table \'TotalRetencoes\' is DBNull.", e);
                    }
                }
                set {
                    this[this.tableTotalRetencoes.vRetPrevColumn] = value;
                }
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public NotaFiscalRow NotaFiscalRow {
                get {
                    return ((NotaFiscalRow)(this.GetParentRow(this.Table.ParentRelations["FK_NotaFiscal_TotalRetencoes"])));
                }
                set {
                    this.SetParentRow(value, this.Table.ParentRelations["FK_NotaFiscal_TotalRetencoes"]);
                }
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public bool IsvRetPISNull() {
                return this.IsNull(this.tableTotalRetencoes.vRetPISColumn);
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public void SetvRetPISNull() {
                this[this.tableTotalRetencoes.vRetPISColumn] = global::System.Convert.DBNull;
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public bool IsvRetCOFINSNull() {
                return this.IsNull(this.tableTotalRetencoes.vRetCOFINSColumn);
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public void SetvRetCOFINSNull() {
                this[this.tableTotalRetencoes.vRetCOFINSColumn] = global::System.Convert.DBNull;
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public bool IsvRetCSLLNull() {
                return this.IsNull(this.tableTotalRetencoes.vRetCSLLColumn);
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public void SetvRetCSLLNull() {
                this[this.tableTotalRetencoes.vRetCSLLColumn] = global::System.Convert.DBNull;
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public bool IsvBCIRRFNull() {
                return this.IsNull(this.tableTotalRetencoes.vBCIRRFColumn);
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public void SetvBCIRRFNull() {
                this[this.tableTotalRetencoes.vBCIRRFColumn] = global::System.Convert.DBNull;
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public bool IsvIRRFNull() {
                return this.IsNull(this.tableTotalRetencoes.vIRRFColumn);
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public void SetvIRRFNull() {
                this[this.tableTotalRetencoes.vIRRFColumn] = global::System.Convert.DBNull;
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public bool IsvBCRetPrevNull() {
                return this.IsNull(this.tableTotalRetencoes.vBCRetPrevColumn);
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public void SetvBCRetPrevNull() {
                this[this.tableTotalRetencoes.vBCRetPrevColumn] = global::System.Convert.DBNull;
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public bool IsvRetPrevNull() {
                return this.IsNull(this.tableTotalRetencoes.vRetPrevColumn);
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public void SetvRetPrevNull() {
                this[this.tableTotalRetencoes.vRetPrevColumn] = global::System.Convert.DBNull;
            }
        }
        
        /// <summary>
        ///Represents strongly named DataRow class.
        ///</summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Design.TypedDataSetGenerator", "2.0.0.0")]
        public class TransportadoraRow : global::System.Data.DataRow {
            
            private TransportadoraDataTable tableTransportadora;

            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            internal TransportadoraRow(global::System.Data.DataRowBuilder rb) : 
                    base(rb) {
                this.tableTransportadora = ((TransportadoraDataTable)(this.Table));
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public string IdNotaFiscal {
                get {
                    return ((string)(this[this.tableTransportadora.IdNotaFiscalColumn]));
                }
                set {
                    this[this.tableTransportadora.IdNotaFiscalColumn] = value;
                }
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public string modFrete {
                get {
                    try {
                        return ((string)(this[this.tableTransportadora.modFreteColumn]));
                    }
                    catch (global::System.InvalidCastException e) {
                        throw new global::System.Data.StrongTypingException("The value for column \'modFrete\' in table \'Transportadora\' is DBNull.", e);
                    }
                }
                set {
                    this[this.tableTransportadora.modFreteColumn] = value;
                }
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public string CNPJ_CPF {
                get {
                    try {
                        return ((string)(this[this.tableTransportadora.CNPJ_CPFColumn]));
                    }
                    catch (global::System.InvalidCastException e) {
                        throw new global::System.Data.StrongTypingException("The value for column \'CNPJ_CPF\' in table \'Transportadora\' is DBNull.", e);
                    }
                }
                set {
                    this[this.tableTransportadora.CNPJ_CPFColumn] = value;
                }
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public string xNome {
                get {
                    try {
                        return ((string)(this[this.tableTransportadora.xNomeColumn]));
                    }
                    catch (global::System.InvalidCastException e) {
                        throw new global::System.Data.StrongTypingException("The value for column \'xNome\' in table \'Transportadora\' is DBNull.", e);
                    }
                }
                set {
                    this[this.tableTransportadora.xNomeColumn] = value;
                }
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public string IE {
                get {
                    try {
                        return ((string)(this[this.tableTransportadora.IEColumn]));
                    }
                    catch (global::System.InvalidCastException e) {
                        throw new global::System.Data.StrongTypingException("The value for column \'IE\' in table \'Transportadora\' is DBNull.", e);
                    }
                }
                set {
                    this[this.tableTransportadora.IEColumn] = value;
                }
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public string xEnder {
                get {
                    try {
                        return ((string)(this[this.tableTransportadora.xEnderColumn]));
                    }
                    catch (global::System.InvalidCastException e) {
                        throw new global::System.Data.StrongTypingException("The value for column \'xEnder\' in table \'Transportadora\' is DBNull.", e);
                    }
                }
                set {
                    this[this.tableTransportadora.xEnderColumn] = value;
                }
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public string xMun {
                get {
                    try {
                        return ((string)(this[this.tableTransportadora.xMunColumn]));
                    }
                    catch (global::System.InvalidCastException e) {
                        throw new global::System.Data.StrongTypingException("The value for column \'xMun\' in table \'Transportadora\' is DBNull.", e);
                    }
                }
                set {
                    this[this.tableTransportadora.xMunColumn] = value;
                }
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public string UF {
                get {
                    try {
                        return ((string)(this[this.tableTransportadora.UFColumn]));
                    }
                    catch (global::System.InvalidCastException e) {
                        throw new global::System.Data.StrongTypingException("The value for column \'UF\' in table \'Transportadora\' is DBNull.", e);
                    }
                }
                set {
                    this[this.tableTransportadora.UFColumn] = value;
                }
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public string vServ {
                get {
                    try {
                        return ((string)(this[this.tableTransportadora.vServColumn]));
                    }
                    catch (global::System.InvalidCastException e) {
                        throw new global::System.Data.StrongTypingException("The value for column \'vServ\' in table \'Transportadora\' is DBNull.", e);
                    }
                }
                set {
                    this[this.tableTransportadora.vServColumn] = value;
                }
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public string vBCRet {
                get {
                    try {
                        return ((string)(this[this.tableTransportadora.vBCRetColumn]));
                    }
                    catch (global::System.InvalidCastException e) {
                        throw new global::System.Data.StrongTypingException("The value for column \'vBCRet\' in table \'Transportadora\' is DBNull.", e);
                    }
                }
                set {
                    this[this.tableTransportadora.vBCRetColumn] = value;
                }
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public string pICMSRet {
                get {
                    try {
                        return ((string)(this[this.tableTransportadora.pICMSRetColumn]));
                    }
                    catch (global::System.InvalidCastException e) {
                        throw new global::System.Data.StrongTypingException("The value for column \'pICMSRet\' in table \'Transportadora\' is DBNull.", e);
                    }
                }
                set {
                    this[this.tableTransportadora.pICMSRetColumn] = value;
                }
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public string vICMSRet {
                get {
                    try {
                        return ((string)(this[this.tableTransportadora.vICMSRetColumn]));
                    }
                    catch (global::System.InvalidCastException e) {
                        throw new global::System.Data.StrongTypingException("The value for column \'vICMSRet\' in table \'Transportadora\' is DBNull.", e);
                    }
                }
                set {
                    this[this.tableTransportadora.vICMSRetColumn] = value;
                }
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public string CFOP {
                get {
                    try {
                        return ((string)(this[this.tableTransportadora.CFOPColumn]));
                    }
                    catch (global::System.InvalidCastException e) {
                        throw new global::System.Data.StrongTypingException("The value for column \'CFOP\' in table \'Transportadora\' is DBNull.", e);
                    }
                }
                set {
                    this[this.tableTransportadora.CFOPColumn] = value;
                }
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public string cMunFG {
                get {
                    try {
                        return ((string)(this[this.tableTransportadora.cMunFGColumn]));
                    }
                    catch (global::System.InvalidCastException e) {
                        throw new global::System.Data.StrongTypingException("The value for column \'cMunFG\' in table \'Transportadora\' is DBNull.", e);
                    }
                }
                set {
                    this[this.tableTransportadora.cMunFGColumn] = value;
                }
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public string veicTranspPlaca {
                get {
                    try {
                        return ((string)(this[this.tableTransportadora.veicTranspPlacaColumn]));
                    }
                    catch (global::System.InvalidCastException e) {
                        throw new global::System.Data.StrongTypingException("The value for column \'veicTranspPlaca\' in table \'Transportadora\' is DBNull.", e);
                    }
                }
                set {
                    this[this.tableTransportadora.veicTranspPlacaColumn] = value;
                }
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public string veicTranspUF {
                get {
                    try {
                        return ((string)(this[this.tableTransportadora.veicTranspUFColumn]));
                    }
                    catch (global::System.InvalidCastException e) {
                        throw new global::System.Data.StrongTypingException("The value for column \'veicTranspUF\' in table \'Transportadora\' is DBNull.", e);
                    }
                }
                set {
                    this[this.tableTransportadora.veicTranspUFColumn] = value;
                }
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public string veicTranspRNTC {
                get {
                    try {
                        return ((string)(this[this.tableTransportadora.veicTranspRNTCColumn]));
                    }
                    catch (global::System.InvalidCastException e) {
                        throw new global::System.Data.StrongTypingException("The value for column \'veicTranspRNTC\' in table \'Transportadora\' is DBNull.", e);
                    }
                }
                set {
                    this[this.tableTransportadora.veicTranspRNTCColumn] = value;
                }
            }

            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public string reboque1Placa
            {
                get
                {
                    try
                    {
                        return ((string)(this[this.tableTransportadora.reboque1PlacaColumn]));
                    }
                    catch (global::System.InvalidCastException e)
                    {
                        throw new global::System.Data.StrongTypingException("The value for column \'reboque1Placa\' in table \'Transportadora\' is DBNull.", e);
                    }
                }
                set
                {
                    this[this.tableTransportadora.reboque1PlacaColumn] = value;
                }
            }

            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public string reboque1UF
            {
                get
                {
                    try
                    {
                        return ((string)(this[this.tableTransportadora.reboque1UFColumn]));
                    }
                    catch (global::System.InvalidCastException e)
                    {
                        throw new global::System.Data.StrongTypingException("The value for column \'reboque1UF\' in table \'Transportadora\' is DBNull.", e);
                    }
                }
                set
                {
                    this[this.tableTransportadora.reboque1UFColumn] = value;
                }
            }

            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public string reboque1RNTC
            {
                get
                {
                    try
                    {
                        return ((string)(this[this.tableTransportadora.reboque1RNTCColumn]));
                    }
                    catch (global::System.InvalidCastException e)
                    {
                        throw new global::System.Data.StrongTypingException("The value for column \'reboque1RNTC\' in table \'Transportadora\' is DBNull.", e);
                    }
                }
                set
                {
                    this[this.tableTransportadora.reboque1RNTCColumn] = value;
                }
            }

            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public string reboque2Placa
            {
                get
                {
                    try
                    {
                        return ((string)(this[this.tableTransportadora.reboque2PlacaColumn]));
                    }
                    catch (global::System.InvalidCastException e)
                    {
                        throw new global::System.Data.StrongTypingException("The value for column \'reboque2Placa\' in table \'Transportadora\' is DBNull.", e);
                    }
                }
                set
                {
                    this[this.tableTransportadora.reboque2PlacaColumn] = value;
                }
            }

            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public string reboque2UF
            {
                get
                {
                    try
                    {
                        return ((string)(this[this.tableTransportadora.reboque2UFColumn]));
                    }
                    catch (global::System.InvalidCastException e)
                    {
                        throw new global::System.Data.StrongTypingException("The value for column \'reboque2UF\' in table \'Transportadora\' is DBNull.", e);
                    }
                }
                set
                {
                    this[this.tableTransportadora.reboque2UFColumn] = value;
                }
            }

            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public string reboque2RNTC
            {
                get
                {
                    try
                    {
                        return ((string)(this[this.tableTransportadora.reboque2RNTCColumn]));
                    }
                    catch (global::System.InvalidCastException e)
                    {
                        throw new global::System.Data.StrongTypingException("The value for column \'reboque2RNTC\' in table \'Transportadora\' is DBNull.", e);
                    }
                }
                set
                {
                    this[this.tableTransportadora.reboque2RNTCColumn] = value;
                }
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public NotaFiscalRow NotaFiscalRow {
                get {
                    return ((NotaFiscalRow)(this.GetParentRow(this.Table.ParentRelations["FK_NotaFiscal_Transportadora"])));
                }
                set {
                    this.SetParentRow(value, this.Table.ParentRelations["FK_NotaFiscal_Transportadora"]);
                }
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public bool IsmodFreteNull() {
                return this.IsNull(this.tableTransportadora.modFreteColumn);
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public void SetmodFreteNull() {
                this[this.tableTransportadora.modFreteColumn] = global::System.Convert.DBNull;
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public bool IsCNPJ_CPFNull() {
                return this.IsNull(this.tableTransportadora.CNPJ_CPFColumn);
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public void SetCNPJ_CPFNull() {
                this[this.tableTransportadora.CNPJ_CPFColumn] = global::System.Convert.DBNull;
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public bool IsxNomeNull() {
                return this.IsNull(this.tableTransportadora.xNomeColumn);
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public void SetxNomeNull() {
                this[this.tableTransportadora.xNomeColumn] = global::System.Convert.DBNull;
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public bool IsIENull() {
                return this.IsNull(this.tableTransportadora.IEColumn);
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public void SetIENull() {
                this[this.tableTransportadora.IEColumn] = global::System.Convert.DBNull;
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public bool IsxEnderNull() {
                return this.IsNull(this.tableTransportadora.xEnderColumn);
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public void SetxEnderNull() {
                this[this.tableTransportadora.xEnderColumn] = global::System.Convert.DBNull;
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public bool IsxMunNull() {
                return this.IsNull(this.tableTransportadora.xMunColumn);
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public void SetxMunNull() {
                this[this.tableTransportadora.xMunColumn] = global::System.Convert.DBNull;
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public bool IsUFNull() {
                return this.IsNull(this.tableTransportadora.UFColumn);
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public void SetUFNull() {
                this[this.tableTransportadora.UFColumn] = global::System.Convert.DBNull;
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public bool IsvServNull() {
                return this.IsNull(this.tableTransportadora.vServColumn);
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public void SetvServNull() {
                this[this.tableTransportadora.vServColumn] = global::System.Convert.DBNull;
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public bool IsvBCRetNull() {
                return this.IsNull(this.tableTransportadora.vBCRetColumn);
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public void SetvBCRetNull() {
                this[this.tableTransportadora.vBCRetColumn] = global::System.Convert.DBNull;
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public bool IspICMSRetNull() {
                return this.IsNull(this.tableTransportadora.pICMSRetColumn);
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public void SetpICMSRetNull() {
                this[this.tableTransportadora.pICMSRetColumn] = global::System.Convert.DBNull;
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public bool IsvICMSRetNull() {
                return this.IsNull(this.tableTransportadora.vICMSRetColumn);
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public void SetvICMSRetNull() {
                this[this.tableTransportadora.vICMSRetColumn] = global::System.Convert.DBNull;
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public bool IsCFOPNull() {
                return this.IsNull(this.tableTransportadora.CFOPColumn);
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public void SetCFOPNull() {
                this[this.tableTransportadora.CFOPColumn] = global::System.Convert.DBNull;
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public bool IscMunFGNull() {
                return this.IsNull(this.tableTransportadora.cMunFGColumn);
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public void SetcMunFGNull() {
                this[this.tableTransportadora.cMunFGColumn] = global::System.Convert.DBNull;
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public bool IsveicTranspPlacaNull() {
                return this.IsNull(this.tableTransportadora.veicTranspPlacaColumn);
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public void SetveicTranspPlacaNull() {
                this[this.tableTransportadora.veicTranspPlacaColumn] = global::System.Convert.DBNull;
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public bool IsveicTranspUFNull() {
                return this.IsNull(this.tableTransportadora.veicTranspUFColumn);
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public void SetveicTranspUFNull() {
                this[this.tableTransportadora.veicTranspUFColumn] = global::System.Convert.DBNull;
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public bool IsveicTranspRNTCNull() {
                return this.IsNull(this.tableTransportadora.veicTranspRNTCColumn);
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public void SetveicTranspRNTCNull() {
                this[this.tableTransportadora.veicTranspRNTCColumn] = global::System.Convert.DBNull;
            }

            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public bool Isreboque1PlacaNull()
            {
                return this.IsNull(this.tableTransportadora.reboque1PlacaColumn);
            }

            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public void Setreboque1PlacaNull()
            {
                this[this.tableTransportadora.reboque1PlacaColumn] = global::System.Convert.DBNull;
            }

            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public bool Isreboque1UFNull()
            {
                return this.IsNull(this.tableTransportadora.reboque1UFColumn);
            }

            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public void Setreboque1UFNull()
            {
                this[this.tableTransportadora.reboque1UFColumn] = global::System.Convert.DBNull;
            }

            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public bool Isreboque1RNTCNull()
            {
                return this.IsNull(this.tableTransportadora.reboque1RNTCColumn);
            }

            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public void Setreboque1RNTCNull()
            {
                this[this.tableTransportadora.reboque1RNTCColumn] = global::System.Convert.DBNull;
            }

            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public bool Isreboque2PlacaNull()
            {
                return this.IsNull(this.tableTransportadora.reboque2PlacaColumn);
            }

            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public void Setreboque2PlacaNull()
            {
                this[this.tableTransportadora.reboque2PlacaColumn] = global::System.Convert.DBNull;
            }

            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public bool Isreboque2UFNull()
            {
                return this.IsNull(this.tableTransportadora.reboque2UFColumn);
            }

            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public void Setreboque2UFNull()
            {
                this[this.tableTransportadora.reboque2UFColumn] = global::System.Convert.DBNull;
            }

            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public bool Isreboque2RNTCNull()
            {
                return this.IsNull(this.tableTransportadora.reboque2RNTCColumn);
            }

            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public void Setreboque2RNTCNull()
            {
                this[this.tableTransportadora.reboque2RNTCColumn] = global::System.Convert.DBNull;
            }
        }
        
        /// <summary>
        ///Represents strongly named DataRow class.
        ///</summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Design.TypedDataSetGenerator", "2.0.0.0")]
        public partial class VolumesRow : global::System.Data.DataRow {
            
            private VolumesDataTable tableVolumes;
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            internal VolumesRow(global::System.Data.DataRowBuilder rb) : 
                    base(rb) {
                this.tableVolumes = ((VolumesDataTable)(this.Table));
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public string IdNotaFiscal {
                get {
                    return ((string)(this[this.tableVolumes.IdNotaFiscalColumn]));
                }
                set {
                    this[this.tableVolumes.IdNotaFiscalColumn] = value;
                }
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public string IdVolume {
                get {
                    return ((string)(this[this.tableVolumes.IdVolumeColumn]));
                }
                set {
                    this[this.tableVolumes.IdVolumeColumn] = value;
                }
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public string qVol {
                get {
                    try {
                        return ((string)(this[this.tableVolumes.qVolColumn]));
                    }
                    catch (global::System.InvalidCastException e) {
                        throw new global::System.Data.StrongTypingException("The value for column \'qVol\' in table \'Volumes\' is DBNull.", e);
                    }
                }
                set {
                    this[this.tableVolumes.qVolColumn] = value;
                }
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public string esp {
                get {
                    try {
                        return ((string)(this[this.tableVolumes.espColumn]));
                    }
                    catch (global::System.InvalidCastException e) {
                        throw new global::System.Data.StrongTypingException("The value for column \'esp\' in table \'Volumes\' is DBNull.", e);
                    }
                }
                set {
                    this[this.tableVolumes.espColumn] = value;
                }
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public string marca {
                get {
                    try {
                        return ((string)(this[this.tableVolumes.marcaColumn]));
                    }
                    catch (global::System.InvalidCastException e) {
                        throw new global::System.Data.StrongTypingException("The value for column \'marca\' in table \'Volumes\' is DBNull.", e);
                    }
                }
                set {
                    this[this.tableVolumes.marcaColumn] = value;
                }
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public string nVol {
                get {
                    try {
                        return ((string)(this[this.tableVolumes.nVolColumn]));
                    }
                    catch (global::System.InvalidCastException e) {
                        throw new global::System.Data.StrongTypingException("The value for column \'nVol\' in table \'Volumes\' is DBNull.", e);
                    }
                }
                set {
                    this[this.tableVolumes.nVolColumn] = value;
                }
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public string pesoL {
                get {
                    try {
                        return ((string)(this[this.tableVolumes.pesoLColumn]));
                    }
                    catch (global::System.InvalidCastException e) {
                        throw new global::System.Data.StrongTypingException("The value for column \'pesoL\' in table \'Volumes\' is DBNull.", e);
                    }
                }
                set {
                    this[this.tableVolumes.pesoLColumn] = value;
                }
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public string pesoB {
                get {
                    try {
                        return ((string)(this[this.tableVolumes.pesoBColumn]));
                    }
                    catch (global::System.InvalidCastException e) {
                        throw new global::System.Data.StrongTypingException("The value for column \'pesoB\' in table \'Volumes\' is DBNull.", e);
                    }
                }
                set {
                    this[this.tableVolumes.pesoBColumn] = value;
                }
            }
        }
    }
}

#pragma warning restore 1591
