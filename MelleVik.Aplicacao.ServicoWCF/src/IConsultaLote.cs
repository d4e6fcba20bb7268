/*
 * WCF contract with one operation that looks up a batch by its receipt number and returns text.
 */
using System.ServiceModel;

namespace MelleVik.Aplicacao.ServicoWCF
{
    [ServiceContract]
    public interface IConsultaLote
    {
        [OperationContract]
        string ConsultarLote(int idEmitente, string nomeCertificado, int tipoAmbiente, long numeroRecibo);
        
    }
}
