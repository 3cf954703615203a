namespace RALROVO.SharkPLC.IDE.Definitions.Hmi.Base
{
    abstract public partial class HmiUsedHelper<TRefer, TTarget>
    {
        /// <summary>
        /// (this part of the class never came; written from its subclasses and its callback): the helper of
        /// one reference, its target known at first when given; it follows the reference's changes (the subclasses
        /// react when its element changes) until disposed.
        /// </summary>
        protected HmiUsedHelper(TRefer refer, TTarget target = null)
        {
            m_Reference = refer;
            m_TargetCache = target;
            if (m_Reference != null)
                m_Reference.PropertyChanged += PropertyChangedCallback;
        }

        protected override void OnDisposing()
        {
            if (m_Reference != null)
                m_Reference.PropertyChanged -= PropertyChangedCallback;
        }
    }
}
