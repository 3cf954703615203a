/*
 * Holds the in-memory models for a Zalrator import. ZalratorPoint entries carry hardware addresses
 * and are grouped per station in ZalratorMap objects. ZalratorStations keys those maps by integer
 * and creates each one on first access. Alongside these sit device, group, data-point and couple
 * models. The only logic is ToString, a shallow Clone and the lazy station lookup; every list is
 * public and is filled in place by callers.
 */
using RALROVO.SharkPLC.ExecutableImage;
using RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Client.ZalratorDbNet;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;

namespace RALROVO.SharkPLC.IDE.Definitions.Tasks.Zalrator
{
    /// <summary>
    /// Hardware location of a point: the station number, the element, the variable type, and matrix
    /// row and column counts.
    /// </summary>
    internal class ZalratorHWAddress
    {
        public byte StationNumber { get; set; }
        public ushort Element { get; set; }
        public ZalratorDbnetVariableType VariableType { get; set; }
        public ushort MatrixRowsCount { get; set; }
        public ushort MatrixColumnsCount { get; set; }
    }

    internal class ZalratorPoint
    {
        public string Name;
        public ZalratorHWAddress HwAddress;
        public bool Writable;
        public bool Explode;
        public bool DontGenerateReadMapping;
        /// <summary>
        /// Multiply and Addition default to 1 and 0. ToString treats that pair as no scaling and
        /// leaves it out of the text.
        /// </summary>
        public double Multiply = 1.0;
        public double Addition = 0.0;
        public string Note { get; set; }

        public override string ToString()
        {
            // A writable point adds " (W)". The scaling part appears only when either factor
            // differs from its default: Multiply 2 with Addition 0 appends " M:2 A:0", while 1
            // with 0 appends nothing.
            return $"{Name} - {HwAddress.ToString()}{(Writable ? " (W)" : "")}" +
                   ((Multiply != 1 || Addition != 0) ? $" M:{Multiply} A:{Addition}" : "");
        }
    }

    internal class ZalratorMap
    {
        public byte DbnetAddress { get; set; }
        public bool Udp { get; set; }
        public string Host { get; set; }
        public uint Password { get; set; }
        public int Port { get; set; }
        public uint BaudRate { get; set; }

        /// <summary>
        /// The list is created once and exposed without a setter, so callers add points to it in
        /// place rather than replacing it.
        /// </summary>
        readonly System.Collections.Generic.List<ZalratorPoint> m_Points = new System.Collections.Generic.List<ZalratorPoint>();

        public System.Collections.Generic.List<ZalratorPoint> Points => m_Points;

        public ZalratorMap Clone()
        {
            var clone = new ZalratorMap { DbnetAddress = DbnetAddress, Udp = Udp, Host = Host, Password = Password, Port = Port, BaudRate = BaudRate };
            // AddRange copies only references, so the clone gets its own list but shares every
            // ZalratorPoint with the source. Editing a point shows in both maps, while adding or
            // removing points in one does not affect the other.
            clone.Points.AddRange(Points);
            return clone;
        }
    }

    internal class ZalratorDataPointModel
    {
        public string Name { get; set; }
        public LibraryElementReference StType { get; set; }
        public uint ArraySize { get; set; }
        public int DataOffset { get; set; }
        public int BitOffset { get; set; }
        public int ByteCount { get; set; }
        public double K { get; set; }
        public double Q { get; set; }
        public ItemReference DataPoint { get; set; }
    }

    internal class ZalratorCoupleModel
    {
        public string Name { get; set; }
        public ZalratorDataPointModel WriteDataPoint { get; set; }
    }

    internal class ZalratorGroupModel
    {
        public string Name { get; set; }
        public GroupTypeEnum GroupType { get; set; }
        public ZalratorDbNetFunction Function { get; set; }
        public ushort Wid { get; set; }
        public ZalratorDbnetVariableType VariableType { get; set; }
        public ushort MatrixRow { get; set; }
        public ushort MatrixColumn { get; set; }
        public ushort MatrixRowCount { get; set; }
        public ushort MatrixColumnCount { get; set; }
        public System.Collections.Generic.List<ZalratorDataPointModel> DataPoints = new System.Collections.Generic.List<ZalratorDataPointModel>();
    }

    internal class ZalratorDeviceModel
    {
        public string Name { get; set; }
        public int DbnetAddress { get; set; }
        public uint Password { get; set; }
        public string Host { get; set; }
        public int Port { get; set; }

        public System.Collections.Generic.List<ZalratorGroupModel> Groups = new System.Collections.Generic.List<ZalratorGroupModel>();
        /// <summary>
        /// Keyed by the data-point object itself. ZalratorDataPointModel does not override
        /// equality, so a lookup matches only the same instance, not an object with equal values.
        /// </summary>
        public System.Collections.Generic.Dictionary<ZalratorDataPointModel, ZalratorCoupleModel> Couples = new System.Collections.Generic.Dictionary<ZalratorDataPointModel, ZalratorCoupleModel>();
    }
    
    internal class ZalratorStations : System.Collections.Generic.IEnumerable<System.Collections.Generic.KeyValuePair<int, ZalratorMap>>
    {
        readonly System.Collections.Generic.Dictionary<int, ZalratorMap> m_Stations = new System.Collections.Generic.Dictionary<int, ZalratorMap>();

        /// <summary>
        /// Reading a missing key adds a new empty ZalratorMap and returns it. The getter therefore
        /// never throws for an unknown station, but it does grow the collection; call Exists to
        /// test for a station without adding one.
        /// </summary>
        public ZalratorMap this[int i]
        {
            get
            {
                if (m_Stations.ContainsKey(i)) return m_Stations[i];
                m_Stations.Add(i, new ZalratorMap());
                return m_Stations[i];
            }
        }

        public bool Exists(int i)
        {
            return m_Stations.ContainsKey(i);
        }

        /// <summary>
        /// Yields station-number and map pairs straight from the dictionary. Reading an unknown
        /// station through the indexer during enumeration adds an entry, which invalidates the
        /// enumerator.
        /// </summary>
        public System.Collections.Generic.IEnumerator<System.Collections.Generic.KeyValuePair<int, ZalratorMap>> GetEnumerator()
        {
            return m_Stations.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return m_Stations.GetEnumerator();
        }
    }
}
