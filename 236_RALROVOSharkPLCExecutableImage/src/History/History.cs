using System;
using System.IO;
using System.Collections.Generic;
using RALROVO.Core.Platforms;
using RALROVO.SharkPLC.ExecutableImage.Communication;
using System.Globalization;

namespace RALROVO.SharkPLC.ExecutableImage.History
{
    /// <summary>
    /// Defines a variable that the runtime must read during a history run.
    /// <remarks>
    /// Used by all variable history configurations.
    /// </remarks>
    /// </summary>
    public class HistoryVariableDefinition
    {
        /// <summary>
        /// Full qualified name of the variable.
        /// </summary>
        public string FqName;

        /// <summary>
        /// Offset of the variable.
        /// </summary>
        public uint Offset;

        /// <summary>
        /// <see cref="StTargetType"/> of the variable
        /// </summary>
        public StTargetType VariableType;

        /// <summary>
        /// Identifier of this variable inside history.
        /// <remarks>
        /// Must be unique inside each history section.
        /// </remarks>
        /// </summary>
        public uint HistoryId;

        /// <summary>
        /// Each entry is name, type and value; on write the order is name, value, then type.
        /// </summary>
        public List<Tuple<string, MetadataType, string>> Metadata;

        /// <summary>
        /// Maps a raw state code to its display text; written as UInt64 key and terminated string.
        /// </summary>
        public Dictionary<ulong, string> StateMap;

        public HistoryVariableDefinition(
            string variableFqName,
            uint offset,
            StTargetType variableType,
            uint historyId,
            List<Tuple<string, MetadataType, string>> metadata,
            Dictionary<ulong, string> stateMap)
        {
            FqName = variableFqName;
            Offset = offset;
            VariableType = variableType;
            HistoryId = historyId;
            Metadata = metadata;
            StateMap = stateMap;
        }

        public override string ToString()
        {
            return $"Variable: {FqName}/{Offset}";
        }
    }

    /// <summary>
    /// Thrown when trying to add an variable that already exists in an history.
    /// </summary>
    public class HistoryVariableAlredyExistsException : Exception
    {
        public string FqName { get; internal set; }

        public uint HistoryId { get; internal set; }

        public HistoryVariableAlredyExistsException(string fqName, uint historyId)
        {
            FqName = fqName;
            HistoryId = historyId;
        }
    }

    /// <summary>
    /// Shark history configuration base class.
    /// As abstract class, it should not be used directly.
    /// At least one of its derived classes should be used insted.
    /// <remarks>
    /// Inside a valid SharkPLC image file, the history definition section.
    /// is defined as an <see cref="HistorySection"/> containing a single <see cref="ImagePartList"/>
    /// item with a <see cref="History"/> <see cref="IImagePart"/> item stored and with a set of
    /// <see cref="HistoryVariableDefinition"/> that are to be historized.
    /// </remarks>
    /// </summary>
    public abstract class History : ImagePartBase
    {
        #region Private Constants

        /// <summary>
        /// Format of the CommUid string used when calling AddVariable with an UID.
        /// </summary>
        private const string CommUidFormat = "CommUID:{0}";

        #endregion // Private Constants

        #region Private Fields

        /// <summary>
        /// Section version/marker.
        /// </summary>
        private ulong m_HistorySectionVersion;

        /// <summary>
        /// List of variables to be historized.
        /// </summary>
        private List<HistoryVariableDefinition> m_Variables;

        /// <summary>
        /// Variable that indicates whether or not history is enabled.
        /// </summary>
        private FqNameAndOffset m_EnableVariable;

        /// <summary>
        /// Variable that triggers a new history record.
        /// </summary>
        private FqNameAndOffset m_TriggerVariable;

        /// <summary>
        /// Tracks the timestamp that corresponds to the history record.
        /// </summary>
        private FqNameAndOffset m_TimestampVariable;

        /// <summary>
        /// Used to store the history records.
        /// </summary>
        private uint m_MemoryBufferSize;

        #endregion // Private Fields

        /// <summary>
        /// Gets the variable FQ name that indicates whether history is
        /// enabled or not.
        /// </summary>
        public string EnableVariableFqName { get { return m_EnableVariable.VariableFqName; } }

        /// <summary>
        /// Gets the variable FQ name that triggers a new history record.
        /// </summary>
        public string TriggerVariableFqName { get { return m_TriggerVariable.VariableFqName; } }

