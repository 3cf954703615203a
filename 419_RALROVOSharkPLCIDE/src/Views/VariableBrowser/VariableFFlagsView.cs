/*
 * Wraps a VariableFlagsModel for binding. It exposes the model's current Value, the pending
 * ValueToWrite that the view can edit, and HasChange, which is true while the two differ.
 */
using RALROVO.ApplicationModel.View;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel;

namespace RALROVO.SharkPLC.IDE.Views.VariableBrowser
{
    public class VariableFFlagsView : ModelViewModel<VariableFlagsModel>
    {
        public int Value
        {
            get
            {
                return this.WrappedItem.Value;
            }
        }

        public int ValueToWrite
        {
            get
            {
                return this.WrappedItem.ValueToWrite;
            }
            set
            {
                this.WrappedItem.ValueToWrite = value;
            }
        }

        public bool HasChange
        {
            get
            {
                // For example, a Value of 4 and a ValueToWrite of 6 give true; once both are 6 it
                // is false.
                return this.WrappedItem.ValueToWrite != this.WrappedItem.Value;
            }
        }

        public VariableFFlagsView(VariableFlagsModel model) :
            base("valueview", model)
        {
        }

        protected override void OnWrappedItemPropertyChanged(string propertyName)
        {
            base.RaisePropertyChanged(propertyName);

            // HasChange is computed rather than stored, so it has to be raised again whenever
            // either of its two inputs changes.
            if (propertyName == "ValueToWrite" || propertyName == "Value")
            {
                base.RaisePropertyChanged("HasChange");
            }
        }
    }
}
