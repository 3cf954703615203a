using System;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Extensions;
using RALROVO.Core.Nt;
using RALROVO.Core.Persistence;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.SharkPLC.Compiler.Utilities;
using RALROVO.SharkPLC.IDE.Definitions.Hmi;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.Core.Gettext;

namespace RALROVO.SharkPLC.IDE.Definitions
{
    /// <summary>
    /// Link to external program.
    /// </summary>
    [SerializationGuid("36C54E46-1845-48C9-8CF4-C372B68C568C")]
    public class ExternalProgramLink : HmiLinkBase, IHmiProgramLink
    {
        /// <summary>
        /// Name of the program.
        /// </summary>
        private IIdentifier m_ProgramName;

        /// <summary>
        /// Name of the module.
        /// </summary>
        private string m_ModuleName;

        /// <summary>
        /// Creates a new instance of the <see cref="ExternalProgramLink"/> class by using the values provided as parameters.
        /// </summary>
        /// <param name="programName">Program name.</param>
        /// <param name="moduleName">Module name.</param>
        public ExternalProgramLink(IIdentifier programName, string moduleName)
        {
            m_ProgramName = programName;
            m_ModuleName = moduleName;
        }

        /// <summary>
        /// Creates a new instance of the <see cref="ExternalProgramLink"/> class.
        /// </summary>
        public ExternalProgramLink()
        {
        }

        /// <summary>
        /// Returns the serializable sub-element the link points at, or null if cannot resolve.
        /// </summary>
        public override object TargetObject => null;

        /// <summary>
        /// Returns the name of the last element that is part of the path the link points at.
        /// </summary>
        public override string PathPreview => m_ProgramName != null ? m_ProgramName.Value : GT._("n/a");

        /// <summary>
        /// Gets the full path preview.
        /// </summary>
        public override string FullPathPreview => PathPreview;

        /// <summary>
        /// The program the link point to.  
        /// </summary>
        public IIdentifier NameIdentifier => m_ProgramName;

        /// <summary>
        /// The name of the module.
        /// </summary>
        public string ModuleName => m_ModuleName;

        /// <inheritdoc />
        public override bool Equals(object obj)
        {
            if (obj is ExternalProgramLink other)
            {
                // Module names are compared ignoring case, so "Main" and "MAIN" count as the same
                // module. A null module name equals only another null.
                if (!string.Equals(other.m_ModuleName, m_ModuleName, StringComparison.InvariantCultureIgnoreCase))
                {
                    return false;
                }

                // If either program name is null, the links are equal only when both are null.
                // Otherwise the identifiers decide.
                if (other.m_ProgramName == null || m_ProgramName == null)
                {
                    return other.m_ProgramName == m_ProgramName;
                }

                return other.m_ProgramName.Equals(m_ProgramName);
            }

            return false;
        }

        /// <inheritdoc />
        public override int GetHashCode()
        {
            return (m_ProgramName != null ? m_ProgramName.GetHashCode() : string.Empty.GetHashCode()) ^ StringComparer.InvariantCultureIgnoreCase.GetHashCode(ModuleName ?? string.Empty);
        }

        /// <inheritdoc />
        public override object Clone()
        {
            return new ExternalProgramLink(m_ProgramName, m_ModuleName);
        }

        /// <inheritdoc />
        public override void ReadFrom(IReader reader)
        {
            var rawValue = reader.ReadValueAsAttribute<string>("http://dev.plc-tools.example/shark-ide-2", "ProgramName");
            // An absent or empty attribute leaves the program name unset, and PathPreview then
            // shows the localized "n/a" text.
            if (!string.IsNullOrEmpty(rawValue))
            {
                m_ProgramName = IdentifierHelpers.Parse(rawValue);
            }

            // The module name is read as is and may be null when the attribute is absent.
            m_ModuleName = reader.ReadValueAsAttribute<string>("http://dev.plc-tools.example/shark-ide-2", "ModuleName");
        }

