/*
 * Registers display metadata for the Piranha protocol, device, data point and group parameters, so
 * a property grid can caption, order, hide or lock them. It also defines PiranhaTimer, which holds
 * one timer's settings and saves them as attributes in a project file. The metadata class is only
 * a holder: each static field builds one entry through MetadataDefinition.Create, which takes
 * alternating key and value arguments after the property or type it describes. On the timer,
 * ReadFrom and WriteTo must stay in step, and every property write, including Id's private one,
 * goes through the inherited DoPropertyChange.
 */
using System;
using System.Text.RegularExpressions;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Gettext;
using RALROVO.Core.Nt;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.SharkPLC.Compiler;
using RALROVO.SharkPLC.ExecutableImage;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.SharkPLC.ImageParser;

namespace RALROVO.SharkPLC.IDE.Definitions.Hw
{
    /// <summary>
    /// This class defines attributes that only instruct the PLCLang MEF to
    /// create metadata descriptions for member properties and a property
    /// group.
    /// </summary>
    class PiranhaMetadata
    {
        /// <summary>
        /// Each field registers display metadata for one property through the Definition attribute;
        /// the field itself is never read in this class. PropertyGridOrder sorts entries within one
        /// property group, so the numbers only need to be unique and ordered inside that group.
        /// </summary>
        [ItemDefinition, Definition(typeof(PropertyDefinitionBase))]
        static readonly MetadataDefinition TimeoutPropertyMetadata = MetadataDefinition.Create(PiranhaProtocol.TimeoutProperty,
            MetadataProperties.DisplayName, GT._("One Response Timeout"),
            MetadataProperties.PropertyGridOrder, 0,
            MetadataProperties.IsWritableWhenPrototyped, true);

        /// <summary>
        /// Order 1 places this right after the response timeout among the protocol entries, and
        /// like its two neighbours it stays editable when prototyped.
        /// </summary>
        [ItemDefinition, Definition (typeof(PropertyDefinitionBase))]
        static readonly MetadataDefinition RemoveModulesEnabledPropertyMetadata = MetadataDefinition.Create(PiranhaProtocol.RemoveModulesEnabledProperty,
            MetadataProperties.DisplayName, GT._("Enable Removing Devices"),
            MetadataProperties.PropertyGridOrder, 1,
            MetadataProperties.IsWritableWhenPrototyped, true);

        /// <summary>
        /// This caption is used twice: DeviceRedLedsDebugPropertyMetadata gives the same label to
        /// PiranhaDeviceParameters.RedLedsDebugProperty, so the grid shows "Red LEDs Debug" once
        /// among the protocol entries and once among the device entries.
        /// </summary>
        [ItemDefinition, Definition (typeof(PropertyDefinitionBase))]
        static readonly MetadataDefinition RedLedsDebugPropertyMetadata = MetadataDefinition.Create(PiranhaProtocol.RedLedsDebugProperty,
            MetadataProperties.DisplayName, GT._("Red LEDs Debug"),
            MetadataProperties.PropertyGridOrder, 2,
            MetadataProperties.IsWritableWhenPrototyped, true);

        /// <summary>
        /// Device parameter orders start again at 1 because they sit in the "Piranha Device
        /// Parameters" group. The gaps of ten, as in 10, 20, 25 and 30, leave room to insert
        /// entries without renumbering.
        /// </summary>
        [ItemDefinition, Definition(typeof(PropertyDefinitionBase))]
        static readonly MetadataDefinition FunctionPropertyMetadata = MetadataDefinition.Create(PiranhaDeviceParameters.FunctionProperty,
            MetadataProperties.DisplayName, GT._("Function"),
            MetadataProperties.PropertyGridOrder, 1);

        /// <summary>
        /// Function and Number Of Buses carry no IsWritableWhenPrototyped entry at all, unlike the
        /// connection settings from order 3 on.
        /// </summary>
        [ItemDefinition, Definition(typeof(PropertyDefinitionBase))]
        static readonly MetadataDefinition NumberOfBusesPropertyMetadata = MetadataDefinition.Create(PiranhaDeviceParameters.NumberOfBusesProperty,
            MetadataProperties.DisplayName, GT._("Number Of Buses"),
            MetadataProperties.PropertyGridOrder, 2);

