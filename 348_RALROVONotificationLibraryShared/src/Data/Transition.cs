/*
 * A graph edge carrying an Id, an optional Condition and the Item it leads to; graph validation
 * rejects a missing Id or Item.
 */
namespace RALROVO.NotificationLibrary.Shared.Data
{
    using RALROVO.NotificationLibrary.Shared.Condition;
    using System;

    public class Transition : IDataWithId
    {
        /// <summary>
        /// An empty Id and a null Item fail graph validation until both are set.
        /// </summary>
        public Transition() : this(Guid.Empty, null, null)
        {
        }

        public Transition(Guid id, ICondition cond, GraphItem item)
        {
            this.Id = id;
            this.Condition = cond;
            this.Item = item;
        }

        public Guid Id { get; set; }

        public ICondition Condition { get; set; }

        public GraphItem Item { get; set; }

        public string Comment { get; set; }

        public override string ToString()
        {
            return string.Format("Trans:{0} ({1}), GraphItem:{2} ({3})", this.Id, this.Comment, this.Item?.Id, this.Item?.Comment);
        }
    }
}
