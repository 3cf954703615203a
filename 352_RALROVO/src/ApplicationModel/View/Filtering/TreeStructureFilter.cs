/*
 * Makes a child filter aware of tree structure. TreeStructureFilter keeps an item that matches,
 * has a matching descendant, or optionally has a matching ancestor. It caches each item's result
 * per run counter, which rises whenever the child filter's properties change, and can set
 * ExpandAllowed. TreeStructureFilterEx recomputes per-item flags for a whole tree from its root
 * when an item's stored counter lags. It shows items that match, contain matches, or that the user
 * expanded, or whose parent the user expanded.
 */
using System;
using System.ComponentModel;
using System.Windows.Controls;

using RALROVO.Core.Extensions;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;

namespace RALROVO.ApplicationModel.View.Filtering
{
	public class TreeStructureFilter : ChildFilterBase
	{
		private bool m_ParentOverChild;
		// determines whether the TreeStructureFilter implementation will change the IsExpanded-Flag of
		// the IExpandable-class (should be used in most cases)
		private bool m_ModifyExpandFlag;
		private bool m_RespectIsExpandedFlag;

		/// <summary>
		/// Compared with each item's cached Run; incrementing it invalidates every cached result at
		/// once.
		/// </summary>
		private int m_Run;

		/// <summary>
		/// Per-target cache holder; the factory supplies a FilterResultCache whose Run of -1
		/// differs from m_Run's initial 0, so an item's first check misses.
		/// </summary>
		private static readonly PropertyDefinitionBase<FilterResultCache> m_InternalProperty = new SimplePropertyDefinition<FilterResultCache>(
			"A69E729F-E5AA-4DFE-8538-DDE0CDB8B715",
			null,
			x => new FilterResultCache(),
			false,
			false,
			PropertyFlags.CategoryInternal );


		public TreeStructureFilter( FilterBase child )
			:base( child )
		{
			// Defaults: matching ancestors make an item visible, ExpandAllowed is left alone and
			// IsExpanded is ignored.
			m_ParentOverChild = true;
			m_ModifyExpandFlag = false;
			m_RespectIsExpandedFlag = false;
			m_Name = "[TREESTRUCTUREFILTER]";
		}

		public TreeStructureFilter( FilterBase child, TreeStructureFilterAbilities abilities )
			: base( child )
		{
			m_ParentOverChild = ( abilities & TreeStructureFilterAbilities.ParentOverChild ) != 0;
			m_ModifyExpandFlag = ( abilities & TreeStructureFilterAbilities.ModifyExpandFlag ) != 0;
			m_RespectIsExpandedFlag = ( abilities & TreeStructureFilterAbilities.RespectIsExpandedFlag ) != 0;
			m_Name = "[TREESTRUCTUREFILTER]";
		}

		protected override void OnChildFilterPropertyChanged( object sender, PropertyChangedEventArgs e )
		{
			++m_Run;
		}

		public override bool Filter( object target )
		{
			return FilterChildren( target );
		}

