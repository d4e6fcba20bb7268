namespace MelleVik.Aplicacao.Sefaz.NFeDistribuicaoDFe1 {
    
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.8.9037.0")]
    public delegate void nfeDistDFeInteresseCompletedEventHandler(object sender, nfeDistDFeInteresseCompletedEventArgs e);
}