        /// <inheritdoc />
        public override void WriteTo(IWriter writer)
        {
            // A null program name writes no attribute, which ReadFrom turns back into an unset
            // name.
            if (m_ProgramName != null)
            {
                // The escaped form is written so that IdentifierHelpers.Parse can restore the
                // identifier on read.
                writer.WriteValueAsAttribute("http://dev.plc-tools.example/shark-ide-2", "ProgramName", m_ProgramName.OptEscapedValue);
            }

            // A null module name writes no attribute, so a round trip keeps it null.
            if (m_ModuleName != null)
            {
                writer.WriteValueAsAttribute("http://dev.plc-tools.example/shark-ide-2", "ModuleName", m_ModuleName);
            }
        }
    }

    /// <inheritdoc />
    public class DeviceLink : HmiLinkBase, IHmiDeferredLink
    {
        /// <summary>
        /// Represents the subscription to the device element property changed event.
        /// </summary>
        private IDisposable m_DeviceSubscription;

        /// <summary>
        /// Reference to the device.
        /// </summary>
        private ItemReference m_Reference;

        /// <summary>
        /// Creates a new instance of the <see cref="DeviceLink"/> class.
        /// </summary>
        /// <param name="reference">Reference to the device.</param>
        public DeviceLink(ItemReference reference)
        {
            m_Reference = reference;
            // The subscription is set up right after the reference is stored, so previews follow
            // renames from construction on. The parameterless constructor leaves it unset until
            // ReadFrom runs.
            UpdateDeviceSubscription();
        }

        /// <inheritdoc />
        public DeviceLink(Item item)
            : this(item.GetRefSafe())
        {
        }

        /// <summary>
        /// Creates a new instance of the <see cref="DeviceLink"/> class.
        /// </summary>
        public DeviceLink()
        {
        }

        /// <summary>
        /// Returns the serializable sub-element the link points at, or null if cannot resolve.
        /// </summary>
        public override object TargetObject => Item;

        /// <summary>
        /// Returns the item the link points at, or null if cannot resolve.
        /// </summary>
        public Item Item => m_Reference?.Element;

        /// <summary>
        /// The reference to the device.
        /// </summary>
        public ItemReference ItemReference => m_Reference;

        /// <inheritdoc cref="IHmiDeferredLink.Reference" />
        IDeferredReference IHmiDeferredLink.Reference => ItemReference;

        /// <summary>
        /// Returns the name of the last element that is part of the path the link points at.
        /// </summary>
        public override string PathPreview => null;

        /// <summary>
        /// Gets the full path preview.
        /// </summary>
        public override string FullPathPreview => DeviceName;

        /// <summary>
        /// Gets the name of the device.
        /// </summary>
        public string DeviceName => m_Reference != null ? m_Reference.GetName() : GT._("n/a");

        /// <inheritdoc />
        public override object Clone()
        {
            // The clone shares the same reference object. The constructor gives it its own
            // subscription.
            return new DeviceLink(m_Reference);
        }

        /// <inheritdoc />
        public override bool Equals(object obj)
        {
            // The exact type check means a subclass such as PlcProgramLink is never equal to a
            // plain DeviceLink, even when both hold the same reference. Subclasses compare through
            // EqualsImpl directly.
            return obj is DeviceLink other && other.GetType().Equals(typeof(DeviceLink)) && EqualsImpl(other);
        }

        /// <inheritdoc />
        protected bool EqualsImpl(DeviceLink other)
        {
            if (other == null)
            {
                return false;
            }

            // If either reference is null, the links are equal only when both are null.
            if (other.m_Reference == null || m_Reference == null)
            {
                return other.m_Reference == m_Reference;
            }

            return m_Reference.Equals(other.m_Reference);
        }

        /// <inheritdoc />
        public override int GetHashCode()
        {
            // A null reference hashes to 0, consistent with two null-reference links being equal.
            return m_Reference?.GetHashCode() ?? 0;
        }

