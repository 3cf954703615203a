/*
 * Presents one IEC 104 server datapoint item as a bindable, selectable view model in the server
 * variables editor. Address, Type and the three variable references read and write straight
 * through the item's datapoint parameter object. Group is a cached value, resolved from the type
 * and the stored group. The view listens to two sources. Changes on the wrapped item come through
 * OnWrappedItemPropertyChanged, and changes on the current parameter object come through a
 * subscription that is swapped whenever the item gets a new parameter object. Selection attaches a
 * lazily built lookup to the parent's lookup. Delete, copy, paste and the command list are
 * delegated to SolutionRules and the item's definition.
 */
#region usings

using RALROVO.ApplicationCore.Translation;
using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Lookup;
using RALROVO.ApplicationModel.View;
using RALROVO.Core.Extensions;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Server.Iec60870;
using RALROVO.SharkPLC.IDE.Definitions;
using RALROVO.SharkPLC.IDE.Definitions.Behavior.Rules;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel;
using RALROVO.SharkPLC.IDE.Definitions.Hw;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.SharkPLC.IDE.Views.IEC104ServerEditor;

#endregion


namespace RALROVO.SharkPLC.IDE.Views.IEC104ServerEditor
{
    #region using

    using System;
    using System.Collections.Generic;
    using System.ComponentModel.Composition;
    using System.Linq;

    using RALROVO.ApplicationModel.Infrastructure.Document;

    #endregion

    /// <summary>
    ///     View - Iec104-Server-Datapoint
    /// </summary>
    public class Iec104ServerVariableView : ModelViewModel<Item>, ISelectable, ICopyPaste, IDeferredCommands, IActivable, IGuiContextProvider, ICommandable, IDeletable, IChild<object>, IDisposable
    {
        #region Fields

        /// <summary>
        /// Built on the first read of Value, which happens on the first selection or deselection.
        /// Building it also adds WrappedItem to ContextsList, so that side effect runs once per
        /// view.
        /// </summary>
        private Lazy<LookupBase> m_Lookup;

        /// <summary>
        /// Holds the handler registration on whichever parameter object is current, so a replaced
        /// parameter object can be detached before the new one is attached.
        /// </summary>
        private IDisposable m_ParametersSubscription;

        /// <summary>
        /// Holds the resolved group, not the raw stored value. It changes only through the Group
        /// setter, which is called from the two parameter-change paths.
        /// </summary>
        private Iec104ASDUReason m_ResolvedGroup;

        #endregion

        /// <summary>
        ///     Constructor
        /// </summary>
        /// <param name="model">Wrapped item</param>
        public Iec104ServerVariableView(Item model)
            : base("IEC104SERVER_EDITOR", model)
        {
            // ParentInfo must exist before any selection, because OnSelected and OnDeselected
            // reach the parent's lookup through it.
            ParentInfo = new ParentInfo();
            SetupLookup();

            // Raising no change event for the initial state, so this call makes the first
            // subscription and computes the initial Group directly.
            OnParametersChanged();
        }

        public IParentInfo<object> ParentInfo { get; private set; }
        /// <summary>
        /// These pass-through properties cache nothing and read Parameters on every access. Their
        /// change notifications come from OnParametersPropertyChanged.
        /// </summary>
        public UInt32 Address
        {
            get
            {
                return Iec608705104DataPointParameters.AddressProperty.Get(Parameters);
            }

            set
            {
                Iec608705104DataPointParameters.AddressProperty.Set(Parameters, value);
            }
        }

        public Iec104ASDUType Type
        {
            get
            {
                return Iec608705104DataPointParameters.TypeProperty.Get(Parameters);
            }

            set
            {
                Iec608705104DataPointParameters.TypeProperty.Set(Parameters, value);
            }
        }

        public Iec104ASDUReason Group
        {
            get
            {
                return m_ResolvedGroup;
            }

            // Only updates the cached value through DoPropertyChange and does not write the group
            // back into the parameters.
            set
            {
                DoPropertyChange(ref m_ResolvedGroup, "Group", value);
            }
        }

