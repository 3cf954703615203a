/*
 * Leaf tree node view model showing one referenced interface id under a NetworkInterfaceItemView.
 * The parent creates it in UpdateChildren and disposes it on the next rebuild. The node never has
 * children, so the expansion hooks do nothing. Deleting it removes the id from the parent's
 * ReferencedInterfaces list, and that change makes the parent rebuild its children.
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
using RALROVO.Core.Extensions;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.SharkPLC.IDE.Definitions;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;

namespace RALROVO.SharkPLC.IDE.Views.SolutionTree
{
   public class NetworkInterfaceReferenceView : ViewModelBase, ISolutionItemView, IDeletable, IDisposable
   {
      // The tree's automation id (ISolutionItemView), the class name as 419's solution items give theirs
      public string AutomationId => "NetworkInterfaceReferenceView";

      /// <summary>
      /// The raw id string is also used as the displayed Name.
      /// </summary>
      public string NetworkInterfaceReferenceId { get; private set; }

      public string Name
      {
         get => NetworkInterfaceReferenceId;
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
         // Same rule as the parent node: under a parent of depth d this gives d + DEPTH_STEP.
         get => (this.ParentInfo.Parent is ITreeOrder<object>) ? ((this.ParentInfo.Parent as ITreeOrder<object>).Depth + SolutionDocumentView.DEPTH_STEP) : 0;
      }

      /// <summary>
      /// Takes its number from the same shared counter as the other solution views, so it is
      /// ordered among them by construction time.
      /// </summary>
      readonly int m_AbsoluteOrder = Interlocked.Increment(ref SolutionDocumentView.ABSOLUTE_ORDER_COUNTER);
      public int AbsoluteOrder
      {
         get => this.m_AbsoluteOrder;
      }
      #endregion

      #region POH IExpandable
      /// <summary>
      /// Raises no change notification and has no effect, since IsExpandable is always false.
      /// </summary>
      public bool ExpandAllowed
      { get; set; }

      public bool IsExpandable
      { get => false; }

      bool m_IsExpanded = false;
      public bool IsExpanded
      {
         get => this.m_IsExpanded;
         set
         {
            // The flag can still change when a root exists, but adding or removing children does
            // nothing here.
            var root = this.GetPredecessor<SolutionDocumentView>();
            if (root != null)
            {
               if (this.m_IsExpanded != value)
               {
                  if (value)
                  {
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

      public void AddSelfAndVisibleChildren(SolutionDocumentView root)
      {
         // Adds only this node, because AddVisibleChildren is empty.
         root.FlatView.Add(this);
         if (this.IsExpanded)
         {
            AddVisibleChildren(root);
         }
      }

      void AddVisibleChildren(SolutionDocumentView root)
      {
      }

      public void RemoveSelfAndVisibleChildren(SolutionDocumentView root)
      {
         root.FlatView.Remove(this);
         RemoveVisibleChildren(root);
      }

      void RemoveVisibleChildren(SolutionDocumentView root)
      {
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
         // Deletable only while the id is still present in the parent interface's
         // ReferencedInterfaces, compared by string equality.
         var inlayer = this.GetPredecessor<NetworkInterfaceItemView>();
         var parameters = inlayer?.NetworkInterfaceParameters;
         if (parameters == null)
         {
            return false;
         }
         var referencedInterfaces = NetworkInterfaceParameters.ReferencedInterfaces.Get(parameters);
         if (referencedInterfaces != null)
         {
            foreach (var id in referencedInterfaces)
            {
               if ((id == this.NetworkInterfaceReferenceId))
               {
                  return true;
               }
            }
         }
         return false;
      }

      public void Delete()
      {
         var inlayer = this.GetPredecessor<NetworkInterfaceItemView>();
         var parameters = inlayer?.NetworkInterfaceParameters;
         if (parameters == null)
         {
            return;
         }

         // Every entry equal to this id is dropped, including duplicates: for example ["A", "B",
         // "A"] with id "A" becomes ["B"]. A null list is written back as an empty array.
         var edited = new List<string>();

         var referencedInterfaces = NetworkInterfaceParameters.ReferencedInterfaces.Get(parameters);
         if (referencedInterfaces != null)
         {
            foreach (var id in referencedInterfaces)
            {
               if ((id != this.NetworkInterfaceReferenceId))
               {
                  edited.Add(id);
               }
            }
         }

         // The owning NetworkInterfaceItemView listens to this property, so setting it makes the
         // parent rebuild its children and dispose this view.
         NetworkInterfaceParameters.ReferencedInterfaces.Set(parameters, edited.ToArray());
      }
      #endregion

      #region POH NetworkInterfaceReferenceView

      bool m_Disposed;

      public NetworkInterfaceReferenceView(string networkInterfaceReferenceId)
      {
         this.NetworkInterfaceReferenceId = networkInterfaceReferenceId;

         this.ParentInfo = new ParentInfo();

         this.IsVisible = true;

         this.InitIcon();

         // "prislusnost" do paraletniho stromu
         this.SetupLookup();
      }

      void InitIcon()
      {
         // The icon comes from metadata registered for this type, so every reference node shows
         // the same image.
         var path = MetadataProperties.Icon0.Get(typeof(NetworkInterfaceReferenceView)) as string;
         this.Icon = BitmapHelpers.TryGetBitmapImage(path);
      }

      void SetupLookup()
      {
         // Created on first use; unlike the interface node, the selectable value holds only this
         // view.
         this.m_Lookup = new Lazy<LookupBase>(() =>
         {
            ContextsList.Add(this);
            var lookup = GlobalContext.LookupManager.GetLookup(this, true);
            lookup.SetValue(nameof(ISelectable), new object[] { this });
            return lookup;
         });
      }

      protected override void OnSelected ()
      {
         if (m_Disposed) return;
         // Attaches this view's lookup under the root's lookup while selected. It is skipped after
         // Dispose.
         GlobalContext.LookupManager.GetLookup(this.GetPredecessor<SolutionDocumentView>(), true).AddChild(this.m_Lookup.Value);
      }

      protected override void OnDeselected ()
      {
         if (m_Disposed) return;
         GlobalContext.LookupManager.GetLookup(this.GetPredecessor<SolutionDocumentView>(), true).RemoveChild(this.m_Lookup.Value);
      }
      Lazy<LookupBase> m_Lookup;

      #endregion

      public IEnumerable<IViewModel> GetChildrenViews()
      {
         // Returns null rather than an empty sequence, so callers must check for null.
         return null;
      }

      public void Dispose()
      {
         // Dispose only sets the flag; its effect is that later selection changes no longer touch
         // lookups.
         if (!this.m_Disposed)
         {
            this.m_Disposed = true;
         }
      }
   }
}
