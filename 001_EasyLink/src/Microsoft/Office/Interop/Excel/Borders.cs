/*
 * COM interface for an Excel border collection, enumerable over its items. It is indexed by an
 * XlBordersIndex to get one Border through IDispatch, and matched to other interop definitions by
 * its GUID through TypeIdentifier.
 */
using System;
using System.Collections;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
namespace Microsoft.Office.Interop.Excel
{
    [Guid("00020855-0000-0000-C000-000000000046"), TypeIdentifier]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch), ComImport]
    public interface Borders : IEnumerable
    {
        [DispId(170)]
        Microsoft.Office.Interop.Excel.Border this[[In] Microsoft.Office.Interop.Excel.XlBordersIndex Index]
        {
            [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime), DispId(170)]
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
        }
    }
}