        /// <summary>
        /// Updates event subscriptions based on reference updates.
        /// </summary>
        private void UpdateDeviceSubscription()
        {
            // Any earlier subscription is released first, so repeated calls after a reference
            // change never leave two handlers raising events.
            m_DeviceSubscription?.Dispose();
            m_DeviceSubscription = null;

            switch (m_Reference)
            {
                case null:
                    return;
                // When the reference already resolves to an element, only renames of that element
                // matter. Both names shown in the previews are refreshed.
                case var _ when m_Reference.Element != null:
                    m_DeviceSubscription = m_Reference.Element.AddPropertyChangedHandler(_ =>
                    {
                        RaisePropertyChanged(nameof(PathPreview));
                        RaisePropertyChanged(nameof(DeviceName));
                    }, ItemProperties.NameProperty.Name);
                    break;
                // When the reference is not yet resolved, the handler waits for IsResolved to
                // change. It then calls this method again, which disposes this handler and
                // subscribes to the element's name instead.
                default:
                    m_DeviceSubscription = m_Reference.AddPropertyChangedHandler(_ =>
                    {
                        RaisePropertyChanged(nameof(PathPreview));
                        RaisePropertyChanged(nameof(DeviceName));
                        UpdateDeviceSubscription();
                    }, nameof(m_Reference.IsResolved));
                    break;
            }
        }

        /// <inheritdoc />
        public override void ReadFrom(IReader reader)
        {
            m_Reference = reader.ReadObject<ItemReference>("http://dev.plc-tools.example/shark-ide-2", "Reference");
            // The reference is replaced by deserialization, so the subscription must be rebuilt
            // against the new one.
            UpdateDeviceSubscription();
        }

        /// <inheritdoc />
        public override void WriteTo(IWriter writer)
        {
            // Nothing is written for a null reference, and ReadFrom then reads it back as null.
            if (m_Reference != null)
            {
                writer.WriteObject("http://dev.plc-tools.example/shark-ide-2", "Reference", m_Reference);
            }
        }
    }

    /// <summary>
    /// Represents the unified base class for all device program links.
    /// We merged the two separate programs links together to make the code generic.
    /// </summary>
    public abstract class DeviceProgramLink<TProgramLink> : DeviceLink, IHmiChainLink where TProgramLink : HmiLinkBase, IHmiProgramLink
    {
        /// <summary>
        /// Represents the inner link relative to the device.
        /// </summary>
        private TProgramLink m_InnerLink;

        /// <summary>
        /// Represents the subscription to the inner link property changed event.
        /// </summary>
        private IDisposable m_InnerLinkSubscription;

        /// <summary>
        /// Creates a new instance of the <see cref="DeviceProgramLink{TProgramLink}"/> class.
        /// </summary>
        /// <param name="deviceReference">Reference to the device.</param>
        /// <param name="innerLink">Link to external or local program.</param>
        public DeviceProgramLink(ItemReference deviceReference, TProgramLink innerLink) : base(deviceReference)
        {
            m_InnerLink = innerLink;
            // The inner link subscription is set up after the base constructor has already
            // subscribed to the device.
            UpdateSubscription();
        }

        /// <inheritdoc />
        public DeviceProgramLink(Item device, TProgramLink innerLink)
            : this(device.GetRefSafe(), innerLink)
        {
        }

        /// <summary>
        /// Creates a new instance of the <see cref="DeviceProgramLink{TProgramLink}"/> class. Parameterless constructor.
        /// </summary>
        public DeviceProgramLink()
        {
        }

        /// <summary>
        /// Returns the inner program link.
        /// </summary>
        public TProgramLink InnerLink => m_InnerLink;

        /// <summary>
        /// Returns the serializable sub-element the link points at, or null if cannot resolve.
        /// </summary>
        public override object TargetObject => InnerLink?.TargetObject;

        /// <summary>
        /// Returns the inner link.
        /// </summary>
        HmiLinkBase IHmiChainLink.InnerLink => InnerLink;

