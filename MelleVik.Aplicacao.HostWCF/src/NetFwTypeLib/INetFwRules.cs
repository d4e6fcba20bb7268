/*
 * Declares the rule collection of INetFwPolicy2 so that it can be walked with foreach.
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

    [Guid("9C4C6277-5027-441E-AFAE-CA1F542DA009")]
    [ComImport]
    [TypeIdentifier]
    public interface INetFwRules : IEnumerable
    {
        /// <summary>
        /// DispId -4 is the standard COM new-enum member. The custom marshaler turns the returned
        /// COM enumerator into an IEnumerator, which is what lets ChecarExistenciaRegra loop over
        /// the rules with foreach.
        /// </summary>
        [return: MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "System.Runtime.InteropServices.CustomMarshalers.EnumeratorToEnumVariantMarshaler, CustomMarshalers, Version=2.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a")]
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(-4)]
        new IEnumerator GetEnumerator();
    }
    #endregion
}
