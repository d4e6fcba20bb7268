/*
 * Emitente holds an invoice issuer's data: tax registration, schema versions, DANFE and NFS-e
 * report settings, a logo and a list of certificates. Certificates live in a protected list
 * exposed only as an enumerable, so changes go through IncluirCertificado and ExcluirCertificado.
 * The logo moves between disk and the Logotipo byte array: ObterArrayLogotipo loads it, and
 * ObterArquivoLogo writes it back out under NomeLogotipo. Report file names combine the entity Id
 * with the configured layout name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;

namespace MelleVik.Modelo.Entidades
{
	public class Emitente : EntidadeBase
	{
		public virtual string RazaoSocial { get; set; }
		public virtual string CNPJ { get; set; }
		public virtual VersaoSchema VersaoSchema { get; set; }
		public virtual string Estado { get; set; }
		public virtual string IE { get; set; }
		public virtual string InscricaoMunicipal { get; set; }
		public virtual EnumTipoSistema TipoSistema { get; set; }
		public virtual ConfiguracaoDanfe ConfigDanfe { get; set; }
		/*Configurações da NFS-e*/
		public virtual ConfiguracaoDanfse ConfigDanfse { get; set; }
		/*Nome do Logotipo salvo no BD*/
		public virtual string NomeLogotipo { get; set; }
		/*Array de bytes reprsentando o logotipo*/
		public virtual byte[] Logotipo { get; set; }
		public virtual string CodigoCSC { get; set; }
		public virtual string IdToken { get; set; }
		public virtual VersaoSchemaNfse VersaoNfse { get; set; }

		/* RELAÇÕES */
		protected virtual IList<Certificado> Certificados { get; set; }

		public Emitente()
		{
			Certificados = new List<Certificado>();
		}

		public virtual IEnumerable<Certificado> ListaDeCertificados
		{
			get { return this.Certificados; }
		}

		public virtual void IncluirCertificado(Certificado certificado)
		{
			// Contains skips a certificate already in the list, so the back-reference is not
			// reassigned and no duplicate is added.
			if (this.Certificados.Contains(certificado))
				return;

			certificado.Emitente = this;
			this.Certificados.Add(certificado);
		}

		public virtual void ExcluirCertificado(Certificado certificado)
		{
			if (!this.Certificados.Contains(certificado))
				return;
			
			// Only the list entry is removed; the certificate's Emitente property keeps pointing
			// here.
			this.Certificados.Remove(certificado);
		}

		public virtual void ObterArrayLogotipo(string caminhoLogo)
		{
			// Replaces the whole array with the file's bytes; File.ReadAllBytes throws if the path
			// does not exist.
			this.Logotipo = File.ReadAllBytes(caminhoLogo);
		}

		public virtual string ObterArquivoLogo(string local)
		{
			// Joins with a backslash; local "dir" and NomeLogotipo "logo.png" give "dir\logo.png",
			// which File.WriteAllBytes overwrites if present.
			string imagCaminhoImagem = String.Format(@"{0}\{1}", local, this.NomeLogotipo);

			File.WriteAllBytes(imagCaminhoImagem, Logotipo);

			return imagCaminhoImagem;
		}

		public virtual string GetNomeArquivoRelatorioDanfe()
		{
			// ConfigDanfe must be set; a null LayoutRpt means there is no layout file, so the
			// method returns null.
			if (this.ConfigDanfe.LayoutRpt != null)
			{
				var layout = !string.IsNullOrEmpty(this.ConfigDanfe.NomeLayoutDanfe) ? this.ConfigDanfe.NomeLayoutDanfe : "SemNome.rpt";

				// With Id 7 and an empty NomeLayoutDanfe this gives "Layout-7-SemNome.rpt".
				string nomeRelatorio = string.Format("Layout-{0}-{1}", this.Id, layout);

				return nomeRelatorio;
			}
			else
				return null;
		}

		public virtual string GetNomeArquivoRelatorioDanfse()
		{
			if (this.ConfigDanfse.LayoutRptNFSe != null)
			{
				var layout = !string.IsNullOrEmpty(this.ConfigDanfse.NomeLayoutNFSe) ? this.ConfigDanfse.NomeLayoutNFSe : "SeNomeNFSe.rpt";
                // With Id 7 and NomeLayoutNFSe "Padrao.rpt" this gives "LayoutNFSe-7-Padrao.rpt".
                string nomeRelatorio = string.Format("LayoutNFSe-{0}-{1}", this.Id, layout);
                return nomeRelatorio;
            }
			else
				return null;
		}

		public virtual string GetVersaoSchemaNFSe()
		{
			string versaoSchemaNfse = "";
			// Enum values not listed fall to default and return the empty string.
			switch (this.VersaoNfse)
			{
				case VersaoSchemaNfse.V201:
					versaoSchemaNfse = "2.01";
					break;
				case VersaoSchemaNfse.V202:
					versaoSchemaNfse = "2.02";
					break;
				case VersaoSchemaNfse.V203:
					versaoSchemaNfse = "2.03";
					break;
				case VersaoSchemaNfse.V204:
					versaoSchemaNfse = "2.04";
					break;
				case VersaoSchemaNfse.Nacional101:
					versaoSchemaNfse = "1.01";
					break;
				default:
					break;
			}
			return versaoSchemaNfse;
		}
	}
}
