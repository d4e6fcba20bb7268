namespace MelleVik.Aplicacao.Sefaz.GnreEnvioLoteProducao {
    
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.8.9037.0")]
    public delegate void processarCompletedEventHandler(object sender, processarCompletedEventArgs e);
}
