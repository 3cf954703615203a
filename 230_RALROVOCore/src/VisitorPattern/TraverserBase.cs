/*
 * Holds the visitor and child selector that derived traversers use in RunOn; both are set only by
 * the constructor and neither is checked for null.
 */
using System;
using System.Collections.Generic;

namespace RALROVO.Core.VisitorPattern
{
	public abstract class TraverserBase : ITraverser
	{
		public Func<object, IEnumerable<object>> ChildSelector { get; private set; }

		public IVisitor Visitor { get; private set; }

		public TraverserBase(IVisitor visitor, Func<object, IEnumerable<object>> selector)
		{
			ChildSelector = selector;
			Visitor = visitor;
		}

		/// <summary>
		/// Run processing on object root
		/// </summary>
		/// <param name="root">Root object</param>
		public abstract void RunOn(object root);
	}
}
