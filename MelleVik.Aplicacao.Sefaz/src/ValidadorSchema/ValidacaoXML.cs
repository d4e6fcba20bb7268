/*
 * Calls Validar on a schema rule and on each rule in a second list, gathers every failing rule
 * into one list, and reports success only when that list is empty.
 */
using System.Collections.Generic;

namespace MelleVik.Aplicacao.Sefaz.ValidadorSchema
{
    public class ValidacaoXML
    {
        private IList<Regra> regrasNegocio;
        private IList<Regra> regrasInvalidas;

        private readonly RegraSchema regraSchema;

        public IEnumerable<Regra> ListaDeRegrasInvalidas
        {
            get { return regrasInvalidas; }
        }

        public string ArquivoXML { get; set; }

        public ValidacaoXML(RegraSchema regrasSchema, IList<Regra> regrasNegocio)
        {
            this.regraSchema = regrasSchema;
            this.regrasNegocio = regrasNegocio;
            this.regrasInvalidas = new List<Regra>();
            this.regrasNegocio = new List<Regra>();
        }

        public bool Validar()
        {
            if (!regraSchema.Validar()) if (regrasInvalidas != null) regrasInvalidas.Add(regraSchema);

            foreach (Regra regra in regrasNegocio)
            {
                if (!regra.Validar()) if (regrasInvalidas != null) regrasInvalidas.Add(regra);
            }

            // The list is never cleared, so failures from earlier calls still count here.
            return regrasInvalidas.Count == 0;
        }

        /// <summary>
        /// Returns the same list instance as ListaDeRegrasInvalidas, typed as IList so callers can
        /// change it.
        /// </summary>
        public IList<Regra> RegrasInvalidas()
        {
            return regrasInvalidas;
        }
    }
}
