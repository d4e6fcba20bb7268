/*
 * Plain result holders that the NFSe sending, query, cancellation and printing code fills in and
 * returns to callers. They hold no logic beyond storing properties. The lot query result also
 * starts with an empty note list and defines the lot-status enumeration that the IssIntegra query
 * parser sets. Some types report failure through Erro and others through Sucesso, so the meaning
 * of the flag flips between them.
 */
using System;
using System.Collections.Generic;

namespace MelleVik.Aplicacao.NFSe.Interfaces
{
    public class RetornoConsultaSeqRPS
    {
        public int NroUltimoRPS { get; set; }

        public string SeriePrestacao { get; set; }

        public string MensagemRetorno { get; set; }

        public bool Erro { get; set; }
    }

    public class RetornoConsultaNotasPorPeriodo
    {
        public string XmlNotas { get; set; }

        public int PrimeiraNota { get; set; }

        public int UltimaNota { get; set; }

        public string MensagemRetorno { get; set; }

        public bool Erro { get; set; }
    }

    public class RetornoImpressaoNFSe
    {
        public bool Sucesso { get; set; }

        public DateTime Data { get; set; }

        public string MensagemRetorno { get; set; }

        public byte[] Arquivo { get; set; }
    }

    public class RetornoCancelamentoNFSe
    {
        public bool Sucesso { get; set; }

        public DateTime Data { get; set; }

        public string MensagemRetorno { get; set; }

        public string XmlRetorno { get; set; }
    }

    public class RetornoConsultaLoteNFSe
    {
        /// <summary>
        /// Members are numbered 1 to 4 and none is numbered 0, so a Situacao that was never
        /// assigned reads as 0. Each alias below shares its number with a primary member. Comparing
        /// with Processando is therefore the same as comparing with NaoProcessado, and ToString on
        /// a shared value may return any of its names.
        /// </summary>
        public enum SituacaoLote
        {
            NaoRecebido = 1,
            NaoProcessado = 2,
            ProcessadoComErro = 3,
            ProcessadoComSucesso = 4,
            // Sinônimos usados pelos provedores e pelo serviço.
            NaoEncontradoLote = NaoRecebido,
            Processando = NaoProcessado,
            AguardandoProcessamento = NaoProcessado,
            ProcessandoComErro = ProcessadoComErro,
            ComErro = ProcessadoComErro,
            ProcessadoSucesso = ProcessadoComSucesso
        }

        public RetornoConsultaLoteNFSe()
        {
            // Because the list starts empty, parsers can call XmlNotas.Add directly, as
            // ObterRespostaConsultaLote does for each CompNfse.
            XmlNotas = new List<string>();
        }

        public string NumeroLote { get; set; }

        public string MensagemRetorno { get; set; }

        public SituacaoLote Situacao { get; set; }

        public List<string> XmlNotas { get; set; }

        public bool Erro { get; set; }
    }

    public class RetornoConsultaNFSe
    {
        public string XmlNotas { get; set; }

        public string MensagemRetorno { get; set; }

        public bool NotaCancelada { get; set; }

        public bool Erro { get; set; }
    }

    public class RetornoEnvioLoteNFSe
    {
        public string Protocolo { get; set; }

        public string MensagemRetorno { get; set; }

        public bool Erro { get; set; }

        public virtual string RetNotaXMLAutorizado { get; set; }

        public string XmlReciboProtocolo { get; set; }
    }

}