        /// <summary>
        /// The field name leaves out "Device", but the entry is keyed by ConnectedToDeviceProperty,
        /// the first argument to Create.
        /// </summary>
        [ItemDefinition, Definition(typeof(PropertyDefinitionBase))]
        static readonly MetadataDefinition ConnectedToPropertyMetadata = MetadataDefinition.Create(PiranhaDeviceParameters.ConnectedToDeviceProperty,
            MetadataProperties.DisplayName, GT._("Connected To Device"),
            MetadataProperties.PropertyGridOrder, 3,
            MetadataProperties.IsWritableWhenPrototyped, true);

        [ItemDefinition, Definition(typeof(PropertyDefinitionBase))]
        static readonly MetadataDefinition ConnectedToPortPropertyMetadata = MetadataDefinition.Create(PiranhaDeviceParameters.ConnectedToDevicePortProperty,
            MetadataProperties.DisplayName, GT._("Connected To Device Port"),
            MetadataProperties.PropertyGridOrder, 4,
            MetadataProperties.IsWritableWhenPrototyped, true);

        /// <summary>
        /// Position on bus is the first of the spaced orders, after the four entries numbered 1 to
        /// 4.
        /// </summary>
        [ItemDefinition, Definition(typeof(PropertyDefinitionBase))]
        static readonly MetadataDefinition DevicePositionOnBusPropertyMetadata = MetadataDefinition.Create(PiranhaDeviceParameters.PositionOnBusProperty,
            MetadataProperties.DisplayName, GT._("Device Position on Bus"),
            MetadataProperties.PropertyGridOrder, 10,
            MetadataProperties.IsWritableWhenPrototyped, true);

        /// <summary>
        /// The field name says address, but the entry is registered for FixedPositionProperty.
        /// </summary>
        [ItemDefinition, Definition(typeof(PropertyDefinitionBase))]
        static readonly MetadataDefinition FixedAddressPropertyMetadata = MetadataDefinition.Create(PiranhaDeviceParameters.FixedPositionProperty,
            MetadataProperties.DisplayName, GT._("Fixed Address"),
            MetadataProperties.PropertyGridOrder, 20,
            MetadataProperties.IsWritableWhenPrototyped, true);

        /// <summary>
        /// Orders 200 and 201 keep the calculated values below every editable device parameter in
        /// the grid.
        /// </summary>
        [ItemDefinition, Definition(typeof(PropertyDefinitionBase))]
        static readonly MetadataDefinition CalculatedPositionOnBusPropertyMetadata = MetadataDefinition.Create(PiranhaDeviceParameters.CalculatedPositionOnBusProperty,
            MetadataProperties.DisplayName, GT._("Calculated Position on Bus"),
            MetadataProperties.PropertyGridOrder, 200);

        /// <summary>
        /// This is the last device entry at 201, one below the calculated position at 200.
        /// </summary>
        [ItemDefinition, Definition(typeof(PropertyDefinitionBase))]
        static readonly MetadataDefinition CalculatedIniLinContentPropertyMetadata = MetadataDefinition.Create(PiranhaDeviceParameters.CalculatedIniLinContentProperty,
            MetadataProperties.DisplayName, GT._("Calculated INILIN Content"),
            MetadataProperties.PropertyGridOrder, 201);

        /// <summary>
        /// This entry is shown but cannot be edited in the grid, and unlike its neighbours it sets
        /// no IsWritableWhenPrototyped value.
        /// </summary>
        [ItemDefinition, Definition(typeof(PropertyDefinitionBase))]
        static readonly MetadataDefinition IdentificationNumberPropertyMetadata = MetadataDefinition.Create(PiranhaDeviceParameters.IdentificationNumberProperty,
            MetadataProperties.DisplayName, GT._("Identification Number"),
            MetadataProperties.PropertyGridOrder, 25,
            MetadataProperties.ReadOnlyInPropertyGrid, true);

        /// <summary>
        /// Order 30 follows the read-only identification number, which sits at 25 between the fixed
        /// address at 20 and this entry.
        /// </summary>
        [ItemDefinition, Definition (typeof(PropertyDefinitionBase))]
        static readonly MetadataDefinition DeviceReplyForGroupRequestPropertyMetadata =
            MetadataDefinition.Create(PiranhaDeviceParameters.ReplyForGroupRequestProperty,
                                      MetadataProperties.DisplayName, GT._ ("Reply for Group Request"),
                                      MetadataProperties.PropertyGridOrder, 30,
                                      MetadataProperties.IsWritableWhenPrototyped, true);

