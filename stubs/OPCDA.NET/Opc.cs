// Stand-in for the OPCDA.NET wrapper of OPC Data Access, which talks to OPC servers through COM
// (Windows only) and is not served on NuGet. It has only the members the OPC channel (023) and the
// OPC DA driver (091) use. There is no COM here, so connecting to a server fails with E_FAIL, as the
// wrapper reports a server that cannot be created; the group members are never reached then.
using System;
using System.Runtime.InteropServices;

namespace OPC
{
    public static class HRESULTS
    {
        public const int S_OK = 0, E_FAIL = unchecked((int)0x80004005);
        public static bool Succeeded(int hresult) => hresult >= 0;
    }
}

namespace OPCDA
{
    public enum OpcServerState { OPC_STATUS_RUNNING = 1, OPC_STATUS_FAILED, OPC_STATUS_NOCONFIG, OPC_STATUS_SUSPENDED, OPC_STATUS_TEST }
}

namespace OPCDA.NET
{
    using OPCDA;

    public class OPCItemDef
    {
        public OPCItemDef(string id, bool active, int hclt, Type vt) { ItemID = id; }
        public string ItemID;
        public string AccessPath;
    }

    public class OPCItemResult
    {
        public int HandleServer;
        public VarEnum CanonicalDataType;
    }

    public class OPCItemState
    {
        public int HandleClient;
        public object DataValue;
        public short Quality;
        public DateTime TimeStampNet;
    }

    public class SrvStatus2
    {
        public OpcServerState ServerState;
    }

    public class DataChangeEventArgs : EventArgs
    {
        public OPCItemState[] sts;
    }

    public delegate void DataChangeEventHandler(object sender, DataChangeEventArgs e);

    public class ShutdownRequestEventArgs : EventArgs { }

    public class OpcServer
    {
        /// <summary>The COM server named by its ProgID cannot be created without COM: E_FAIL.</summary>
        public int Connect(string progId) => OPC.HRESULTS.E_FAIL;
        public int Disconnect() => OPC.HRESULTS.S_OK;
        public int GetStatus(out SrvStatus2 status) => throw new COMException("OPC server not connected", OPC.HRESULTS.E_FAIL);
        public OpcGroup AddGroup(string name, bool active, int requestedUpdateRate, float percentDeadband) => throw new COMException("OPC server not connected", OPC.HRESULTS.E_FAIL);
    }

    public class OpcGroup
    {
        OpcGroup() { }
        public bool Active { get; set; }
        public event DataChangeEventHandler DataChanged { add { } remove { } }
        public bool AddItems(OPCItemDef[] items, out OPCItemResult[] results) => throw new PlatformNotSupportedException();
        public void Remove(bool force) { }
        public int AdviseIOPCDataCallback() => throw new PlatformNotSupportedException();
        public bool Write(int[] serverHandles, object[] values, out int[] errors) => throw new PlatformNotSupportedException();
    }
}
