/*
 * Defines the serializable data model for data points that the vision proxy exchanges: alarm
 * settings, block settings, graph value mappings, a button-action base and the data point itself.
 * Each type implements IRalrovoSerializable by pairing ReadFrom and WriteTo over the same
 * namespace and element names. Each type's TypeId comes from the SerializationGuid attribute of
 * its runtime type. DataPoint is the root here. Its ReadFrom reads plain attributes first, then
 * the nested Alarm, Block and history-property objects, then an abstractly typed core and a list
 * of abstractly typed interfaces, and WriteTo writes them back in that same order. DataPoint also
 * hands itself to a model visitor through Accept.
 */
using System;
using System.Collections.Generic;
using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.Vision.Proxy.Shared.VisionDataModel
{
    /// <summary>
    /// Serializable alarm class.
    /// </summary>
    [SerializationGuid("F79BE540-52E2-4d0f-8976-3D4536F2343E")]
    public class Alarm : IRalrovoSerializable
    {
        /// <summary>
        /// All flags start false and Delay starts at 0 until a setter or ReadFrom changes them, and
        /// these are the same values ReadFrom falls back to.
        /// </summary>
        private bool m_AlarmCall;
        private bool m_SmsMessageOn;
        private bool m_SmsMessageOff;
        private bool m_DialogWindow;
        private bool m_AlarmMemory;
        private bool m_VoiceMessage;
        private bool m_AllowAlarmServerSms;
        private double m_Delay;

        public double Delay
        {
            get { return m_Delay; }
            set { m_Delay = value; }
        }

        public bool AlarmCall
        {
            get { return m_AlarmCall; }
            set { m_AlarmCall = value; }
        }

        public bool SmsMessageOn
        {
            get { return m_SmsMessageOn; }
            set { m_SmsMessageOn = value; }
        }

        public bool SmsMessageOff
        {
            get { return m_SmsMessageOff; }
            set { m_SmsMessageOff = value; }
        }

        public bool DialogWindow
        {
            get { return m_DialogWindow; }
            set { m_DialogWindow = value; }
        }

        public bool AlarmMemory
        {
            get { return m_AlarmMemory; }
            set { m_AlarmMemory = value; }
        }

        public bool VoiceMessage
        {
            get { return m_VoiceMessage; }
            set { m_VoiceMessage = value; }
        }

        public bool AllowAlarmServerSms
        {
            get { return m_AllowAlarmServerSms; }
            set { m_AllowAlarmServerSms = value; }
        }

        ///<summary>
        /// Constructor
        ///</summary>
        public Alarm() { }

        #region IRalrovoSerializable Members

        /// <summary>
        /// This is the same element name that DataPoint passes when it reads and writes its nested
        /// Alarm.
        /// </summary>
        public string DefaultName { get { return SerializationElements.Rw.Alarm; } }

        /// <summary>
        /// Each flag is read as an attribute in the proxy namespace and falls back to false, and
        /// Delay falls back to 0. The key for AllowAlarmServerSms is spelled AllowAlarmServerSMS,
        /// with capital SMS, and WriteTo uses the same key.
        /// </summary>
        public void ReadFrom(IReader reader)
        {
            m_AlarmCall = reader.ReadValueAsAttribute<bool>
                (Namespaces.Basic.RalrovoVisionProxy, SerializationElements.Rw.AlarmCall, false);
            m_SmsMessageOn = reader.ReadValueAsAttribute<bool>
                (Namespaces.Basic.RalrovoVisionProxy, SerializationElements.Rw.SmsMessageOn, false);
            m_SmsMessageOff = reader.ReadValueAsAttribute<bool>
                (Namespaces.Basic.RalrovoVisionProxy, SerializationElements.Rw.SmsMessageOff, false);
            m_DialogWindow = reader.ReadValueAsAttribute<bool>
                (Namespaces.Basic.RalrovoVisionProxy, SerializationElements.Rw.DialogWindow, false);
            m_AlarmMemory = reader.ReadValueAsAttribute<bool>
                (Namespaces.Basic.RalrovoVisionProxy, SerializationElements.Rw.AlarmMemory, false);
            m_VoiceMessage = reader.ReadValueAsAttribute<bool>
                (Namespaces.Basic.RalrovoVisionProxy, SerializationElements.Rw.VoiceMessage, false);
            m_AllowAlarmServerSms = reader.ReadValueAsAttribute<bool>
                (Namespaces.Basic.RalrovoVisionProxy, SerializationElements.Rw.AllowAlarmServerSMS, false);
            m_Delay = reader.ReadValueAsAttribute<double>
                (Namespaces.Basic.RalrovoVisionProxy,SerializationElements.Rw.Delay, 0);

        }

        /// <summary>
        /// The lookup uses GetType(), so it reads the attribute of the runtime type, not the
        /// declaring class.
        /// </summary>
        public Guid TypeId { get { return SerializationGuidAttribute.GetTypeGuid(this.GetType()); } }

        /// <summary>
        /// Writes the same keys ReadFrom reads and passes the same defaults (false and 0) as the
        /// last argument. Keep names and defaults in step with ReadFrom: renaming a key on one side
        /// only leaves the other side reading its fallback.
        /// </summary>
        public void WriteTo(IWriter writer)
        {
            writer.WriteValueAsAttribute<bool>
                (Namespaces.Basic.RalrovoVisionProxy, SerializationElements.Rw.AlarmCall, m_AlarmCall, false);
            writer.WriteValueAsAttribute<bool>
                (Namespaces.Basic.RalrovoVisionProxy, SerializationElements.Rw.SmsMessageOn, m_SmsMessageOn, false);
            writer.WriteValueAsAttribute<bool>
                (Namespaces.Basic.RalrovoVisionProxy, SerializationElements.Rw.SmsMessageOff, m_SmsMessageOff, false);
            writer.WriteValueAsAttribute<bool>
                (Namespaces.Basic.RalrovoVisionProxy, SerializationElements.Rw.DialogWindow, m_DialogWindow, false);
            writer.WriteValueAsAttribute<bool>
                (Namespaces.Basic.RalrovoVisionProxy, SerializationElements.Rw.AlarmMemory, m_AlarmMemory, false);
            writer.WriteValueAsAttribute<bool>
                (Namespaces.Basic.RalrovoVisionProxy, SerializationElements.Rw.VoiceMessage, m_VoiceMessage, false);
            writer.WriteValueAsAttribute<bool>
                (Namespaces.Basic.RalrovoVisionProxy, SerializationElements.Rw.AllowAlarmServerSMS, m_AllowAlarmServerSms, false);
            writer.WriteValueAsAttribute<double>
                (Namespaces.Basic.RalrovoVisionProxy, SerializationElements.Rw.Delay, m_Delay, 0);
        }

        #endregion
    }

    /// <summary>
    /// Serializable Block class.
    /// </summary>
    [SerializationGuid("15BD6CBF-03DB-4B11-ADAF-0D0C1BAC5510")]
    public class Block : IRalrovoSerializable
    {
        /// <summary>
        /// Status starts at 0 and falls back to 0 when read. The flags fall back to false and the
        /// text to string.Empty.
        /// </summary>
        private Int16 m_Status;
        private bool m_PermanentBlock;
        private bool m_PermanentAlrBlock;
        private bool m_ConditionalBlock;
        private bool m_ConditionalAlrBlock;
        private string m_ConditionalStateText;
        /// <summary>
        /// Unlike the other fields, this one is a nested element, not an attribute, so it is read
        /// and written as an object.
        /// </summary>
        private RcAddr m_ConditionalRcAddr;

        public Int16 Status
        {
            get { return m_Status; }
            set { m_Status = value; }
        }

        public bool PermanentBlock
        {
            get { return m_PermanentBlock; }
            set { m_PermanentBlock = value; }
        }

        public bool PermanentAlrBlock
        {
            get { return m_PermanentAlrBlock; }
            set { m_PermanentAlrBlock = value; }
        }

        public bool ConditionalBlock
        {
            get { return m_ConditionalBlock; }
            set { m_ConditionalBlock = value; }
        }

        public bool ConditionalAlrBlock
        {
            get { return m_ConditionalAlrBlock; }
            set { m_ConditionalAlrBlock = value; }
        }

        public string ConditionalStateText
        {
            get { return m_ConditionalStateText; }
            set { m_ConditionalStateText = value; }
        }

        public RcAddr ConditionalRcAddr
        {
            get { return m_ConditionalRcAddr; }
            set { m_ConditionalRcAddr = value; }
        }

        ///<summary>
        /// Constructor
        ///</summary>
        public Block() { }

        #region IRalrovoSerializable Members

        /// <summary>
        /// Element name that DataPoint uses for its nested Block.
        /// </summary>
        public string DefaultName { get { return SerializationElements.Rw.Block; } }

        /// <summary>
        /// Reads Status and the four flags as attributes with fallbacks, the state text with an
        /// empty-string fallback, and then the conditional address as a nested object through
        /// ReadObject.
        /// </summary>
        public void ReadFrom(IReader reader)
        {
            m_Status = reader.ReadValueAsAttribute<Int16>
                (Namespaces.Basic.RalrovoVisionProxy, SerializationElements.Rw.Status, 0);
            m_PermanentBlock = reader.ReadValueAsAttribute<bool>
                (Namespaces.Basic.RalrovoVisionProxy, SerializationElements.Rw.PermanentBlock, false);
            m_PermanentAlrBlock = reader.ReadValueAsAttribute<bool>
                (Namespaces.Basic.RalrovoVisionProxy, SerializationElements.Rw.PermanentAlrBlock, false);
            m_ConditionalBlock = reader.ReadValueAsAttribute<bool>
                (Namespaces.Basic.RalrovoVisionProxy, SerializationElements.Rw.ConditionalBlock, false);
            m_ConditionalAlrBlock = reader.ReadValueAsAttribute<bool>
                (Namespaces.Basic.RalrovoVisionProxy, SerializationElements.Rw.ConditionalAlrBlock, false);
            m_ConditionalStateText = reader.ReadValueAsAttribute<string>
                (Namespaces.Basic.RalrovoVisionProxy, SerializationElements.Rw.ConditionalStateText, string.Empty);
            m_ConditionalRcAddr = reader.ReadObject<RcAddr>
                (Namespaces.Basic.RalrovoVisionProxy, SerializationElements.Rw.ConditionalRcAddr);
        }

        public Guid TypeId { get { return SerializationGuidAttribute.GetTypeGuid(this.GetType()); } }

        /// <summary>
        /// Unlike Alarm.WriteTo, only Status passes an explicit default here. The flags, the text
        /// and the address go through overloads without one. The address is written as a nested
        /// object under the same element name ReadFrom uses.
        /// </summary>
        public void WriteTo(IWriter writer)
        {
            writer.WriteValueAsAttribute<Int16>
                (Namespaces.Basic.RalrovoVisionProxy, SerializationElements.Rw.Status, m_Status, 0);
            writer.WriteValueAsAttribute<bool>
                (Namespaces.Basic.RalrovoVisionProxy, SerializationElements.Rw.PermanentBlock, m_PermanentBlock);
            writer.WriteValueAsAttribute<bool>
                (Namespaces.Basic.RalrovoVisionProxy, SerializationElements.Rw.PermanentAlrBlock, m_PermanentAlrBlock);
            writer.WriteValueAsAttribute<bool>
                (Namespaces.Basic.RalrovoVisionProxy, SerializationElements.Rw.ConditionalBlock, m_ConditionalBlock);
            writer.WriteValueAsAttribute<bool>
                (Namespaces.Basic.RalrovoVisionProxy, SerializationElements.Rw.ConditionalAlrBlock, m_ConditionalAlrBlock);
            writer.WriteValueAsAttribute<string>
                (Namespaces.Basic.RalrovoVisionProxy, SerializationElements.Rw.ConditionalStateText, m_ConditionalStateText);
            writer.WriteObject
                (Namespaces.Basic.RalrovoVisionProxy, SerializationElements.Rw.ConditionalRcAddr, m_ConditionalRcAddr);
        }

        #endregion
    }

    /// <summary>
    /// Container for graph mapping for values.
    /// </summary>
    [SerializationGuid("DF72A538-9BF4-4763-817D-7E91A2B400A5")]
    public class GraphVisualMapping : IRalrovoSerializable
    {

        /// <summary>
        /// Starts with the same values ReadFrom falls back to, an empty Value and Order 0, so a new
        /// instance and one read without those attributes agree.
        /// </summary>
        public GraphVisualMapping()
        {
            Value = "";
            Order = 0;
        }

        public string Value;

        /// <summary>
        /// Order is stored exactly as given. Nothing in this model sorts mappings by it.
        /// </summary>
        public int Order;

        /// <summary>
        /// Virtual, so a subclass can choose a different element name.
        /// </summary>
        public virtual string DefaultName { get { return SerializationElements.Rw.GraphVisualMapping; } }

        public Guid TypeId { get { return SerializationGuidAttribute.GetTypeGuid(this.GetType()); } }

        /// <summary>
        /// Value falls back to an empty string and Order to 0 when the attributes are missing.
        /// </summary>
        public void ReadFrom(IReader reader)
        {
            Value = reader.ReadValueAsAttribute<string>
               (Namespaces.Basic.RalrovoVisionProxy, SerializationElements.Rw.Value, "");
            Order = reader.ReadValueAsAttribute<int>
               (Namespaces.Basic.RalrovoVisionProxy, SerializationElements.Rw.Order, 0);
        }

        public void WriteTo(IWriter writer)
        {
            writer.WriteValueAsAttribute<string>
                (Namespaces.Basic.RalrovoVisionProxy, SerializationElements.Rw.Value, Value);
            writer.WriteValueAsAttribute<int>
                (Namespaces.Basic.RalrovoVisionProxy, SerializationElements.Rw.Order, Order);

        }
    }


    /// <summary>
    /// Serializable class for graph visual - mapping.
    /// </summary>
    [SerializationGuid("8A88C400-9367-4D93-9330-15FE9A89DE83")]
    public class DpCoreGraphVisuals : IRalrovoSerializable
    {
        /// <summary>
        /// Mapping is null until ReadFrom succeeds or a caller assigns it, because the constructor
        /// creates no list.
        /// </summary>
        public List<GraphVisualMapping> Mapping;

        public DpCoreGraphVisuals() { }

        #region IRalrovoSerializable Members
        public virtual string DefaultName { get { return SerializationElements.Rw.GraphVisuals; } }

        public Guid TypeId { get { return SerializationGuidAttribute.GetTypeGuid(this.GetType()); } }

        public void ReadFrom(IReader reader)
        {
            // Any exception while reading the list is swallowed. Mapping then keeps its value from
            // before the call, which is null on a fresh instance, so callers need to check for
            // null.
            try
            {
                // The read sequence is copied into a new List, so Mapping is a List whatever
                // collection type the reader returns.
                Mapping = new List<GraphVisualMapping>(reader.ReadListOfObjects<GraphVisualMapping>
                               (Namespaces.Basic.RalrovoVisionProxy, SerializationElements.Rw.GraphMapping));
            }
            catch
            {
            }
        }

        public void WriteTo(IWriter writer)
        {
            // Writes the list under the same GraphMapping element name that ReadFrom reads.
            writer.WriteListOfObjects<GraphVisualMapping>
                (Namespaces.Basic.RalrovoVisionProxy, SerializationElements.Rw.GraphMapping, Mapping);
        }

        #endregion
    }

    /// <summary>
    /// Serializable base class for button actions.
    /// </summary>
    public abstract class DpButtonAction : IRalrovoSerializable
    {
        #region enum BUTTON_ACTION
        /// <summary>
        /// Enum for button action
        /// </summary>
        public enum BUTTON_ACTION
        {
            BA_INCREMENT = 0, // increment
            BA_ANALOG_INIT = 1, // initialize analog
            BA_SET_DIGITAL = 2, // digital
            BA_USER_CODE = 3, // user code
            BA_STRING_INIT = 4
        };
        #endregion

        public DpButtonAction() { }

        /// <summary>
        /// Each concrete action reports which BUTTON_ACTION kind it is. The base class stores no
        /// kind itself.
        /// </summary>
        public abstract BUTTON_ACTION ButtonActionClass { get; }

        #region IRalrovoSerializable Members

        public virtual string DefaultName { get { return SerializationElements.Rw.ButtonAction; } }

        /// <summary>
        /// This base class has no SerializationGuid attribute. Through GetType() the lookup uses
        /// the attribute on the concrete subclass.
        /// </summary>
        public System.Guid TypeId { get { return SerializationGuidAttribute.GetTypeGuid(this.GetType()); } }

        /// <summary>
        /// These are empty virtual hooks because the base stores nothing. Each subclass reads and
        /// writes its own fields by overriding both methods.
        /// </summary>
        public virtual void ReadFrom(IReader reader)
        {
        }

        public virtual void WriteTo(IWriter writer)
        {
        }

        #endregion

    }
    /// <summary>
    /// Serializable DataPoint class.
    /// </summary>
    [SerializationGuid("7CBF3D4D-8E23-4b88-9541-B080776E61C8")]
    public class DataPoint : IRalrovoSerializable, IVisionModelVisitorAcceptor
    {
        private string m_Name;
        private int m_Eq;
        private int m_Gr;
        private int m_Nm;
        private bool m_AlarmEnabled;
        private bool m_BlockEnabled;
        private bool m_HasShortHistory;
        private bool m_HasLongHistory;
        private bool m_HasSqlHistory;
        private bool m_HasHystHistory;
        private bool m_HasExportHistory;
        /// <summary>
        /// Falls back to Guid.Empty when read without a Guid attribute.
        /// </summary>
        private Guid m_Guid;
        /// <summary>
        /// Falls back to a fixed DateTime given in ReadFrom when the attribute is missing.
        /// </summary>
        private DateTime m_TimeStamp;
        private int m_OutputInterface;
        private int m_DpGroup;
        /// <summary>
        /// NoAct is held as a TimeSpan but stored as whole seconds; ReadFrom and WriteTo do the
        /// conversion.
        /// </summary>
        private TimeSpan m_NoAct;
        private bool m_ConfirmButtonPress;
        private Alarm m_Alarm;
        private Block m_Block;
        private DpHystHistProperties m_HystHistProperties;
        private DpAlvoTixRtHistProperties m_AlvoTixRtHistProperties;

        /// <summary>
        /// An abstractly typed object is stored here: after ReadFrom it holds a DPCore or null.
        /// </summary>
        private DPCore m_Core;
        /// <summary>
        /// The list is null after the parameterless constructor until ReadFrom runs. The
        /// five-argument constructor and ReadFrom each create a fresh list.
        /// </summary>
        private List<DpInterface> m_Interfaces;

        /// <summary>
        /// Returns the live list, so a caller that adds or removes items changes this data point
        /// directly.
        /// </summary>
        public List<DpInterface> Interfaces { get { return m_Interfaces; } }

        public DPCore Core { get { return m_Core; } }

        public string Name
        {
            get { return m_Name; }
            set { m_Name = value; }
        }

        public int Eq
        {
            get { return m_Eq; }
            set { m_Eq = value; }
        }

        public int Gr
        {
            get { return m_Gr; }
            set { m_Gr = value; }
        }

        public int Nm
        {
            get { return m_Nm; }
            set { m_Nm = value; }
        }

        public bool AlarmEnabled
        {
            get { return m_AlarmEnabled; }
            set { m_AlarmEnabled = value; }
        }

        public bool BlockEnabled
        {
            get { return m_BlockEnabled; }
            set { m_BlockEnabled = value; }
        }

        public bool HasShortHistory
        {
            get { return m_HasShortHistory; }
            set { m_HasShortHistory = value; }
        }

        public bool HasLongHistory
        {
            get { return m_HasLongHistory; }
            set { m_HasLongHistory = value; }
        }

        public bool HasSqlHistory
        {
            get { return m_HasSqlHistory; }
            set { m_HasSqlHistory = value; }
        }

        public bool HasHystHistory
        {
            get { return m_HasHystHistory; }
            set { m_HasHystHistory = value; }
        }

        public bool HasExportHistory
        {
            get { return m_HasExportHistory; }
            set { m_HasExportHistory = value; }
        }

        public Guid Guid
        {
            get { return m_Guid; }
            set { m_Guid = value; }
        }

        public DateTime TimeStamp
        {
            get { return m_TimeStamp; }
            set { m_TimeStamp = value; }
        }

        public int OutputInterface
        {
            get { return m_OutputInterface; }
            set { m_OutputInterface = value; }
        }

        public int DpGroup
        {
            get { return m_DpGroup; }
            set { m_DpGroup = value; }
        }

        public bool ConfirmButtonPress
        {
            get { return m_ConfirmButtonPress; }
            set { m_ConfirmButtonPress = value; }
        }

        /// <summary>
        /// Alarm, Block and the two history-property objects have no setters. Within this model
        /// only ReadFrom assigns them.
        /// </summary>
        public Alarm Alarm { get { return m_Alarm; } }

        public Block Block { get { return m_Block; } }

        public DpHystHistProperties HystHistProperties { get { return m_HystHistProperties; } }

        public DpAlvoTixRtHistProperties AlvoTixRtHistProperties { get { return m_AlvoTixRtHistProperties; } }

        public TimeSpan NoAct
        {
            get { return m_NoAct; }
            set { m_NoAct = value; }
        }

        ///<summary>
        /// Constructor
        ///</summary>
        public DataPoint() { }

        /// <summary>
        /// Sets the name, the three numbers and the guid, clears every flag and creates an empty
        /// interface list. Alarm, Block, the history properties, Core, TimeStamp, OutputInterface,
        /// DpGroup and NoAct stay at their type defaults, not at ReadFrom's fallbacks. For example,
        /// DpGroup is 0 here but 1 after reading a point without a Group attribute.
        /// </summary>
        public DataPoint(string name, int eq, int gr, int nm, Guid guid)
        {
            m_Name = name;
            m_Eq = eq;
            m_Gr = gr;
            m_Nm = nm;
            m_Guid = guid;
            m_AlarmEnabled = false;
            m_BlockEnabled = false;
            m_HasShortHistory = false;
            m_HasLongHistory = false;
            m_HasSqlHistory = false;
            m_HasHystHistory = false;
            m_HasExportHistory = false;
            m_ConfirmButtonPress = false;

            m_Interfaces = new List<DpInterface>();
        }

        /// <summary>
        /// Searches the list in order and returns the first interface whose Number equals the
        /// argument, or null if none matches. With interfaces numbered 1 and 3, asking for 2 gives
        /// null. m_Interfaces must already be set, by the five-argument constructor or by ReadFrom.
        /// </summary>
        public DpInterface GetInterfaceNr(int interfaceNumber)
        {
            return m_Interfaces.Find(delegate (DpInterface q) { return q.Number == interfaceNumber; });
        }


        /// <summary>
        /// string.Format turns a null name into an empty string, so this never returns null.
        /// </summary>
        public override string ToString()
        {
            return string.Format("{0}", m_Name);
        }

        #region IRalrovoSerializable Members

        public string DefaultName { get { return SerializationElements.Rw.SerializationDataPoint; } }

        /// <summary>
        /// Replaces every field: first the plain attributes with their fallbacks, then the nested
        /// objects, then the interface list. The fallbacks differ from the constructor's values:
        /// OutputInterface becomes 15 and DpGroup becomes 1 when their attributes are missing.
        /// </summary>
        public void ReadFrom(IReader reader)
        {
            m_Name = reader.ReadValueAsAttribute<string>
                (Namespaces.Basic.RalrovoVisionProxy, SerializationElements.Rw.SerializationName, string.Empty);
            m_Eq = reader.ReadValueAsAttribute<int>
                (Namespaces.Basic.RalrovoVisionProxy, SerializationElements.Rw.Eq, 0);
            m_Gr = reader.ReadValueAsAttribute<int>
                (Namespaces.Basic.RalrovoVisionProxy, SerializationElements.Rw.Gr, 0);
            m_Nm = reader.ReadValueAsAttribute<int>
                (Namespaces.Basic.RalrovoVisionProxy, SerializationElements.Rw.Nm, 0);
            m_AlarmEnabled = reader.ReadValueAsAttribute<bool>
                (Namespaces.Basic.RalrovoVisionProxy, SerializationElements.Rw.AlarmEnabled, false);
            m_BlockEnabled = reader.ReadValueAsAttribute<bool>
                (Namespaces.Basic.RalrovoVisionProxy, SerializationElements.Rw.BlockEnabled, false);
            m_HasShortHistory = reader.ReadValueAsAttribute<bool>
                (Namespaces.Basic.RalrovoVisionProxy, SerializationElements.Rw.HasShortHistory, false);
            m_HasLongHistory = reader.ReadValueAsAttribute<bool>
                (Namespaces.Basic.RalrovoVisionProxy, SerializationElements.Rw.HasLongHistory, false);
            m_HasSqlHistory = reader.ReadValueAsAttribute<bool>
                (Namespaces.Basic.RalrovoVisionProxy, SerializationElements.Rw.HasSqlHistory, false);
            m_HasHystHistory = reader.ReadValueAsAttribute<bool>
                (Namespaces.Basic.RalrovoVisionProxy, SerializationElements.Rw.HasHystHistory, false);
            m_HasExportHistory = reader.ReadValueAsAttribute<bool>
                (Namespaces.Basic.RalrovoVisionProxy, SerializationElements.Rw.HasExportHistory, false);
            m_Guid = reader.ReadValueAsAttribute<Guid>
                (Namespaces.Basic.RalrovoVisionProxy, SerializationElements.Rw.Guid, Guid.Empty);
            m_TimeStamp = reader.ReadValueAsAttribute<DateTime>
                (Namespaces.Basic.RalrovoVisionProxy, SerializationElements.Rw.TimeStamp, new DateTime(1970, 1, 1));
            m_OutputInterface = reader.ReadValueAsAttribute<int>
                (Namespaces.Basic.RalrovoVisionProxy, SerializationElements.Rw.OutputInterface, 15);
            m_DpGroup = reader.ReadValueAsAttribute<int>
                (Namespaces.Basic.RalrovoVisionProxy, SerializationElements.Rw.Group, 1);

            // NoAct is stored as a whole number of seconds.
            int seconds = reader.ReadValueAsAttribute<int>
                (Namespaces.Basic.RalrovoVisionProxy, SerializationElements.Rw.NoAct, 0);
            // Negative counts are clamped. A stored -30 becomes 0 and gives TimeSpan.Zero, while
            // 90 gives a 90-second span.
            if (seconds < 0) seconds = 0;

            m_NoAct = TimeSpan.FromSeconds(seconds);
            m_ConfirmButtonPress = reader.ReadValueAsAttribute<bool>
                (Namespaces.Basic.RalrovoVisionProxy, SerializationElements.Rw.ConfirmButtonPress, false);
            // The nested objects are read under the same element names that WriteTo uses for them.
            m_Alarm = reader.ReadObject<Alarm>
                (Namespaces.Basic.RalrovoVisionProxy, SerializationElements.Rw.Alarm);
            m_Block = reader.ReadObject<Block>
                (Namespaces.Basic.RalrovoVisionProxy, SerializationElements.Rw.Block);
            m_HystHistProperties = reader.ReadObject<DpHystHistProperties>
                (Namespaces.Basic.RalrovoVisionProxy, SerializationElements.Rw.SerializationDPHystHistProperties);
            m_AlvoTixRtHistProperties = reader.ReadObject<DpAlvoTixRtHistProperties>
                (Namespaces.Basic.RalrovoVisionProxy, SerializationElements.Rw.SerializationDPAlvoTixRtHistProperties);
            // ReadAbstractObject returns the base interface. The as-cast yields null instead of
            // throwing when the stored object is not a DPCore.
            m_Core = reader.ReadAbstractObject
                (Namespaces.Basic.RalrovoVisionProxy, SerializationElements.Rw.SerializationDPCore) as DPCore;

            // A fresh list replaces any earlier one, so calling ReadFrom twice does not append
            // interfaces.
            m_Interfaces = new List<DpInterface>();
            foreach (IRalrovoSerializable item in
                reader.ReadListOfAbstractObjects
                    (Namespaces.Basic.RalrovoVisionProxy,
                    SerializationElements.Rw.SerializationSerializationInterfaces))
            {
                // Items that are not a DpInterface are dropped without error. With items
                // [DpInterface A, other X, DpInterface B], the list ends as [A, B].
                DpInterface dpInterface = item as DpInterface;
                if (dpInterface != null)
                {
                    m_Interfaces.Add(dpInterface);
                }
            }

        }

        public Guid TypeId { get { return SerializationGuidAttribute.GetTypeGuid(this.GetType()); } }

        /// <summary>
        /// Writes the attributes in the same order and under the same keys that ReadFrom reads,
        /// then the nested objects, the core and the interface list.
        /// </summary>
        public void WriteTo(IWriter writer)
        {
            writer.WriteValueAsAttribute<string>
                (Namespaces.Basic.RalrovoVisionProxy, SerializationElements.Rw.SerializationName, m_Name);
            writer.WriteValueAsAttribute<int>
                (Namespaces.Basic.RalrovoVisionProxy, SerializationElements.Rw.Eq, m_Eq);
            writer.WriteValueAsAttribute<int>
                (Namespaces.Basic.RalrovoVisionProxy, SerializationElements.Rw.Gr, m_Gr);
            writer.WriteValueAsAttribute<int>
                (Namespaces.Basic.RalrovoVisionProxy, SerializationElements.Rw.Nm, m_Nm);
            writer.WriteValueAsAttribute<bool>
                (Namespaces.Basic.RalrovoVisionProxy, SerializationElements.Rw.AlarmEnabled, m_AlarmEnabled);
            writer.WriteValueAsAttribute<bool>
                (Namespaces.Basic.RalrovoVisionProxy, SerializationElements.Rw.BlockEnabled, m_BlockEnabled);
            writer.WriteValueAsAttribute<bool>
                (Namespaces.Basic.RalrovoVisionProxy, SerializationElements.Rw.HasShortHistory, m_HasShortHistory);
            writer.WriteValueAsAttribute<bool>
                (Namespaces.Basic.RalrovoVisionProxy, SerializationElements.Rw.HasLongHistory, m_HasLongHistory);
            writer.WriteValueAsAttribute<bool>
               (Namespaces.Basic.RalrovoVisionProxy, SerializationElements.Rw.HasSqlHistory, m_HasSqlHistory);
            writer.WriteValueAsAttribute<bool>
               (Namespaces.Basic.RalrovoVisionProxy, SerializationElements.Rw.HasHystHistory, m_HasHystHistory);
            writer.WriteValueAsAttribute<bool>
               (Namespaces.Basic.RalrovoVisionProxy, SerializationElements.Rw.HasExportHistory, m_HasExportHistory);
            writer.WriteValueAsAttribute<Guid>
               (Namespaces.Basic.RalrovoVisionProxy, SerializationElements.Rw.Guid, m_Guid);
            writer.WriteValueAsAttribute<DateTime>
               (Namespaces.Basic.RalrovoVisionProxy, SerializationElements.Rw.TimeStamp, m_TimeStamp);
            writer.WriteValueAsAttribute<int>
               (Namespaces.Basic.RalrovoVisionProxy, SerializationElements.Rw.OutputInterface, m_OutputInterface);
            writer.WriteValueAsAttribute<int>
               (Namespaces.Basic.RalrovoVisionProxy, SerializationElements.Rw.Group, m_DpGroup);
            // The int cast truncates TotalSeconds. A NoAct of 90.7 seconds is written as 90, and
            // ReadFrom then restores exactly 90 seconds.
            writer.WriteValueAsAttribute<int>
               (Namespaces.Basic.RalrovoVisionProxy, SerializationElements.Rw.NoAct, (int)m_NoAct.TotalSeconds);
            writer.WriteValueAsAttribute<bool>
               (Namespaces.Basic.RalrovoVisionProxy, SerializationElements.Rw.ConfirmButtonPress, m_ConfirmButtonPress);

            // Null child objects are skipped. A point built with the five-argument constructor
            // therefore writes no Alarm, Block, history or core elements.
            if (m_Alarm != null)
                writer.WriteObject(Namespaces.Basic.RalrovoVisionProxy, SerializationElements.Rw.Alarm, m_Alarm);
            if (m_Block != null)
                writer.WriteObject(Namespaces.Basic.RalrovoVisionProxy, SerializationElements.Rw.Block, m_Block);
            if (m_HystHistProperties != null)
                writer.WriteObject(Namespaces.Basic.RalrovoVisionProxy, SerializationElements.Rw.SerializationDPHystHistProperties, m_HystHistProperties);
            if (m_AlvoTixRtHistProperties != null)
                writer.WriteObject(Namespaces.Basic.RalrovoVisionProxy, SerializationElements.Rw.SerializationDPAlvoTixRtHistProperties, m_AlvoTixRtHistProperties);
            // The core goes through WriteAbstractObject, matching the ReadAbstractObject call in
            // ReadFrom.
            if (m_Core != null)
                writer.WriteAbstractObject(Namespaces.Basic.RalrovoVisionProxy, SerializationElements.Rw.SerializationDPCore, m_Core);

            // The interface list is written unconditionally, unlike the child objects above, so an
            // empty list still goes to the writer.
            writer.WriteListOfAbstractObjects<DpInterface>
                (Namespaces.Basic.RalrovoVisionProxy, SerializationElements.Rw.SerializationSerializationInterfaces, m_Interfaces);
        }

        #endregion

        /// <summary>
        /// Passes this DataPoint to the visitor's Visit, so the visitor gets the concrete type
        /// without a type check.
        /// </summary>
        public void Accept(IVisionModelVisitor visitor)
        {
            visitor.Visit(this);
        }
    }
}
