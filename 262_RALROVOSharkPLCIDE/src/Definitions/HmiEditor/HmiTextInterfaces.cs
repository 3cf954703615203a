/*
 * Defines the HMI text gadget hierarchy: a base class that caches an LCD format string, serializes
 * its properties and keeps a weak parent entry, linked gadgets that reset inherited or default
 * properties when their link changes, and concrete static text, login, integer, real and date-time
 * gadgets. Most concrete gadgets build FormatForLcd from a fixed set of properties and recompute
 * it in OnPropertyChanged when one of them changes. GetUpdatedLcdFormatString previews the string
 * for a pending value without applying it. SupressHmiTextLinkedVariableUpdate is an ambient
 * activity context. LinkedGadgetBase.ReadFrom opens it so that properties just read from storage
 * are not overwritten with link defaults.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.Definitions;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Extensions;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.Core.UndoRedo;
using RALROVO.Core.Utility;
using RALROVO.SharkPLC.IDE.Definitions.Hmi.Base;
using RALROVO.SharkPLC.IDE.Definitions.LibraryModel;

namespace RALROVO.SharkPLC.IDE.Definitions.HmiEditor
{
    [SerializationGuid("1761E67E-299E-4802-9C68-C35CF5FA95CB")]
    [Undo]
    public abstract class HmiTextGadgetBase : PropertyChangedNotifierBase, IHmiTextGadget, IRalrovoSerializable, IExposedChangedNotificationMethod
    {
        #region Members: Fields

        /// <summary>
        /// Cached LCD format; null means not yet computed. The FormatForLcd getter fills it lazily,
        /// and subclasses refresh it through the protected setter.
        /// </summary>
        protected string m_FormatForLcd;

        /// <summary>
        /// The <see cref="HmiTextMenuEntry" /> that holds this item.
        /// </summary>
        private WeakReference m_ParentEntry;

        #endregion

        #region Members: Construction/Destruction

        protected HmiTextGadgetBase() { }

        #endregion

        #region Members: Gadget Functionality

        /// <inheritdoc />
        public abstract IHmiTextGadgetDefinition GadgetDefinition { get; }

        #endregion

        #region Members: Properties

        public virtual string DefaultName
        {
            get { return GetType().Name; }
        }

        public virtual Guid TypeId
        {
            // Read from the SerializationGuid attribute of the runtime type, so each subclass
            // reports its own id rather than the base class's.
            get { return SerializationGuidAttribute.GetTypeGuid(GetType()); }
        }

        /// <summary>
        /// Derived from the gadget definition each time, so subclasses that return different
        /// definitions differ here without overriding.
        /// </summary>
        public virtual bool CanAddChildren => GadgetDefinition.CanHostChildren;

        public bool IsLocked
        {
            get => HmiTextGadgetProperties.IsLocked.Get(this);
            set => HmiTextGadgetProperties.IsLocked.Set(this, value);
        }

        public virtual string FormatForLcd
        {
            get
            {
                // The first read computes the format; later reads return the cache until a
                // subclass assigns a new value.
                if (m_FormatForLcd == null)
                {
                    m_FormatForLcd = CreateFormatForLcd();
                }
                return m_FormatForLcd;
            }
            // Goes through DoPropertyChange so listeners receive a FormatForLcd notification.
            protected set => DoPropertyChange(ref m_FormatForLcd, nameof(FormatForLcd), value);
        }

        public virtual string GetPreviewExportString()
        {
            return FormatForLcd;
        }

        public virtual HmiPropertyInheritanceInfo InheritanceInfo => this.Get<HmiPropertyInheritanceInfo>(HmiTextGadgetProperties.PropertyInheritanceInfo);

        protected abstract string CreateFormatForLcd();

        public abstract string GetUpdatedLcdFormatString(PropertyDefinitionBase prop, object newValue);

        public virtual void ReadFrom(IReader reader)
        {
            PropertySerializer.ReadProperties(reader, this);
        }

        public virtual void WriteTo(IWriter writer)
        {
            PropertySerializer.WriteProperties(writer, this);
        }

        #endregion

        /// <summary>
        /// Explicit implementation lets outside callers raise a change notification only through
        /// this interface, while RaisePropertyChanged itself stays protected.
        /// </summary>
        void IExposedChangedNotificationMethod.RaisePropertyChanged(string propertyName)
        {
            base.RaisePropertyChanged(propertyName);
        }

        #region Members: Methods

        public override string ToString()
        {
            return GadgetDefinition.Name;
        }

        public virtual bool ShouldCopyPropertyToAnotherGadget(PropertyDefinitionBase prop, IHmiTextGadget targetGadget, bool asDirectValue = false)
        {
            // The inheritance record itself is never copied between gadgets.
            if (prop.Equals(HmiTextGadgetProperties.PropertyInheritanceInfo))
                return false;

            // With asDirectValue the property's inheritance status is ignored. Otherwise a
            // property whose value is inherited is skipped, so only values the gadget holds itself
            // are copied.
            if (!asDirectValue)
            {
                var inheritanceStatus = InheritanceInfo.GetInheritanceInfoForProperty(prop);

                if (inheritanceStatus == HmiInheritance.InheritedValue)
                    return false;
            }

            return true;
        }

        public virtual bool CanPastePropertyFromAnotherGadget(PropertyDefinitionBase prop, IHmiTextGadget sourceGadget)
        {
            return true;
        }

        public virtual PropertyDefinitionBase[] GetLinkProperties()
        {
            return new PropertyDefinitionBase[0];
        }

        void IHmiTextGadget.SetParent(HmiTextMenuEntry parentEntry)
        {
            // Stored as a weak reference so the gadget does not keep its parent entry alive; a
            // null parent clears the field.
            m_ParentEntry = parentEntry != null ? WeakExtensions.AsWeakRef(parentEntry) : null;
        }

        bool IHmiTextGadget.TryGetParent(out HmiTextMenuEntry parentEntry)
        {
            return m_ParentEntry.TryGetTarget(out parentEntry);
        }

        #endregion
    }

    [SerializationGuid("B47CF3A8-64BC-4904-934D-82517D105A79")]
    public class IntTPGGadget : TPGGadgetBase, IAlwaysOpenableTextGadget, IAutomatedSpacesGadget
    {
        public IntTPGGadget() { }

        #region Members: Custom PropertyChangedHandlers

        public bool AutomatedSpaces => HmiTextGadgetProperties.AutomatedSpaces.Get(this);


        /// <inheritdoc />
        protected override void OnPropertyChanged(string propertyName)
        {
            // The base handler runs first, so the format is recomputed after the base class has
            // reacted to the change.
            base.OnPropertyChanged(propertyName);

            if (FormatForProperties.Contains(propertyName))
            {
                FormatForLcd = CreateFormatForLcd();
            }
        }

        protected override string CreateFormatForLcd()
        {
            return GenerateFormatFor(
                HmiTextGadgetProperties.DisplayNameLcd.Get(this),
                HmiTextGadgetProperties.StatesMapping.Get(this),
                AutomatedSpaces);
        }

        private static readonly IEnumerable<string> FormatForProperties = new[]
        {
            HmiTextGadgetProperties.DisplayNameLcd.Name,
            HmiTextGadgetProperties.StatesMapping.Name,
            HmiTextGadgetProperties.AutomatedSpaces.Name
        };

        private static string GenerateFormatFor(string displayName, StateMappings states, bool automatedSpaces)
        {
            // Builds the display name, an optional space and one '#' per character of the longest
            // state text. For example, "Speed" with automatedSpaces and a longest state text "OFF"
            // gives "Speed ###". With no mapping or an empty longest text one '#' is used, giving
            // "Speed #". With an empty name no space is added, giving "###".
            displayName = displayName ?? "";
            if (automatedSpaces && !string.IsNullOrEmpty(displayName))
            {
                displayName += " ";
            }

            var stateCharLen = 0;
            if (states != null)
            {
                stateCharLen = (states.GetLongestText() ?? string.Empty).Length;
            }

            if (stateCharLen <= 0)
            {
                stateCharLen = 1;
            }

            return $"{displayName}{new String('#', stateCharLen)}";
        }

        public override string GetUpdatedLcdFormatString(PropertyDefinitionBase prop, object newValue)
        {
            if (FormatForProperties.Contains(prop.Name))
            {
                // The property being changed takes the pending value and the others keep their
                // current values, so the preview equals what CreateFormatForLcd yields once the
                // change is applied.
                var newDisplayNameLcd = prop.Equals(HmiTextGadgetProperties.DisplayNameLcd) ? newValue as string : HmiTextGadgetProperties.DisplayNameLcd.Get(this);
                var newStatesMapping = prop.Equals(HmiTextGadgetProperties.StatesMapping) ? newValue as StateMappings : HmiTextGadgetProperties.StatesMapping.Get(this);
                var newAutomatedSpaces = prop.Equals(HmiTextGadgetProperties.AutomatedSpaces) ? (bool)newValue : AutomatedSpaces;

                return GenerateFormatFor(newDisplayNameLcd, newStatesMapping, newAutomatedSpaces);
            }

            // Properties that do not affect the format leave the cached string unchanged.
            return m_FormatForLcd;
        }

        public override string GetPreviewExportString()
        {
            return FormatForLcd;
        }

        #endregion

        public override IHmiTextGadgetDefinition GadgetDefinition => HmiTextGadgetDefinitions.IntTPGGadget;
    }

    [SerializationGuid("A5A3DF68-91F9-4C7A-AE43-A2B395133878")]
    public abstract class LinkedGadgetBase : HmiTextGadgetBase, IHmiLinkedGadget
    {
        #region Members: Construction/Destruction

        protected LinkedGadgetBase() { }

        #endregion

        #region Members: Reading

        public override void ReadFrom(IReader reader)
        {
            // Suppression is active for the whole read. When Link is deserialized and
            // OnLinkedVariableChanged fires, it sees this gadget as the suppressed target and
            // leaves the properties it just read untouched.
            using (new SupressHmiTextLinkedVariableUpdate(this))
            {
                base.ReadFrom(reader);
            }
        }

        #endregion

        #region Members: Custom PropertyChangedHandlers

        /// <inheritdoc />
        protected override void OnPropertyChanged(string propertyName)
        {
            base.OnPropertyChanged(propertyName);

            // A Link change raises a separate Link notification for bindings and then re-applies
            // the link's defaults to inherited or default-valued properties.
            if (propertyName == HmiTextGadgetProperties.Link.Name)
            {
                RaisePropertyChanged(nameof(Link));
                OnLinkedVariableChanged();
            }
        }

        #endregion

        #region Members: Variable Link

        /// <summary>
        /// Inheritance statuses that mean the gadget does not hold its own value; only properties
        /// with these statuses are reset when the link changes.
        /// </summary>
        private static readonly HmiInheritance[] InheritedInheritanceTypes = { HmiInheritance.InheritedValue, HmiInheritance.DefaultValue };

        protected virtual void OnLinkedVariableChanged()
        {
            var link = Link;

            // A chain link is unwrapped so the deferred check below examines the inner link.
            if (link is IHmiChainLink chainLink)
            {
                link = chainLink.InnerLink;
            }

            // A deferred link whose target and reference are both unresolved leaves the properties
            // as they are, so an unresolved reference does not reset them.
            if (link is IHmiDeferredLink deferred && deferred.TargetObject == null)
            {
                var reference = deferred.Reference;
                if (reference != null && !reference.IsResolved)
                {
                    // For projects, where library were deleted, after attempt to relink it.
                    return;
                }
            }

            var ctx = this.GetContext();
            if (ctx != null)
            {
                // Inside a context, no reset happens while undo or redo runs or when there is no
                // undo manager. Without any context the reset proceeds.
                if (ctx.UndoManager == null || ctx.UndoManager.PerformingUndoRedo)
                {
                    return;
                }
            }

            // TargetGadget comes from the current suppression context, so only the gadget being
            // read is exempt; a ReadFrom on another gadget does not block this one.
            if (SupressHmiTextLinkedVariableUpdate.TargetGadget != this)
            {
                var hmiPropertyDefinitionBases = GetInheritedOrDefaultValueProperties();
                foreach (var readableProp in hmiPropertyDefinitionBases)
                {
                    // The try result is ignored and defaultValue is used as the call leaves it. A
                    // non-null default is written only when it differs from the current value. A
                    // null default clears a current value that is not null.
                    HmiGadgetManager.Current.TryGetDefaultValueForProperty(readableProp, this, out var defaultValue, true);
                    var currentVal = readableProp.Get(this);
                    if (defaultValue != null)
                    {
                        if (!defaultValue.Equals(currentVal))
                        {
                            readableProp.Set(this, defaultValue);
                        }
                    }
                    else if (currentVal != null && !currentVal.Equals(defaultValue))
                    {
                        readableProp.Set(this, defaultValue);
                    }
                }
            }
        }

        public virtual IEnumerable<PropertyDefinitionBase> GetInheritedOrDefaultValueProperties()
        {
            var inheritance = InheritanceInfo;
            if (inheritance == null)
            {
                return Enumerable.Empty<PropertyDefinitionBase>();
            }

            // Keeps properties that are copyable, writable, defined for this gadget, exportable
            // and currently inherited or default-valued; ToList fixes the result so later Set
            // calls do not re-run the query.
            var properties = DefinitionManager.Current.Properties
                .Where(x => x.IsCopyable && !x.IsReadonly && x.IsDefinedFor(this) && !MetadataBaseProperties.DontExportProperty.Get(x) 
                            && InheritedInheritanceTypes.Contains(inheritance.GetInheritanceInfoForProperty(x))
                ).ToList();
            return properties;
        }

        public virtual IHmiLinkBase Link => HmiTextGadgetProperties.Link.Get(this);

        /// <inheritdoc />
        public override PropertyDefinitionBase[] GetLinkProperties()
        {
            return m_LinkProperty;
        }

        /// <summary>
        /// Shared by all linked gadgets. GetLinkProperties returns this array itself, so callers
        /// see Link as the only link property.
        /// </summary>
        protected static readonly PropertyDefinitionBase[] m_LinkProperty = { HmiTextGadgetProperties.Link };

        #endregion
    }

    [SerializationGuid("5A853082-F8E6-4143-B31D-62CBB3C7DF2E")]
    public class LoginGadget : HmiTextGadgetBase, IAlwaysOpenableTextGadget
    {
        public LoginGadget() { }

        #region Members: Custom PropertyChangedHandlers

        /// <inheritdoc />
        protected override void OnPropertyChanged(string propertyName)
        {
            base.OnPropertyChanged(propertyName);

            if (FormatForProperties.Contains(propertyName))
            {
                FormatForLcd = CreateFormatForLcd();
            }
        }

        /// <summary>
        /// The format is the LCD display name alone; null becomes an empty string.
        /// </summary>
        protected override string CreateFormatForLcd()
        {
            return GenerateFormatFor(
                this,
                HmiTextGadgetProperties.DisplayNameLcd.Get(this));
        }

        private static readonly IEnumerable<string> FormatForProperties = new[]
        {
            HmiTextGadgetProperties.DisplayNameLcd.Name
        };

        private static string GenerateFormatFor(LoginGadget gadget, string displayName)
        {
            return displayName ?? string.Empty;
        }

        public override string GetUpdatedLcdFormatString(PropertyDefinitionBase prop, object newValue)
        {
            // Only DisplayNameLcd changes the format, so a pending value for it is returned
            // directly and other properties keep the cache.
            if (prop.Equals(HmiTextGadgetProperties.DisplayNameLcd))
            {
                return newValue as string ?? string.Empty;
            }

            return m_FormatForLcd;
        }

        public override string GetPreviewExportString()
        {
            return FormatForLcd;
        }

        #endregion

        public override IHmiTextGadgetDefinition GadgetDefinition => HmiTextGadgetDefinitions.LoginGadget;
    }

    [SerializationGuid("C8CA522C-899A-4FF7-AE31-1FC2E951D38F")]
    public class RealTPGGadget : TPGGadgetBase, IAlwaysOpenableTextGadget, IAutomatedSpacesGadget
    {
        public RealTPGGadget() { }

        #region Members: Custom PropertyChangedHandlers
        public bool AutomatedSpaces => HmiTextGadgetProperties.AutomatedSpaces.Get(this);

        /// <inheritdoc />
        protected override void OnPropertyChanged(string propertyName)
        {
            base.OnPropertyChanged(propertyName);

            if (FormatForProperties.Contains(propertyName))
            {
                FormatForLcd = CreateFormatForLcd();
            }
        }

        protected override string CreateFormatForLcd()
        {
            return GenerateFormatFor(
                HmiTextGadgetProperties.DisplayNameLcd.Get(this),
                HmiTextGadgetProperties.FormattingString.Get(this),
                HmiTextGadgetProperties.Unit.Get(this), AutomatedSpaces);
        }

        private static readonly IEnumerable<string> FormatForProperties = new[]
        {
            HmiTextGadgetProperties.DisplayNameLcd.Name,
            HmiTextGadgetProperties.FormattingString.Name,
            HmiTextGadgetProperties.Unit.Name,
            HmiTextGadgetProperties.AutomatedSpaces.Name,
        };

        private static string GenerateFormatFor(string displayName, string formattingString, string unit, bool automatedSpaces)
        {
            // Null parts become empty. If unit and formatting string are both empty, the display
            // name is returned with no trailing space, even with automatedSpaces. For example
            // "Temp", "##.#", "°C" gives "Temp ##.# °C" with automated spaces and "Temp##.#°C"
            // without. "Temp", "", "°C" with spaces gives "Temp °C", because the second space
            // needs both a formatting string and a unit.
            displayName = displayName ?? "";
            formattingString = formattingString ?? "";
            unit = unit ?? "";
            if (String.IsNullOrEmpty(unit) && String.IsNullOrEmpty(formattingString))
            {
                return displayName;
            }

            if (automatedSpaces && !String.IsNullOrEmpty(displayName))
            {
                displayName = displayName + " ";
            }
            displayName += formattingString;

            if (automatedSpaces && !String.IsNullOrEmpty(formattingString) && !String.IsNullOrEmpty(unit))
            {
                displayName += " ";
            }
            displayName += unit;
            return displayName;
        }

        public override string GetUpdatedLcdFormatString(PropertyDefinitionBase prop, object newValue)
        {
            if (FormatForProperties.Contains(prop.Name))
            {
                // Each of the four inputs uses the pending value if it is the property being
                // changed and the current value otherwise, matching CreateFormatForLcd after the
                // change.
                var newDisplayNameLcd = prop.Equals(HmiTextGadgetProperties.DisplayNameLcd) ? newValue as string : HmiTextGadgetProperties.DisplayNameLcd.Get(this);
                var newFormattingString = prop.Equals(HmiTextGadgetProperties.FormattingString) ? newValue as string : HmiTextGadgetProperties.FormattingString.Get(this);
                var newUnit = prop.Equals(HmiTextGadgetProperties.Unit) ? newValue as string : HmiTextGadgetProperties.Unit.Get(this);
                var newAutomatedSpaces = prop.Equals(HmiTextGadgetProperties.AutomatedSpaces) ? (bool)newValue : AutomatedSpaces;

                return GenerateFormatFor(newDisplayNameLcd, newFormattingString, newUnit, newAutomatedSpaces);
            }

            return m_FormatForLcd;
        }

        public override string GetPreviewExportString()
        {
            return FormatForLcd;
        }

        #endregion

        public override IHmiTextGadgetDefinition GadgetDefinition => HmiTextGadgetDefinitions.RealTPGGadget;
    }

    [SerializationGuid("281B7FB9-08D6-43E0-BE42-13DE17169B45")]
    public class StaticTextGadget : HmiTextGadgetBase
    {
        public StaticTextGadget() { }

        #region Members: Variable Link

        /// <summary>
        /// Empty and shared, so the static text gadget reports no link properties without
        /// allocating a new array on each call.
        /// </summary>
        private static readonly PropertyDefinitionBase[] m_LinkProperties = new PropertyDefinitionBase[0];

        /// <inheritdoc />
        /// <returns>Always <code>EmptyArray(of PropertyDefinition)</code></returns>
        public override PropertyDefinitionBase[] GetLinkProperties()
        {
            return m_LinkProperties;
        }

        #endregion

        #region Members: Custom PropertyChangedHandlers

        /// <inheritdoc />
        protected override void OnPropertyChanged(string propertyName)
        {
            base.OnPropertyChanged(propertyName);

            // The static text format depends only on DisplayNameLcd, so other property changes
            // keep the cache.
            if (FormatForProperties.Contains(propertyName))
            {
                FormatForLcd = CreateFormatForLcd();
            }
        }

        protected override string CreateFormatForLcd()
        {
            return GenerateFormatFor(
                this,
                HmiTextGadgetProperties.DisplayNameLcd.Get(this));
        }

        private static readonly IEnumerable<string> FormatForProperties = new[]
        {
            HmiTextGadgetProperties.DisplayNameLcd.Name
        };

        private static string GenerateFormatFor(StaticTextGadget gadget, string displayName)
        {
            return displayName ?? string.Empty;
        }

        public override string GetUpdatedLcdFormatString(PropertyDefinitionBase prop, object newValue)
        {
            if (prop.Equals(HmiTextGadgetProperties.DisplayNameLcd))
            {
                return newValue as string ?? string.Empty;
            }

            return m_FormatForLcd;
        }

        public override string GetPreviewExportString()
        {
            return FormatForLcd;
        }

        #endregion

        public override IHmiTextGadgetDefinition GadgetDefinition => HmiTextGadgetDefinitions.StaticTextGadget;
    }

    public class SupressHmiTextLinkedVariableUpdate : ActivityContextBase
    {
        /// <summary>
        /// Gadget whose linked-variable reset is skipped while this context is current; DisposeCore
        /// clears it.
        /// </summary>
        private IHmiTextGadget m_TargetGadget;

        public SupressHmiTextLinkedVariableUpdate(IHmiTextGadget targetGadget)
        {
            m_TargetGadget = targetGadget;
        }

        /// <summary>
        /// Reported as false to the activity context infrastructure, which this type inherits from.
        /// </summary>
        public override bool ExtendsLifetime => false;

        protected override void DisposeCore()
        {
            m_TargetGadget = null;
        }

        /// <summary>
        /// Null when no suppression context is active, so the comparison in OnLinkedVariableChanged
        /// then never matches a gadget.
        /// </summary>
        public static IHmiTextGadget TargetGadget => Current?.m_TargetGadget;

        public static SupressHmiTextLinkedVariableUpdate Current => ActivityContext.GetCurrent<SupressHmiTextLinkedVariableUpdate>();
    }

    [SerializationGuid("D35BEC00-7C5F-47C8-B792-9DAF35C4C2CC")]
    public class SystemDateTimeIndicatorGadget : HmiTextGadgetBase, IHmiLinkedGadget
    {
        public SystemDateTimeIndicatorGadget() { }

        #region Members: Variable Link

        /// <summary>
        /// SystemDateTimeConnection acts as this gadget's link, and the explicit
        /// IHmiLinkedGadget.Link below returns it.
        /// </summary>
        private static readonly PropertyDefinitionBase[] m_LinkProperties = { HmiTextGadgetProperties.SystemDateTimeConnection };

        /// <inheritdoc />
        public override PropertyDefinitionBase[] GetLinkProperties()
        {
            return m_LinkProperties;
        }

        #endregion

        #region Members: Custom PropertyChangedHandlers

        protected override string CreateFormatForLcd()
        {
            // Uses the local time when the format is first computed. This class never reassigns
            // FormatForLcd, so later reads return that cached text.
            return DateTime.Now.ToString("dd.MM.yy HH:mm");
        }

        public override string GetUpdatedLcdFormatString(PropertyDefinitionBase prop, object newValue)
        {
            // Pending property values never produce a preview format for this gadget; the result
            // is always an empty string.
            return string.Empty;
        }

        #endregion

        public override IHmiTextGadgetDefinition GadgetDefinition => HmiTextGadgetDefinitions.SystemDateTimeIndicatorGadget;

        /// <inheritdoc />
        protected override void OnPropertyChanged(string propertyName)
        {
            base.OnPropertyChanged(propertyName);

            // The connection is exposed as Link, so a change to it is also announced under the
            // Link name for listeners of the interface.
            if (propertyName.Equals(HmiTextGadgetProperties.SystemDateTimeConnection.Name))
            {
                RaisePropertyChanged(nameof(IHmiLinkedGadget.Link));
            }
        }

        public override string GetPreviewExportString()
        {
            return FormatForLcd;
        }

        public HmiLinkBase Connection => HmiTextGadgetProperties.SystemDateTimeConnection.Get(this);

        /// <summary>
        /// Explicit implementation keeps Link off the public surface of the class; callers that use
        /// the class directly read Connection.
        /// </summary>
        IHmiLinkBase IHmiLinkedGadget.Link => Connection;
    }

    [SerializationGuid("D8CFBF1D-6528-4EF4-9C23-987EDB48C62E")]
    public class SystemDateTimeSetterGadget : SystemDateTimeIndicatorGadget, IAlwaysOpenableTextGadget
    {
        public SystemDateTimeSetterGadget() { }
        /// <summary>
        /// Differs from the indicator only in its definition and the IAlwaysOpenableTextGadget
        /// marker; link and format handling are inherited unchanged.
        /// </summary>
        public override IHmiTextGadgetDefinition GadgetDefinition => HmiTextGadgetDefinitions.SystemDateTimeSetterGadget;
    }

    [SerializationGuid("F61189D3-43A4-40CE-AD2F-9E0D2AA5147E")]
    public abstract class TPGGadgetBase : LinkedGadgetBase
    {
        /// <summary>
        /// Common base for the integer and real gadgets; it adds nothing to LinkedGadgetBase.
        /// </summary>
        protected TPGGadgetBase() { }
    }
}
