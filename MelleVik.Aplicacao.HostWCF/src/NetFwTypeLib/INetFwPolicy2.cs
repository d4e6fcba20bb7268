/*
 * Declares the policy object used by ChecarExistenciaRegra. It is created by ProgID on its own
 * rather than through INetFwMgr, and it exposes the profile types and the full rule list.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;

#pragma warning disable

namespace NetFwTypeLib
{
    #region enumerates

    [Guid("98325047-C671-4174-8D81-DEFCD3F03186")]
    [ComImport]
    [TypeIdentifier]
    public interface INetFwPolicy2
    {
        [DispId(1)]
        int CurrentProfileTypes { [MethodImpl(MethodImplOptions.InternalCall)] [DispId(1)] get; }
        /// <summary>
        /// Its collection is what ChecarExistenciaRegra walks when it searches rule names.
        /// </summary>
        [DispId(7)]
        INetFwRules Rules { [MethodImpl(MethodImplOptions.InternalCall)] [return: MarshalAs(UnmanagedType.Interface)] [DispId(7)] get; }
    }
    #endregion
}
