namespace MelleVik.Aplicacao.Sefaz.CTeRecepcaoEvento {
    
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.8.9037.0")]
    public delegate void cteRecepcaoEventoCompletedEventHandler(object sender, cteRecepcaoEventoCompletedEventArgs e);
}
