namespace MelleVik.Aplicacao.Sefaz.GnreConsultaGuiasProducao {
    
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.8.9037.0")]
    public delegate void consultarCompletedEventHandler(object sender, consultarCompletedEventArgs e);
}