		private bool FilterChildren( object target )
		{
			IExpandable item = target as IExpandable;
			bool modifyFlag = item != null && m_ModifyExpandFlag;
			bool hasIsExpanded = item != null && m_RespectIsExpandedFlag;
			ICompoundView<IViewModel> cv = target as ICompoundView<IViewModel>;

			var cache = m_InternalProperty.Get( target );
			// A hit returns the result stored earlier in the same run, which may already include
			// matches found among descendants or ancestors.
			var result = cache.Run == m_Run ? cache.Result : base.Filter( target );
			cache.Run = m_Run;
			cache.Result = result;

			// Without flag handling a direct match ends here; with it, children are still visited
			// so ExpandAllowed can be set.
			if(result && !modifyFlag)
				return true;

			if(modifyFlag)
				item.ExpandAllowed = false;

			if (cv != null)
			{
				//if result is false and m_ModifyExpandFlag is true, then we need to know if children can be expanded
				if(modifyFlag || !result)
				{
				//if expanding is only allowed when IsExpanded is true, then we must check the flag
					if(!hasIsExpanded || item.IsExpanded)
					{
						// The first descendant that passes makes this item pass too and ends the
						// loop, leaving the remaining children unvisited.
						foreach (var child in cv.Children)
						{
							if(FilterChildren(child))
							{
								cache.Result = true;
								if(modifyFlag)
									item.ExpandAllowed = true;
								return true;
							}
						}
					}
				}
			}

			// A direct match with no passing child still passes, with ExpandAllowed left false.
			if (result)
				return true;

			// if parents should also be accepted, then go on
			if( m_ParentOverChild && target is IChild<object> )
			{
				// Ancestors are tested with the child filter itself; the first match marks both
				// its cache and this item's as passing for the current run.
				foreach( var p in (target as IChild<object>).Parents() )
				{
					if( base.Filter( p ) )
					{
						//filter this parent and all children, it could be expanded
						var parentCache = m_InternalProperty.Get( p );
						parentCache.Result = true;
						parentCache.Run = m_Run;
						cache.Result = true;

						// Uses the field rather than modifyFlag, since this item need not be
						// expandable for the parent to be.
						if( m_ModifyExpandFlag && p is IExpandable )
						{
							( p as IExpandable ).ExpandAllowed = true;
						}
						return true;
					}
				}
			}

			return false;
		}

		private class FilterResultCache
		{
			public FilterResultCache()
			{ }

			public bool Result;
			public Int32 Run = -1;
		}
	}

	/// <summary>
	/// Per-item state for TreeStructureFilterEx: the counter value the flags belong to, whether the
	/// item matches, and whether it is expanded by the user or because something below it matches.
	/// </summary>
	public class TreeStructureFilterItemFlags
	{
		public TreeStructureFilterItemFlags()
		{
			ChangeCounter = -1;
			FilterResult = false;
			ExpandByUser = false;
			ExpandByFilter = false;
		}

		/// <summary>
		/// The flags given at once (from 419's VariableView, which passes the defaults above:
		/// three false flags and -1, the bools in the order the parameterless constructor sets them).
		/// </summary>
		public TreeStructureFilterItemFlags(bool filterResult, bool expandByUser, bool expandByFilter, int changeCounter)
		{
			FilterResult = filterResult;
			ExpandByUser = expandByUser;
			ExpandByFilter = expandByFilter;
			ChangeCounter = changeCounter;
		}

		public int ChangeCounter;
		public bool FilterResult;
		public bool ExpandByUser;
		public bool ExpandByFilter;
	}

	public static class TreeStructureFilterItemFlagsExtensions
	{
		/// <summary>
		/// The accessors tolerate null: getters return false, or -1 for the counter, and setters do
		/// nothing.
		/// </summary>
		public static bool GetFlag_ExpandByUser(this ITreeStructureFilterItem<object> tsfItem)
		{
			if (tsfItem == null)
				return false;

			return TreeStructureFilterEx.ItemFlagsProperty.Get(tsfItem).ExpandByUser;
		}

		public static void SetFlag_ExpandByUser(this ITreeStructureFilterItem<object> tsfItem, bool value)
		{
			if (tsfItem != null)
				TreeStructureFilterEx.ItemFlagsProperty.Get(tsfItem).ExpandByUser = value;
		}

		public static bool GetFlag_ExpandByFilter(this ITreeStructureFilterItem<object> tsfItem)
		{
			if (tsfItem == null)
				return false;

			return TreeStructureFilterEx.ItemFlagsProperty.Get(tsfItem).ExpandByFilter;
		}

		public static void SetFlag_ExpandByFilter(this ITreeStructureFilterItem<object> tsfItem, bool value)
		{
			if (tsfItem != null)
				TreeStructureFilterEx.ItemFlagsProperty.Get(tsfItem).ExpandByFilter = value;
		}

		public static bool GetFlag_FilterResult(this ITreeStructureFilterItem<object> tsfItem)
		{
			if (tsfItem == null)
				return false;

			return TreeStructureFilterEx.ItemFlagsProperty.Get(tsfItem).FilterResult;
		}

