namespace MelleVik.Aplicacao.Sefaz.V4AN_RecepcaoEvento {
    
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.8.9037.0")]
    public delegate void nfeRecepcaoEventoNFCompletedEventHandler(object sender, nfeRecepcaoEventoNFCompletedEventArgs e);
}
