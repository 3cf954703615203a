/*
 * Wraps controller status models in named StatusInfoViewBase nodes for a status tree; each
 * constructor sets Name and Description, either from a fixed translated string or from the model's
 * own name. The services, channels, certificates and licence-features groups pass their parent
 * StateModel to the base class, and only LicenceFeaturesView keeps its own model as well.
 * StateInfoView, MemoryInfoView and LicenceFeaturesView subscribe to model changes, and the first
 * two detach in Dispose. Every view here except StateInfoView and TaskStatusInfoView implements
 * IHiddeable.
 */
using System;

using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.Infrastructure.Document;

using RALROVO.Core;
using RALROVO.Core.Collections;
using RALROVO.Core.Extensions;
using RALROVO.Core.Gettext;

using RALROVO.SharkPLC.IDE.Definitions.ControllerStateModel;

namespace RALROVO.SharkPLC.IDE.Views.ControllerState
{
    /// <summary>
    /// General controller info
    /// </summary>
    public class StateInfoView : StatusInfoViewBase<StateModel>, IDisposable
    {
        private IDisposable m_ControllerSubscription;

        /// <summary>
        /// Name follows the controller's Name. If Controller is null, Name stays unset and nothing
        /// is subscribed.
        /// </summary>
        public StateInfoView( StateModel model ) : base(model)
        {
            if (model.Controller != null)
            {
                Name = model.Controller.GetName();

                m_ControllerSubscription = model.Controller.AddPropertyChangedHandler((controller) =>
                {
                    Name = controller.GetName();
                }, nameof(Item.Name));
            }

            Description = GT._("Runtime");
        }

        /// <summary>
        /// Explicit implementation; nulling the field makes a repeat call do nothing.
        /// </summary>
        void IDisposable.Dispose()
        {
            if (m_ControllerSubscription != null)
            {
                m_ControllerSubscription.Dispose();
                m_ControllerSubscription = null;
            }
        }
    }

    public class MemoryInfoView : StatusInfoViewBase<MemoryStateModel>, IHiddeable, IDisposable
    {
        private IDisposable m_PropertyChanged;

        public MemoryInfoView(MemoryStateModel model) : base(model)
        {
            Name = GT._("Memory");
            Description = null;

            // Only changes of FreeHeapBeforeLoad or FreeHeap are forwarded, and they are re-raised
            // as a change of WrappedItem rather than under their own names.
            m_PropertyChanged = model.AddPropertyChangedHandler((memoryState) =>
            {
                RaisePropertyChanged("WrappedItem");
            }, "FreeHeapBeforeLoad", "FreeHeap");
        }

        /// <summary>
        /// Detaches the heap handler; the null-conditional operator skips the call when no handle
        /// was stored.
        /// </summary>
        public void Dispose()
        {
            m_PropertyChanged?.Dispose();
        }
    }

    public class ProjectInfoView : StatusInfoViewBase<ProjectInfoStateModel>, IHiddeable
    {
        public ProjectInfoView(ProjectInfoStateModel model) : base(model)
        {
            Name = GT._("Project info");
            Description = null;
        }
    }

    public class ServicesView : StatusInfoViewBase<StateModel>, IHiddeable
    {
        /// <summary>
        /// Passes the parent StateModel, so the base wraps the controller state rather than the
        /// services model itself.
        /// </summary>
        public ServicesView(ServicesModel model) : base(model.StateModel)
        {
            Name = GT._("Services");
            Description = null;
        }
    }

    public class TorsaRixServiceView : StatusInfoViewBase<TorsaRixServiceModel>, IHiddeable
    {
        public TorsaRixServiceView(TorsaRixServiceModel model) : base(model)
        {
            Name = GT._("CaldelioDB");
            Description = null;
        }
    }

    public class ProxyServiceView : StatusInfoViewBase<ProxyServiceModel>, IHiddeable
    {
        public ProxyServiceView(ProxyServiceModel model) : base(model)
        {
            Name = GT._("Proxy");
            Description = null;
        }
    }

    public class ChannelStatsView : StatusInfoViewBase<StateModel>, IHiddeable
    {
        /// <summary>
        /// Like ServicesView, this wraps the parent StateModel and not the channels model.
        /// </summary>
        public ChannelStatsView(ChannelsModel model) : base(model.StateModel)
        {
            Name = GT._("Channels");
            Description = null;
        }
    }