        public String GroupString
        {
            get
            {
                // None maps to an empty string, and any other group maps to its enum name.
                if (m_ResolvedGroup != Iec104ASDUReason.None)
                {
                    return m_ResolvedGroup.ToString();
                }

                return String.Empty;
            }
        }

        public VariableModelReference CommErrorVariable
        {
            get
            {
                return Iec608705104DataPointParameters.CommErrorVariableProperty.Get(Parameters);
            }

            set
            {
                Iec608705104DataPointParameters.CommErrorVariableProperty.Set(Parameters, value);
            }
        }

        public VariableModelReference TimestampVariable
        {
            get
            {
                return Iec608705104DataPointParameters.TimestampVariableProperty.Get(Parameters);
            }

            set
            {
                Iec608705104DataPointParameters.TimestampVariableProperty.Set(Parameters, value);
            }
        }

        public VariableModelReference MappedVariable
        {
            get
            {
                return Iec608705104DataPointParameters.MappedVariableProperty.Get(Parameters);
            }

            set
            {
                Iec608705104DataPointParameters.MappedVariableProperty.Set(Parameters, value);
            }
        }

        public bool HasWarning
        {
            get
            {
                return DataPointProperties.HasWarningProperty.Get(WrappedItem);
            }
        }

        public bool HasError
        {
            get
            {
                return DataPointProperties.HasErrorProperty.Get(WrappedItem);
            }
        }

        public Iec608705104DataPointParameters Parameters
        {
            get
            {
                // The as cast yields null when the item's parameters are not
                // Iec608705104DataPointParameters, and OnParametersChanged then skips subscribing.
                return DataPointProperties.DataPointParameters.Get(WrappedItem) as Iec608705104DataPointParameters;
            }
        }

        protected override void OnWrappedItemPropertyChanged(String propertyName)
        {
            base.OnWrappedItemPropertyChanged(propertyName);

            // A new parameter object on the item needs a fresh subscription and a re-resolved
            // group, not just a notification.
            if (DataPointProperties.DataPointParameters.Name.Equals(propertyName))
            {
                OnParametersChanged();
            }
            else if (DataPointProperties.HasWarningProperty.Name.Equals(propertyName))
            {
                RaisePropertyChanged("HasWarning");
            }
            else if (DataPointProperties.HasErrorProperty.Name.Equals(propertyName))
            {
                RaisePropertyChanged("HasError");
            }
        }

        private void OnParametersChanged()
        {
            // The old subscription is disposed first, so the previous parameter object can no
            // longer raise changes into this view after it has been replaced.
            if (m_ParametersSubscription != null)
            {
                m_ParametersSubscription.Dispose();
            }

            var parameters = Parameters;
            if (parameters != null)
            {
                m_ParametersSubscription = parameters.AddPropertyChangedHandler(OnParametersPropertyChanged, String.Empty);

                // Type is read back through Parameters here, which is the same object as
                // parameters.
                Group = Iec104Helpers.ResolveGroupType(Type, Iec608705104DataPointParameters.GroupProperty.Get(parameters));
            }
        }

        /// <summary>
        /// Any property of the parameter object that is not listed below raises nothing in this
        /// view.
        /// </summary>
        private void OnParametersPropertyChanged(Iec608705104DataPointParameters source, String propertyName)
        {
            // ReSharper disable once PossibleNullReferenceException
            if (Iec608705104DataPointParameters.AddressProperty.Name.Equals(propertyName))
            {
                RaisePropertyChanged("Address");
            }
            else if (Iec608705104DataPointParameters.TypeProperty.Name.Equals(propertyName))
            {
                RaisePropertyChanged("Type");
                // A type change re-resolves the group even when the stored group is unchanged,
                // because the resolved group depends on both values.
                Group = Iec104Helpers.ResolveGroupType(Iec608705104DataPointParameters.TypeProperty.Get(source), Iec608705104DataPointParameters.GroupProperty.Get(source));
            }
            else if (Iec608705104DataPointParameters.GroupProperty.Name.Equals(propertyName))
            {
                // Both values are read from source, the object that raised the event, rather than
                // through Parameters.
                Group = Iec104Helpers.ResolveGroupType(Iec608705104DataPointParameters.TypeProperty.Get(source), Iec608705104DataPointParameters.GroupProperty.Get(source));
            }
            else if (Iec608705104DataPointParameters.MappedVariableProperty.Name.Equals(propertyName))
            {
                RaisePropertyChanged("MappedVariable");
            }
            else if (Iec608705104DataPointParameters.CommErrorVariableProperty.Name.Equals(propertyName))
            {
                RaisePropertyChanged("CommErrorVariable");
            }
            else if (Iec608705104DataPointParameters.TimestampVariableProperty.Name.Equals(propertyName))
            {
                RaisePropertyChanged("TimestampVariable");
            }
        }

