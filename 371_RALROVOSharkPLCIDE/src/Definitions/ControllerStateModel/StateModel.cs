/*
 * Holds one snapshot of a controller's status as change-notifying properties and observable child
 * collections, and merges later snapshots into a live instance. A live instance comes from the
 * internal constructor, which registers its own lookup under the global lookup. An update snapshot
 * comes from CreateUpdate, which only wraps the given sequences. Update copies the scalar values,
 * merges certificates and licence features by key, updates the task, channel and service lists
 * through Updater.UpdateList, and then rebuilds the "debugscopes" lookup value from the tasks'
 * interrupted states. Derived display strings get their own change notifications from the setters
 * of the properties they read.
 */
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.Lookup;
using RALROVO.Core.Collections;
using RALROVO.Core.Extensions;
using RALROVO.Core.Gettext;
using RALROVO.Core.Persistence;
using RALROVO.Core.Utility;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.SharkPLC.IDE.Definitions.WatchingModel;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace RALROVO.SharkPLC.IDE.Definitions.ControllerStateModel
{
    public class StateModel : PropertyChangedNotifierBase, IUpdatable<StateModel>
    {
        /// <summary>
        /// Instances built by CreateUpdate never assign m_Controller, so for them this returns
        /// null.
        /// </summary>
        public Item Controller { get { return m_Controller == null ? null : m_Controller.Element; } }

        private readonly MemoryStateModel m_MemoryState;
        private readonly ProjectInfoStateModel m_ProjectInfoState;
        /// <summary>
        /// In a live instance these lists are ObservableCollectionImpl; in an instance from
        /// CreateUpdate they are DummyObservable wrappers around the caller's sequences.
        /// </summary>
        private readonly IObservableList<TaskStateModel> m_Tasks;
        private readonly IObservableList<ExceptionModel> m_ExceptionsThrown;
        private readonly IObservableList<ChannelStateModel> m_Channels;
        private readonly IObservableList<IServiceModel> m_Services;
        private readonly IObservableList<CertificateRoleModel> m_Certificates;
        private readonly IObservableList<LicenceFeatureModel> m_LicenceFeatures;
        /// <summary>
        /// Per-instance lookup that holds the "debugscopes" value written by Update; it stays null
        /// in instances from CreateUpdate.
        /// </summary>
        private readonly LookupBase m_Lookup;
        private readonly ItemReference m_Controller;

        /// <summary>
        /// Compared against 3 in EvalStateString to decide whether RunMode is shown.
        /// </summary>
        private int m_PlcInfoVersion;
        private byte m_TaskCount;
        private Drivers.SscpParser.EvaluatorState m_EvalState;
        private Drivers.SscpParser.RunMode m_RunMode;
        private TimeSpan m_Uptime;
        private UInt64 m_RunningTasksMask;
        private UInt64 m_FailedTasksMask;
        private bool m_StateValid;
        private bool m_ContainsMemoryUsage;
        private Drivers.SscpParser.LicenseStatus m_LicenseStatus;
        /// <summary>
        /// Each set bit is decoded to a name by StartupFlagsForView.
        /// </summary>
        private UInt32 m_StartupFlags;
        private DateTime m_PlcUtcTime;

        public int PlcInfoVersion
        {
            get { return m_PlcInfoVersion; }
            set
            {
                DoPropertyChange(ref m_PlcInfoVersion, "PlcInfoVersion", value);
                RaisePropertyChanged("EvalStateString"); // When any of these two change, so does EvalStateString;
            }
        }

        public byte TaskCount
        {
            get { return m_TaskCount; }
            set { DoPropertyChange(ref m_TaskCount, "TaskCount", value); }
        }

        public Drivers.SscpParser.EvaluatorState EvalState
        {
            get { return m_EvalState; }
            set
            {
                DoPropertyChange(ref m_EvalState, "EvalState", value);
                RaisePropertyChanged("EvalStateString"); // When any of these two change, so does EvalStateString;
            }
        }

        public Drivers.SscpParser.RunMode RunMode
        {
            get { return m_RunMode; }
            set
            {
                DoPropertyChange(ref m_RunMode, "RunMode", value);
                RaisePropertyChanged("EvalStateString"); // When any of these two change, so does EvalStateString;
            }
        }

        /// <summary>
        /// The RunMode suffix appears only when both conditions hold: PlcInfoVersion 3 with
        /// EvalState RUN gives "RUN/&lt;RunMode&gt;", while version 2, or any state other than RUN,
        /// gives only the EvalState name.
        /// </summary>
        public String EvalStateString
        {
            // EvalStateString = EvalState or EvalState/RunMode depending on PlcInfoVersion;
            get { return PlcInfoVersion >= 3 ? (EvalState == Drivers.SscpParser.EvaluatorState.RUN ? EvalState.ToString() + "/" + RunMode.ToString() : EvalState.ToString()) : EvalState.ToString(); }
        }

        public TimeSpan Uptime
        {
            get { return m_Uptime; }
            set { DoPropertyChange(ref m_Uptime, "Uptime", value); }
        }

        public UInt64 RunningTasksMask
        {
            get { return m_RunningTasksMask; }
            set { DoPropertyChange(ref m_RunningTasksMask, "RunningTasksMask", value); }
        }

        public UInt64 FailedTasksMask
        {
            get { return m_FailedTasksMask; }
            set { DoPropertyChange(ref m_FailedTasksMask, "FailedTasksMask", value); }
        }

        public bool StateValid
        {
            get { return m_StateValid; }
            set
            {
                DoPropertyChange(ref m_StateValid, "StateValid", value);
                // Memory data counts as valid only when the snapshot is valid and carries memory
                // usage. ContainsMemoryUsage recomputes the same expression, so the result is
                // right in whichever order the two are set.
                m_MemoryState.Valid = StateValid && ContainsMemoryUsage;
                m_ProjectInfoState.Valid = StateValid;
            }
        }

        public bool ContainsMemoryUsage
        {
            get { return m_ContainsMemoryUsage; }
            set
            {
                DoPropertyChange(ref m_ContainsMemoryUsage, "ContainsMemoryUsage", value);
                m_MemoryState.Valid = StateValid && ContainsMemoryUsage;
            }
        }

        public Drivers.SscpParser.LicenseStatus LicenseStatus
        {
            get { return m_LicenseStatus; }
            set
            {
                DoPropertyChange(ref m_LicenseStatus, "LicenseStatus", value);
                // LicenseStatusForView is computed from this value, so views bound to it must be
                // told it changed too.
                RaisePropertyChanged("LicenseStatusForView");
            }
        }

        /// <summary>
        /// Maps each known status to a translated text through GT._; any value not listed here
        /// falls to "Unknown".
        /// </summary>
        public String LicenseStatusForView
        {
            get
            {
                switch (LicenseStatus)
                {
                    case Drivers.SscpParser.LicenseStatus.OK: return GT._("Ok");
                    case Drivers.SscpParser.LicenseStatus.EXPIRED: return GT._("Expired");
                    case Drivers.SscpParser.LicenseStatus.NOT_ENTERED: return GT._("Not licensed");
                    case Drivers.SscpParser.LicenseStatus.INVALID_KEY: return GT._("Invalid");
                    case Drivers.SscpParser.LicenseStatus.NOT_FOR_PRODUCT: return GT._("Not for this product");
                    case Drivers.SscpParser.LicenseStatus.NOT_FOR_HOST: return GT._("Not for this hardware");
                    default: return GT._("Unknown");
                };
            }
        }

        public UInt32 StartupFlags
        {
            get { return m_StartupFlags; }
            set { DoPropertyChange(ref m_StartupFlags, "StartupFlags", value); }
        }

        /// <summary>
        /// Tests bits 0 to 31 from low to high and appends the enum name of each set bit, separated
        /// by commas. For example, flags 0x5 yield the names for bits 0 and 2, such as "A,C", and
        /// zero yields an empty string. Its change notification comes from OnPropertyChanged, not
        /// from a setter.
        /// </summary>
        public String StartupFlagsForView
        {
            get
            {
                StringBuilder startupFlags = new StringBuilder();
                for (int i = 0; i < 32; ++i)
                {
                    // Each pass builds a single-bit mask, so the enum cast below names one flag at
                    // a time rather than a combination.
                    int mask = 1 << i;
                    if ((m_StartupFlags & mask) != 0)
                    {
                        if (startupFlags.Length > 0) startupFlags.Append(",");
                        startupFlags.Append(((Drivers.SscpParser.StartupFlags)mask).ToString());
                    }
                }
                return startupFlags.ToString();
            }
        }

        public DateTime PlcUtcTime
        {
            get { return m_PlcUtcTime; }
            set { DoPropertyChange(ref m_PlcUtcTime, "PlcUtcTime", value); }
        }

        public MemoryStateModel MemoryState { get { return m_MemoryState; } }
        public ProjectInfoStateModel ProjectInfoState { get { return m_ProjectInfoState; } }

        public IObservableEnumerable<TaskStateModel> Tasks { get { return m_Tasks; } }
        public IObservableList<ChannelStateModel> Channels { get { return m_Channels; } }

        public IObservableList<IServiceModel> Services { get { return m_Services; } }
        public IObservableList<CertificateRoleModel> CertificateTypes { get { return m_Certificates; } }

        public IObservableList<LicenceFeatureModel> LicenceFeatures { get { return m_LicenceFeatures; } }

        /// <summary>
        /// Creates a live instance: empty observable collections, fresh sub-models, and a
        /// CompositeLookup keyed to this instance and added as a child of the global lookup, so the
        /// debug scopes set in Update become visible through it.
        /// </summary>
        internal StateModel(Item controller)
        {
            m_Tasks = new ObservableCollectionImpl<TaskStateModel>();
            m_ExceptionsThrown = new ObservableCollectionImpl<ExceptionModel>();
            m_Channels = new ObservableCollectionImpl<ChannelStateModel>();
            m_Services = new ObservableCollectionImpl<IServiceModel>();

            m_Controller = controller.GetRefSafe();

            m_MemoryState = new MemoryStateModel();
            m_ProjectInfoState = new ProjectInfoStateModel();
            m_Certificates = new ObservableCollectionImpl<CertificateRoleModel>();
            m_LicenceFeatures = new ObservableCollectionImpl<LicenceFeatureModel>();

            m_Lookup = GlobalContext.LookupManager.GetLookup(this, _ => new CompositeLookup());
            GlobalContext.LookupManager.GlobalLookup.AddChild(m_Lookup);
        }

        /// <summary>
        /// Chains to the internal constructor with a null controller, so it also registers a
        /// lookup, then copies the given contents into the observable lists. Services always gets
        /// exactly two entries, torsaRix first and proxy second.
        /// </summary>
        public StateModel(System.Collections.Generic.IEnumerable<TaskStateModel> tasks, System.Collections.Generic.IEnumerable<ExceptionModel> exceptions, System.Collections.Generic.IEnumerable<ChannelStateModel> channels, TorsaRixServiceModel torsaRix, ProxyServiceModel proxy, System.Collections.Generic.IEnumerable<CertificateRoleModel> certificates, System.Collections.Generic.IEnumerable<LicenceFeatureModel> licenceFeatures) : this(null)
        {
            // Collections should never be null, because this is used all other places where empty collections might exist.
            m_Tasks.AddRange(tasks);
            m_ExceptionsThrown.AddRange(exceptions);
            m_Channels.AddRange(channels);
            m_Services.Add(torsaRix);
            m_Services.Add(proxy);

            m_Certificates.AddRange(certificates);
            m_LicenceFeatures.AddRange(licenceFeatures);
        }

        /// <summary>
        /// The bool parameter only makes this signature differ from the public constructor's
        /// otherwise identical parameter list. No lookup is registered and no controller is set, so
        /// the instance is light enough to serve only as a data source for Update.
        /// </summary>
        private StateModel(IEnumerable<TaskStateModel> tasks, IEnumerable<ExceptionModel> exceptions, IEnumerable<ChannelStateModel> channels, TorsaRixServiceModel torsaRix, ProxyServiceModel proxy, IEnumerable<CertificateRoleModel> certificates, IEnumerable<LicenceFeatureModel> licenceFeatures, bool workaround)
        {
            // Only used for updating a instance. We avoid copying content, but observing is not needed;
            m_Tasks = DummyObservable<TaskStateModel>.Create(tasks);
            m_ExceptionsThrown = DummyObservable<ExceptionModel>.Create(exceptions);
            m_Channels = DummyObservable<ChannelStateModel>.Create(channels);
            m_Services = DummyObservable<IServiceModel>.Create(new IServiceModel[] { torsaRix, proxy });

            m_MemoryState = new MemoryStateModel();
            m_ProjectInfoState = new ProjectInfoStateModel();
            m_Certificates = DummyObservable<CertificateRoleModel>.Create(certificates);
            m_LicenceFeatures = DummyObservable<LicenceFeatureModel>.Create(licenceFeatures);
        }

        /// <summary>
        /// Builds the source snapshot to pass to Update on a live instance.
        /// </summary>
        public static StateModel CreateUpdate(IEnumerable<TaskStateModel> tasks, IEnumerable<ExceptionModel> exceptions, IEnumerable<ChannelStateModel> channels, TorsaRixServiceModel torsaRix, ProxyServiceModel proxy, IEnumerable<CertificateRoleModel> certificates, IEnumerable<LicenceFeatureModel> licenceFeatures)
        {
            return new StateModel(tasks, exceptions, channels, torsaRix, proxy, certificates, licenceFeatures, true);
        }

        /// <summary>
        /// StateValid is set before ContainsMemoryUsage, and both setters recompute memory
        /// validity, so the final flag reflects both source values. The sub-models then update in
        /// place. The method always returns true.
        /// </summary>
        public bool Update(StateModel source)
        {
            StateValid = source.StateValid;
            PlcInfoVersion = source.PlcInfoVersion;
            TaskCount = source.TaskCount;
            EvalState = source.EvalState;
            RunMode = source.RunMode;
            Uptime = source.Uptime;
            RunningTasksMask = source.RunningTasksMask;
            FailedTasksMask = source.FailedTasksMask;
            ContainsMemoryUsage = source.ContainsMemoryUsage;
            m_MemoryState.Update(source.MemoryState);
            m_ProjectInfoState.Update(source.ProjectInfoState);

            UpdateCertificates(source);
            UpdateLicenceFeatures(source.LicenceFeatures);

            LicenseStatus = source.LicenseStatus;
            StartupFlags = source.StartupFlags;
            PlcUtcTime = source.PlcUtcTime;

            // Each factory ignores its `old` argument and builds a fresh item tied to this
            // instance's Controller, then fills it from the source item through Updater.Update.
            // For services, the new object has the same runtime type as the source item, which
            // requires that type to have a public parameterless constructor.
            Updater.UpdateList(m_Tasks, source.Tasks, (old, @new) => { old = new TaskStateModel(Controller); Updater.Update(old, @new); return old; });
            Updater.UpdateList(m_Channels, source.Channels, (old, @new) => { old = new ChannelStateModel(Controller); Updater.Update(old, @new); return old; });
            Updater.UpdateList(m_Services, source.Services, (old, @new) => { old = (IServiceModel)System.Activator.CreateInstance(@new.GetType()); Updater.Update(old, @new); return old; });

            // Produces one DebugScope for each interrupted state with a non-empty stack, across
            // all tasks. The query is deferred, so nothing is created until it is enumerated.
            IEnumerable<DebugScope> scopes = from task in m_Tasks from intr in task.InterruptedStates where intr.Stack.Count > 0 select new { task, intr } into a select DebugScope.Create(a.task, a.intr);
            // The lookup change below is made inside a transaction on the global lookup, which
            // ends when the using block disposes it.
            using (LookupTransactionContext context2 = new LookupTransactionContext(GlobalContext.LookupManager.GlobalLookup))
            {
                // Materialises the query once; enumerating the deferred query again would call
                // DebugScope.Create again and yield different objects.
                scopes = scopes.ToArray();

                // Now updation already existing scopes. Another way to do it would be to delete all the old scopes and insert new ones, but this way it is much more efficient in terms of undo/redo stack and visual objects creation;
                scopes = ((IEnumerable<object>)m_Lookup["debugscopes"]).OfType<DebugScope>().Intersect(scopes).Union(scopes).ToArray();

                m_Lookup.SetValue("debugscopes", scopes);
            }

            return true;
        }

        /// <summary>
        /// Indexes the incoming features by FeatureKey, with null mapped to the empty string; a
        /// later duplicate key overwrites an earlier one. Existing entries with a matching key are
        /// updated in place, unmatched entries are removed, and the leftovers are appended. For
        /// example, existing {x, y} with incoming {y, z} updates y, removes x and adds z.
        /// </summary>
        private void UpdateLicenceFeatures(IObservableList<LicenceFeatureModel> licenceFeatures)
        {
            Dictionary<string, LicenceFeatureModel> newLicenceFeatures = new Dictionary<string, LicenceFeatureModel>();
            foreach (var licenceKey in licenceFeatures)
            {
                newLicenceFeatures[licenceKey.FeatureKey ?? String.Empty] = licenceKey;
            }
            // Iterates over a copy because the loop removes items from the list it walks.
            foreach (var licenceKey in this.LicenceFeatures.ToArray())
            {
                var key = licenceKey.FeatureKey ?? String.Empty;

                if (newLicenceFeatures.TryGetValue(key, out LicenceFeatureModel updatedLicence))
                {
                    licenceKey.Update(updatedLicence);
                    newLicenceFeatures.Remove(key);
                }
                else
                {
                    LicenceFeatures.Remove(licenceKey);
                }
            }

            // Add all the remaining licence features;
            LicenceFeatures.AddRange(newLicenceFeatures.Values);
        }

        /// <summary>
        /// Uses the same match, update, remove and append merge as UpdateLicenceFeatures, keyed by
        /// certificate role type; each existing entry's Key is cast to that type for the lookup.
        /// </summary>
        private void UpdateCertificates(StateModel source)
        {
            // Transfer to Dict so we can track each item;
            Dictionary<Drivers.SscpParser.CertificateRoleType, CertificateRoleModel> newCertificates = new Dictionary<Drivers.SscpParser.CertificateRoleType, CertificateRoleModel>();
            foreach (var cert in source.CertificateTypes)
            {
                newCertificates[cert.Key] = cert;
            }
            foreach (var cert in CertificateTypes.ToArray())
            {
                var key = (Drivers.SscpParser.CertificateRoleType)cert.Key;
                CertificateRoleModel updatedCert;
                if (newCertificates.TryGetValue(key, out updatedCert))
                {
                    cert.Update(updatedCert);
                    newCertificates.Remove(key);
                }
                else
                {
                    CertificateTypes.Remove(cert);
                }
            }

            // Add all the remaining certs;
            CertificateTypes.AddRange(newCertificates.Values);
        }

        /// <summary>
        /// Raises the StartupFlagsForView notification whenever a StartupFlags change notification
        /// passes through here, since that string is computed from the flags.
        /// </summary>
        protected override void OnPropertyChanged(string propertyName)
        {
            base.OnPropertyChanged(propertyName);
            if (propertyName.Equals("StartupFlags"))  // A little hack to avoid converter.
            {
                RaisePropertyChanged("StartupFlagsForView");
            }
        }
    }
}
