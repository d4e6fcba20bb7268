/*
 * Names the seven weekdays in order from Segunda to Domingo.
 */
namespace MelleVik.Aplicacao.Sefaz
{
    public enum Semana
    {
        Segunda,
        Terca,
        Quarta,
        Quinta,
        Sexta,
        Sabado,
        Domingo
    }

}
