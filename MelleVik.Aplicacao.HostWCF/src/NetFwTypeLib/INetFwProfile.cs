/*
 * Declares the profile interface through which ControlerFirewall reads whether the firewall is on
 * and clears ExceptionsNotAllowed. It also reaches the open-port and program-exception collections
 * here. The collection properties have only getters, so rules are added through each collection's
 * own Add.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;

#pragma warning disable

namespace NetFwTypeLib
{
    #region enumerates
    [Guid("174A0DDA-E9F9-449D-993B-21AB667CA456")]
    [ComImport]
    [TypeIdentifier]
    public interface INetFwProfile
    {

        [DispId(2)]
        bool FirewallEnabled
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(2)]
            get;
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(2)]
            [param: In]
            set;
        }

        /// <summary>
        /// AuthorizeApplication and GloballyOpenPort set this to false right after a successful
        /// Add.
        /// </summary>
        [DispId(3)]
        bool ExceptionsNotAllowed
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(3)]
            get;
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(3)]
            [param: In]
            set;
        }

        [DispId(8)]
        INetFwOpenPorts GloballyOpenPorts { [MethodImpl(MethodImplOptions.InternalCall)] [return: MarshalAs(UnmanagedType.Interface)] [DispId(8)] get; }
       
        [DispId(10)]
        INetFwAuthorizedApplications AuthorizedApplications { [MethodImpl(MethodImplOptions.InternalCall)] [return: MarshalAs(UnmanagedType.Interface)] [DispId(10)] get; }

    }
 
    #endregion
}
