/*
 * Records one download of a NotaFiscal with its DataHora, Ip and EnderecoWeb; all properties are
 * virtual, so subclasses can override them.
 */
using System;

namespace MelleVik.Modelo.Entidades
{
    public class DownloadNota : EntidadeBase
    {
        public virtual DateTime DataHora { get; set; }

        public virtual string Ip { get; set; }

        public virtual string EnderecoWeb { get; set; }

        public virtual NotaFiscal NotaFiscal { get; set; }
    }
}
