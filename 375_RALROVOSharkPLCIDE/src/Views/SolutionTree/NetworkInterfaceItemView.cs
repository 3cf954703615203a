/*
 * Tree node view model for one network interface, wrapping its NetworkInterfaceParameters and
 * showing one NetworkInterfaceReferenceView child per referenced interface id. UpdateChildren
 * rebuilds those children whenever the reference list changes and whenever the node gets a new
 * parent, and it keeps the root SolutionDocumentView's flat list in step. Expanding or collapsing
 * adds or removes descendants in that flat list recursively through AddSelfAndVisibleChildren and
 * RemoveSelfAndVisibleChildren. Selection attaches a lazily built lookup to the root's lookup.
 * Deleting removes the parameters from the Nics array of the enclosing NetworkItemView.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.Commands;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.Lookup;
using RALROVO.Controls.Wpf;
using RALROVO.Core.Collections;
using RALROVO.Core.Extensions;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.SharkPLC.IDE.Definitions;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;

namespace RALROVO.SharkPLC.IDE.Views.SolutionTree
{
   public class NetworkInterfaceItemView : ViewModelBase, ISolutionItemView, IDeletable, ICompoundView<ISolutionItemView>, IDisposable
   {
      // The tree's automation id (ISolutionItemView), the class name as 419's solution items give theirs
      public string AutomationId => "NetworkInterfaceItemView";

      /// <summary>
      /// Holds the reference views built by UpdateChildren; they are replaced as a whole, never
      /// edited one by one.
      /// </summary>
      ObservableCollectionImpl<ISolutionItemView> m_Children = new ObservableCollectionImpl<ISolutionItemView>();

      public IObservableEnumerable<ISolutionItemView> Children
      {
         get => this.m_Children;
      }

      /// <summary>
      /// Name, Enabled and IsDefault read straight from this object, and Dispose sets it to null.
      /// </summary>
      public NetworkInterfaceParameters NetworkInterfaceParameters { get; private set; }

      public string Name
      {
         get => NetworkInterfaceParameters.IdentificationProperty.Get(NetworkInterfaceParameters);
      }

      public bool Enabled
      {
         get => NetworkInterfaceParameters.EnabledProperty.Get(NetworkInterfaceParameters);
      }

      public bool IsDefault
      {
         get => NetworkInterfaceParameters.IsDefaultProperty.Get(NetworkInterfaceParameters);
      }

      #region solution commands
      public string EditName
      {
         get => Name;
         set { /* nerobi nic, toto je pocitane property */ }
      }

      public bool EditNameMode
      {
         get => false;
      }

      public BitmapSource Icon
      {
         get;
         protected set;
      }

      public virtual SolidColorBrush IconColorOverlay
      {
         get => null;
      }

      public BitmapSource OverlayIcon
      {
         get => null;
      }

      public bool FocusOnLoad
      {
         get;
         set;
      }

      public bool SelectOnLoad
      {
         get;
         set;
      }
      #endregion

      #region POH IViewModel
      public IParentInfo<object> ParentInfo
      {
         get;
         private set;
      }
      #endregion

      #region POH ITreeOrder
      public int Depth
      {
         // A parent that is not ITreeOrder, or no parent, gives 0; under a parent of depth d the
         // result is d + DEPTH_STEP.
         get => (this.ParentInfo.Parent is ITreeOrder<object>) ? ((this.ParentInfo.Parent as ITreeOrder<object>).Depth + SolutionDocumentView.DEPTH_STEP) : 0;
      }

      /// <summary>
      /// The increment on the shared counter is atomic, so every view built against that counter
      /// gets a distinct order number that rises with construction order.
      /// </summary>
      readonly int m_AbsoluteOrder = Interlocked.Increment(ref SolutionDocumentView.ABSOLUTE_ORDER_COUNTER);
      public int AbsoluteOrder
      {
         get => this.m_AbsoluteOrder;
      }
      #endregion

      #region POH IExpandable
      public bool m_ExpandAllowed = true;
      public bool ExpandAllowed
      {
         get => this.m_ExpandAllowed;
         set
         {
            // IsExpandable is derived from this flag, so its change is raised as well.
            this.DoPropertyChange(ref this.m_ExpandAllowed, nameof(this.ExpandAllowed), value);
            this.RaisePropertyChanged(nameof(this.IsExpandable));
         }
      }

      public bool IsExpandable
      {
         // Becomes false after UpdateChildren finds no referenced interfaces, even while
         // ExpandAllowed is true.
         get => this.ExpandAllowed && this.m_Children.Count() > 0;
      }

      bool m_IsExpanded = false;
      public bool IsExpanded
      {
         get => this.m_IsExpanded;
         set
         {
            // Without a SolutionDocumentView ancestor, or when the value is unchanged, the setter
            // does nothing.
            var root = this.GetPredecessor<SolutionDocumentView>();
            if (root != null)
            {
               if (this.m_IsExpanded != value)
               {
                  if (value)
                  {
                     // On expand the children enter the flat list before IsExpanded is raised; on
                     // collapse the order is reversed. Either way, listeners see the flag only
                     // when the flat list matches it.
                     AddVisibleChildren(root);
                     this.DoPropertyChange(ref this.m_IsExpanded, nameof(this.IsExpanded), value);
                  }
                  else
                  {
                     this.DoPropertyChange(ref this.m_IsExpanded, nameof(this.IsExpanded), value);
                     RemoveVisibleChildren(root);
                  }
               }
            }
         }
      }

      public bool IsParentChainExpanded
      {
         // All over an empty sequence is true, so a node with no expandable ancestors counts as
         // having an expanded chain.
         get => this.Parents().OfType<IExpandable>().All(p => p.IsExpanded);
      }

      /// <summary>
      /// Recursive: each child adds itself and, if it is expanded, its own children, giving
      /// pre-order placement in the flat list.
      /// </summary>
      public void AddSelfAndVisibleChildren(SolutionDocumentView root)
      {
         root.FlatView.Add(this);
         if (this.IsExpanded)
         {
            AddVisibleChildren(root);
         }
      }

      void AddVisibleChildren(SolutionDocumentView root)
      {
         if (this.m_Children != null)
         {
            foreach (ISolutionItemView child in this.m_Children)
            {
               child.AddSelfAndVisibleChildren(root);
            }
         }
      }

      /// <summary>
      /// Descendants are removed whatever the expansion state, so the whole subtree leaves the flat
      /// list.
      /// </summary>
      public void RemoveSelfAndVisibleChildren(SolutionDocumentView root)
      {
         root.FlatView.Remove(this);
         RemoveVisibleChildren(root);
      }

      void RemoveVisibleChildren(SolutionDocumentView root)
      {
         if (this.m_Children != null)
         {
            foreach (ISolutionItemView child in this.m_Children)
            {
               child.RemoveSelfAndVisibleChildren(root);
            }
         }
      }
      #endregion

      #region POH ICopyPaste
      public bool CanCopy()
      {
         // not implemented yet
         return false;
      }

      public bool CanPaste(IRalrovoSerializable o)
      {
         // not implemented yet
         return false;
      }

      public IRalrovoSerializable Copy()
      {
         throw new NotSupportedException();
      }

      public void Paste(IRalrovoSerializable o)
      {
         throw new NotSupportedException();
      }

      #endregion

      #region POH IDeletable

      public bool CanDelete()
      {
         // Deleting edits the Nics array of the enclosing NetworkItemView, so without that
         // ancestor and its parameters nothing can be deleted.
         var inlayer = this.GetPredecessor<NetworkItemView>();
         var parameters = inlayer?.AdvancedNetworkParameters;
         if (parameters == null)
         {
            return false;
         }
         // only non-permanent NetworkInterface can be deleted
         return (this.NetworkInterfaceParameters != null) && (!this.NetworkInterfaceParameters.IsFixedNetworkInterface);
      }

      public void Delete()
      {
         var inlayer = this.GetPredecessor<NetworkItemView>();
         var parameters = inlayer?.AdvancedNetworkParameters;
         if (parameters == null)
         {
            return;
         }
         // Rebuilds Nics without this interface. For example, [a, this, b] becomes [a, b]. A null
         // Nics value is written back as an empty array.
         var edited = new List<NetworkInterfaceParameters>();
         var nics = AdvancedNetworkParameters.Nics.Get(parameters);

         if (nics != null)
         {
            foreach (var nic in nics)
            {
               if (nic != this.NetworkInterfaceParameters)
               {
                  edited.Add(nic);
               }
            }
         }

         var remainingNics = edited.ToArray();
         AdvancedNetworkParameters.Nics.Set(parameters, remainingNics);
      }

      #endregion
      
      #region POH NetworkInterfaceItemView

      bool m_Disposed;

      public NetworkInterfaceItemView(NetworkInterfaceParameters networkInterfaceParameters)
      {
         this.NetworkInterfaceParameters = networkInterfaceParameters;

         this.ParentInfo = new ParentInfo();
         // When the node is placed under a SolutionDocumentView, the document context adapts the
         // parameters and the children are rebuilt so that they can reach the root.
         this.m_ParentInfoSubscription = this.ParentInfo.AddPropertyChangedHandler<IParentInfo<object>>((IParentInfo<object> x) =>
         {
            var root = this.GetPredecessor<SolutionDocumentView>();
            if (root != null)
            {
               var document = root.WrappedItem;
               var context = document?.GetContext();
               context?.AdaptDocumentPart(this.NetworkInterfaceParameters);

               //adapt new nic
               UpdateChildren();
            }
         }
          , nameof(IParentInfo<object>.Parent));

         this.IsVisible = true;

         this.InitIcon();

         // "prislusnost" do paraletniho stromu
         this.SetupLookup();

         // At construction there is usually no parent yet, so this call only fills m_Children and
         // skips every flat-list step.
         UpdateChildren();

         // A change to the referenced-interfaces list rebuilds all children.
         this.m_ReferencedInterfacesSubscription = this.NetworkInterfaceParameters.AddPropertyChangedHandler(x =>
         {
            UpdateChildren();
         },
               NetworkInterfaceParameters.ReferencedInterfaces.Name);

         // Enabled and IsDefault are computed properties, so their notifications are forwarded
         // from the parameters.
         this.m_PropertiesChangedSubscription = this.NetworkInterfaceParameters.AddPropertyChangedHandler(x =>
         {
            this.RaisePropertyChanged(nameof(this.Enabled));
            this.RaisePropertyChanged(nameof(this.IsDefault));
         },
                  NetworkInterfaceParameters.EnabledProperty.Name,
                  NetworkInterfaceParameters.IsDefaultProperty.Name);

      }

      void InitIcon()
      {
         // The icon path is metadata on the parameters instance, not on this type.
         var path = MetadataProperties.Icon0.Get(this.NetworkInterfaceParameters) as string;
         this.Icon = BitmapHelpers.TryGetBitmapImage(path);
      }

      void SetupLookup()
      {
         // Lazy, so registration in ContextsList and creation of the lookup happen only when the
         // lookup is first needed, normally on first selection. The selectable value exposes both
         // the parameters and this view.
         this.m_Lookup = new Lazy<LookupBase>(() =>
         {
            ContextsList.Add(this);
            var lookup = GlobalContext.LookupManager.GetLookup(this, true);
            lookup.SetValue(nameof(ISelectable), new object[] { this.NetworkInterfaceParameters, this });
            return lookup;
         });
      }

      IDisposable m_ReferencedInterfacesSubscription;
      System.IDisposable m_PropertiesChangedSubscription;
      System.IDisposable m_ParentInfoSubscription;

      protected override void OnSelected ()
      {
         if (m_Disposed) return;
         // Adding the lookup as a child of the root's lookup makes the selection visible at
         // document level; OnDeselected undoes it, and both return early after Dispose.
         GlobalContext.LookupManager.GetLookup(this.GetPredecessor<SolutionDocumentView>(), true).AddChild(this.m_Lookup.Value);
      }

      protected override void OnDeselected ()
      {
         if (m_Disposed) return;
         GlobalContext.LookupManager.GetLookup(this.GetPredecessor<SolutionDocumentView>(), true).RemoveChild(this.m_Lookup.Value);
      }
      Lazy<LookupBase> m_Lookup;

      #endregion

      /*
       * Update items.
       * Call after Network interface changed.
       */
      public void UpdateChildren()
      {
         // The new list is complete before anything old is removed, so the flat list is edited
         // only in the steps below.
         var newChildren = new List<ISolutionItemView>();
         {
            if (this.NetworkInterfaceParameters != null)
            {
               var referencedInterfaces = NetworkInterfaceParameters.ReferencedInterfaces.Get(NetworkInterfaceParameters);
               if (referencedInterfaces != null)
               {
                  foreach (var id in referencedInterfaces)
                  {
                     // connect reference with Network interface
                     var reference = new NetworkInterfaceReferenceView(id);
                     // The parent is set before the reference joins m_Children, so its Depth and
                     // its predecessor lookups already see this node.
                     reference.ParentInfo.ParentSetter = this;
                     newChildren.Add(reference);
                  }
               }
            }
         }

         var root = this.GetPredecessor<SolutionDocumentView>();

         // clear references to removed items
         if (root != null && this.IsExpanded)
         {
            // Old children are in the flat list only while this node is expanded, so only then do
            // they need removing.
            this.RemoveVisibleChildren(root);
         }

         // Disposes and clears the old children before the new ones are added.
         DisposeChildren();

         //add new items
         this.m_Children.AddRange(newChildren);

         // The new children become visible only if this node and every expandable ancestor are
         // expanded.
         if (root != null && this.IsParentChainExpanded && this.IsExpanded)
         {
            // add references to new items
            this.AddVisibleChildren(root);
         }

         if (root != null)
         {
            root.CollectionViewRefresh();
         }

         // Raised on every call, because the number of children may have changed.
         this.RaisePropertyChanged(nameof(this.IsExpandable));
      }

      public IEnumerable<IViewModel> GetChildrenViews()
      {
         // Returns the live collection, so callers see later rebuilds.
         return this.m_Children;
      }

      public void Dispose()
      {
         // The flag makes repeated Dispose calls harmless and also stops OnSelected and
         // OnDeselected from touching lookups.
         if (!this.m_Disposed)
         {
            this.m_Disposed = true;
            this.m_ParentInfoSubscription?.Dispose();
            this.m_ReferencedInterfacesSubscription?.Dispose();
            this.m_PropertiesChangedSubscription?.Dispose();
            this.NetworkInterfaceParameters = null;
            this.DisposeChildren();
         }
      }

      void DisposeChildren()
      {
         foreach (ISolutionItemView child in this.m_Children)
         {
            // Only children that implement IDisposable are disposed, but all of them are cleared
            // from the collection.
            if ((child as System.IDisposable) != null)
            {
               (child as System.IDisposable).Dispose();
            }
         }
         this.m_Children.Clear();
      }
   }
}
