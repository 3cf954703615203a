namespace RALROVO.ApplicationModel.Definitions.CompositionAttributes
{
    public partial class TaskAttribute
    {
        /// <summary>
        /// A serialized task after one task, at a position in the scheduler's order: the deploy tasks of
        /// 255, 265, 315, 320, 323 (positional) and 417 (named: parent:, schedulerPosition:).
        /// </summary>
        public TaskAttribute(string id, bool serialized, string parent, int schedulerPosition)
            : this(id, serialized, new[] { parent })
        {
            Order = schedulerPosition;
        }
    }
}
