/*
 * Email holds SMTP settings that are stored as a nested element of the DANFE configuration XML.
 * Validar lists missing fields in MensagemValidacao. Criptografar and Descriptografar switch Senha
 * between plain text and TDES-encrypted text using a fixed key, and set Criptografado to record
 * which form Senha currently holds.
 */
using System.Collections.Generic;
using System.Xml;
using System.Xml.Serialization;

namespace MelleVik.Modelo.Entidades
{
    [XmlRoot]
    public class Email
    {
        private const string chavePrivada = "CHAVE_PRIVADA_PLACEHOLDER";

        public Email()
        {
            MensagemValidacao = new List<string>();
        }

        [XmlIgnore]
        public System.Collections.Generic.List<string> MensagemValidacao { get; set; }
        [XmlElement]        
        public string EmailRemetente { get; set; }
        [XmlElement]        
        public string ServidorSmtp { get; set; }
        [XmlElement]        
        public int Porta { get; set; }
        [XmlElement]        
        public string Usuario { get; set; }
        [XmlElement]        
        public string Senha { get; set; }
        [XmlElement]        
        public bool NaoUsarSSL { get; set; }
        [XmlElement]        
        public bool Criptografado { get; set; }
                
        /// <summary>
        /// Porta and NaoUsarSSL are not checked, so Porta 0 passes. The list must not be null; the
        /// constructor sets it, and XmlSerializer runs that constructor too.
        /// </summary>
        public bool Validar()
        {
            MensagemValidacao.Clear();

            if (string.IsNullOrEmpty(EmailRemetente))
            {
                MensagemValidacao.Add("É necessário informar o email.");
            }
            if (string.IsNullOrEmpty(ServidorSmtp))
            {
                MensagemValidacao.Add("É necessário informar o servidor smtp.");                
            }
            if (string.IsNullOrEmpty(Usuario))
            {
                MensagemValidacao.Add("É necessário informar o usuário do email.");                
            }
            if (string.IsNullOrEmpty(Senha))
            {
                MensagemValidacao.Add("É necessário informar a senha do email.");                
            }

            return MensagemValidacao.Count == 0;
        }

        /// <summary>
        /// Criptografado is not consulted here, so a second call encrypts text that is already
        /// encrypted; callers should check the flag first.
        /// </summary>
        public void Criptografar()
        {
            Senha = Utils.Criptografia.TDES.Encrypt(Senha, chavePrivada);
            Criptografado = true;            
        }

        /// <summary>
        /// Expects Senha to hold text produced by Criptografar with the same key.
        /// </summary>
        public void Descriptografar()
        {
            Senha = Utils.Criptografia.TDES.Decrypt(Senha, chavePrivada);
            Criptografado = false;
        }

        /// <summary>
        /// The name the DANFE settings use for NaoUsarSSL (same value; not written to the XML).
        /// </summary>
        [XmlIgnore]
        public bool NaoUsarSsl { get { return NaoUsarSSL; } set { NaoUsarSSL = value; } }
    }
}
