/*
 * Declares the open-port collection of a firewall profile. ControlerFirewall only calls Add on it,
 * passing a filled INetFwOpenPort.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using System.Collections;

#pragma warning disable

namespace NetFwTypeLib
{
    #region enumerates
    [Guid("C0E9D7FA-E07E-430A-B19A-090CE82D92E2")]
    [ComImport]
    [TypeIdentifier]
    public interface INetFwOpenPorts : IEnumerable
    {
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(2)]
        void Add([In] [MarshalAs(UnmanagedType.Interface)] INetFwOpenPort Port);
    }
    #endregion
}