    public class ChannelStatusInfoView : StatusInfoViewBase<ChannelStateModel>, IHiddeable
    {
        public ChannelStatusInfoView(ChannelStateModel model) : base(model)
        {
            // The name comes from the channel model and is set once, so later changes to
            // ChannelName are not reflected.
            Name = model.ChannelName;
            Description = GT._("Channel");
        }
    }

    public class ChannelEndpointStatusInfoView : StatusInfoViewBase<ChannelEndpointStateModel>, IHiddeable
    {
        public ChannelEndpointStatusInfoView(ChannelEndpointStateModel model) : base(model)
        {
            Name = model.EndpointName;
            Description = GT._("Endpoint");
        }
    }

    public class TaskStatusInfoView : StatusInfoViewBase<TaskStateModel>
    {
        public TaskStatusInfoView(TaskStateModel model) : base(model)
        {
            Name = model.TaskName;
            Description = GT._("Task");
        }
    }

    public class CertificatesView : StatusInfoViewBase<StateModel>, IHiddeable
    {
        /// <summary>
        /// Wraps the parent StateModel; the certificates model is not kept.
        /// </summary>
        public CertificatesView(CertificatesModel model) : base(model.StateModel)
        {
            Name = GT._("Certificates");
            Description = null;
        }
    }

    public class CertificateStatusTypeView : StatusInfoViewBase<CertificateRoleModel>, IHiddeable
    {
        public CertificateStatusTypeView(CertificateRoleModel model) : base(model)
        {
            Name = model.Name;
            Description = model.Description;
        }
    }

    public class CertificateStatusInfoView : StatusInfoViewBase<CertificateRecordModel>, IHiddeable
    {
        /// <summary>
        /// Sets neither Name nor Description, leaving both to the base class.
        /// </summary>
        public CertificateStatusInfoView(CertificateRecordModel model) : base(model)
        {
        }
    }

    /// <summary>
    /// Exposes the features model's lists and expansion state through pass-through properties.
    /// Setters write to the model, and the model's change events come back re-raised under this
    /// view's property names.
    /// </summary>
    public class LicenceFeaturesView : StatusInfoViewBase<StateModel>, IHiddeable
    {
        public LicenceFeaturesModel FeaturesModel
        {
            get;
            private set;
        }

        public IObservableList<LicenceFeatureModel> RootFeatures
        {
            get
            {
                return FeaturesModel.RootFeatures;
            }
        }

        public IObservableList<LicenceFeatureModel> WrappedFeatures
        {
            get
            {
                return FeaturesModel.WrappedFeatures;
            }
        }

        public int RootFeatureCount
        {
            get
            {
                return FeaturesModel.RootFeatureCount;
            }
            set
            {
                FeaturesModel.RootFeatureCount = value;
            }
        }

        public bool IsExpandable
        {
            get
            {
                return FeaturesModel.IsExpandable;
            }
            set
            {
                FeaturesModel.IsExpandable = value;
            }
        }

        public bool IsExpanded
        {
            get
            {
                return FeaturesModel.IsExpanded;
            }
            set
            {
                FeaturesModel.IsExpanded = value;
            }
        }

        private IDisposable m_FeaturesModelSubscription;

        /// <summary>
        /// FeaturesModel is assigned first because every pass-through property dereferences it.
        /// </summary>
        public LicenceFeaturesView(LicenceFeaturesModel model) : base(model.StateModel)
        {
            FeaturesModel = model;

            Name = GT._("Licensed modules");
            Description = null;

            m_FeaturesModelSubscription = model.AddPropertyChangedHandler(OnFeaturesModelPropertyChanged);
        }

        private void OnFeaturesModelPropertyChanged(LicenceFeaturesModel obj, string propertyName)
        {
            // Names other than these three are ignored, so RootFeatures and WrappedFeatures get no
            // change notification from this view.
            switch (propertyName)
            {
                case nameof(LicenceFeaturesModel.IsExpanded):
                    RaisePropertyChanged(nameof(IsExpanded));
                    break;
                case nameof(LicenceFeaturesModel.IsExpandable):
                    RaisePropertyChanged(nameof(IsExpandable));
                    break;
                case nameof(LicenceFeaturesModel.RootFeatureCount):
                    RaisePropertyChanged(nameof(RootFeatureCount));
                    break;
            }
        }
    }
}
