/*
 * Declares the COM interop interface of a firewall program exception, with only the name,
 * executable path, IP version, scope and enabled flag that AuthorizeApplication sets. ComImport
 * with the Guid binds the interface to the COM interface of that IID. TypeIdentifier lets it count
 * as equivalent to other definitions of the same interface. Every getter and setter is
 * runtime-implemented, calling into the COM object under the DispId of its property.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;

#pragma warning disable

namespace NetFwTypeLib
{
    #region enumerates
    [Guid("B5E64FFA-C2C5-444E-A301-FB5E00018050")]
    [ComImport]
    [TypeIdentifier]
    public interface INetFwAuthorizedApplication
    {
        /// <summary>
        /// Strings are marshaled as BSTR in both directions.
        /// </summary>
        [DispId(1)]
        string Name
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [return: MarshalAs(UnmanagedType.BStr)]
            [DispId(1)]
            get;
            // The [In] parameter attribute marks the value as flowing only into the COM object.
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(1)]
            [param: In]
            [param: MarshalAs(UnmanagedType.BStr)]
            set;
        }

        [DispId(2)]
        string ProcessImageFileName
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [return: MarshalAs(UnmanagedType.BStr)]
            [DispId(2)]
            get;
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(2)]
            [param: In]
            [param: MarshalAs(UnmanagedType.BStr)]
            set;
        }

        [DispId(3)]
        NET_FW_IP_VERSION_ IpVersion
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(3)]
            get;
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(3)]
            [param: In]
            set;
        }

        [DispId(4)]
        NET_FW_SCOPE_ Scope
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(4)]
            get;
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(4)]
            [param: In]
            set;
        }

        /// <summary>
        /// AuthorizeApplication sets this to true, so the exception is active as soon as it is
        /// added.
        /// </summary>
        [DispId(6)]
        bool Enabled
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(6)]
            get;
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(6)]
            [param: In]
            set;
        }
    }
    #endregion
}