        [ItemDefinition, Definition (typeof(PropertyDefinitionBase))]
        static readonly MetadataDefinition DeviceWaitForSynchroPropertyMetadata =
            MetadataDefinition.Create (PiranhaDeviceParameters.WaitForSynchroProperty,
                MetadataProperties.DisplayName, GT._ ("Wait for Synchronization"),
                MetadataProperties.PropertyGridOrder, 40,
                MetadataProperties.IsWritableWhenPrototyped, true);

        [ItemDefinition, Definition (typeof(PropertyDefinitionBase))]
        static readonly MetadataDefinition DeviceBaudratePropertyMetadata =
            MetadataDefinition.Create (PiranhaDeviceParameters.BaudrateProperty,
                MetadataProperties.DisplayName, GT._ ("Baud Rate"),
                MetadataProperties.PropertyGridOrder, 50,
                MetadataProperties.IsWritableWhenPrototyped, true);

        /// <summary>
        /// The entry is keyed by SynchronizationDelayProperty but captioned "Time Delay", so a
        /// search for the caption will not find the property name.
        /// </summary>
        [ItemDefinition, Definition (typeof(PropertyDefinitionBase))]
        static readonly MetadataDefinition DeviceTimelDelayPropertyMetadata =
            MetadataDefinition.Create (PiranhaDeviceParameters.SynchronizationDelayProperty,
                MetadataProperties.DisplayName, GT._ ("Time Delay"),
                MetadataProperties.PropertyGridOrder, 60,
                MetadataProperties.IsWritableWhenPrototyped, true);

        [ItemDefinition, Definition (typeof(PropertyDefinitionBase))]
        static readonly MetadataDefinition SelectedTimersPropertyMetadata =
            MetadataDefinition.Create (PiranhaDeviceParameters.SelectedTimersProperty,
                MetadataProperties.DisplayName, GT._ ("Selected Timers"),
                MetadataProperties.PropertyGridOrder, 70,
                MetadataProperties.IsWritableWhenPrototyped, true);

        /// <summary>
        /// The area sizes are explicitly not writable when prototyped, unlike the link and timing
        /// settings around them.
        /// </summary>
        [ItemDefinition, Definition (typeof(PropertyDefinitionBase))]
        static readonly MetadataDefinition DataInAreaSizePropertyMetadata =
            MetadataDefinition.Create (PiranhaDeviceParameters.DataInAreaSizeProperty,
                MetadataProperties.DisplayName, GT._ ("Data-in Area Size"),
                MetadataProperties.PropertyGridOrder, 80,
                MetadataProperties.IsWritableWhenPrototyped, false);

        /// <summary>
        /// With the data-in size above it and the initial configuration size below it, this is one
        /// of three area sizes locked against editing when prototyped.
        /// </summary>
        [ItemDefinition, Definition (typeof(PropertyDefinitionBase))]
        static readonly MetadataDefinition DataOutAreaSizePropertyMetadata =
            MetadataDefinition.Create (PiranhaDeviceParameters.DataOutAreaSizeProperty,
                MetadataProperties.DisplayName, GT._ ("Data-out Area Size"),
                MetadataProperties.PropertyGridOrder, 90,
                MetadataProperties.IsWritableWhenPrototyped, false);

        [ItemDefinition, Definition (typeof(PropertyDefinitionBase))]
        static readonly MetadataDefinition InitialConfigurationSizePropertyMetadata =
            MetadataDefinition.Create (PiranhaDeviceParameters.InitialConfigurationSize,
                MetadataProperties.DisplayName, GT._ ("Initial Configuration Size"),
                MetadataProperties.PropertyGridOrder, 100,
                MetadataProperties.IsWritableWhenPrototyped, false);

        /// <summary>
        /// At 110 this follows the three locked size entries and is writable again when prototyped.
        /// </summary>
        [ItemDefinition, Definition (typeof(PropertyDefinitionBase))]
        static readonly MetadataDefinition DeviceRedLedsDebugPropertyMetadata =
            MetadataDefinition.Create (PiranhaDeviceParameters.RedLedsDebugProperty,
                MetadataProperties.DisplayName, GT._ ("Red LEDs Debug"),
                MetadataProperties.PropertyGridOrder, 110,
                MetadataProperties.IsWritableWhenPrototyped, true);