		public static void SetFlag_FilterResult(this ITreeStructureFilterItem<object> tsfItem, bool value)
		{
			if (tsfItem != null)
				TreeStructureFilterEx.ItemFlagsProperty.Get(tsfItem).FilterResult = value;
		}

		public static int GetFlag_ChangeCounter(this ITreeStructureFilterItem<object> tsfItem)
		{
			if (tsfItem == null)
				return -1;

			return TreeStructureFilterEx.ItemFlagsProperty.Get(tsfItem).ChangeCounter;
		}

		public static void SetFlag_ChangeCounter(this ITreeStructureFilterItem<object> tsfItem, int value)
		{
			if (tsfItem != null)
				TreeStructureFilterEx.ItemFlagsProperty.Get(tsfItem).ChangeCounter = value;
		}
	}

	public class TreeStructureFilterEx : ChildFilterBase
	{
		/// <summary>
		/// Fresh flags carry counter -1, which differs from the filter's starting ChangeCounter of
		/// 0, so every item starts out stale.
		/// </summary>
		internal static readonly PropertyDefinitionBase<TreeStructureFilterItemFlags> ItemFlagsProperty = new SimplePropertyDefinition<TreeStructureFilterItemFlags>(
			"TreeStructureFilter.ItemFlagsProperty",
			null,
			x => new TreeStructureFilterItemFlags(),
			false,
			false,
			PropertyFlags.CategoryInternal);

		public int ChangeCounter;


		public TreeStructureFilterEx( FilterBase child )
			: base( child )
		{
			m_Name = "[TREESTRUCTUREFILTER2]";
		}

		public override bool Filter( object target )
		{
			ITreeStructureFilterItem<object> tsfItem = target as ITreeStructureFilterItem<object>;

			if (tsfItem == null)
				return false;

			// A single stale item causes the whole tree to be recomputed from its root, refreshing
			// all its items for the same counter.
			if (tsfItem.GetFlag_ChangeCounter() != ChangeCounter)
			{
				ITreeStructureFilterItem<object> rootItem = GetRootItem(tsfItem);
				ProcessItem(rootItem);
			}

			ITreeStructureFilterItem<object> parentItem = tsfItem.ParentInfo.Parent as ITreeStructureFilterItem<object>;

			// For a root item the parent is null, and the null-tolerant getter then yields false.
			return tsfItem.GetFlag_FilterResult() || tsfItem.GetFlag_ExpandByFilter() ||
					tsfItem.GetFlag_ExpandByUser() || parentItem.GetFlag_ExpandByUser();
		}

		/// <summary>
		/// Post-order walk: children come first so ExpandByFilter can record whether anything below
		/// matches. It returns true when this item or anything below it matches.
		/// </summary>
		private bool ProcessItem(object item)
		{
			bool hasSubitemsFiltered = false;

			ITreeStructureFilterItem<object> tsfItem = item as ITreeStructureFilterItem<object>;
			var parentItem = tsfItem.ParentInfo.Parent as ITreeStructureFilterItem<object>;
			var cv = item as ICompoundView<IViewModel>;

			if (cv != null)
			{
				foreach (var child in cv.Children)
				{
					// |= still evaluates every child after one returns true, so all flags in the
					// subtree get refreshed.
					hasSubitemsFiltered |= ProcessItem(child);
				}
			}

			tsfItem.SetFlag_ChangeCounter(ChangeCounter);
			tsfItem.SetFlag_ExpandByFilter(hasSubitemsFiltered);
			tsfItem.SetFlag_FilterResult(base.Filter(item));

			return tsfItem.GetFlag_FilterResult() || tsfItem.GetFlag_ExpandByFilter();
		}

		private ITreeStructureFilterItem<object> GetRootItem(ITreeStructureFilterItem<object> currentItem)
		{
			ITreeStructureFilterItem<object> parentItem;

			do
			{
				parentItem = currentItem.ParentInfo.Parent as ITreeStructureFilterItem<object>;
				if (parentItem != null)
					currentItem = parentItem;
			}
			while (parentItem != null);

			return currentItem;
		}

        protected override void OnChildFilterPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            ChangeCounter++;
            base.OnChildFilterPropertyChanged(sender, e);
        }
	}
}
