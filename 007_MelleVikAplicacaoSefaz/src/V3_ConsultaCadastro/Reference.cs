namespace MelleVik.Aplicacao.Sefaz.V3_ConsultaCadastro {
    
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.8.9037.0")]
    public delegate void consultaCadastro2CompletedEventHandler(object sender, consultaCadastro2CompletedEventArgs e);
}