        /// <summary>
        /// This entry stays defined with an order and writability even though it is hidden from the
        /// property grid.
        /// </summary>
        [ItemDefinition, Definition (typeof(PropertyDefinitionBase))]
        static readonly MetadataDefinition DeviceSecurityPropertyMetadata =
            MetadataDefinition.Create (PiranhaDeviceParameters.DeviceSecurityProperty,
                MetadataProperties.DisplayName, GT._ ("CRC Security"),
                MetadataProperties.PropertyGridOrder, 120,
                MetadataProperties.IsWritableWhenPrototyped, true,
                MetadataProperties.HideInPropertyGrid, true);

        /// <summary>
        /// Data point parameters form their own group, so their order starts independently at 10.
        /// </summary>
        [ItemDefinition, Definition(typeof(PropertyDefinitionBase))]
        static readonly MetadataDefinition DataOffsetPropertyMetadata = MetadataDefinition.Create(PiranhaDataPointParameters.DataOffsetProperty,
            MetadataProperties.DisplayName, GT._("Data Offset"),
            MetadataProperties.PropertyGridOrder, 10,
            MetadataProperties.IsWritableWhenPrototyped, false);

        /// <summary>
        /// Bit Offset and Byte Count follow Data Offset at 20 and 30 and are likewise locked when
        /// prototyped.
        /// </summary>
        [ItemDefinition, Definition(typeof(PropertyDefinitionBase))]
        static readonly MetadataDefinition BitOffsetPropertyMetadata = MetadataDefinition.Create(PiranhaDataPointParameters.BitOffsetProperty,
            MetadataProperties.DisplayName, GT._("Bit Offset"),
            MetadataProperties.PropertyGridOrder, 20,
            MetadataProperties.IsWritableWhenPrototyped, false);

        [ItemDefinition, Definition(typeof(PropertyDefinitionBase))]
        static readonly MetadataDefinition ByteCountPropertyMetadata = MetadataDefinition.Create(PiranhaDataPointParameters.ByteCountProperty,
            MetadataProperties.DisplayName, GT._("Byte Count"),
            MetadataProperties.PropertyGridOrder, 30,
            MetadataProperties.IsWritableWhenPrototyped, false);

        /// <summary>
        /// These entries attach a group caption to a parameter type rather than to a single
        /// property.
        /// </summary>
        [ItemDefinition, Definition(typeof(System.Type))]
        static readonly MetadataDefinition propertymetadata2 = MetadataDefinition.Create(typeof(PiranhaDeviceParameters),
            MetadataProperties.PropertyGridGroupName, GT._("Piranha Device Parameters"));

        /// <summary>
        /// The numeric suffixes of these four field names do not follow the order of the groups
        /// they caption; each entry is keyed only by the type passed to Create.
        /// </summary>
        [ItemDefinition, Definition(typeof(System.Type))]
        static readonly MetadataDefinition propertymetadata1 = MetadataDefinition.Create(typeof(PiranhaDataPointParameters),
            MetadataProperties.PropertyGridGroupName, GT._("Piranha Data Point Parameters"));

        /// <summary>
        /// Only the caption is registered for PiranhaGroupParameters; this class gives none of its
        /// properties display metadata.
        /// </summary>
        [ItemDefinition, Definition(typeof(System.Type))]
        static readonly MetadataDefinition propertymetadata3 = MetadataDefinition.Create(typeof(PiranhaGroupParameters),
            MetadataProperties.PropertyGridGroupName, GT._("Piranha Group Parameters"));

