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
        
        public string ExtraiDado(string tk0, string tkI, string tkF) {
            string tk = tk0; //  "CNPJCPF";
            string tagI = tkI;  // "TextContent";
            string tagF = tkF;  // "Segment";
            string retornaTexto = "";
            string _paginaOrigem = "";
            try
            {
                int indexStart = _pagina.IndexOf(tk);
                if (indexStart == -1)
                    return "";
                _paginaOrigem = _pagina.Substring(indexStart + tk.Length);			    // __________________Localiza a tk

                if (_paginaOrigem.Length > 0)
                {
                    _pagina = _paginaOrigem;
                    int indexI = _pagina.IndexOf(tkI) + tkI.Length;						// __________________Localiza a tagI __________________Localiza a tagF
                    int indexF = _pagina.IndexOf(tkF);
                    retornaTexto = _pagina.Substring(indexI, indexF - indexI).Trim();
                    // Skips only the first character of tkF; the rest of a multi-character tkF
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

        public string ExtraiDado2( string tkI, string tkF) 
        {
            string tagF = tkF;
            string tk = tkI;
            string retornaTexto = "";
            string _paginaOrigem = "";
            try
            {
                int indexStart = _pagina.IndexOf(tk);
                // When tkI is absent nothing is consumed and "" is returned.
                if (indexStart != -1)
                {
                    _paginaOrigem = _pagina.Substring(_pagina.IndexOf(tk) + tk.Length);			// __________________Localiza a tk
                    if (_paginaOrigem.Length > 0)
                    {
                        _pagina = _paginaOrigem;
                        int indexF = _pagina.IndexOf(tkF);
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
