using System;
using System.Xml.XPath;

namespace MelleVik.Aplicacao.ServicoWCF
{
    /// <summary>
    /// Forward-only cursor over page text. Each successful extraction drops the text it has read,
    /// so calls must follow the order of the fields in the page.
    /// </summary>
    public class Cortes
    {
        public string _pagina;

        public Cortes(string pagina)
        {
            this._pagina = pagina;
        }				
        
        public string ExtraiDado(string marcador, string textoInicial, string textoFinal) {
            string retornaTexto = "";
            string _paginaOrigem = "";
            try
            {
                int indexStart = _pagina.IndexOf(marcador);
                if (indexStart == -1)
                    return "";
                _paginaOrigem = _pagina.Substring(indexStart + marcador.Length);			    // __________________Localiza o marcador

                if (_paginaOrigem.Length > 0)
                {
                    _pagina = _paginaOrigem;
                    int indexI = _pagina.IndexOf(textoInicial) + textoInicial.Length;						// __________________Localiza o textoInicial __________________Localiza o textoFinal
                    int indexF = _pagina.IndexOf(textoFinal);
                    retornaTexto = _pagina.Substring(indexI, indexF - indexI).Trim();
                    // Skips only the first character of textoFinal; the rest of a multi-character textoFinal
                    // stays at the start of the remaining text.
                    _pagina = _pagina.Substring(indexF + 1).Trim();
                    return retornaTexto;
                }
            }
            catch (Exception)
            {

            }
            return "";
        }

        public string ExtraiDadoAteTextoFinal( string marcador, string textoFinal) 
        {
            string retornaTexto = "";
            string _paginaOrigem = "";
            try
            {
                int indexStart = _pagina.IndexOf(marcador);
                // When marcador is absent nothing is consumed and "" is returned.
                if (indexStart != -1)
                {
                    _paginaOrigem = _pagina.Substring(_pagina.IndexOf(marcador) + marcador.Length);			// __________________Localiza o marcador
                    if (_paginaOrigem.Length > 0)
                    {
                        _pagina = _paginaOrigem;
                        int indexF = _pagina.IndexOf(textoFinal);
                        retornaTexto = _pagina.Substring(0, indexF).Trim();
                        _pagina = _pagina.Substring(indexF + 1).Trim();
                        // Removes "&nbsp;" entities from the extracted text.
                        return retornaTexto.Replace("&nbsp;", "");
                    }
                }
            }
            catch (Exception)
            {

            }
            return "";
        }
    }     
}