        /// <summary>
        /// Gets or sets the memory buffer size.
        /// </summary>
        public uint MemoryBufferSize { get { return m_MemoryBufferSize; } set { m_MemoryBufferSize = value; } }

        /// <summary>
        /// Gets all the variables or an empty enumerable if there are none.
        /// </summary>
        public IEnumerable<HistoryVariableDefinition> Variables { get { return m_Variables; } }

        /// <summary>
        /// Gets the number of variables to historize.
        /// </summary>
        public int VariablesCount { get { return m_Variables != null ? m_Variables.Count : 0; } }

        #region Constructors

        /// <summary>
        /// Constructs a new history configuration.
        /// </summary>
        /// <param name="image">Image to which the history belongs to.</param>
        /// <param name="enableVariableFqName">FQ name of the variable that indicates whether history is enabled or not.</param>
        /// <param name="triggerVariableFqName">FQ name of the variable that triggers a new history record.</param>
        [Obsolete]
        public History(SharkExecutableImage image, string enableVariableFqName, string triggerVariableFqName)
        : this(image, 3, new FqNameAndOffset(enableVariableFqName, 0), new FqNameAndOffset(triggerVariableFqName, 0), new FqNameAndOffset())
        {
        }

        /// <summary>
        /// Constructs a new history configuration.
        /// </summary>
        /// <param name="image">Image to which the history belongs to.</param>
        /// <param name="enableVariable">Variable that indicates whether history is enabled or not.</param>
        /// <param name="triggerVariable">Variable that triggers a new history record.</param>
        /// <param name="timestampVariable">Variable that tracks the time stamp corresponding to the history record.</param>
        public History(SharkExecutableImage image, ulong historySectionVersion, FqNameAndOffset enableVariable, FqNameAndOffset triggerVariable, FqNameAndOffset timestampVariable)
            : base(image)
        {
            m_HistorySectionVersion = historySectionVersion;
            m_Variables = new List<HistoryVariableDefinition>();
            m_EnableVariable = enableVariable;
            m_TriggerVariable = triggerVariable;
            m_TimestampVariable = timestampVariable;
            m_MemoryBufferSize = 1024;
        }

        #endregion // Constructors

        #region Public Methods

        /// <summary>
        /// Get the type of this history.
        /// </summary>
        public abstract HistoryType GetHistoryType();

        /// <summary>
        /// Adds a variable to this history if one with the same history id does not exist.
        /// </summary>
        /// <param name="fqName">FQ name of the variable.</param>
        /// <param name="offset">Offset of variable.</param>
        /// <param name="type">Type of the variable.</param>
        /// <param name="historyId">History id of the variable in the history.</param>
        /// <exception cref="HistoryVariableAlredyExistsException">
        /// A variable with the same history id already exists.
        /// </exception>
        public void AddVariable(string fqName, uint offset, StTargetType type, uint historyId,
            List<Tuple<string, MetadataType, string>> metadata, Dictionary<ulong, string> stateMap)
        {
            // Check if variable with the same history id already exists
            int variableIndex = m_Variables.FindIndex(v => v.HistoryId == historyId);
            if (variableIndex >= 0)
            {
                throw new HistoryVariableAlredyExistsException(fqName, historyId);
            }

            m_Variables.Add(new HistoryVariableDefinition(fqName, offset, type, historyId, metadata, stateMap));
        }

        /// <summary>
        /// Adds an uid variable to this history if one with the same history id does not exist.
        /// </summary>
        /// <param name="commUid">communication uid of the variable.</param>
        /// <param name="type">Type of the variable.</param>
        /// <param name="offset">Offset.</param>
        /// <param name="historyId">History id of the variable in the history.</param>
        /// <exception cref="HistoryVariableAlredyExistsException">
        /// A variable with the same history id already exists.
        /// </exception>
        public void AddVariable(uint commUid, uint offset, StTargetType type, uint historyId,
            List<Tuple<string, MetadataType, string>> metadata, Dictionary<ulong, string> stateMap)
        {
            AddVariable(GetNameByCommUid(commUid), offset, type, historyId, metadata, stateMap);
        }

