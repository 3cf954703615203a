/*
 * Mirrors the native property key so it can be passed to shell interfaces.
 */
using System;
using System.Windows.Controls;
using System.Windows;
using System.Runtime.InteropServices;
using System.Windows.Controls.Primitives;
using RALROVO.ApplicationModel;

namespace RALROVO.Controls.Wpf
{
    /// <summary>
    /// Field order must match the native struct: a 16-byte Guid then a 4-byte id, 20 bytes in all.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4)] // simple memory layout
    struct PropertyKey
    {
        internal Guid fmtid; // Format Identifier
        internal System.UInt32 pid; // Property id
    };
}
