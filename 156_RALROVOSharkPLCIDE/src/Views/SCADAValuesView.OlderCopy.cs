/*
 * Wraps a VariableModel for display, exposing its deferred SCADA import flag and re-raising that
 * flag's change notification. Equality and hashing follow the wrapped model.
 */
using RALROVO.ApplicationModel.View;
using RALROVO.SharkPLC.IDE.Definitions;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel;
using System;

namespace RALROVO.SharkPLC.IDE.Views
{
    public class SCADAValuesView : ModelViewModel<VariableModel>, IEquatable<SCADAValuesView>
    {
        public bool SCADAImport => SCADATemporaryProperties.GetSCADAImportDeferred(WrappedItem);

        public SCADAValuesView(VariableModel variableModel) : base(nameof(SCADAValuesView), variableModel)
        {
        }

        protected override void OnWrappedItemPropertyChanged(string propertyName)
        {
            // Only the SCADAImport temporary property is forwarded here, under this view's own
            // property name.
            if (propertyName == SCADATemporaryProperties.SCADAImport.Name)
                RaisePropertyChanged(nameof(SCADAImport));
        }
        private static Object m_NullHashCodeObject = new Object();

        #region IEquatable Members

        public override bool Equals(Object obj)
        {
            return Equals(obj as SCADAValuesView);
        }

        public override int GetHashCode()
        {
            // A null wrapped item hashes via one shared object, so all such views share a hash,
            // matching Equals treating two nulls as equal.
            return (WrappedItem ?? m_NullHashCodeObject).GetHashCode();
        }

        public bool Equals(SCADAValuesView other)
        {
            // A null other gives false; otherwise Object.Equals compares the models, tolerating
            // nulls.
            return ReferenceEquals(this, other) || !ReferenceEquals(other, null) && Object.Equals(other.WrappedItem, WrappedItem);
        }
        #endregion
    }
}
