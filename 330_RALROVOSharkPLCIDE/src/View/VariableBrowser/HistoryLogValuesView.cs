/*
 * View model over a VariableModel that exposes whether the variable is used in a history log, read
 * through a temporary property. It re-raises change notification when that property changes on the
 * wrapped item. Equality and hashing follow the wrapped item, so two views of the same
 * VariableModel count as equal in sets and dictionaries.
 */
using System;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.View;
using RALROVO.Core.Gettext;
using RALROVO.SharkPLC.IDE.Definitions;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel;

namespace RALROVO.SharkPLC.IDE.View.VariableBrowser
{
    public class HistoryLogValuesView : ModelViewModel<VariableModel>,
                                        IEquatable<HistoryLogValuesView>
    {
        public bool UsedInHistoryLog
        {
            get { return HistoryTemporaryProperties.UsedInHistoryLog.Get(this.WrappedItem); }
        }

        public HistoryLogValuesView(VariableModel variableModel)
            : base("HistoryLogValuesView", variableModel)
        {
            
        }

        protected override void OnWrappedItemPropertyChanged(string propertyName)
        {
            // Only changes to the UsedInHistoryLog property are forwarded. Other wrapped-item
            // changes raise nothing here.
            if (propertyName == HistoryTemporaryProperties.UsedInHistoryLog.Name)
                RaisePropertyChanged(() => this.UsedInHistoryLog);
        }

        #region IEquatable<HistoryLogValuesView>

        public override bool Equals(object obj)
        {
            return this.Equals(obj as HistoryLogValuesView);
        }

        public override int GetHashCode()
        {
            // A null wrapped item uses the hash of one shared static object. All such views
            // therefore hash alike, which matches Equals treating two null wrapped items as equal.
            return (this.WrappedItem ?? m_NullHashCodeObject).GetHashCode();
        }

        public bool Equals(HistoryLogValuesView other)
        {

            if (ReferenceEquals(this, other))
                return true;

            if (other == null)
                return false;

            return object.Equals(other.WrappedItem, this.WrappedItem);
        }

        static object m_NullHashCodeObject = new object();

        #endregion
    }
}
