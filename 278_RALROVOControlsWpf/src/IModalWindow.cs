/*
 * Maps an IUnknown-based COM interface whose single method shows a window modally over the given
 * parent handle.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace RALROVO.Controls.Wpf
{
    /// <summary>
    /// IModalWindow Interface
    /// </summary>
    [ComImport, Guid("B4DB1657-70D7-485E-8E3E-6FCB5A5C1802"),
    InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    interface IModalWindow
    {
        /// <summary>
        /// Keeps the raw HRESULT as the int result instead of raising failures as exceptions.
        /// </summary>
        [PreserveSig]
        [MethodImplAttribute(MethodImplOptions.InternalCall)]
        int Show([In] IntPtr parent);
    }
}
