/*
 * Solution-tree folder node that groups the solution's HMI projects of kind Library. It reads and
 * stores its expanded state in a solution property. When expanded, it inserts itself and its
 * children into the SolutionDocumentView's FlatView. While selected, its lookup is attached to
 * that view's lookup. Copy, paste and delete are all refused through their Can methods.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Bindable.Linq;
using RALROVO.ApplicationModel.Definitions.Commands;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using RALROVO.Controls.Wpf;
using RALROVO.Core;
using RALROVO.Core.Extensions;
using RALROVO.Core.Extensions.Extensions;
using RALROVO.Core.Gettext;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.SharkPLC.IDE.Views.SolutionTree;
using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.Lookup;
using RALROVO.ApplicationModel.View;
using RALROVO.SharkPLC.IDE.Definitions;

namespace RALROVO.SharkPLC.IDE.Hmi.Base.Views
{
	public class HmiLibrariesView :
		ModelCollectionViewModel<Item, ISolutionItemView>,
		ISolutionItemView
	{
		private LookupBase m_Lookup;
		private int m_AbsoluteOrder;
		private bool m_IsExpanded;
		private IDisposable m_Subscription2;

		/// <summary>
		/// (the folder's constructor never came; written from its members, as 419's solution-tree item
		/// views are made): the solution's HMI projects of kind Library, each shown by the view registered for it
		/// under "default"; the expanded state taken from the solution; its lookup, its children watch set up.
		/// </summary>
		public HmiLibrariesView(Item solution) : base("default")
		{
			ParentInfo = new ParentInfo();
			// Uses SolutionDocumentView's shared counter, so order numbers stay unique among all
			// solution-tree item views.
			m_AbsoluteOrder = System.Threading.Interlocked.Increment(ref SolutionDocumentView.ABSOLUTE_ORDER_COUNTER);
			m_Lookup = GlobalContext.LookupManager.GetLookup(this);
			// Keeps children of type "hmi_project" whose kind property is Library; a null solution
			// leaves ModelCollection null.
			ModelCollection = solution?.Children.AsBindable().Where(x => x is Item i && i.IsItem("hmi_project") && HmiProjectProperties.HmiProjectKindProperty.Get(i) == HmiProjectKind.Library).Select(x => (Item)x);
			// A null solution starts collapsed; otherwise the stored flag is used, which defaults
			// to true by its definition.
			m_IsExpanded = solution != null && IsHmiLibrariesExtendedProperty.Get(solution);
			ChildrenCreated = OnChildrenCreated;
			InitIcon();
		}

		#region IViewModel Members

		public string AutomationId { get { return "HmiLibrariesView"; } }

		#endregion
		
		#region ISolutionItemView Members
		/// <summary>
		/// Stored per solution with default true, and flagged for both the registry and the
		/// solution file.
		/// </summary>
		[ItemDefinition]
		[Definition("solution")]
		public static readonly SimplePropertyDefinition<bool> IsHmiLibrariesExtendedProperty =
			PropertyDefinitions.DefineSimple("IsHmiLibrariesExtended", true, null, PropertyFlags.COMMON |
				PropertyFlags.REGISTRY | PropertyFlags.SOLUTION_FILE);


		public string Name => GT._("HMI library");

		public string NamePostfix => null;

		public virtual string Note => null;

		public virtual bool Enabled => true;

		public bool EditNameMode => false;

		/// <summary>
		/// The setter discards the value; together with EditNameMode false, the name is not
		/// editable.
		/// </summary>
		public string EditName { get { return Name; } set { } }
		public BitmapSource Icon { get; protected set; }

		public SolidColorBrush IconColorOverlay => null;

		public BitmapSource OverlayIcon => null;


		private void OnChildrenCreated()
		{
		}

		private void InitIcon()
		{
			// Reads the Icon0 metadata of the runtime type, so a subclass picks up its own icon
			// attribute.
			string iconPath = MetadataProperties.Icon0.Get(GetType()) as string;
			Icon = BitmapHelpers.TryGetBitmapImage(iconPath);
		}

		protected override void OnSelected()
		{
			var predecessor = this.GetPredecessor<SolutionDocumentView>();
			// The lookup is attached to the solution document view's lookup only while selected,
			// and detached again in OnDeselected.
			GlobalContext.LookupManager.GetLookup(predecessor, true).AddChild(m_Lookup);
		}

		protected override void OnDeselected()
		{
			var predecessor = this.GetPredecessor<SolutionDocumentView>();
			GlobalContext.LookupManager.GetLookup(predecessor, true).RemoveChild(m_Lookup);
		}

		#endregion

		#region IFlatViewItem<ISolutionItemView> Members

		public IParentInfo<object> ParentInfo { get; private set; }

		public int Depth
		{
			get
			{
				// Fixed step of 22 per level, e.g. under a depth-0 parent this node has depth 22.
				return (ParentInfo.Parent is ITreeOrder<object>)
					? (ParentInfo.Parent as ITreeOrder<object>).Depth + 22
					: 0;
			}
		}

		public int AbsoluteOrder { get { return m_AbsoluteOrder; } }

		public bool ExpandAllowed { get; set; }

		/// <summary>
		/// Enumerates all children on each read.
		/// </summary>
		public bool IsExpandable => (Children.Count()) > 0;

		public bool IsExpanded
		{
			get { return m_IsExpanded; }
			set
			{
				var root = this.GetPredecessor<SolutionDocumentView>();
				// Without a SolutionDocumentView ancestor, the new value is not stored at all;
				// otherwise it is also saved into the solution item's property.
				if ((root != null) && (m_IsExpanded != value))
				{
					IsHmiLibrariesExtendedProperty.Set(root.WrappedItem, value);
					if (value)
					{
						// AddVisibleChildren does not check IsExpanded here, so it is safe to call
						// before the flag flips; on collapse the flag clears first and the
						// children are removed afterwards.
						AddVisibleChildren(root);
						DoPropertyChange( ref m_IsExpanded, "IsExpanded", value);
					}
					else
					{
						DoPropertyChange( ref m_IsExpanded, "IsExpanded", value);
						RemoveVisibleChildren(root);
					}
				}
			}
		}

		public void AddSelfAndVisibleChildren(SolutionDocumentView root)
		{
			root.FlatView.Add(this);
			// Descendants are added only when expanded; the node itself always is.
			if (IsExpanded)
				AddVisibleChildren(root);
		}

		private void AddVisibleChildren(SolutionDocumentView root)
		{
			// Skipped when Children is null, e.g. when no solution was given.
			if (Children != null)
			{
				foreach (var item in Children)
					item.AddSelfAndVisibleChildren(root);
			}
		}

		public void RemoveSelfAndVisibleChildren(SolutionDocumentView root)
		{
			root.FlatView.Remove(this);
			// Removes all children without checking IsExpanded.
			RemoveVisibleChildren(root);
		}

		private void RemoveVisibleChildren(SolutionDocumentView root)
		{
			foreach (var item in Children)
				item.RemoveSelfAndVisibleChildren(root);
		}

		#endregion

		#region ICopyPaste Members

		/// <summary>
		/// Always false, like CanPaste and CanDelete below.
		/// </summary>
		public bool CanCopy()
		{
			return false;
		}

		public bool CanPaste(IRalrovoSerializable o)
		{
			return false;
		}

		public IRalrovoSerializable Copy()
		{
			throw new NotImplementedException();
		}

		public void Paste(IRalrovoSerializable o)
		{
			throw new NotImplementedException();
		}

		#endregion

		#region IDeletable Members

		public bool CanDelete()
		{
			return false;
		}

		public void Delete()
		{
			throw new NotImplementedException();
		}

		#endregion

		#region IFocusSelectOnLoad Members

		public bool FocusOnLoad { get; set; }

		public bool SelectOnLoad { get; set; }

		#endregion

		#region IHiddeable Members

		public IEnumerable<IViewModel> GetChildrenViews()
		{
			return Children.AsEnumerable();
		}

		#endregion
	}
}
