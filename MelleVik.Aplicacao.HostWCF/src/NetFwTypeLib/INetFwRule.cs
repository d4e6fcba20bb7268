/*
 * Declares the firewall rule interface with only its Name property. ChecarExistenciaRegra reads
 * Name as a BSTR when it searches rule names for a substring.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;

#pragma warning disable

namespace NetFwTypeLib
{
    #region enumerates

    [Guid("AF230D27-BABA-4E42-ACED-F524F22CFCE2")]
    [ComImport]
    [TypeIdentifier]
    public interface INetFwRule
    {
        [DispId(1)]
        string Name
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [return: MarshalAs(UnmanagedType.BStr)]
            [DispId(1)]
            get;
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(1)]
            [param: In]
            [param: MarshalAs(UnmanagedType.BStr)]
            set;
        }
    }
    #endregion
}
