namespace MelleVik.Aplicacao.Sefaz.NFeDownloadNF {
    
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.8.9037.0")]
    public delegate void nfeDownloadNFCompletedEventHandler(object sender, nfeDownloadNFCompletedEventArgs e);
}
