/*
 * Declares a weekday enumeration numbered from Monday at zero to Sunday at six.
 */
using System.ServiceModel.Web;
using System.Windows.Forms;

namespace MelleVik.Aplicacao.HostWCF.ServicoWCF
{
    public enum Semana
    {
        /// <summary>
        /// Casting to or from DayOfWeek shifts days, since DayOfWeek starts Sunday at zero.
        /// </summary>
        Segunda = 0,
        Terca = 1,
        Quarta = 2,
        Quinta = 3,
        Sexta = 4,
        Sabado = 5,
        Domingo = 6
    }
}
