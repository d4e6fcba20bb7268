/*
 * Holds ten update parameters as strings that XmlSerializer reads and writes as attributes of a
 * single element. GerarXml writes the same values into a hand-built text with its own element name
 * and wrapping quotes. Properties only store and return their backing fields, so nothing is
 * checked or converted on assignment.
 */
using System.Xml.Serialization;
using System;
using System.Security;

namespace MelleVik.Danfe
{
    /// <summary>
    /// With no name given, the root element takes the class name, and every property marked
    /// XmlAttribute maps to an attribute of that element rather than a child element.
    /// </summary>
    [XmlRoot]
    public class XmlParametrosAtualizacao
    {
        /// <summary>
        /// Backing fields start null; XmlSerializer omits a null attribute property on write and
        /// leaves it null when the attribute is absent on read.
        /// </summary>
        private String _VersaoAtual;

        [XmlAttribute]
        public String VersaoAtual
        {
            get { return _VersaoAtual; }
            set { _VersaoAtual = value; }
        }


        /// <summary>
        /// Kept as text, so no date parsing or format check happens here; the attribute value
        /// round-trips unchanged.
        /// </summary>
        private String _DataAtual;

        [XmlAttribute]
        public String DataAtual
        {
            get { return _DataAtual; }
            set { _DataAtual = value; }
        }


        private String _NomeDaAplicacao;

        [XmlAttribute]
        public String NomeDaAplicacao
        {
            get { return _NomeDaAplicacao; }
            set { _NomeDaAplicacao = value; }
        }


        private String _PastaDeInstalacao;

        [XmlAttribute]
        public String PastaDeInstalacao
        {
            get { return _PastaDeInstalacao; }
            set { _PastaDeInstalacao = value; }
        }


        private String _OrigemArquivoAtualizacao;
        [XmlAttribute]
        public String OrigemArquivoAtualizacao
        {
            get { return _OrigemArquivoAtualizacao; }
            set { _OrigemArquivoAtualizacao = value; }
        }


        private String _PastaDownloadTemporaria;
        [XmlAttribute]
        public String PastaDownloadTemporaria
        {
            get { return _PastaDownloadTemporaria; }
            set { _PastaDownloadTemporaria = value; }
        }

        private String _NomeDoExecutavel;
        [XmlAttribute]
        public String NomeDoExecutavel
        {
            get { return _NomeDoExecutavel; }
            set { _NomeDoExecutavel = value; }
        }


        /// <summary>
        /// These flags are strings rather than bool, so any text in the attribute is kept as is and
        /// interpreting it is left to the caller.
        /// </summary>
        private String _SolicitarDescompactacao;
        [XmlAttribute]
        public String SolicitarDescompactacao
        {
            get { return _SolicitarDescompactacao; }
            set { _SolicitarDescompactacao = value; }
        }


        private String _SolicitarReinicioAplicacao;
        [XmlAttribute]
        public String SolicitarReinicioAplicacao
        {
            get { return _SolicitarReinicioAplicacao; }
            set { _SolicitarReinicioAplicacao = value; }
        }


        private String _ChecarVersaoEValidade;
        [XmlAttribute]
        public String ChecarVersaoEValidade
        {
            get { return _ChecarVersaoEValidade; }
            set { _ChecarVersaoEValidade = value; }
        }

        /// <summary>
        /// Builds the element text by hand instead of through XmlSerializer. The result starts and
        /// ends with a literal double-quote character, so it is a quoted string rather than bare
        /// XML. Attribute values are single-quoted and escaped for XML. A
        /// null property gives an empty attribute, so all ten attributes always appear.
        /// </summary>
        public String GerarXml()
        {
            System.Text.StringBuilder aux = new System.Text.StringBuilder();
            // Escape turns &, <, >, double and single quotes into entities, so a value such as
            // d'Agua becomes d&apos;Agua and cannot close the single-quoted attribute early.
            aux.Append(string.Format("\"<xmlParametroAtualizacao VersaoAtual = '{0}'", SecurityElement.Escape(this.VersaoAtual)));
            aux.Append(string.Format(" DataAtual = '{0}'", SecurityElement.Escape(this.DataAtual)));
            aux.Append(string.Format(" NomeDaAplicacao = '{0}'", SecurityElement.Escape(this.NomeDaAplicacao)));
            aux.Append(string.Format(" PastaDeInstalacao = '{0}'", SecurityElement.Escape(this.PastaDeInstalacao)));
            aux.Append(string.Format(" OrigemArquivoAtualizacao = '{0}'", SecurityElement.Escape(this.OrigemArquivoAtualizacao)));
            aux.Append(string.Format(" PastaDownloadTemporaria = '{0}'", SecurityElement.Escape(this.PastaDownloadTemporaria)));
            // The trailing space in this format and the next two leaves two spaces between some
            // attributes, which XML attribute lists accept.
            aux.Append(string.Format(" NomeDoExecutavel = '{0}' ", SecurityElement.Escape(this.NomeDoExecutavel)));
            aux.Append(string.Format(" SolicitarDescompactacao = '{0}' ", SecurityElement.Escape(this.SolicitarDescompactacao)));
            aux.Append(string.Format(" SolicitarReinicioAplicacao = '{0}' ", SecurityElement.Escape(this.SolicitarReinicioAplicacao)));
            // Self-closes the element, then adds the closing double quote that pairs with the one
            // the first append wrote.
            aux.Append(string.Format(" ChecarVersaoEValidade = '{0}' /> \"", SecurityElement.Escape(this.ChecarVersaoEValidade)));

            return aux.ToString();
        }

    }
}
