/*
 * Declares the shell item COM interface so managed code can call it through IUnknown; the methods
 * are listed in native vtable order, so reordering them would break every call.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace RALROVO.Controls.Wpf
{
    [ComImport,
    Guid("43826D1E-E718-42EE-BC55-A1E261C37BFE"),
    InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    interface IShellItem
    {
        /// <summary>
        /// Without PreserveSig, a failing HRESULT from any of these methods is thrown as an
        /// exception rather than returned.
        /// </summary>
        [MethodImplAttribute(MethodImplOptions.InternalCall)]
        void BindToHandler(
            [In] [MarshalAs(UnmanagedType.Interface)] IntPtr pbc,
            [In] ref Guid bhid,
            [In] ref Guid riid,
            out IntPtr ppv);

        [MethodImplAttribute(MethodImplOptions.InternalCall)]
        void GetParent([MarshalAs(UnmanagedType.Interface)] out IShellItem ppsi);

        /// <summary>
        /// The native wide string is marshaled into a managed string for the caller.
        /// </summary>
        [MethodImplAttribute(MethodImplOptions.InternalCall)]
        void GetDisplayName(
            [In] CommonDialogNativeMethods.SIGDN sigdnName,
            [MarshalAs(UnmanagedType.LPWStr)] out string ppszName);

        [MethodImplAttribute(MethodImplOptions.InternalCall)]
        void GetAttributes(
            [In] uint sfgaoMask,
            out uint psfgaoAttribs);

        [MethodImplAttribute(MethodImplOptions.InternalCall)]
        void Compare(
            [In] [MarshalAs(UnmanagedType.Interface)] IShellItem psi,
            [In] uint hint,
            out int piOrder);
    };
}
