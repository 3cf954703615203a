/*
 * Wraps a code model variable for HMI lists. It exposes whether the HMI uses the variable and its
 * deferred import flag, both read from temporary properties on the variable. Changes to those two
 * properties on the variable are forwarded as change notifications for the matching view
 * properties. Two views are equal when they wrap equal variables, so duplicates collapse in
 * hash-based collections.
 */
using System;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.View;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel;
using RALROVO.SharkPLC.IDE.Definitions.Hmi.Base;

namespace RALROVO.SharkPLC.IDE.Views.HmiEditor
{
    public class HmiValuesView : ModelViewModel<VariableModel>, IEquatable<HmiValuesView>
    {
        public bool HmiUsed => HmiTemporaryProperties.HmiUsed.Get(WrappedItem);

        public bool? HmiImport => HmiTemporaryProperties.GetHmiImportDeferred(WrappedItem);

        public HmiValuesView(VariableModel o) : base("hmivaluesview", o) { }

        protected override void OnWrappedItemPropertyChanged(string propertyName)
        {
            if(propertyName == HmiTemporaryProperties.HmiUsed.Name)
                RaisePropertyChanged(nameof(HmiUsed));

            if(propertyName == HmiTemporaryProperties.HmiImport.Name)
                RaisePropertyChanged(nameof(HmiImport));
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as HmiValuesView);
        }

        public override int GetHashCode()
        {
            // A null wrapped item hashes through one shared object, so all views wrapping null
            // share a hash. This matches Equals, which treats two null items as equal.
            return (WrappedItem ?? m_NullHashCodeObject).GetHashCode();
        }

        private static object m_NullHashCodeObject = new object();
        public bool Equals(HmiValuesView other)
        {
            // Reference identity is checked first. Otherwise object.Equals compares the wrapped
            // items, which also covers null on either side.
            return this == other || (!(other is null) && object.Equals(other.WrappedItem, WrappedItem));
        }
    }
}
