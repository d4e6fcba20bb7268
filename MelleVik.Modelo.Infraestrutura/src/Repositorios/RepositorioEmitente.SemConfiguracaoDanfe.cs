/*
 * Looks up, deletes and lists records for Emitente through the NHibernate session inherited from
 * RepositorioBase. Deletion first asks a RepositorioLote on the same session whether any Lote
 * references the emitente, and throws an ApplicationException instead of deleting when one does.
 */
using System;
using System.Collections.Generic;
using NHibernate;
using NHibernate.Criterion;
using MelleVik.Modelo.Entidades;
using MelleVik.Modelo.Repositorios;

namespace MelleVik.Modelo.Infraestrutura.Repositorios
{
    public class RepositorioEmitente : RepositorioBase<Emitente>, IRepositorioEmitente
    {
        public RepositorioEmitente(ISession session) : base(session) { }

        /// <summary>
        /// Returns null when no Emitente has this CNPJ; UniqueResult throws if more than one row
        /// matches.
        /// </summary>
        public Emitente ObterPorCNPJ(string cnpj)
        {
            ICriteria criteria = this.Session.CreateCriteria(typeof(Emitente));

            criteria.Add(Restrictions.Eq("CNPJ", cnpj));

            return criteria.UniqueResult<Emitente>();
        }


        public void Excluir(Emitente emitente)
        {
            
            // Constructing RepositorioLote here also runs its constructor, which checks the
            // NotaFiscal table and may alter it, before the check below.
            RepositorioLote repositorioLote = new RepositorioLote(this.Session);

            if (repositorioLote.VerificaSeEmitentePossuiNotas(emitente))
            {
                throw new ApplicationException("O emitente já emitiu notas e não pode ser excluído.");
            }

            base.Excluir(emitente);
        }

        /// <summary>
        /// Lists every Certificado with no filter or ordering.
        /// </summary>
        public IList<Certificado> ObterTodosCertificados()
        {
            ICriteria criteria = Session.CreateCriteria(typeof(Certificado));
            return criteria.List<Certificado>();
        }
    }
}
