/*
 * Declares the policy interface whose CurrentProfile every manager-based call in ControlerFirewall
 * goes through to reach rules and flags.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;

#pragma warning disable

namespace NetFwTypeLib
{
    #region enumerates
    [Guid("D46D2478-9AC9-4008-9DC7-5563CE5536CC")]
    [ComImport]
    [TypeIdentifier]
    public interface INetFwPolicy
    {
        [DispId(1)]
        INetFwProfile CurrentProfile { [MethodImpl(MethodImplOptions.InternalCall)] [return: MarshalAs(UnmanagedType.Interface)] [DispId(1)] get; }
    }
    #endregion
}