        /// <summary>
        /// Creates an unique name for the historize variable variable.
        /// </summary>
        /// <param name="commUid">The communication uid used to make an unique name</param>
        private static string GetNameByCommUid(uint commUid)
        {
            return string.Format(CultureInfo.InvariantCulture,
                CommUidFormat, commUid);
        }

        public void GetMetadataByHistoryId_AvailableOnlyWhenReadWithoutImageContex(
            uint historyId, out List<Tuple<string, MetadataType, string>> metadata, out Dictionary<ulong, string> stateMap)
        {
            HistoryVariableDefinition varHist = m_Variables.Find(v => v.HistoryId == historyId);
            if (varHist != null)
            {
                metadata = varHist.Metadata;
                stateMap = varHist.StateMap;
            }
            else
            {
                metadata = null;
                stateMap = null;
            }
        }

        /// <summary>
        /// Calculates the sise of space needed on Flash to store one history record.
        /// </summary>
        /// <returns>The sise of space needed on Flash to store one history record.</returns>
        public static uint CalculateRecordSize()
        {
            uint historyRecordDataSize = 32;
            uint historyDataTagSize = 6;

            // Timestamp, flags, number of records, checksum
            uint temp = 8 + 4 + 4 + 2;

            return temp + historyDataTagSize + historyRecordDataSize;
        }

        /// <summary>
        /// Calculate the storage requirements only for history data, i.e. exclude the space requirements
        /// of history metadata.
        /// </summary>
        /// <returns>Data storage requirements for this history.</returns>
        public virtual uint CalculateHistoryRecordsSize()
        {
            uint historyRecordDataSize = 32;
            uint historyDataTagSize = 6;

            uint historyRecordSize =
                8 + 4 + 4 + 2              // Timestamp, flags, number of records, checksum
                + historyDataTagSize
                + historyRecordDataSize;

            uint historyRecords = 0;
            uint currentRecordSize = historyRecordDataSize;

            if (m_Variables.Count > 0)
            {
                historyRecords = 1;
            }

            for (int i = 0; i < m_Variables.Count; ++i)
            {
                uint itemDataSize;
                StTargetType variableType = m_Variables[i].VariableType;
                // Strings are counted as a full data area, so each one fills a record by itself.
                if (variableType == StTargetType.String || variableType == StTargetType.StringAscii)
                    itemDataSize = historyRecordDataSize;
                else
                    itemDataSize = Helpers.GetStTargetTypeSize(m_Variables[i].VariableType);
                // Only a record that already holds data charges the 6-byte tag; for example two
                // 4-byte items take 4, then 4 + 6, leaving 18.
                bool mayNeedNewTag = currentRecordSize < historyRecordDataSize;

                uint itemSize = itemDataSize + (uint)(mayNeedNewTag ? historyDataTagSize : 0);

                if (itemSize <= currentRecordSize)
                {
                    currentRecordSize -= itemSize;
                }
                else
                {
                    // The item does not fit: a new record is opened and --i makes the same item be
                    // tried again in it.
                    historyRecords++;
                    currentRecordSize = historyRecordDataSize;
                    --i;
                }
            }

            return historyRecords * historyRecordSize;
        }
        /// <summary>
        /// Writes the history information to a stream using a BinaryWriter.
        /// The built-in writer uses the target endianness to write the values.
        /// </summary>
        /// <param name="bw">BinaryWriter that will write the variable information.</param>
        public virtual void Write(BinaryWriter bw, UidMapper mapper)
        {
            GenericBitConverter.WriteUInt8(Image.Endianness, (byte)GetHistoryType(), bw);

            uint enableVariableUid = mapper.GetUidByFqName(m_EnableVariable.VariableFqName);
            uint triggerVariableUid = mapper.GetUidByFqName(m_TriggerVariable.VariableFqName);
            uint timestampVariableUid = mapper.GetUidByFqName(m_TimestampVariable.VariableFqName);

            GenericBitConverter.WriteUInt32(Image.Endianness, enableVariableUid, bw);
            GenericBitConverter.WriteUInt32(Image.Endianness, triggerVariableUid, bw);

            // The timestamp variable exists only from section version 4; the reader applies the
            // same test, so both sides must agree.
            if (m_HistorySectionVersion >= 4)
            {
                GenericBitConverter.WriteUInt32(Image.Endianness, timestampVariableUid, bw);
            }

            GenericBitConverter.WriteUInt32(Image.Endianness, m_MemoryBufferSize, bw);

            GenericBitConverter.WriteInt32(Image.Endianness, Image.CommunicationUidSection != null ? m_Variables.Count : 0, bw);

            // Without a communication UID section, a count of zero is written and no variable
            // entries follow.
            if (Image.CommunicationUidSection != null)
            {
                foreach (var var in m_Variables)
                {
                    GenericBitConverter.WriteUInt32(Image.Endianness, var.HistoryId, bw);
                    GenericBitConverter.WriteUInt32(Image.Endianness, Image.CommunicationUidSection.GetCommunicationUidByFqName(var.FqName, false), bw);
                    GenericBitConverter.WriteUInt32(Image.Endianness, var.Offset, bw);
                    GenericBitConverter.WriteUInt8(Image.Endianness, (byte)var.VariableType, bw);

                    if (var.Metadata != null)
                    {
                        GenericBitConverter.WriteInt32(Image.Endianness, var.Metadata.Count, bw);

                        foreach (var metadata in var.Metadata)
                        {
                            GenericBitConverter.WriteTerminatedString(Image.Endianness, metadata.Item1, true, bw);
                            GenericBitConverter.WriteTerminatedString(Image.Endianness, metadata.Item3, true, bw);
                            GenericBitConverter.WriteUInt8(Image.Endianness, (byte)(int)metadata.Item2, bw);
                        }
                    }
                    else
                    {
                        GenericBitConverter.WriteInt32(Image.Endianness, 0, bw);
                    }

                    if (var.StateMap != null)
                    {
                        GenericBitConverter.WriteInt32(Image.Endianness, var.StateMap.Count, bw);

                        foreach (var stateSet in var.StateMap)
                        {
                            GenericBitConverter.WriteUInt64(Image.Endianness, stateSet.Key, bw);
                            GenericBitConverter.WriteTerminatedString(Image.Endianness, stateSet.Value, true, bw);
                        }
                    }
                    else
                    {
                        GenericBitConverter.WriteInt32(Image.Endianness, 0, bw);
                    }
                }
            }
        }

