/*
 * Registers itself as a dispatch message inspector on a WCF endpoint and rewrites message bodies
 * in both directions. On requests, the body element's unqualified children are moved into that
 * element's namespace. On replies that are not faults, children in that namespace are moved out to
 * no namespace. Both paths go through the static MoverPartes, which keeps no state.
 */
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using System.Xml;
using System.Xml.Linq;

namespace MelleVik.Aplicacao.HostWCF.ServicoWCF
{
    /// <summary>
    /// For Mono only: Mono's WCF reads the RPC parameters only in the operation's namespace and writes the
    /// reply parts in it, while standard RPC clients send and read them unqualified. This moves the parts.
    /// </summary>
    public class ComportamentoRpcMono : IEndpointBehavior, IDispatchMessageInspector
    {
        public void ApplyDispatchBehavior(ServiceEndpoint endpoint, EndpointDispatcher endpointDispatcher)
        {
            // The same instance inspects every request and reply on the endpoint; the client,
            // binding and validation hooks do nothing.
            endpointDispatcher.DispatchRuntime.MessageInspectors.Add(this);
        }

        public void AddBindingParameters(ServiceEndpoint endpoint, BindingParameterCollection bindingParameters) { }

        public void ApplyClientBehavior(ServiceEndpoint endpoint, ClientRuntime clientRuntime) { }

        public void Validate(ServiceEndpoint endpoint) { }

        public object AfterReceiveRequest(ref Message request, IClientChannel channel, InstanceContext instanceContext)
        {
            request = MoverPartes(request, true);
            return null;
        }

        public void BeforeSendReply(ref Message reply, object correlationState)
        {
            if (!reply.IsFault)
                reply = MoverPartes(reply, false);
        }

        private static Message MoverPartes(Message mensagem, bool qualificar)
        {
            // A message body can be read only once, so after GetReaderAtBodyContents the original
            // is spent and a rebuilt message must be returned; empty bodies skip this.
            if (mensagem.IsEmpty)
                return mensagem;

            XmlDictionaryReader leitor = mensagem.GetReaderAtBodyContents();
            leitor.MoveToContent();
            XElement corpo = (XElement)XNode.ReadFrom(leitor);
            // Example: with body element {urn:a}Op, a request child {}x becomes {urn:a}x, and a
            // reply child {urn:a}y becomes {}y.
            XNamespace de = qualificar ? XNamespace.None : corpo.Name.Namespace, para = qualificar ? corpo.Name.Namespace : XNamespace.None;
            foreach (XElement parte in corpo.Elements().Where(p => p.Name.Namespace == de))
            {
                // The child's own default-namespace declaration is dropped so that it cannot clash
                // with the element's new namespace when serialized.
                parte.Attributes().Where(a => a.IsNamespaceDeclaration && a.Name.Namespace == XNamespace.None).Remove();
                parte.Name = para + parte.Name.LocalName;
            }

            // The edited body is serialized to a string and parsed again because CreateMessage
            // takes a reader; the message version is kept.
            Message nova = Message.CreateMessage(mensagem.Version, null, XmlReader.Create(new StringReader(corpo.ToString(SaveOptions.DisableFormatting))));
            nova.Headers.CopyHeadersFrom(mensagem);
            nova.Properties.CopyProperties(mensagem.Properties);
            return nova;
        }
    }
}
