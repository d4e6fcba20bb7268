/*
 * Declares an empty ConsultaEPEC class and RetornoConsultaEPEC, a holder for an EPEC query result:
 * reply XML, registration number and time, status code and message, with 125 named as the located
 * status.
 */
using System.Security.Cryptography.X509Certificates;
using MelleVik.Aplicacao.Sefaz.FabricaWebService;
using MelleVik.Aplicacao.Sefaz.V3_RecepcaoEvento;
using MelleVik.Aplicacao.Sefaz.V3BA_RecepcaoEvento;
using MelleVik.Aplicacao.Sefaz.V4_RecepcaoEvento;
using MelleVik.Modelo.Entidades;

namespace MelleVik.Aplicacao.Sefaz
{
    public class ConsultaEPEC
    {
    }

    public class RetornoConsultaEPEC
    {
        public const int CstatEPECLocalizado = 125;

        public string XmlRetorno { get; set; }

        public string NumeroRegistroEPEC { get; set; }

        public string DataHoraRegistroEPEC { get; set; }

        public int Cstat { get; set; }

        public string Mensagem { get; set; }
    }
}
