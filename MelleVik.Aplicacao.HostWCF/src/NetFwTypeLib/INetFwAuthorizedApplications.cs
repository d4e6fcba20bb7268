/*
 * Declares the program-exception collection of a firewall profile. Only Add is declared, and the
 * IEnumerable base lets the collection be enumerated.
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
    [Guid("644EFD52-CCF9-486C-97A2-39F352570B30")]
    [ComImport]
    [TypeIdentifier]
    public interface INetFwAuthorizedApplications : IEnumerable
    {
        /// <summary>
        /// Receives the rule object filled in AuthorizeApplication as a COM interface pointer.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(2)]
        void Add([In] [MarshalAs(UnmanagedType.Interface)] INetFwAuthorizedApplication app);
    }
    #endregion
}
