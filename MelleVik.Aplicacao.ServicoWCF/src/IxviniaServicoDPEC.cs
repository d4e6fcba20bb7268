/*
 * Declares a WCF contract with two web operations: a GET that returns a stream, and a POST that
 * takes the raw request body as a stream and returns a stream.
 */
using System.IO;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Web;
using MelleVik.Aplicacao.ServicoWCF.NFSePadrao;
using MelleVik.Modelo.Entidades;
using System.Web;
using System.Web.Services;
using MelleVik.Aplicacao.Sefaz;

namespace MelleVik.Aplicacao.ServicoWCF
{
    [ServiceContract(Namespace = @"http://MelleVik.WebServices/IxviniaServicoNFe")]
    public interface IxviniaServicoDPEC
    {
        [OperationContract]
        [WebGet]
        Stream ExibirUpload();

        /// <summary>
        /// With a bare body style, the request body reaches the method unwrapped as the input
        /// stream.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method="POST", BodyStyle=WebMessageBodyStyle.Bare)]
        Stream Upload(Stream input);

    }
}
