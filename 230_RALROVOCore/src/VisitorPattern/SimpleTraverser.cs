/*
 * Walks an object graph depth first. Before each node it asks the visitor whether to descend, and
 * after each node it always notifies the visitor.
 */
using System;
using System.Collections.Generic;

namespace RALROVO.Core.VisitorPattern
{
	public class SimpleTraverser : TraverserBase
	{
		public SimpleTraverser(IVisitor visitor, Func<object, IEnumerable<Object>> selector)
			: base(visitor, selector)
		{
		}

		/// <summary>Over a data model graph: a node's children are its Successors.</summary>
		public SimpleTraverser(IVisitor visitor)
			: this(visitor, RALROVO.DataModel.VisitorPattern.DataModelTraversal.Successors)
		{
		}

		/// <summary>
		/// OnVisited runs even when OnVisiting returned false, so every node reached gets both
		/// calls; recursion depth equals graph depth.
		/// </summary>
		private void CastAndRecurse(Object root)
		{
			if (Visitor.OnVisiting(root))
			{
				foreach (Object child in ChildSelector(root))
					CastAndRecurse(child);
			}
			Visitor.OnVisited(root);
		}

		public override void RunOn(Object root)
		{
			CastAndRecurse(root);
		}



	}
}