        #endregion // Public Methods

        /// <summary>
        /// Reads a history definition from an image file stream.
        /// </summary>
        /// <param name="endianness">Endianness used when reading multibyte values.</param>
        /// <param name="br">BinaryReader used to read the values from a stream.</param>
        /// <returns>The read history.</returns>
        [Obsolete]
        internal static History ReadFromStream(
                    Endianness endianness,
                    BinaryReader br,
                    SharkExecutableImage? image,
                    bool strippedImage,
                    ulong sectionVersion)
        {
            return ReadFromStream(image ?? new SharkExecutableImage(endianness, default, Guid.Empty,default), br, strippedImage, sectionVersion);
        }

        /// <summary>
        /// Reads a history definition from an image file stream.
        /// </summary>
        /// <param name="endianness">Endianness used when reading multibyte values.</param>
        /// <param name="br">BinaryReader used to read the values from a stream.</param>
        /// <returns>The read history.</returns>
        internal static History ReadFromStream(
            SharkExecutableImage image,
            BinaryReader br,
            bool strippedImage,
            ulong sectionVersion)
        {
            History history;
            HistoryType historyType = (HistoryType)GenericBitConverter.ReadUInt8(image.Endianness, br);
            uint enableVariableUid = GenericBitConverter.ReadUInt32(image.Endianness, br);
            uint triggerVariableUid = GenericBitConverter.ReadUInt32(image.Endianness, br);
            // initializing to -1 if version not 4 will make logic below work properly
            uint timestampVariableUid = (sectionVersion >= 4) ? GenericBitConverter.ReadUInt32(image.Endianness, br) : unchecked((uint)-1);
            var useUid = image != null && image.CommunicationUidSection != null && !strippedImage;

            FqNameAndOffset enableVariable = useUid ? new FqNameAndOffset(image.CommunicationUidSection.TryGetFqNameByCommunicationUid(enableVariableUid), 0) : FqNameAndOffset.Empty;
            FqNameAndOffset triggerVariable = useUid ? new FqNameAndOffset(image.CommunicationUidSection.TryGetFqNameByCommunicationUid(triggerVariableUid), 0) : FqNameAndOffset.Empty;
            FqNameAndOffset timestampVariable = useUid ? new FqNameAndOffset(image.CommunicationUidSection.TryGetFqNameByCommunicationUid(timestampVariableUid), 0) : FqNameAndOffset.Empty;
            switch (historyType)
            {
                case HistoryType.Synchronous:
                    history = new SynchronousHistory(image, sectionVersion, TimeSpan.FromHours(1), enableVariable, triggerVariable, timestampVariable);
                    break;

                case HistoryType.Asynchronous:
                    history = new AsynchronousHistory(image, sectionVersion, enableVariable, triggerVariable, timestampVariable);
                    break;

                default:
                    throw new ArgumentException("Unknown history type.");
            }

            history.m_MemoryBufferSize = GenericBitConverter.ReadUInt32(image.Endianness, br);

            // inversion version 0 - 1: read in ms of padding (should be 0, but we want to move past it anyway)
            if (sectionVersion <= 1)
            {
                GenericBitConverter.ReadUInt32(image.Endianness, br);
            }

            var variableCount = GenericBitConverter.ReadInt32(image.Endianness, br);

            /* Read the variable representations */
            for (int i = 0; i < variableCount; ++i)
            {
                uint historyId = sectionVersion >= 3 ? GenericBitConverter.ReadUInt32(image.Endianness, br) : unchecked((uint)0);
                uint varUid = GenericBitConverter.ReadUInt32(image.Endianness, br);
                // Before version 3 there is no separate history id, so the variable UID serves as
                // one.
                historyId = sectionVersion < 3 ? varUid : historyId;
                uint offset = sectionVersion >= 2 ? GenericBitConverter.ReadUInt32(image.Endianness, br) : unchecked((uint)0);
                byte type = GenericBitConverter.ReadUInt8(image.Endianness, br);
                var metadata = new List<Tuple<string, MetadataType, string>>();
                var stateMap = new Dictionary<ulong, string>();
                {
                    var metadataLength = GenericBitConverter.ReadInt32(image.Endianness, br);
                    for (int j = 0; j < metadataLength; ++j)
                    {
                        string metadataName = GenericBitConverter.ReadTerminatedString(image.Endianness, true, br);
                        string metadataValue = GenericBitConverter.ReadTerminatedString(image.Endianness, true, br);
                        // Only the low two bits hold the metadata type.
                        MetadataType metadataType = (MetadataType)(GenericBitConverter.ReadUInt8(image.Endianness, br) & 3);

                        metadata.Add(new Tuple<string, MetadataType, string>(metadataName, metadataType, metadataValue));
                    }
                }
                {
                    var stateMapLength = GenericBitConverter.ReadInt32(image.Endianness, br);
                    for (int j = 0; j < stateMapLength; ++j)
                    {
                        ulong key = GenericBitConverter.ReadUInt64(image.Endianness, br);
                        string value = GenericBitConverter.ReadTerminatedString(image.Endianness, true, br);

                        stateMap.Add(key, value);
                    }
                }

                // Names become "CommUID:n"; a repeated history id throws
                // HistoryVariableAlredyExistsException.
                history.AddVariable(varUid, offset, (StTargetType)type, historyId,
                    metadata, stateMap);
            }

            // Data specific to the derived type follows the variable list, so it must be read
            // last.
            history.ReadDescendantData(image.Endianness, br);

            return history;
        }

