using MelleVik.Aplicacao.NFSe.Ginfes;

namespace MelleVik.Aplicacao.NFSe.SmarAPD
{
    /// <summary>
    /// Copies the note number, verification code and authorised XML from the SmarAPD query replies
    /// onto the lot's notes. The replies are ABRASF CompNfse, read as the Ginfes ones are (by local name, each
    /// onto the note with the same RPS number).
    /// </summary>
    public class AtualizarLoteNFSeSmarAPD : AtualizaLoteNFSeGinfes
    {
    }
}
