/*
 * Base for status detail view models that wrap a model of type T: Name raises a change
 * notification through DoPropertyChange, Description and Details are plain settable properties,
 * and the base receives the key "info".
 */
using RALROVO.ApplicationModel.View;

namespace RALROVO.SharkPLC.IDE.Views.ControllerState
{
    public class StatusInfoViewBase<T> : ModelViewModel<T>, IStatusItemInfoView  where T : class
    {
        private string m_Name;

        public string Name
        {
            get { return m_Name; }
            protected set
            {
                base.DoPropertyChange<string>(ref this.m_Name, "Name", value);
            }
        }

        public string Description { get; protected set; }

        public string Details { get; protected set; }

        public StatusInfoViewBase(T model) : base("info", model)
        {
        }

    }
}
