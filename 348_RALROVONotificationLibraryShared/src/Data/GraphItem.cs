/*
 * A graph node: an Id, a GraphItemType that graph validation checks, an optional action and the
 * outgoing transitions leading to further nodes.
 */
namespace RALROVO.NotificationLibrary.Shared.Data
{
    using RALROVO.NotificationLibrary.Shared.Action;
    using System;
    using System.Collections.Generic;

    public class GraphItem : IDataWithId
    {
        /// <summary>
        /// Defaults to Start with an empty Id, which graph validation rejects.
        /// </summary>
        public GraphItem() : this(Guid.Empty, GraphItemType.Start)
        {
        }

        public GraphItem(Guid id, GraphItemType itemType)
        {
            // An empty list counts as a leaf for the repetition extension.
            this.Transitions = new List<Transition>();

            this.Id = id;
            this.ItemType = itemType;
        }

        public Guid Id { get; set; }

        public GraphItemType ItemType { get; set; }

        public Actions Action { get; set; }

        public List<Transition> Transitions { get; set; }

        public string Comment { get; set; }

        public override string ToString()
        {
            return string.Format("GraphItem:{0} ({1},{2}), Actions:{3} ({4})", this.Id, this.Comment, this.ItemType, this.Action?.Id, this.Action?.Comment);
        }
    }
}