        /// <summary>
        /// Updates event subscriptions based on inner link updates.
        /// </summary>
        private void UpdateSubscription()
        {
            m_InnerLinkSubscription?.Dispose();
            m_InnerLinkSubscription = null;

            switch (m_InnerLink)
            {
                case null:
                    break;
                default:
                    // The handler listens with an empty property name, so it receives every
                    // property change of the inner link.
                    m_InnerLink.AddPropertyChangedHandler(this.OnInnerLinkPropertyChanged, string.Empty);
                    break;
            }
        }

        /// <summary>
        /// Handles the inner hmi link property changed event.
        /// </summary>
        /// <param name="obj">Hmi link.</param>
        /// <param name="propertyName">Property name.</param>
        private void OnInnerLinkPropertyChanged(TProgramLink obj, string propertyName)
        {
            // Only a full path change of the inner link is forwarded here, and it is raised again
            // as this link's full path.
            if (propertyName.Equals(nameof(FullPathPreview)))
            {
                RaisePropertyChanged(nameof(FullPathPreview));
            }

            if (propertyName.Equals(nameof(TargetObject)))
            {
                RaisePropertyChanged(nameof(TargetObject));
            }
        }

        /// <inheritdoc />
        public override void WriteTo(IWriter writer)
        {
            // The device reference is written first and the inner link after it. ReadFrom reads
            // them back in the same order.
            base.WriteTo(writer);

            if (m_InnerLink != null)
            {
                writer.WriteObject("http://dev.plc-tools.example/shark-ide-2", "InnerLink", m_InnerLink);
            }
        }

        /// <inheritdoc />
        public override void ReadFrom(IReader reader)
        {
            // The base reads the device reference and rebuilds its subscription before the inner
            // link is read.
            base.ReadFrom(reader);

            m_InnerLink = reader.ReadObject<TProgramLink>("http://dev.plc-tools.example/shark-ide-2", "InnerLink");
            // The inner link was replaced, so its change handler must be attached to the new
            // instance.
            UpdateSubscription();
        }

        /// <inheritdoc />
        public override string PathPreview => m_InnerLink?.PathPreview ?? base.PathPreview;

        /// <summary>
        /// Gets the full path preview.
        /// </summary>
        public override string FullPathPreview => m_InnerLink != null ? 
            $"{base.FullPathPreview}/{m_InnerLink.PathPreview}" :
            base.FullPathPreview;

        /// <inheritdoc />
        public override bool Equals(object obj)
        {
            var other = obj as DeviceProgramLink<TProgramLink>;
            // EqualsImpl returns false when the cast yields null, so other is non-null past this
            // point. It also compares only the device references; the inner links are compared
            // below.
            if (!EqualsImpl(other))
            {
                return false;
            }

            // If either inner link is null, the links are equal only when both are null. This
            // keeps Equals from being called on a null instance.
            if (other.m_InnerLink == null || m_InnerLink == null)
            {
                return other.m_InnerLink == m_InnerLink;
            }

            return m_InnerLink.Equals(other.m_InnerLink);
        }

        /// <inheritdoc />
        public override int GetHashCode()
        {
            // The device hash and the inner hash are combined with XOR. A link with no inner link
            // hashes the same as its base DeviceLink.
            return base.GetHashCode() ^ (m_InnerLink?.GetHashCode() ?? 0);
        }
    }

    /// <summary>
    /// Link to PLC program.
    /// </summary>
    [SerializationGuid("2DE0C2FE-1FD3-4ADE-A09F-1997B8217C79")]
    public class PlcProgramLink : DeviceProgramLink<ProgramLink>
    {
        /// <summary>
        /// Creates a new instance of the <see cref="PlcProgramLink"/> class.
        /// </summary>
        /// <param name="reference">Reference to the device.</param>
        /// <param name="link">Link to external or local program.</param>
        public PlcProgramLink(ItemReference reference, ProgramLink link) : base(reference, link)
        {
        }