        protected abstract void ReadDescendantData(Endianness endianness, BinaryReader br);
    }

    #region Synchronous History
    public class SynchronousHistory : History
    {
        private static readonly TimeSpan m_MinPeriod = TimeSpan.FromMilliseconds(10);
        private static readonly TimeSpan m_MaxPeriod = TimeSpan.FromDays(366);

        private TimeSpan m_Period;

        public TimeSpan Period { get { return m_Period; } }

        #region Constructors
        /// <summary>
        /// Constructs a new history configuration.
        /// </summary>
        /// <param name="image">Image to which the history belongs to.</param>
        /// <param name="period">Period of the history.</param>
        /// <param name="enableVariableFqName">FQ name of the variable that indicates whether history is enabled or not.</param>
        /// <param name="triggerVariableFqName">FQ name of the variable that triggers a new history record.</param>
        [Obsolete]
        public SynchronousHistory(SharkExecutableImage image, TimeSpan period, string enableVariableFqName, string triggerVariableFqName)
        : this(image, 3, period, new FqNameAndOffset(enableVariableFqName, 0), new FqNameAndOffset(triggerVariableFqName, 0), new FqNameAndOffset())
        {
        }

        /// <summary>
        /// Constructs a new history configuration.
        /// </summary>
        /// <param name="image">Image to which the history belongs to.</param>
        /// <param name="period">Period of the history.</param>
        /// <param name="enableVariable">Variable that indicates whether history is enabled or not.</param>
        /// <param name="triggerVariable">Variable that triggers a new history record.</param>
        /// <param name="timestampVariable">The variable that tracks the timestamp corresponding to the history record.</param>
        public SynchronousHistory(SharkExecutableImage image, ulong historySectionVersion, TimeSpan period,
            FqNameAndOffset enableVariable, FqNameAndOffset triggerVariable, FqNameAndOffset timestampVariable)
        : base(image, historySectionVersion, enableVariable, triggerVariable, timestampVariable)
        {
            // The period must be from 10 ms to 366 days.
            if (period < m_MinPeriod || period > m_MaxPeriod)
                throw new ArgumentOutOfRangeException("period");

            m_Period = period;
        }
        #endregion // Constructors

