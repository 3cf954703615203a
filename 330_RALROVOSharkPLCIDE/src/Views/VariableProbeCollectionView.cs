using System;
using System.Collections.Generic;
using System.Linq;
using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Collections;
using RALROVO.Core.Extensions;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.SharkPLC.IDE.Definitions.HistoryModel;

namespace RALROVO.SharkPLC.IDE.Views
{
    /// <summary>
    /// The probe list of the history log editor (never came; written from its callers,
    /// the editor view, its grid columns and the copy/paste rule): one <see cref="VariableProbeView"/>
    /// per probe of the log's document, following its probe set.
    /// </summary>
    public class VariableProbeCollectionView : ViewModelBase, IFlatListView<VariableProbeView>, IChild<object>
    {
        private readonly IDisposable m_Subscription;

        public VariableProbeCollectionView(HistoryLogDocument document)
        {
            Document = document;
            ParentInfo = new ParentInfo();
            FlatView = new ObservableCollectionImpl<VariableProbeView>();
            Reset();
            m_Subscription = document.Probeset.AddCollectionChangedHandler((s, e) => Reset());
        }

        public HistoryLogDocument Document { get; private set; }

        public IParentInfo<object> ParentInfo { get; private set; }

        public IObservableList<VariableProbeView> FlatView { get; private set; }

        private void Reset()
        {
            FlatView.Clear();
            foreach (var probe in Document.Probeset.ToArray())
                FlatView.Add(new VariableProbeView(this, probe));
        }
    }

    /// <summary>
    /// A probe row of the history log editor: the probed variable's module, controller, namespace,
    /// path and type; copied as its probe, and a copied probe is pasted into the row's log.
    /// </summary>
    public class VariableProbeView : ViewModelBase, IChild<object>, ICopyPaste
    {
        public VariableProbeView(VariableProbeCollectionView collection, VariableProbe probe)
        {
            Probe = probe;
            ParentInfo = new ParentInfo { Parent = collection };
        }

        public VariableProbe Probe { get; private set; }

        public IParentInfo<object> ParentInfo { get; private set; }

        public string Module => Probe.ModuleName;
        public string TargetPlc => Probe.TargetPlcRef.GetName();
        public string Namespace
        {
            get
            {
                var variable = Probe.VariableRef.Element;
                if (variable == null)
                    return null;
                if (variable.Parent != null)
                    return variable.Parent.FullPath;
                return variable.GetNamespaceNoVersion();
            }
        }
        public string Path => Probe.VariableRef.GetFullPath();
        public string Type => Probe.Variable == null ? "-" : Probe.Variable.Type.GetFullNamePlain();

        public IRalrovoSerializable Copy() => (VariableProbe)Probe.Clone();

        public bool CanCopy() => true;

        public void Paste(IRalrovoSerializable o)
        {
            var log = ((VariableProbeCollectionView)ParentInfo.Parent).Document.Parent;
            var probes = HistoryLogProperties.Probes.Get(log).ToList();
            if (!probes.Contains((VariableProbe)o, VariableProbeEqualityComparer.Current))
            {
                probes.Add((VariableProbe)o);
                HistoryLogProperties.Probes.Set(log, probes);
            }
        }

        public bool CanPaste(IRalrovoSerializable o) => o is VariableProbe;
    }
}