        /// <inheritdoc />
        public PlcProgramLink(Item item, ProgramLink link) : base(item, link)
        {
        }

        /// <summary>
        /// Creates a new instance of the <see cref="PlcProgramLink"/> class.
        /// </summary>
        public PlcProgramLink()
        {
        }

        /// <inheritdoc />
        public override object Clone()
        {
            // The inner link is cloned so the copy does not share it with this instance. The
            // device reference itself is passed along as is.
            var innerLink = (InnerLink as ProgramLink)?.Clone() as ProgramLink;
            // Without an inner link, the clone falls back to a plain DeviceLink for the same
            // device instead of a program link with an empty inner part.
            return innerLink != null ? new PlcProgramLink(ItemReference, innerLink) : (HmiLinkBase) new DeviceLink(ItemReference);
        }
    }

    /// <summary>
    /// Link to structured text in data source.
    /// </summary>
    [SerializationGuid("77CD0ADA-5124-4DCD-B1D3-A6FADB642CAB")]
    public class DataSourceProgramLink : DeviceProgramLink<ExternalProgramLink>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="DataSourceProgramLink"/> class.
        /// </summary>
        /// <param name="reference">Reference to the device.</param>
        /// <param name="link">Link to external or local program.</param>
        public DataSourceProgramLink(ItemReference reference, ExternalProgramLink link) : base(reference, link)
        {
        }

        /// <inheritdoc />
        public DataSourceProgramLink(Item item, ExternalProgramLink link) : base(item, link)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DataSourceProgramLink"/> class.
        /// </summary>
        public DataSourceProgramLink()
        {
        }

