/*
 * Declares the shell item array COM interface over IUnknown, letting a multi-item result be read
 * one item at a time. Every method returns its HRESULT unchanged, so callers must check it;
 * declaration order follows the native vtable.
 */
using RALROVO.AppCore;
using RALROVO.ApplicationModel;
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace RALROVO.Controls.Wpf
{
    [ComImport,
   Guid("B63EA76D-1F85-456F-A19C-48159EFA858B"),
   InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    internal interface IShellItemArray
    {
        // Not supported: IBindCtx

        // Not supported:  IPropertyStore

        // Not supported: IPropertyDescriptionList

        // Not supported: IObjectArray

        [MethodImplAttribute(MethodImplOptions.InternalCall), PreserveSig]
        HRESULT BindToHandler(
        [In] [MarshalAs(UnmanagedType.Interface)] IntPtr pbc,
        [In] ref Guid rbhid,
        [In] ref Guid riid,
        out IntPtr ppvOut);

        [MethodImplAttribute(MethodImplOptions.InternalCall), PreserveSig]
        HRESULT GetPropertyStore(
        [In] int Flags,
        [In] ref Guid riid,
        out IntPtr ppv);

        /// <summary>
        /// keyType is passed by reference to a PropertyKey, so its sequential layout must match the
        /// native struct.
        /// </summary>
        [MethodImplAttribute(MethodImplOptions.InternalCall), PreserveSig]
        HRESULT GetPropertyDescriptionList(
        [In] ref PropertyKey keyType,
        [In] ref Guid riid,
        out IntPtr ppv);

        /// <summary>
        /// dwAttribFlags chooses how the attributes of several items are combined into one result,
        /// limited to the bits in sfgaoMask.
        /// </summary>
        [MethodImplAttribute(MethodImplOptions.InternalCall), PreserveSig]
        HRESULT GetAttributes(
        [In] CommonDialogNativeMethods.SIATTRIBFLAGS dwAttribFlags,
        [In] CommonDialogNativeMethods.SFGAO sfgaoMask,
        out CommonDialogNativeMethods.SFGAO psfgaoAttribs);

        /// <summary>
        /// Gives the item count; valid GetItemAt indices run from zero to one less than this count.
        /// </summary>
        [MethodImplAttribute(MethodImplOptions.InternalCall), PreserveSig]
        HRESULT GetCount(out uint pdwNumItems);

        /// <summary>
        /// The returned item arrives as a managed IShellItem wrapper.
        /// </summary>
        [MethodImplAttribute(MethodImplOptions.InternalCall), PreserveSig]
        HRESULT GetItemAt(
        [In] uint dwIndex,
        [MarshalAs(UnmanagedType.Interface)] out IShellItem ppsi);

        // Not supported: IEnumShellItems (will use GetCount and  GetItemAt instead)
        [MethodImplAttribute(MethodImplOptions.InternalCall), PreserveSig]
        HRESULT EnumItems(
        [MarshalAs(UnmanagedType.Interface)] out IntPtr ppenumShellItems);
    }
}
