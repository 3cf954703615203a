/*
 * Holds the settings of a GSM modem channel as undoable values that can be edited in a property
 * grid: modem kind, PIN use and value, serial port name and the serial line parameters. Each
 * setter goes through the inherited DoPropertyChange, passing its own property name. The class
 * attributes choose which properties get single property views and tie the type to a serialization
 * GUID. ReadFromCore and WriteToCore first let the base channel handle its own data and then
 * handle this class's attributes. The two methods must keep using the same attribute keys, or a
 * saved channel will not load back.
 */
using System;
using System.IO.Ports;
using RALROVO.DataModel;
using RALROVO.DataModel.UndoRedo;
using RALROVO.DataModel.PropertyGridViews;
using RALROVO.DataModel.Validation;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.GSMSMS;

namespace RALROVO.AlarmServer.Messaging.DataModel
{
    /// <summary>
    /// HandShake, Parity, StopBits, DataBits and PortMode are not listed in these
    /// SinglePropertyView entries. Of the listed five, only BaudRate also has a Group entry.
    /// </summary>
    [Undoable]
    [SinglePropertyView("UsePin")]
    [SinglePropertyView("Pin")]
    [SinglePropertyView("ModemType")]
    [SinglePropertyView("PortName")]
    [SinglePropertyView("BaudRate")]
    [SerializationGuid ("ADB69B48-D109-4b32-993F-B727086EAFB5")]
    public class GsmChannelModel : ChannelBaseModel
    {
        /// <summary>
        /// A new model starts as Wavecom, and ReadFromCore passes Wavecom as its fallback for
        /// "mtype".
        /// </summary>
        GSMModemKind m_ModemType = GSMModemKind.Wavecom;

        [UndoableProperty]
        [PropertyViewInfo("ToolTip", "GsmModemTypeTp", Resources = typeof(Resources.PropertyControls))]
        [PropertyViewInfo("Name", "GsmModemType", Resources = typeof(Resources.PropertyControls))]
        public GSMModemKind ModemType
        {
            get { return m_ModemType; }
            // Each setter passes its own property name as a string, so keep that string in step if
            // a property is renamed.
            set { DoPropertyChange(ref m_ModemType, "ModemType", value); }
        }

        /// <summary>
        /// A new model starts with UsePin true, but ReadFromCore's fallback for "usepin" is false.
        /// A loaded channel that has no value for it therefore ends with the PIN turned off.
        /// </summary>
        bool m_UsePin = true;

        [UndoableProperty]
        [PropertyViewInfo("ToolTip", "GsmPinUseTp", Resources = typeof(Resources.PropertyControls))]
        [PropertyViewInfo("Name", "GsmPinUse", Resources = typeof(Resources.PropertyControls))]
        public bool UsePin
        {
            get { return m_UsePin; }
            set { DoPropertyChange(ref m_UsePin, "UsePin", value); }
      }

        /// <summary>
        /// Stored and persisted as an int, with 0 both as the initial value and as the read
        /// fallback. PinRules is attached through PropertyRules.
        /// </summary>
        int m_Pin = 0;

        [UndoableProperty]
        [PropertyViewInfo("ToolTip", "GsmPinTp", Resources = typeof(Resources.PropertyControls))]
        [PropertyViewInfo("Name", "GsmPin", Resources = typeof(Resources.PropertyControls))]
        [PropertyRules(typeof(PropertyRules.PinRules))]
        public int Pin
        {
            get { return m_Pin; }
            set { DoPropertyChange(ref m_Pin, "Pin", value); }
        }

        /// <summary>
        /// Starts empty but reads back as "0" from the fallback. Its StringValidation is given the
        /// parameter "[0-9]+".
        /// </summary>
        string m_PortName = string.Empty;

        [UndoableProperty]
        [PropertyViewInfo("ToolTip", "GsmPortNameTp", Resources = typeof(Resources.PropertyControls))]
        [PropertyViewInfo("Name", "GsmPortName", Resources = typeof(Resources.PropertyControls))]
        [PropertyValidation(typeof(StringValidation), Parameters = new object[]{"[0-9]+"})]
        public string PortName
        {
            get { return m_PortName; }
            set { DoPropertyChange(ref m_PortName, "PortName", value); }
        }

        /// <summary>
        /// HandShake, Parity and StopBits begin at the default (zero) value of their
        /// System.IO.Ports enums until ReadFromCore sets them. The read fallbacks are
        /// Handshake.None, Parity.None and StopBits.One.
        /// </summary>
        Handshake m_HandShake;

        [UndoableProperty]
        [PropertyViewInfo("ToolTip", "TODO: fill an hint for this property", Resources = typeof(Resources.PropertyControls))]
        [PropertyViewInfo("Name", "Type of handshake", Resources = typeof(Resources.PropertyControls))]
        [PropertyViewInfo("Group", "GroupProtocolSettings", Resources = typeof(Resources.PropertyControls))]
        public Handshake HandShake
        {
            get { return m_HandShake; }
            set { DoPropertyChange(ref m_HandShake, "HandShake", value); }
        }