        /// <summary>
        /// The first three entries, with orders 0 to 2, are registered for PiranhaProtocol
        /// properties.
        /// </summary>
        [ItemDefinition, Definition(typeof(System.Type))]
        static readonly MetadataDefinition propertymetadata4 = MetadataDefinition.Create(typeof(PiranhaProtocol),
            MetadataProperties.PropertyGridGroupName, GT._("Piranha Protocol Parameters"));
    }
    /// <summary>
    /// This class holds one timer's settings, stored as attributes in project files under a fixed
    /// XML namespace.
    /// </summary>
    public sealed class PiranhaTimer : Parameters
    {
        /// <summary>
        /// Each setter hands DoPropertyChange a reference to its backing field and the property's
        /// name as a string literal, so renaming a property means renaming its literal as well.
        /// </summary>
        public TimeSpan WaitTime
        {
            get { return m_WaitTime; }
            set { DoPropertyChange (ref m_WaitTime, "WaitTime", value); }
        }
        /// <summary>
        /// Saved as a TimeSpan attribute like WaitTime; when the attribute is absent, the value
        /// read is zero milliseconds.
        /// </summary>
        public TimeSpan InitValue
        {
            get { return m_InitValue; }
            set { DoPropertyChange (ref m_InitValue, "InitValue", value); }
        }
        public bool GroupRequest
        {
            get { return m_GroupRequest; }
            set { DoPropertyChange (ref m_GroupRequest, "GroupRequest", value); }
        }
        public bool Synchro
        {
            get { return m_Synchro; }
            set { DoPropertyChange (ref m_Synchro, "Synchro", value); }
        }
        /// <summary>
        /// Id can only be set by the constructor or while reading. Together with the namespace it
        /// is the "timerId" attribute.
        /// </summary>
        public int Id
        {
            get { return m_Id; }
            // The setter is private, so Id changes only in the constructor or in ReadFrom, yet it
            // still goes through DoPropertyChange like the public setters.
            private set { DoPropertyChange (ref m_Id, "Id", value); }
        }

        /// <summary>
        /// Every missing attribute falls back to zero or false.
        /// </summary>
        protected override void ReadFrom (IReader reader)
        {
            try
            {
                // Each read passes its fallback as the third argument, and the reads run in the
                // same order in which WriteTo writes the attributes.
                Id = reader.ReadValueAsAttribute<int> ("http://dev.jalmedor.eu/shark-ide-2", "timerId", 0);
                // TimeSpan.FromMilliseconds(0) equals TimeSpan.Zero, so a timer whose waitTime
                // attribute is absent gets a zero wait.
                WaitTime = reader.ReadValueAsAttribute<TimeSpan> ("http://dev.jalmedor.eu/shark-ide-2", "waitTime", TimeSpan.FromMilliseconds (0));
                InitValue = reader.ReadValueAsAttribute<TimeSpan> ("http://dev.jalmedor.eu/shark-ide-2", "initValue", TimeSpan.FromMilliseconds (0));
                GroupRequest = reader.ReadValueAsAttribute<bool> ("http://dev.jalmedor.eu/shark-ide-2", "groupRequest", false);
                Synchro = reader.ReadValueAsAttribute<bool> ("http://dev.jalmedor.eu/shark-ide-2", "synchro", false);
            }
            catch (Exception)
            {
                // The exception is swallowed, so ReadFrom stops at the read that threw. For
                // example, if the waitTime read throws, Id already holds the value read for it,
                // while WaitTime, InitValue, GroupRequest and Synchro keep what they held before.
                // On a new timer that is zero and false.
                return;
            }
        }

        /// <summary>
        /// The attribute names and namespace here must match those in ReadFrom, or saved timers
        /// will reload with default values.
        /// </summary>
        protected override void WriteTo (IWriter writer)
        {
            // All five attributes are written every time, defaults included, so a timer with Id 0
            // and zero times still saves a full set.
            writer.WriteValueAsAttribute<int> ("http://dev.jalmedor.eu/shark-ide-2", "timerId", Id);
            writer.WriteValueAsAttribute<TimeSpan> ("http://dev.jalmedor.eu/shark-ide-2", "waitTime", WaitTime);
            writer.WriteValueAsAttribute<TimeSpan> ("http://dev.jalmedor.eu/shark-ide-2", "initValue", InitValue);
            writer.WriteValueAsAttribute<bool> ("http://dev.jalmedor.eu/shark-ide-2", "groupRequest", GroupRequest);
            writer.WriteValueAsAttribute<bool> ("http://dev.jalmedor.eu/shark-ide-2", "synchro", Synchro);
        }

        /// <summary>
        /// The parameterless constructor leaves Id at 0 until ReadFrom sets it.
        /// </summary>
        public PiranhaTimer ()
        {
        }

        /// <summary>
        /// Sets Id through the private setter; the other values stay at zero and false until
        /// something assigns them.
        /// </summary>
        public PiranhaTimer (int id)
        {
            Id = id;
        }

        /// <summary>
        /// The backing fields start at TimeSpan.Zero, false and 0, the same values ReadFrom uses as
        /// fallbacks.
        /// </summary>
        private TimeSpan m_WaitTime;
        private TimeSpan m_InitValue;
        private bool m_GroupRequest;
        private bool m_Synchro;
        private int m_Id;
    }
}
