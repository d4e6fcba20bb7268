namespace MelleVik.Aplicacao.Sefaz.ValidadorSchema
{
    /// <summary>
    /// Regra de validação de um XML: Validar devolve false e deixa o motivo em Mensagem.
    /// </summary>
    public abstract class Regra
    {
        public string Mensagem { get; protected set; }

        public abstract bool Validar();
    }
}
