namespace MelleVik.Aplicacao.Sefaz.CTeDistribuicaoDFe {
    
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.8.9037.0")]
    public delegate void cteDistDFeInteresseCompletedEventHandler(object sender, cteDistDFeInteresseCompletedEventArgs e);
}
