/*
 * COM interface for a single Excel border, exposing only its LineStyle through IDispatch. It is
 * identified by its interface GUID, and TypeIdentifier lets the runtime treat it as the same type
 * as other interop definitions with that GUID.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
namespace Microsoft.Office.Interop.Excel
{
    [Guid("00020854-0000-0000-C000-000000000046")]
    [TypeIdentifier]
    [ComImport, InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface Border
    {
        [DispId(0x77)]
        object LineStyle { [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime), DispId(0x77)] [return: MarshalAs(UnmanagedType.Struct)] get; [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime), DispId(0x77)] [param: In, MarshalAs(UnmanagedType.Struct)] set; }
    }
}
