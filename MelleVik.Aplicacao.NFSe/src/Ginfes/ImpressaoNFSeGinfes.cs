/*
 * Fetches the printable PDF of an NFS-e by scraping the service's HTML page. ImprimirNFse builds a
 * GET URL, and Acessar downloads the page and checks it for known error texts. Otherwise Acessar
 * pulls hidden form values out of the page with ExtraiDado, and AcessarPDF posts them to the
 * export endpoint and stores the returned bytes in the result. The page text lives in _pagina, and
 * ExtraiDado consumes it from the front, so the fields must be extracted in the order they appear
 * on the page.
 */
using MelleVik.Aplicacao.NFSe.Interfaces;
using MelleVik.Modelo.Entidades;
using MelleVik.Modelo.Entidades.NFSe;
using System;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Web;

namespace MelleVik.Aplicacao.NFSe.Ginfes
{
    public class ImpressaoNFSeGinfes : IImprimirNFSe
    {
        private readonly Emitente _emitente;
        private readonly string _urlWebService;
        private readonly int _tipoAmbiente;
        private readonly NotaFiscalServico _notaFiscal;

        private string _pagina;

        public ImpressaoNFSeGinfes(Emitente emitente, int tipoAmbiente, string urlWebService, NotaFiscalServico notaFiscal)
        {
            _tipoAmbiente = tipoAmbiente;
            _emitente = emitente;
            _urlWebService = urlWebService;
            _notaFiscal = notaFiscal;
        }

        public RetornoImpressaoNFSe ImprimirNFse()
        {
            var retornoImpressao = new RetornoImpressaoNFSe();
            // Protocols of exactly 9 characters are only trimmed, and others are left-padded with
            // zeros, e.g. "12345" becomes "000012345". PadLeft never truncates, so longer values
            // pass through unchanged.
            string protocolo = _notaFiscal.NumeroProtocolo.Length == 9 ? _notaFiscal.NumeroProtocolo.Trim() : _notaFiscal.NumeroProtocolo.PadLeft(9, '0');

            // The parts are joined with no separators, in the order base URL, protocol, note
            // number, CNPJ.
            string urlImpressao = string.Format("{0}{1}{2}{3}", _urlWebService, protocolo, _notaFiscal.NumeroNota, _emitente.CNPJ);

            // The outcome is carried in retornoImpressao, and the bool result is ignored.
            if (Acessar(urlImpressao, retornoImpressao))
            { }

            return retornoImpressao;
        }

        /// <summary>
        /// Network and HTTP errors from GetResponse are not caught here and reach the caller.
        /// Returns true only when the form values were found and AcessarPDF completed.
        /// </summary>
        public bool Acessar(string endereco, RetornoImpressaoNFSe retornoImpressao)
        {
            bool retorno = false;

            WebResponse response = null;
            HttpWebRequest _request = (HttpWebRequest)HttpWebRequest.Create(endereco);

            _request.ServicePoint.Expect100Continue = false;
            _request.Method = "GET";
            _request.KeepAlive = true; // Retém a conexão, para não derrubar antes de finalizar.
            response = _request.GetResponse();

            MemoryStream ms = new MemoryStream();

            if (response != null)
            {
                Stream stream = response.GetResponseStream();

                Int32 iSize = 1024;
                Byte[] btBuffer = new Byte[iSize];

                Int32 iOffset = 0;
                Int32 iCurPos = 0;
                int size = 0;
                // iSize never changes, so the loop ends only through break, either at end of
                // stream or when a read throws.
                while (iSize > 0)
                {
                    try
                    {
                        size = stream.Read(btBuffer, iOffset, iSize);
                    }
                    catch
                    {
                        size = 0;
                    }
                    if (size > 0)
                    {
                        iCurPos += size;
                        ms.Write(btBuffer, 0, size);
                    }
                    else
                    {
                        break;
                    }
                }


                response.Close();
                // A MemoryStream created with capacity iCurPos has a buffer of exactly that
                // length, so barrFinal holds only the bytes read and none of ms's spare capacity.
                MemoryStream msFinal = new MemoryStream(iCurPos);
                msFinal.Write(ms.GetBuffer(), 0, iCurPos);

                byte[] barrFinal = msFinal.GetBuffer();

                _pagina = System.Text.Encoding.UTF8.GetString(barrFinal);

                // The checks run in order and the first matching text decides the outcome.
                if (_pagina.Contains("Nota Fiscal inexistente!"))
                {
                    retornoImpressao.Sucesso = false;
                    retornoImpressao.MensagemRetorno = "Nota Fiscal inexistente";
                }
                else if (_pagina.Contains("Ocorreu um erro no momento da geração deste relatório!"))
                {
                    retornoImpressao.Sucesso = false;
                    retornoImpressao.MensagemRetorno = "Falha no acesso de impressão do Ginfes";
                }
                else if (_pagina.Contains("imagens/erro.gif"))
                {
                    string msgErr = ExtraiDado("<td class=\"mensagem\">", "");
                    retornoImpressao.Sucesso = false;
                    retornoImpressao.MensagemRetorno = msgErr;
                }
                else
                {
                    // The order of these calls matters, because each search starts after the
                    // previous match in _pagina. The end token is "\">" for the first two fields
                    // and "\" id=" for the rest.
                    string nfs = ExtraiDado("name=\"nfs\" value=\"", "\">");
                    string nomeRelatorio = ExtraiDado("name=\"nomeRelatorio\" value=\"", "\">");
                    string imprime = ExtraiDado("name=\"imprime\" value=\"", "\" id=");
                    string tipo = ExtraiDado("name=\"tipo\" value=\"", "\" id=");
                    string path = ExtraiDado("name=\"path\" value=\"", "\" id=");

                    // ParseQueryString(string.Empty) yields a collection whose ToString
                    // URL-encodes the pairs as a form body, e.g. nfs=1&nomeRelatorio=x.
                    NameValueCollection nvc = HttpUtility.ParseQueryString(string.Empty);
                    nvc.Add("nfs", nfs);
                    nvc.Add("nomeRelatorio", nomeRelatorio);
                    nvc.Add("imprime", imprime);
                    nvc.Add("tipo", tipo);
                    nvc.Add("path", path);
                    // Cuts the URL at "consultarNota" and appends "exportacao", e.g.
                    // ".../consultarNota?p=1" becomes ".../exportacao". Without that text, IndexOf
                    // returns -1 and Substring throws.
                    endereco = endereco.Substring(0, endereco.IndexOf("consultarNota")) + "exportacao";

                    AcessarPDF(endereco, nvc.ToString(), retornoImpressao);
                    retorno = true;
                }
            }
            return retorno;
        }


