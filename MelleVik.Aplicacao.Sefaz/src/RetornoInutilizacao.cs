/*
 * Holds the parsed status, message and raw XML of an invalidation reply.
 */
namespace MelleVik.Aplicacao.Sefaz
{
    public class RetornoInutilizacao
    {
        public const int StatusInutilizado = 102;

        public short Status { get; set; }

        public string Mensagem { get; set; }

        public string xmlRetorno { get; set; }
    }
}
