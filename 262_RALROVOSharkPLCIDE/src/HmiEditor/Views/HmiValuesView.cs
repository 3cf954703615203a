/*
 * Wraps a variable model for the HMI editor, exposes whether it is HMI-accessible, and reports
 * changes of that flag as HmiUsed; views wrapping equal models are equal and hash alike.
 */
using RALROVO.ApplicationModel.View;
using RALROVO.SharkPLC.IDE.Definitions;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel;
using RALROVO.SharkPLC.IDE.Definitions.Hmi.Base;
using System;

namespace RALROVO.SharkPLC.IDE.HmiEditor.Views
{
    /// <summary>
    /// View type for variables in the hmi editor.
    /// </summary>
    public class HmiValuesView : ModelViewModel<VariableModel>, IEquatable<HmiValuesView>
    {
        #region Public Properties
        /// <summary>
        /// Determines whether this is an Hmi-accessible variable.
        /// </summary>
        public bool HmiUsed { get { return HmiTemporaryProperties.HmiUsed.Get(WrappedItem); } }
        #endregion
        #region Constructors
        public HmiValuesView(VariableModel o)
            :
            base("hmivaluesview", o)
        {
        }
        #endregion

        #region Protected Functions
        /// <summary>
        /// React to property changes in wrapped model.
        /// </summary>
        /// <param name="propertyName">Name of changed property</param>
        protected override void OnWrappedItemPropertyChanged(string propertyName)
        {
            // Only a change of the HmiUsed property is forwarded; other names are ignored.
            if (propertyName == HmiTemporaryProperties.HmiUsed.Name)
            {
                RaisePropertyChanged("HmiUsed");
            }
        }
        #endregion

        #region Equality and Hashing
        public override bool Equals(object obj)
        {
            // An argument of another type becomes null through as, so the result is false.
            return Equals(obj as HmiValuesView);
        }
        public override int GetHashCode()
        {
            // Every view with a null model shares one static object's hash, keeping hashing
            // consistent with Equals.
            return (WrappedItem ?? m_NullHashCodeObject).GetHashCode();
        }
        public bool Equals(HmiValuesView other)
        {
            // A null other is never equal; otherwise object.Equals compares the models, returning
            // true when both are null.
            return ReferenceEquals(this, other)
                || (!ReferenceEquals(other, null) && object.Equals(other.WrappedItem, WrappedItem));
        }

        private static object m_NullHashCodeObject = new object();
        #endregion
    }
}
