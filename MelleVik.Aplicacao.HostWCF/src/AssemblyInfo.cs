using System.Reflection;
using System.Runtime.InteropServices;

// Informações gerais do assembly do Host; GetVersao (HostingServicoNFe) informa AssemblyVersion.
[assembly: AssemblyTitle("Assembly MelleVik.Aplicacao.HostWCF")]
[assembly: AssemblyDescription("")]
[assembly: AssemblyConfiguration("")]
[assembly: AssemblyCompany("")]
[assembly: AssemblyProduct("MelleVik.Aplicacao.HostWCF")]
[assembly: AssemblyCopyright("Copyright ©  2009")]
[assembly: AssemblyTrademark("")]
[assembly: AssemblyCulture("")]

[assembly: ComVisible(false)]

[assembly: AssemblyFileVersion("8.0.0.0")]

// número de compilação e revisão automáticos
[assembly: AssemblyVersion("1.0.*")]
