namespace MelleVik.Aplicacao.Sefaz.V3_RetAutorizacao {
    
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.8.9037.0")]
    public delegate void nfeRetAutorizacaoCompletedEventHandler(object sender, nfeRetAutorizacaoCompletedEventArgs e);
}
