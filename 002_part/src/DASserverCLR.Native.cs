// What DASserverCLR.cs calls and no part declares. The native half of the OPC DA server (the
// server exe, whose C runtime start-up is Module1.cs, left out) can't be had: its functions are
// declared under the names the managed half calls, and the OPC structures it passes are the OPC
// DA specification's.
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;

internal unsafe partial class Module1
{
    const string NativeServer = "RALROVO.OPCServer.AlvoTix.exe";

    [DllImport(NativeServer)] internal static extern void* GetCache();
    [DllImport(NativeServer)] internal static extern void aic(void* cache, int state);
    [DllImport(NativeServer)] internal static extern void ShutdownServer(char* reason, [MarshalAs(UnmanagedType.U1)] bool shutdown);
    [DllImport(NativeServer)] [return: MarshalAs(UnmanagedType.U1)] internal static extern bool bhm(COpcString* branch);
    [DllImport(NativeServer)] internal static extern char* bho(COpcString* branch);
    [DllImport(NativeServer)] internal static extern void* OpcAlloc(uint size);
    [DllImport("msvcrt")] internal static extern void* memset(void* dest, int value, uint count);
}

/// <summary>The native server's string class, used through pointers only.</summary>
public struct COpcString
{
}

[StructLayout(LayoutKind.Sequential, Size = 16)]
public struct tagVARIANT
{
    public ushort vt;
}

[StructLayout(LayoutKind.Sequential)]
public struct tagOPCITEMVQT
{
    public tagVARIANT vDataValue;
    public int bQualitySpecified;
    public ushort wQuality;
    public ushort wReserved;
    public uint dwReserved;
    public int bTimeStampSpecified;
    public uint dwReserved2;
    public System.Runtime.InteropServices.ComTypes.FILETIME ftTimeStamp;
}

/// <summary>Name, item ID and flags, then the spec's reserved word and item properties (32 bytes in 32-bit).</summary>
[StructLayout(LayoutKind.Sequential, Size = 32)]
public unsafe struct tagOPCBROWSEELEMENT
{
    public char* szName;
    public char* szItemID;
    public int dwFlagValue;
}

public partial class AppCallback
{
    // The three calls that put an item into the native server's cache, set its value there and read
    // its cache information: their native half is not available, so they answer as the class's
    // other unimplemented calls do.
    public int mAddItem(int AppItemHandle, string ItemId, int AccessRights, object InitValue, short quality, DateTime timestamp, int scanRate)
    {
        return -1073478650;
    }

    public int mSetItemValue(int AppItemHandle, object newValue, short quality, DateTime timestamp)
    {
        return -1073478650;
    }

    public int mGetItemInfo(string itemID, out int GroupLinkCounter, out int GroupActiveLinkCounter, out int AppHandle, out int ScanRate, out int SamplingRate, out Type DataType)
    {
        GroupLinkCounter = 0; GroupActiveLinkCounter = 0; AppHandle = 0; ScanRate = 0; SamplingRate = 0; DataType = null;
        return -1073478650;
    }
}

public partial class AppWrapper
{
    /// <summary>Writes the server's event text to the plug-in's log (its trace listener).</summary>
    unsafe static int hlpLogEvent(int type, char* txt)
    {
        Trace.WriteLine(new string(txt), type.ToString());
        Trace.Flush();
        return 0;
    }

    /// <summary>
    /// Hands the clients' values to the plug-in's WriteItems and returns its per-item errors in a
    /// block from the server's allocator, which the caller frees.
    /// </summary>
    unsafe static int hlpWriteItems(int numItems, uint* appHandles, tagOPCITEMVQT* values, int** errors)
    {
        var items = new QuaveTo.DeviceItemValue[numItems];
        for (int i = 0; i < numItems; i++)
        {
            items[i] = new QuaveTo.DeviceItemValue();
            items[i].Handle = (int)appHandles[i];
            items[i].Value = Marshal.GetObjectForNativeVariant(new IntPtr(&values[i].vDataValue));
            items[i].QualitySpecified = values[i].bQualitySpecified != 0;
            items[i].Quality = (short)values[i].wQuality;
            items[i].TimestampSpecified = values[i].bTimeStampSpecified != 0;
            items[i].Timestamp = DateTime.FromFileTimeUtc(((long)values[i].ftTimeStamp.dwHighDateTime << 32) | (uint)values[i].ftTimeStamp.dwLowDateTime);
        }
        int[] item_errors;
        int result = m_drv.WriteItems(items, out item_errors);
        *errors = (int*)Module1.OpcAlloc((uint)(numItems * sizeof(int)));
        for (int i = 0; i < numItems; i++)
            (*errors)[i] = item_errors[i];
        return result;
    }
}
