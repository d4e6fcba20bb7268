/*
 * Holds the distribution reply's raw XML and its xMotivo text.
 */
using System;

namespace MelleVik.Aplicacao.Sefaz
{
    public class RetornoDistribuicaoDFe
    {
        public String XmlRetorno { get; set; }

        public String Mensagem { get; set; }
    }
}
