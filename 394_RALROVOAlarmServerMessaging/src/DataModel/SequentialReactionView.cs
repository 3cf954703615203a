/*
 * Presents a SequentialReactionModel in the UI. It lists its SendReactionModel successors sorted
 * by Delay. Whenever the model reports a change, it copies the repeat count, repeat delay, Id and
 * a type label from the model and refreshes the error state.
 */
using System;
using System.Linq;
using RALROVO.DataModel;
using RALROVO.DataModel.UndoRedo;
using Bindable.Linq;
using RALROVO.DataModel.Validation;

namespace RALROVO.AlarmServer.Messaging.DataModel
{
    public class SequentialReactionView : ViewBase
    {
        public SequentialReactionView(SequentialReactionModel  model) : base(model)
        {
            // Sorting by Delay lists the send steps in the order they are timed.
            Items = model.Successors.AsBindable().Cast<SendReactionModel>().OrderBy(x => x.Delay);
        }

        private int m_RepeatCount;
        public int RepeatCount
        {
            get { return m_RepeatCount; }
            set
            {
                m_RepeatCount = value;
                RaisePropertyChanged("RepeatCount");
            }
        }

        private TimeSpan m_RepeatDelay;

        public TimeSpan RepeatDelay
        {
            get { return m_RepeatDelay; }
            set
            {
                m_RepeatDelay = value;
                RaisePropertyChanged("RepeatDelay");
            }
        }


        protected override void OnWrappedItemPropertyChanged(string propertyName)
        {
            // Any entry in ErrorSet shows one generic children-error message; an empty set clears
            // HasError and resets Errors to null.
            if (ErrorSet.Count > 0)
            {
                HasError = true;
                Errors = Resources.ControlResources.ChildrenErrorPresenceMsg;
            }
            else
            {
                HasError = false;
                Errors = null;
            }
            SequentialReactionModel model = (SequentialReactionModel)WrappedItem;
            RepeatCount = model.RepeatCount;
            RepeatDelay = model.RepeatDelay;
            Type = Resources.ControlResources.SequentialReaction;
            Name = model.Id;
        }
    }
}
