/*
 * ConfiguracaoProxy holds web proxy settings that are stored as a nested element of
 * ConfiguracaoHost's XML.
 */
using System.Xml;
using System.Xml.Serialization;

namespace MelleVik.Modelo.Entidades
{
    [XmlRoot]
    public partial class ConfiguracaoProxy
    {
        [XmlElement]
        public bool UsaProxy { get; set; }
        [XmlElement]
        public string Endereco { get; set; }
        [XmlElement]
        public string Usuario { get; set; }
        [XmlElement]
        public string Senha { get; set; }
        [XmlElement]
        public bool UsaPorta { get; set; }
        [XmlElement]
        public int PortaProxy { get; set; }
        [XmlElement]
        public bool RequerAutenticacao { get; set; }
        
        /// <summary>
        /// Each flag is checked on its own, so UsaPorta with PortaProxy 0 fails even when UsaProxy
        /// is false. Senha is never checked, and the method returns false on the first gap without
        /// any message.
        /// </summary>
        public bool Validar()
        {
            if (UsaProxy)
            {
                if (string.IsNullOrEmpty(Endereco))
                    return false;
            }
            if (UsaPorta)
            {
                if (PortaProxy == 0)
                    return false;
            }
            if (RequerAutenticacao)
            {
                if (string.IsNullOrEmpty(Usuario))
                    return false;
            }

            return true;
        }
    }
}
