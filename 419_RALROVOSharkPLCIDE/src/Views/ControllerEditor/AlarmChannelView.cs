namespace RALROVO.SharkPLC.IDE.Views.ControllerEditor
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using RALROVO.ApplicationModel;
    using RALROVO.ApplicationModel.Definitions.Events;
    using RALROVO.ApplicationModel.View;
    using RALROVO.Core.Extensions;
    using RALROVO.SharkPLC.ExecutableImage;
    using RALROVO.SharkPLC.IDE.Definitions;
    using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;

    /// <summary>
    /// View model of one alarm channel of a controller (a row of <see cref="AlarmChannelsView"/>),
    /// written from its callers after <see cref="ControllerTaskView"/>: the name, the kind (SMTP or
    /// GSM: changing it replaces the parameters with the new kind's defaults) and the parameters'
    /// editor; every edit raises HasChange, which the owning list picks up.
    /// </summary>
    public class AlarmChannelView : ViewModelBase, IChild<object>, IEditable, IDisposable
    {
        private string m_Name = string.Empty;
        private AlarmChannelKind m_ChannelKind;
        private AlarmChannelParametersView m_ParametersView;
        private IDisposable m_ParamsSubscription;
        private IDisposable m_Subscription;
        private bool m_HasChange;
        private bool m_ReadOnly;

        public AlarmChannelView(AlarmChannelDefinition def, bool readOnly)
            : this(def.Name, Enumerable.Empty<string>(), def.Parameters ?? new AlarmChannelSmtpParameters(), readOnly)
        {
        }

        /// <summary>The names list is taken as its callers pass it (always empty); nothing reads it.</summary>
        public AlarmChannelView(string name, IEnumerable<string> names, AlarmChannelParameters parameters, bool readOnly)
        {
            ParentInfo = new ParentInfo();
            ContextsList.Add(this);
            m_Name = name;
            m_ChannelKind = parameters is AlarmChannelGsmParameters ? AlarmChannelKind.Gsm : AlarmChannelKind.Smtp;
            ParametersView = ViewsManager.GetView<AlarmChannelParametersView>(ControllerEditor.DefaultViewKey, parameters);
            m_ReadOnly = readOnly;

            // The editing mode feeds into ReadOnly.
            m_Subscription = new IDisposable[] {
                ApplicationEvents.EditingModeChangedEvent.Subscribe(t => {
                    RaisePropertyChanged("ReadOnly");
                    RaisePropertyChanged("IsEditable");
                })
            }.ToDisposable();
        }

        public IParentInfo<object> ParentInfo { get; private set; }

        public string Name
        {
            get { return m_Name; }
            set
            {
                DoPropertyChange(ref m_Name, nameof(Name), value);
                HasChange = true;
            }
        }

        /// <summary>Changing the kind replaces the parameters with a fresh default object of the new kind.</summary>
        public AlarmChannelKind ChannelKind
        {
            get { return m_ChannelKind; }
            set
            {
                if (m_ChannelKind == value)
                    return;
                AlarmChannelParameters parameters = value == AlarmChannelKind.Gsm
                    ? (AlarmChannelParameters)new AlarmChannelGsmParameters()
                    : new AlarmChannelSmtpParameters();
                AlarmChannelParameters.OwnerProperty.Set(parameters, AlarmChannelParameters.OwnerProperty.Get(ParametersView.WrappedItem));
                ParametersView = ViewsManager.GetView<AlarmChannelParametersView>(ControllerEditor.DefaultViewKey, parameters);
                m_ChannelKind = value;
                RaisePropertyChanged(nameof(ChannelKind));
                HasChange = true;
            }
        }

        public IEnumerable<AlarmChannelKind> ChannelKindList => Enum.GetValues(typeof(AlarmChannelKind)).OfType<AlarmChannelKind>();

        public AlarmChannelParametersView ParametersView
        {
            get { return m_ParametersView; }
            private set
            {
                DoPropertyChange(ref m_ParametersView, nameof(ParametersView), value);
                // Edits of a replaced parameters object no longer mark the channel as changed.
                if (m_ParamsSubscription != null) m_ParamsSubscription.Dispose();
                m_ParamsSubscription = value?.WrappedItem.AddPropertyChangedHandler(par => { HasChange = true; }, string.Empty);
            }
        }

        public bool HasChange
        {
            get { return m_HasChange; }
            private set { DoPropertyChange(ref m_HasChange, nameof(HasChange), value); }
        }

        /// <summary>Read-only as created, or whenever the editing mode is not the default one.</summary>
        public bool ReadOnly => m_ReadOnly || !EditingModes.Default.IsCurrent();

        public bool IsEditable => !ReadOnly;

        public AlarmChannelDefinition GetDefinition()
        {
            return new AlarmChannelDefinition
            {
                Name = Name,
                Parameters = ParametersView.WrappedItem,
            };
        }

        /// <summary>Only the flag is cleared: the values are written as they are edited.</summary>
        public void CommitChanges()
        {
            HasChange = false;
        }

        /// <summary>Only the flag is cleared: the owning list rebuilds its rows from the controller.</summary>
        public void DiscardChanges()
        {
            HasChange = false;
        }

        public void Dispose()
        {
            if (m_Subscription != null)
            {
                m_Subscription.Dispose();
                m_Subscription = null;
            }
            ParametersView = null;
        }
    }
}
