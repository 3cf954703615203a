/*
 * Wraps a hardware item as a tree node of the hardware editor and keeps the editor's flat list of
 * visible nodes in step with it. The list changes when the node is expanded or collapsed and when
 * its child collection changes. Each node adds itself and its expanded descendants depth-first,
 * and removes them the same way. On selection, a lazily built lookup is attached to the editor's
 * lookup, and it is detached again on deselection. The lookup carries the item definition's
 * commands and the selection context. Property access, copy, paste and delete are forwarded to the
 * wrapped item and to SolutionRules.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Bindable.Linq;
using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.Lookup;
using RALROVO.ApplicationModel.View;
using RALROVO.Core.Extensions;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.SharkPLC.IDE.Definitions;
using RALROVO.SharkPLC.IDE.Definitions.Behavior.Rules;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;

namespace RALROVO.SharkPLC.IDE.Views.HwEditor
{
    public class HwEditorItemView:
      TreeModelViewModel<Item>,
      IActivable, 
      IFlatViewItem<HwEditorItemView, Views.HwEditor.HwEditor>,
      ITreeOrder<object>,
      IChild<object>, ISelectable, IGuiContextProvider, 
      ICommandable,
      ICopyPaste, 
      IDeletable,
      IPropertyDefinitionOverride
  {
    private static readonly DefinitionManager m_DefinitionManager = DefinitionManager.Current;      
      private readonly Lazy<LookupBase> m_Lookup;             
      private IDisposable m_Subscription;
      private static int m_AbsoluteOrderCounter = 0;
      /// <summary>
      /// Interlocked.Increment gives every instance a distinct number in creation order, even when
      /// views are built on several threads.
      /// </summary>
      private readonly int m_AbsoluteOrder = Interlocked.Increment(ref m_AbsoluteOrderCounter);
      private bool m_InitializedCommands;

    public string Name => WrappedItem.GetName();

      public string TypeId { get; private set; }
      public string Role { get; private set; }

      public HwEditorItemView(Item model) : base("HWEDITOR_EDITOR", model)
      {
        TypeId = model.TypeId;
        // Datapoints take their role from DataPointRole and devices from DeviceRole; any other
        // item gets an empty role.
        Role = model.IsItem("datapoint") ? 
          Enum.GetName(typeof(RALROVO.SharkPLC.IDE.Definitions.SolutionModel.DataPointRole), model.Get<DataPointRole>(DataPointProperties.RoleProperty)) :
          model.IsItem("device") ? Enum.GetName(typeof(DeviceRole), model.Get<DeviceRole>(Definitions.SolutionModel.DeviceProperties.DeviceRoleProperty)) : string.Empty;
          
        ParentInfo = new ParentInfo<ViewModelBase>();

        // Runs only on the first use of m_Lookup.Value, which happens in OnSelected or
        // OnDeselected. At that point it adds the definition's commands to CommandList and
        // publishes the view together with its item under "ISelectable".
        m_Lookup = new Lazy<LookupBase>(() =>
        {
          var item = m_DefinitionManager.GetDefinition(model);
          var commandList = item.AssignedCommands.Select(x => x.GetCommandInstance(model));

          CommandList.AddRangeOfType(commandList);

          var lookup = GlobalContext.LookupManager.GetLookup(this, true);

          lookup.SetValue("ISelectable", new object[] {this, WrappedItem});

          return lookup;
        });

        this.ContextsList.AddRange(new object[] { this, WrappedItem});

        SetupChildViews();
        IsExpanded = true;
      }

      private void SetupChildViews()
      {
        // Datapoints never get a children source, so they are always leaves of the tree.
        if (WrappedItem.IsItem("datapoint"))
        {
          return;
        }
        ChildrenSource = () => WrappedItem.Children.AsBindable().OfType<Item>();

        ChildrenCreated = () =>
        {
          m_Subscription = Children.AddCollectionChangedHandler(x =>
          {
            // A child added under an expanded node enters the flat list together with its own
            // expanded descendants. Under a collapsed node, only the expandable flag changes.
            if (IsExpanded)
            {
              var root = this.GetPredecessor<Views.HwEditor.HwEditor>();
              
              if (root != null)
              {
                ((HwEditorItemView)x).AddSelfAndVisibleChildren(root); 
              }
            }

            IsExpandable = true;
          },
          x =>
          {
            if (IsExpanded)
            {
              var root = this.GetPredecessor<Views.HwEditor.HwEditor>();

              if (null != root)
              {
                ((HwEditorItemView)x).RemoveSelfAndVisibleChildren(root);
              }
            }

            if (IsExpandable)
            {
              // A removal can only switch expandability off, and does so once no child remains.
              IsExpandable = Children.FirstOrDefault()!=null;
            }
          },
          () =>
          {
            if (IsExpanded)
            {
              var root = this.GetPredecessor<Views.HwEditor.HwEditor>();

              if (null != root)
              {
                // The parameterless callback rebuilds this node's whole visible subtree. The
                // removal relies on the visible children as they are now enumerated.
                RemoveVisibleChildren(root);
                AddVisibleChildren(root);
              }
            }

            IsExpandable = Children.FirstOrDefault() != null;
          });
        };
      }

      protected override void OnWrappedItemPropertyChanged(string propertyName)
      {
        RaisePropertyChanged(propertyName);

        // && binds tighter than ||, so a name change forces a re-sort only for groups. Sort order,
        // group and group reference changes re-sort for any item.
        if (
          propertyName == RALROVO.SharkPLC.IDE.Definitions.SolutionModel.DataPointProperties.SortOrderProperty.Name ||
          propertyName == RALROVO.SharkPLC.IDE.Definitions.SolutionModel.DataPointProperties.GroupProperty.Name ||
          propertyName == RALROVO.SharkPLC.IDE.Definitions.SolutionModel.DataPointProperties.GroupReferenceProperty.Name ||
          propertyName == RALROVO.SharkPLC.IDE.Definitions.ItemProperties.NameProperty.Name && WrappedItem.IsItem("group"))
        {          
          var root = this.GetPredecessor<Views.HwEditor.HwEditor>();

          if (root != null)
          {
            root.InvalidateSort();
          }
        }
      }


     
    protected override void OnSelected()
      {   
          var root = this.GetPredecessor<Views.HwEditor.HwEditor>();

        if (root != null)
        {
          // Happens once per view. When the parent is neither the editor's root node nor a
          // "deploy" item, the parent definition's commands are added too, so a selected child
          // also offers them.
          if (!m_InitializedCommands && root.RootNode!=WrappedItem.Parent && !WrappedItem.Parent.IsItem("deploy"))
          {
            m_InitializedCommands = true;
            var item = m_DefinitionManager.GetDefinition(WrappedItem.Parent);
            var commandList = item.AssignedCommands.Select(x => x.GetCommandInstance(WrappedItem.Parent));
            CommandList.AddRangeOfType(commandList);
          }
          
          // Reading m_Lookup.Value here creates the lookup if needed. OnDeselected later removes
          // the same instance.
          GlobalContext.LookupManager.GetLookup(root, true).AddChild(m_Lookup.Value);
        }
      }

      protected override void OnDeselected()
      {
        var root = this.GetPredecessor<Views.HwEditor.HwEditor>();

        if (root != null)
        {
          GlobalContext.LookupManager.GetLookup(root, true).RemoveChild(m_Lookup.Value);
        }
      }

      public IParentInfo<object> ParentInfo { get; private set; }
      public int Depth
      {
        get
        {
          ITreeOrder<Object> item = ParentInfo.Parent as ITreeOrder<object>;

          if (item != null)
          {
            // Each level adds 15 below a parent that is ITreeOrder. A child of a node at depth 0
            // gets 15, and that child's child gets 30.
            return item.Depth + 15;
          }
          return 0;
        }
      }

      public int AbsoluteOrder => m_AbsoluteOrder;

      private bool m_IsExpandable;
      public bool IsExpandable
      {        
        get => m_IsExpandable = Children.FirstOrDefault() != null;

        private set => ChangeProperty(ref m_IsExpandable, value);
      }      

      private bool m_IsExpanded;
      public bool IsExpanded
      {
        get => m_IsExpanded;

        set
        {
          if (value != m_IsExpanded)
          {
            var root = this.GetPredecessor<Views.HwEditor.HwEditor>();

            if (null == root)
            {
              ChangeProperty(ref m_IsExpanded, value);
            }else if (value)
            {
              // Expanding sets the flag first, because AddVisibleChildren does nothing while the
              // node is collapsed.
              ChangeProperty(ref m_IsExpanded, value);
              AddVisibleChildren(root);
            }
            else
            {
              // Collapsing removes the children while the flag is still true. Clearing it first
              // would make RemoveVisibleChildren skip them and leave stale rows in the flat list.
              RemoveVisibleChildren(root);
              ChangeProperty(ref m_IsExpanded, value);
            }
          }
        }
      }


      public void AddSelfAndVisibleChildren(Views.HwEditor.HwEditor root)
      {
        // The node is appended before its descendants, so a subtree enters the flat list in
        // pre-order. Collapsed branches stop the recursion.
        root.FlatView.Add(this);
        AddVisibleChildren(root);
      }

      private void AddVisibleChildren(Views.HwEditor.HwEditor root)
      {
        if (IsExpanded)
        {
          foreach (HwEditorItemView child in Children)
          {
            child.AddSelfAndVisibleChildren(root);
          }
        }
      }

      public void RemoveSelfAndVisibleChildren(Views.HwEditor.HwEditor root)
      {
        root.FlatView.Remove(this);
        RemoveVisibleChildren(root);
      }

      private void RemoveVisibleChildren(Views.HwEditor.HwEditor root)
      {
        if (IsExpanded)
        {
          foreach (HwEditorItemView child in Children)
          {
            child.RemoveSelfAndVisibleChildren(root);
          }
        }
      }

      public object Get(PropertyDefinitionBase prop)
      {
        return prop.Get(WrappedItem);
      }

      public void Set(PropertyDefinitionBase prop, object value)
      {
        prop.Set(WrappedItem, value);
      }

      public void Refresh()
      {        
      }

      public bool IsDefinedFor(PropertyDefinitionBase prop)
      {
        return prop.IsDefinedFor(WrappedItem);
      }

      public bool HasDefaultValue(PropertyDefinitionBase prop)
      {
        return prop.HasDefaultValue(WrappedItem);
      }

      public bool TryGetNonDefaultValue(PropertyDefinitionBase prop, out object value)
      {
        return prop.TryGetNonDefaultValue(WrappedItem, out value);
      }

    public virtual bool CanCopy()
    {      
      return SolutionRules.CanCopy(WrappedItem);
    }

   

    public virtual bool CanPaste(IRalrovoSerializable o)
    {
      if (o is Item)
      {
        // Only Item payloads are accepted. The parent is passed as ICopyPaste and becomes null
        // when the parent does not implement it.
        return SolutionRules.CanPaste(ParentInfo.Parent as ICopyPaste, WrappedItem, o as Item);
      }

      return false;
    }


    public virtual IRalrovoSerializable Copy()
    {      
      // Returns the wrapped item itself.
      return WrappedItem;
    }

    public virtual void Paste(IRalrovoSerializable o)
    {
      if (o is Item)
      {
        SolutionRules.Paste(ParentInfo.Parent as ICopyPaste, WrappedItem, o as Item);
      }
    }

    public virtual bool CanDelete()
    {
      return SolutionRules.CanDelete(WrappedItem);      
    }
   

    public virtual void Delete()
    {
      SolutionRules.Delete(WrappedItem);
    }
  }    
}