        Parity m_Parity;
        [UndoableProperty]
        [PropertyViewInfo("ToolTip", "TODO: fill an hint for this property", Resources = typeof(Resources.PropertyControls))]
        [PropertyViewInfo("Name", "Type of parity", Resources = typeof(Resources.PropertyControls))]
        [PropertyViewInfo("Group", "GroupProtocolSettings", Resources = typeof(Resources.PropertyControls))]
        public Parity Parity
        {
            get { return m_Parity; }
            set { DoPropertyChange(ref m_Parity, "Parity", value); }
        }

        StopBits m_StopBits;
        [UndoableProperty]
        [PropertyViewInfo("ToolTip", "TODO: fill an hint for this property", Resources = typeof(Resources.PropertyControls))]
        [PropertyViewInfo("Name", "Number of stop bits", Resources = typeof(Resources.PropertyControls))]
        [PropertyViewInfo("Group", "GroupProtocolSettings", Resources = typeof(Resources.PropertyControls))]
        public StopBits StopBits
        {
            get { return m_StopBits; }
            set { DoPropertyChange(ref m_StopBits, "StopBits", value); }
        }

        /// <summary>
        /// BaudRate and DataBits start at 0 in a new model. ReadFromCore falls back to 9600 and 8
        /// respectively.
        /// </summary>
        int m_BaudRate;
        [UndoableProperty]
        [PropertyViewInfo("ToolTip", "GsmBaudrateTp", Resources = typeof(Resources.PropertyControls))]
        [PropertyViewInfo("Name", "GsmBaudrate", Resources = typeof(Resources.PropertyControls))]
        [PropertyViewInfo("Group", "GroupProtocolSettings", Resources = typeof(Resources.PropertyControls))]
        public int BaudRate
        {
            get { return m_BaudRate; }
            set { DoPropertyChange(ref m_BaudRate, "BaudRate", value); }
        }

        int m_DataBits;
        [UndoableProperty]
        [PropertyViewInfo("ToolTip", "TODO: fill an hint for this property", Resources = typeof(Resources.PropertyControls))]
        [PropertyViewInfo("Name", "Number of data bits", Resources = typeof(Resources.PropertyControls))]
        [PropertyViewInfo("Group", "GroupProtocolSettings", Resources = typeof(Resources.PropertyControls))]
        public int DataBits
        {
            get { return m_DataBits; }
            set { DoPropertyChange(ref m_DataBits, "DataBits", value); }
        }

        /// <summary>
        /// A plain int with 0 as both the initial value and the read fallback. The code here gives
        /// its values no meaning.
        /// </summary>
        int m_PortMode;
        [UndoableProperty]
        [PropertyViewInfo("ToolTip", "TODO: fill an hint for this property", Resources = typeof(Resources.PropertyControls))]
        [PropertyViewInfo("Name", "COM port mode", Resources = typeof(Resources.PropertyControls))]
        [PropertyViewInfo("Group", "GroupProtocolSettings", Resources = typeof(Resources.PropertyControls))]
        public int PortMode
        {
            get { return m_PortMode; }
            set { DoPropertyChange(ref m_PortMode, "PortMode", value); }
        }

        /// <summary>
        /// Values are assigned through the public setters, so each loaded value passes through
        /// DoPropertyChange the same way an edit does. The base read runs first, so inherited
        /// channel data is restored before this class's properties.
        /// </summary>
        protected override void ReadFromCore(IReader reader)
        {
            base.ReadFromCore(reader);

            ModemType = reader.ReadValueAsAttribute("todo", "mtype", GSMModemKind.Wavecom);

            UsePin = reader.ReadValueAsAttribute ( "todo", "usepin", false );
            Pin = reader.ReadValueAsAttribute("todo", "pin", 0);
            PortName = reader.ReadValueAsAttribute("todo", "portname", "0");

            HandShake = reader.ReadValueAsAttribute("todo", "hshk", Handshake.None);
            Parity = reader.ReadValueAsAttribute("todo", "par", Parity.None);
            StopBits = reader.ReadValueAsAttribute("todo", "sbits", System.IO.Ports.StopBits.One);
            BaudRate = reader.ReadValueAsAttribute("todo", "brate", 9600);
            DataBits = reader.ReadValueAsAttribute("todo", "dbits", 8);
            PortMode = reader.ReadValueAsAttribute("todo", "pmode", 0);
        }

        /// <summary>
        /// Writes all ten of this class's properties under the keys ReadFromCore reads them from. A
        /// new property has to be added to both methods with the same key.
        /// </summary>
        protected override void WriteToCore(IWriter writer)
        {
            base.WriteToCore(writer);

            writer.WriteValueAsAttribute("todo", "mtype", ModemType);

            writer.WriteValueAsAttribute("todo", "pin", Pin);
            writer.WriteValueAsAttribute("todo", "usepin", UsePin);
            writer.WriteValueAsAttribute("todo", "portname", PortName);

            writer.WriteValueAsAttribute("todo", "hshk", HandShake);
            writer.WriteValueAsAttribute("todo", "par", Parity);
            writer.WriteValueAsAttribute("todo", "sbits", StopBits);
            writer.WriteValueAsAttribute("todo", "brate", BaudRate);
            writer.WriteValueAsAttribute("todo", "dbits", DataBits);

            writer.WriteValueAsAttribute("todo", "pmode", PortMode);
        }
    }
}
