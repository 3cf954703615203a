/*
 * Tracks communication and priority timestamps for one variable on one controller and notifies
 * listeners when they change. Each instance lives as a property on a VariableRuntimeInfo.
 * GetCreate fetches it through that property, while TryGetExisting refuses when the runtime info's
 * value model still holds its default value. UpdateLastCommunicated moves a new time down the
 * variable's children before setting its own field.
 */
using System;
using System.Linq;

using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Utility;

using RALROVO.SharkPLC.IDE.Definitions.CodeModel.Service;

namespace RALROVO.SharkPLC.IDE.Definitions.CodeModel {

    public sealed class StampModel : PropertyChangedNotifierBase {

        /// <summary>
        /// Written only by UpdateLastCommunicated, so the public property has no setter.
        /// </summary>
        DateTime m_LastCommunicated;
        DateTime m_PriorityStamp;
        DateTime m_MaxChildrenPriorityStamp;
            
        public DateTime LastCommunicated {
            get {
                return m_LastCommunicated;
            }
        }

        public DateTime PriorityStamp {
            get {
                return m_PriorityStamp;
            }

            set {
                DoPropertyChange(ref m_PriorityStamp, nameof(PriorityStamp), value);
            }
        }

        public DateTime MaxChildrenPriorityStamp {
            get {
                return m_MaxChildrenPriorityStamp;
            }
            set {
                DoPropertyChange(ref m_MaxChildrenPriorityStamp, nameof(MaxChildrenPriorityStamp), value);
            }
        }

        /// <summary>
        /// Instances come from the factory of the StampModel property definition rather than from
        /// outside callers.
        /// </summary>
        internal StampModel() {
        }

        public void UpdateLastCommunicated(VariableModel variable, Item controller, DateTime lastCommunicated) {
            // An unchanged time stops here, so neither this stamp nor any child is touched again.
            if (lastCommunicated == m_LastCommunicated) {
                return;
            }

            if (variable.Count > 0) {
                foreach (VariableModel child in variable.Children.OfType<VariableModel>()) {
                    StampModel stampModel;

                    // Only children whose stamp already exists are updated; a child without one is
                    // skipped, not created.
                    if (TryGetExisting(child, controller, out stampModel)) {
                        stampModel.UpdateLastCommunicated(child, controller, lastCommunicated);
                    }
                }
            }

            // Set after the children, so the parent's change notification follows theirs.
            DoPropertyChange(ref m_LastCommunicated, nameof(LastCommunicated), lastCommunicated);
        }

        public static StampModel GetCreate(Item controller, VariableModel variableModel) {
            return GetCreate(RuntimeInfoManager.Current.Get(controller, variableModel));
        }

        public static StampModel GetCreate(VariableRuntimeInfo variableRuntimeInfo) {
            // A missing runtime info gives null instead of a stamp.
            if (variableRuntimeInfo == null) {
                return null;
            }

            return VariableRuntimeInfoPropertiesDebug.StampModel.Get(variableRuntimeInfo);
        }

        public static bool TryGetExisting(VariableModel variable, Item controller, out StampModel existing) {
            VariableRuntimeInfo runtimeInfo;

            if (RuntimeInfoManager.Current.TryGetExisting(variable, controller, out runtimeInfo)) {
                return TryGetExisting(runtimeInfo, out existing);
            }

            existing = null;
            return false;
        }

        public static bool TryGetExisting(VariableRuntimeInfo variableRuntimeInfo, out StampModel existing) {
            existing = null;

            // A value model still at its default counts as no stamp; returning here avoids calling
            // Get.
            if (VariableRuntimeInfoProperties.VariableValueModel.HasDefaultValue(variableRuntimeInfo)) {
                return false;
            }

            existing = VariableRuntimeInfoPropertiesDebug.StampModel.Get(variableRuntimeInfo);
            return true;
        }
    }
}