        /// <summary>
        /// Gets the type of this history.
        /// </summary>
        public override HistoryType GetHistoryType()
        {
            return HistoryType.Synchronous;
        }

        /// <summary>
        /// Writes the history information to a stream using a BinaryWriter.
        /// The built-in writer uses the target endianness to write the values.
        /// </summary>
        /// <param name="bw">BinaryWriter that will write the variable information.</param>
        public override void Write(BinaryWriter bw, UidMapper mapper)
        {
            base.Write(bw, mapper);

            // Stored as whole milliseconds in a UInt32; fractions of a millisecond are dropped.
            GenericBitConverter.WriteUInt32(Image.Endianness, (uint)m_Period.TotalMilliseconds, bw);
        }

        protected override void ReadDescendantData(Endianness endianness, BinaryReader br)
        {
            m_Period = TimeSpan.FromMilliseconds(GenericBitConverter.ReadUInt32(endianness, br));
        }
    }
    #endregion // Synchronous History

    #region Aysnchronous History
    public class AsynchronousHistory : History
    {
        #region Constructors
        /// <summary>
        /// Constructs a new history configuration.
        /// </summary>
        /// <param name="image">Image to which the history belongs to.</param>
        /// <param name="enableVariableFqName">FQ name of the variable that indicates whether history is enabled or not.</param>
        /// <param name="triggerVariableFqName">FQ name of the variable that triggers a new history record.</param>
        [Obsolete]
        public AsynchronousHistory(SharkExecutableImage image, string enableVariableFqName, string triggerVariableFqName)
        : this(image, 3, new FqNameAndOffset(enableVariableFqName, 0), new FqNameAndOffset(triggerVariableFqName, 0), new FqNameAndOffset())
        {
        }

        /// <summary>
        /// Constructs a new history configuration.
        /// </summary>
        /// <param name="image">Image to which the history belongs to.</param>
        /// <param name="enableVariable">Variable that indicates whether history is enabled or not.</param>
        /// <param name="triggerVariable">Variable that triggers a new history record.</param>
        /// <param name="timestampVariable">Variable that indicate the date at which a record was taken. Currently unsupported.</param>
        public AsynchronousHistory(SharkExecutableImage image, ulong historySectionVersion, FqNameAndOffset enableVariable,
            FqNameAndOffset triggerVariable, FqNameAndOffset timestampVariable)
        : base(image, historySectionVersion, enableVariable, triggerVariable, timestampVariable)
        {
        }
        #endregion // Constructors

        /// <summary>
        /// Gets the type of this history.
        /// </summary>
        public override HistoryType GetHistoryType()
        {
            return HistoryType.Asynchronous;
        }

        /// <summary>
        /// Writes the history information to a stream using a BinaryWriter.
        /// The built-in writer uses the target endianness to write the values.
        /// </summary>
        /// <param name="bw">BinaryWriter that will write the variable information.</param>
        public override void Write(BinaryWriter bw, UidMapper mapper)
        {
            base.Write(bw, mapper);

            // Nothing to write
        }

        protected override void ReadDescendantData(Endianness endianness, BinaryReader br)
        {
        }
    }
    #endregion // Aysnchronous History
}