        protected override void OnPropertyChanged(String propertyName)
        {
            base.OnPropertyChanged(propertyName);

            // GroupString is derived from Group, so every Group notification is followed by a
            // GroupString notification.
            if (propertyName == "Group")
            {
                RaisePropertyChanged("GroupString");
            }
        }

        private void SetupLookup()
        {
            m_Lookup = new Lazy<LookupBase>(
                () =>
                {
                    ContextsList.Add(WrappedItem);
                    LookupBase lookup = GlobalContext.LookupManager.GetLookup(this, true);
                    // Publishes both this view and its item under "ISelectable", so lookup
                    // consumers can reach either one.
                    lookup.SetValue("ISelectable", new Object[] { this, WrappedItem });
                    return lookup;
                });
        }

        protected override void OnSelected()
        {
            // Attaches this view's lookup under the parent's lookup. Its first use creates it
            // through the Lazy factory.
            GlobalContext.LookupManager.GetLookup(ParentInfo.Parent, true).AddChild(m_Lookup.Value);
        }

        protected override void OnDeselected()
        {
            // Detaches the same lookup instance from the parent that OnSelected added it to.
            GlobalContext.LookupManager.GetLookup(ParentInfo.Parent, true).RemoveChild(m_Lookup.Value);
        }

        #region Methods

        #region IDeletable

        public virtual Boolean CanDelete()
        {
            return SolutionRules.CanDelete(WrappedItem);
        }

        public virtual void Delete()
        {
            SolutionRules.Delete(WrappedItem);
        }

        #endregion

        #region ICopyPaste

        public IRalrovoSerializable Copy()
        {
            // Hands back the wrapped item itself rather than a clone.
            return WrappedItem;
        }

        public Boolean CanCopy()
        {
            return SolutionRules.CanCopy(WrappedItem);
        }

        public void Paste(IRalrovoSerializable o)
        {
            // Anything that is not an Item is ignored without error.
            if (o is Item)
            {
                // The target editor is the nearest Iec104ServerVariablesEditor predecessor, and
                // the item is pasted relative to WrappedItem.
                SolutionRules.Paste(this.GetPredecessor<Iec104ServerVariablesEditor>(), WrappedItem, o as Item);
            }
        }

        public Boolean CanPaste(IRalrovoSerializable o)
        {
            // Uses the same type test and the same target editor as Paste, so CanPaste agrees with
            // what Paste would act on.
            return (o is Item && SolutionRules.CanPaste(this.GetPredecessor<Iec104ServerVariablesEditor>(), WrappedItem, o as Item));
        }

        #endregion

        #region IDeferredCommands

        IEnumerable<System.Windows.Input.ICommand> IDeferredCommands.GenerateCommands()
        {
            var commands = new List<System.Windows.Input.ICommand>();
            // Each command assigned to the item's definition is instantiated for WrappedItem. A
            // new list is built on every call.
            commands.AddRangeOfType(DefinitionManager.Current.GetDefinition(WrappedItem).AssignedCommands.Select(c => c.GetCommandInstance(WrappedItem)));
            return commands;
        }


        #endregion

        #region IDisposable

        public void Dispose()
        {
        }

        #endregion

        #endregion
    }
}
