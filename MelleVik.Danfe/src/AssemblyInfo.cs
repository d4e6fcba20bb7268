using System;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security;
using System.Security.Permissions;

// Información general sobre un ensamblado se controla mediante el siguiente 
// conjunto de atributos. Cambie estos atributos para modificar la información
// asociada con un ensamblado.
[assembly: AssemblyTitle("Assembly MelleVik.Danfe")]
[assembly: AssemblyDescription("")]
[assembly: AssemblyConfiguration("")]
[assembly: AssemblyCompany("")]
[assembly: AssemblyProduct("MelleVik.Danfe")]
[assembly: AssemblyCopyright("Copyright ©  2009")]
[assembly: AssemblyTrademark("")]
[assembly: AssemblyCulture("")]

// Establecer ComVisible en false hace que los tipos de este ensamblado no sean visibles 
// para los componentes COM.  Si necesita obtener acceso a un tipo de este 
// ensamblado desde COM, establezca el atributo ComVisible en true en este tipo.
[assembly: ComVisible(false)]

// El siguiente GUID sirve como id. de typelib si este proyecto se expone a COM
[assembly: Guid("2e027a96-2695-45cd-a12a-6e209b658ff5")]

// La información de versión de un ensamblado consta de los cuatro valores siguientes:
//
//      Versión principal
//      Versión secundaria 
//      Número de compilación
//      Revisión
//

[assembly: AssemblyFileVersion("8.0.0.0")]

[assembly: AssemblyVersion("1.0.6204.26344")]

namespace MelleVik.Danfe
{
    internal class AssemblyInfo
    {
    }
}
