using RALROVO.Core.Utility;

namespace RALROVO.ApplicationModel.View.Filtering
{
    /// <summary>
    /// A filter of view items: Filter tells whether a target passes; Name names the kind of
    /// filter and FullName the chain of filters below it.
    /// </summary>
    public abstract class FilterBase : PropertyChangedNotifierBase
    {
        protected string m_Name;

        public string Name
        {
            get { return m_Name; }
        }

        public virtual string FullName
        {
            get { return Name; }
        }

        public abstract bool Filter(object target);

        public override string ToString()
        {
            return FullName;
        }
    }
}