        /// <inheritdoc />
        public override object Clone()
        {
            // The inner external link is cloned so the copy does not share it with this instance.
            var innerLink = (InnerLink as ExternalProgramLink)?.Clone() as ExternalProgramLink;
            // Without an inner link, the clone falls back to a plain DeviceLink for the same
            // device.
            return innerLink != null ? new DataSourceProgramLink(ItemReference, innerLink) : (HmiLinkBase)new DeviceLink(ItemReference);
        }
    }

    /// <summary>
    /// Represents the base class for all device variable links.
    /// We merged the multiple device variable links together to make the code generic.
    /// </summary>
    public abstract class DeviceVariableLink<TInnerLink> : DeviceLink, IHmiDeviceVariableLink
        where TInnerLink : HmiLinkBase, IHmiExportableVariableLink
    {
        /// <summary>
        /// Represents the inner link relative to the device.
        /// </summary>
        private TInnerLink m_InnerLink;

        /// <summary>
        /// Represents the subscription to the inner link property changed event.
        /// </summary>
        private IDisposable m_InnerLinkSubscription;

        /// <summary>
        /// Creates a new instance of the <see cref="DeviceVariableLink{TInnerLink}"/> class, by using the values
        /// provided as parameters.
        /// </summary>
        /// <param name="deviceReference">Reference to the device.</param>
        /// <param name="innerLink">Inner tag link.</param>
        public DeviceVariableLink(ItemReference deviceReference, TInnerLink innerLink) : base(deviceReference)
        {
            m_InnerLink = innerLink;
            UpdateSubscription();
        }

        /// <inheritdoc />
        public DeviceVariableLink(Item device, TInnerLink innerLink)
            : this(device.GetRefSafe(), innerLink)
        {
        }

        /// <summary>
        /// Creates a new instance of the <see cref="DeviceVariableLink{TInnerLink}"/> class. Parameterless constructor.
        /// </summary>
        public DeviceVariableLink()
        {
        }

        /// <summary>
        /// Returns the inner link.
        /// </summary>
        public TInnerLink InnerLink => m_InnerLink;

        /// <summary>
        /// Returns the serializable sub-element the link points at, or null if cannot resolve.
        /// </summary>
        public override object TargetObject => InnerLink?.TargetObject;

        /// <summary>
        /// Returns the inner link.
        /// </summary>
        HmiLinkBase IHmiChainLink.InnerLink => InnerLink;

        /// <summary>
        /// Updates event subscriptions based on inner link updates.
        /// </summary>
        private void UpdateSubscription()
        {
            m_InnerLinkSubscription?.Dispose();
            m_InnerLinkSubscription = null;

            switch (m_InnerLink)
            {
                case null:
                    break;
                default:
                    m_InnerLinkSubscription = m_InnerLink.AddPropertyChangedHandler(this.OnInnerLinkPropertyChanged, string.Empty);
                    break;
            }
        }

        /// <summary>
        /// Handles the inner tag link property changed event.
        /// </summary>
        /// <param name="obj">Inner tag link.</param>
        /// <param name="propertyName">Property name.</param>
        private void OnInnerLinkPropertyChanged(TInnerLink obj, string propertyName)
        {
            // The inner PathPreview change is forwarded because this link's PathPreview is taken
            // from the inner link when one exists.
            if (propertyName.Equals(nameof(PathPreview)))
            {
                RaisePropertyChanged(nameof(PathPreview));
            }

            if (propertyName.Equals(nameof(TargetObject)))
            {
                RaisePropertyChanged(nameof(TargetObject));
            }
        }

        /// <summary>
        /// Writes the data into the specified <see cref="T:RALROVO.Core.Persistence.Serialization.IWriter" />.
        /// </summary>
        /// <param name="writer">The instance of the <see cref="T:RALROVO.Core.Persistence.Serialization.IWriter" />, into which the serialized
        /// data has to be written.</param>
        public override void WriteTo(IWriter writer)
        {
            // The device reference is written before the inner link, matching the read order in
            // ReadFrom.
            base.WriteTo(writer);

            if (m_InnerLink != null)
            {
                writer.WriteObject("http://dev.plc-tools.example/shark-ide-2", "InnerLink", m_InnerLink);
            }
        }

        /// <summary>
        /// Reads the data from the specified <see cref="T:RALROVO.Core.Persistence.Serialization.IReader" /> and initializes the newly
        /// created instance.
        /// </summary>
        /// <param name="reader">The instance of the <see cref="T:RALROVO.Core.Persistence.Serialization.IReader" />, from which the serialized
        /// data has to be read.</param>
        public override void ReadFrom(IReader reader)
        {
            base.ReadFrom(reader);

            // The inner link is read after the base has restored the device reference, and the
            // subscription is then rebuilt for it.
            m_InnerLink = reader.ReadObject<TInnerLink>("http://dev.plc-tools.example/shark-ide-2", "InnerLink");
            UpdateSubscription();
        }

        /// <summary>
        /// Returns the name of the last element that is part of the path the link points at.
        /// </summary>
        public override string PathPreview => m_InnerLink?.PathPreview ?? base.PathPreview;

        /// <summary>
        /// Gets the full path preview.
        /// </summary>
        public override string FullPathPreview => m_InnerLink != null ? 
            $"{base.FullPathPreview}/{m_InnerLink.PathPreview}" :
            base.FullPathPreview;

        /// <summary>
        /// Returns a boolean value indicating whether the two instances are equal or not.
        /// </summary>
        public override bool Equals(object obj)
        {
            // A null or differently typed object makes the cast yield null, which EqualsImpl
            // rejects.
            var other = obj as DeviceVariableLink<TInnerLink>;
            if (!EqualsImpl(other))
            {
                return false;
            }

            // If either inner link is null, the links are equal only when both are null.
            if (other.m_InnerLink == null || m_InnerLink == null)
            {
                return other.m_InnerLink == m_InnerLink;
            }

            return m_InnerLink.Equals(other.m_InnerLink);
        }

        /// <summary>
        /// Returns the hash code for the instance.
        /// </summary>
        public override int GetHashCode()
        {
            return base.GetHashCode() ^ (m_InnerLink?.GetHashCode() ?? 0);
        }
    }
}