        /// <summary>
        /// Posts the form as application/x-www-form-urlencoded, with ContentLength taken from the
        /// UTF-8 byte count before the body is written. Any response is stored as the file and
        /// marked as a success, without checking its content.
        /// </summary>
        public bool AcessarPDF(string endereco, string envioPost, RetornoImpressaoNFSe retornoImpressao)
        {
            bool retorno = false;

            WebResponse response = null;
            HttpWebRequest _request = (HttpWebRequest)HttpWebRequest.Create(endereco);
            _request.ServicePoint.Expect100Continue = false; // Otimiza processo de POST
            _request.Method = "POST";
            _request.KeepAlive = true; // Retém a conexão, para não derrubar antes de finalizar.

            byte[] btPostData = System.Text.Encoding.UTF8.GetBytes(envioPost);
            _request.ContentType = "application/x-www-form-urlencoded";
            _request.ContentLength = btPostData.Length;
            Stream postData = _request.GetRequestStream();
            postData.Write(btPostData, 0, btPostData.Length);
            postData.Close();

            response = _request.GetResponse();

            MemoryStream ms = new MemoryStream();

            if (response != null)
            {
                Stream stream = response.GetResponseStream();

                Int32 iSize = 1024;
                Byte[] btBuffer = new Byte[iSize];

                Int32 iOffset = 0;
                Int32 iCurPos = 0;
                int size = 0;
                while (iSize > 0)
                {
                    try
                    {
                        size = stream.Read(btBuffer, iOffset, iSize);
                    }
                    catch
                    {
                        size = 0;
                    }
                    if (size > 0)
                    {
                        iCurPos += size;
                        ms.Write(btBuffer, 0, size);
                    }
                    else
                    {
                        break;
                    }
                }

                response.Close();
                MemoryStream msFinal = new MemoryStream(iCurPos);
                msFinal.Write(ms.GetBuffer(), 0, iCurPos);

                byte[] barrFinal = msFinal.GetBuffer();

                _pagina = System.Text.Encoding.UTF8.GetString(barrFinal);

                retornoImpressao.MensagemRetorno = "SUCESSO";
                retornoImpressao.Sucesso = true;
                retornoImpressao.Arquivo = barrFinal;
            }
            retorno = true;
            return retorno;
        }

        /// <summary>
        /// Returns the text between tkI and the next tkF, trimmed and with "&amp;nbsp;" removed,
        /// and moves _pagina forward past it. For example, if _pagina is &lt;input name="nfs"
        /// value="123"&gt;rest, the result is "123" and _pagina becomes &gt;rest.
        /// </summary>
        public string ExtraiDado(string tkI, string tkF)
        {
            string tagInicial = tkI;
            string tagFinal = tkF;
            string valor = "";
            string restoPagina = "";
            try
            {
                int posInicio = _pagina.IndexOf(tagInicial);
                // When tkI is absent, "" is returned and _pagina is left untouched, so later
                // searches still scan the same text.
                if (posInicio == -1)
                    return valor;
                restoPagina = _pagina.Substring(_pagina.IndexOf(tagInicial) + tagInicial.Length);

                // If tkI ends the page, nothing is left after it, so "" is returned and _pagina is
                // not advanced.
                if (restoPagina.Length > 0)
                {
                    _pagina = restoPagina;
                    int posFim = _pagina.IndexOf(tkF);
                    valor = _pagina.Substring(0, posFim).Trim();

                    // Advances only one character past the start of tkF, so the rest of the end
                    // token stays at the front of _pagina.
                    _pagina = _pagina.Substring(posFim + 1).Trim();

                    return valor.Replace("&nbsp;", "");
                }
            }
            catch (Exception) { }
            // Reached when tkF is missing, because Substring throws on -1. By then _pagina has
            // already been cut after tkI.
            return "";
        }

    }
}
