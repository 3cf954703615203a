/*
 * Builds a tree of tag predicates. Leaf filters hold one merged tag set and test Any (shares a
 * tag), All (holds every tag) or Except (shares none); Or, And and Not combine child filters. Each
 * factory binds its private operation to m_Filter, Match calls that delegate, and children are
 * evaluated recursively through their own m_Filter.
 */
using System;
using System.Linq;


namespace RALROVO.Core.Logging
{
	public sealed class TraceTagsFilter
	{
		/// <summary>
		/// All of no tags: every set is a superset of the empty set, so Empty matches any tag set.
		/// </summary>
		public static readonly TraceTagsFilter Empty = TraceTagsFilter.All(TraceTags.Empty);
		private TraceTags m_Tags;
		private TagsFilterOperation m_Kind;
		private Func<TraceTags, bool> m_Filter;
		private TraceTagsFilter[] m_Children;

		private TraceTagsFilter() { }

		public bool Match( TraceTags tags)
		{
			return m_Filter(tags);
		}

		public static TraceTagsFilter Any(TraceTags t1, params TraceTags[] tags)
		{
			// Example: Any("build", "search", "deploy") merges the tags into {build, search,
			// deploy}, so Match succeeds for any set containing deploy.
			var ret = new TraceTagsFilter { m_Tags = t1.UnionWith(TraceTags.Union( tags)) };
			ret.m_Filter = ret.AnyOperation;
			return ret;
		}

		public static TraceTagsFilter All(TraceTags t1, params TraceTags[] tags)
		{
			var ret = new TraceTagsFilter { m_Tags = t1.UnionWith(TraceTags.Union(tags)) };
			ret.m_Filter = ret.AllOperation;
			return ret;
		}

		public static TraceTagsFilter Except(TraceTags t1, params TraceTags[] tags)
		{
			var ret = new TraceTagsFilter { m_Tags = t1.UnionWith(TraceTags.Union(tags)) };
			ret.m_Filter = ret.ExceptOperation;
			return ret;
		}

		public static TraceTagsFilter Or(TraceTagsFilter t1, TraceTagsFilter t2, params TraceTagsFilter[] tags)
		{
			var ret = new TraceTagsFilter();
			ret.m_Kind = TagsFilterOperation.Or;
			// The extra filters come first, followed by t1 and t2. Any stops at the first child
			// that matches.
			ret.m_Children = tags.Concat(new[] { t1, t2 }).ToArray();
			ret.m_Filter = ret.OrOperation;
			return ret;
		}

		public static TraceTagsFilter And(TraceTagsFilter t1, TraceTagsFilter t2, params TraceTagsFilter[] tags)
		{
			var ret = new TraceTagsFilter();
			ret.m_Kind = TagsFilterOperation.And;
			ret.m_Children = tags.Concat(new[] { t1, t2 }).ToArray();
			// All stops at the first child that fails.
			ret.m_Filter = ret.AndOperation;
			return ret;
		}

		public static TraceTagsFilter Not(TraceTagsFilter t1)
		{
			var ret = new TraceTagsFilter();
			ret.m_Kind = TagsFilterOperation.Not;
			ret.m_Children = new[] { t1 };
			ret.m_Filter = ret.NotOperation;
			return ret;
		}


		private bool AnyOperation(TraceTags tags)
		{
			return tags.Overlaps(this.m_Tags);
		}

		private bool AllOperation(TraceTags tags)
		{
			return tags.IsSupersetOf(this.m_Tags);
		}

		private bool ExceptOperation(TraceTags tags)
		{
			// Except with no tags matches everything, because nothing overlaps an empty set.
			return !AnyOperation(tags);
		}

		private bool OrOperation(TraceTags tags)
		{
			return m_Children.Any(c => c.m_Filter(tags));
		}

		private bool AndOperation(TraceTags tags)
		{
			return m_Children.All(c => c.m_Filter(tags));
		}

		private bool NotOperation(TraceTags tags)
		{
			// Not holds exactly one child, so this is the plain negation of that child's result.
			return !m_Children.Any(c => c.m_Filter(tags));
		}

		private enum TagsFilterOperation
		{
			None,
			Or,
			And,
			Not
		}
	}
}
