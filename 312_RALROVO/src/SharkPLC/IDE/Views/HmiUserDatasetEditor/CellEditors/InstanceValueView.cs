/*
 * Presents one commissioning value cell of a dataset instance. It asks the commissioning manager
 * for the segment that matches the target item, platform and instance model, shows its live value
 * and any pending write as display strings, and lazily builds a single-property editor when the
 * segment has a generic value property. Change notifications from the segment and its owner node
 * are re-raised under this view's own property names. UpdateCommissioningContext can be called
 * again to rebind, and each call first drops the old subscription and editor; Dispose does the
 * same teardown.
 */
using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.Definitions;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.View.SimplePropertyGrid;
using RALROVO.Core.Extensions;
using RALROVO.Core.Utility;
using RALROVO.SharkPLC.IDE.Definitions.DeployPlatformsModel;
using RALROVO.SharkPLC.IDE.Definitions.HmiCommissioningModel;
using RALROVO.SharkPLC.IDE.Definitions.HmiUserDatasetModel;
using System;

namespace RALROVO.SharkPLC.IDE.Views.HmiUserDatasetEditor.CellEditors
{
    public sealed class InstanceValueView : ViewModelBase, ICommissioningValueView, IDisposable
    {
        public InstanceValueView(Item target, DeployPlatform platform, InstanceModel model)
        {
            m_Model = model;
            UpdateCommissioningContext(target, platform);
        }

        #region ICommissioningValueView
        /// <summary>
        /// Item2 of the helper's result is the display string; with no segment, both type and value
        /// are passed as null.
        /// </summary>
        public string Value => CommissioningValueHelpers.GetDisplayValue(m_Segment?.Type, m_Segment?.Value).Item2;

        public string ValueToWrite => CommissioningValueHelpers.GetDisplayValue(m_Segment?.Type, m_Segment?.ValueToWrite).Item2;

        public IViewModel ValueEditor
        {
            get
            {
                if (m_ValueEditor == null)
                    return null;

                return m_ValueEditor.Value;
            }
        }

        /// <summary>
        /// A pending write exists exactly when ValueToWrite is non-null, and there is none when no
        /// segment is bound.
        /// </summary>
        public bool HasChange => m_Segment?.ValueToWrite != null;

        /// <summary>
        /// The segment's owner is cast to ICommissioningValueNode to read its status flags; with no
        /// segment this is false.
        /// </summary>
        public bool IsInCommError => m_Segment != null && ((ICommissioningValueNode)m_Segment.Owner).IsState(Definitions.HmiCommissioningModel.CommunicationModel.StatusFlags.IsCommError);

        /// <summary>
        /// The editor factory is created only when the segment exposes a generic value property, so
        /// that check also decides writability.
        /// </summary>
        public bool IsWritable => m_ValueEditor != null;

        public void UpdateCommissioningContext(Item target, DeployPlatform platform)
        {
            // Discard any existing model-view linkage
            DisposeHelpers.Cleanup(ref m_ValueSubscription);
            CleanupEditor();

            // Returns before fetching a segment or raising notifications; the previous editor and
            // subscription have already been cleared above.
            if (!m_Model.IsComposed)
                return;

            m_Segment = HmiCommissioningManager.Instance.Get(target, platform, m_Model);
            if (m_Segment != null)
            {
                if (CommissioningValueHelpers.TryGetGenericValueProperty(m_Segment, out var property))
                {
                    // Copying the field to a local makes the lambda use this segment, not whatever
                    // a later rebind stores in m_Segment.
                    var segment = m_Segment;
                    m_ValueEditor = new Lazy<IViewModel>(() => SimplePropertyGrid.GenerateSingle(segment, property, CommissioningValueHelpers.GenerateRules(segment, property)));
                }

                // Both handlers are combined into one disposable, so the single Cleanup at the top
                // of this method or in Dispose removes both.
                m_ValueSubscription = CompoundDisposable.Create(
                    m_Segment.AddPropertyChangedHandler(
                        (self, name) =>
                        {
                            // A change to Value maps to Value alone, while a change to
                            // ValueToWrite affects both HasChange and ValueToWrite; other names
                            // are ignored.
                            switch (name)
                            {
                                case nameof(self.Value):
                                    RaisePropertyChanged(nameof(Value));
                                    break;
                                case nameof(self.ValueToWrite):
                                    RaisePropertyChanged(nameof(HasChange));
                                    RaisePropertyChanged(nameof(ValueToWrite));
                                    break;
                            }
                        }),
                    ((ICommissioningValueNode)m_Segment.Owner).AddPropertyChangedHandler(
                        (self) => RaisePropertyChanged(nameof(IsInCommError)),
                        "Status"));
            }

            // Every exposed property is raised because the segment and editor may both have
            // changed, including to null.
            RaisePropertyChanged(nameof(Value));
            RaisePropertyChanged(nameof(ValueToWrite));
            RaisePropertyChanged(nameof(HasChange));
            RaisePropertyChanged(nameof(IsInCommError));
            RaisePropertyChanged(nameof(IsWritable));
            RaisePropertyChanged(nameof(ValueEditor));
        }

        public void Dispose()
        {
            // Discard model-view linkage
            DisposeHelpers.Cleanup(ref m_ValueSubscription);
            CleanupEditor();
        }
        #endregion

        #region Helpers
        /// <summary>
        /// The view is reset only if the lazy editor was already created, so teardown never builds
        /// an editor just to discard it.
        /// </summary>
        void CleanupEditor()
        {
            if (m_ValueEditor?.IsValueCreated == true && m_ValueEditor.Value is SimplePropertyView view)
            {
                view.ResetRulesAndTarget();
            }
            m_ValueEditor = null;
        }
        #endregion

        #region State
        private readonly InstanceModel m_Model;
        private Item m_Target;
        private DeployPlatform m_Platform;
        private ICommissioningValueSegment m_Segment;
        private IDisposable m_ValueSubscription;
        private IDisposable m_EditingModeChangedSubscription;
        #endregion

        private Lazy<IViewModel> m_ValueEditor;
    }
}
