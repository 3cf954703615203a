/*
 * Groups gadgets in the HMI graphic editor: it collects the gadgets whose ParentGroupId equals its
 * own Id, taken from the page's gadgets or, when it wraps a mirror, from the mirror provider's
 * children, and keeps them laid out inside its own rectangle. It subscribes to the source
 * collection and to each source gadget's ParentGroupId, so membership follows edits, and each
 * membership change calls UpdateContent. UpdateContent either shifts the children by the group's
 * move or scales their joint bounding box to the group's size. Selection is passed on to the
 * children, deleting the group deletes them from the page, and disposal releases every
 * subscription.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using RALROVO.Core.Collections;
using RALROVO.Core.Extensions;
using RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor;
using HmiElement = RALROVO.SharkPLC.IDE.HmiData.HmiElement;


namespace RALROVO.SharkPLC.IDE.Views.HmiGraphicEditor
{
  public class GadgetGroupingView : GadgetBaseView, IGroupingGraphicGadgetView
  {
    /// <summary>
    /// Group position at the last layout, used as the origin for move deltas; both stay null until
    /// the first full layout runs.
    /// </summary>
    private int? m_LastLeft;
    private int? m_lastTop;

    private IObservableList<IGraphicGadgetView> m_Children;
    private IDisposable m_PageGadgetsCollectionSubscription;
    /// <summary>
    /// Holds one subscription for every gadget in the source, not only for children, because any
    /// gadget can join the group by changing its ParentGroupId.
    /// </summary>
    private Dictionary<IGraphicGadgetView, IDisposable> m_GadgetSubscriptions;

    public Guid Id
    {
      get { return GadgetProperties.IdProperty.Get(WrappedItem); }
      set { GadgetProperties.IdProperty.Set(WrappedItem, value); }
    }

    public IObservableList<IGraphicGadgetView> Children
    {
      get { return m_Children; }
    }

    public override bool IsSelectionSource
    {
      get { return false; }
    }

    public bool CanCopyChildren
    {
      get { return true; }
    }

    public bool IsZIndexScope
    {
      get { return false; }
    }

    /// <summary>A group only binds its gadgets in the editor; they are exported themselves, so the group gives no element.</summary>
    public override HmiElement GetHmiData() => null;

    public GadgetGroupingView(object parent)
      : this(new GadgetBase("gadgetGrouping"), parent)
    {
    }

    public GadgetGroupingView(GadgetBase gadgetBase, object parent)
      : base(gadgetBase, parent)
    {
      // Children are filled before InitializeView so that its first UpdateContent lays out the
      // initial members.
      InitializeChildren(parent);
      InitializeView();
    }

    private void InitializeChildren(object parent)
    {
      m_Children = new ObservableCollectionImpl<IGraphicGadgetView>();
      m_GadgetSubscriptions = new Dictionary<IGraphicGadgetView, IDisposable>();

      // Without a page view no subscriptions are made and the children list stays empty, so
      // UpdateContent returns at once.
      var pageView = (IGraphicEditorPageView) PageView;
      if (pageView == null)
        return;

      // The handler is attached before the initial fill so that initially found children also get
      // the group's selection state.
      m_Children.CollectionChanged += OnChildrenCollectionChanged;

      if (WrappedItem is GraphicGadgetMirror)
      {
        var mirror = (IMirrorProvider) ((GraphicGadgetMirror) WrappedItem).MirrorProvider;

        // The three handlers handle an added gadget, a removed gadget and a reset of the whole
        // source collection.
        m_PageGadgetsCollectionSubscription = mirror.Children.AddCollectionChangedHandler(added =>
          {
            // Guarded so that an existing subscription is not overwritten and left undisposed.
            if (!m_GadgetSubscriptions.ContainsKey(added))
              m_GadgetSubscriptions[added] = CreateParentGroupSubscription(added);

            if (added.ParentGroupId.Equals(Id))
            {
              m_Children.Add(added);
              UpdateContent();
            }
          },
          removed =>
          {
            IDisposable subscription;
            if (m_GadgetSubscriptions.TryGetValue(removed, out subscription))
            {
              subscription?.Dispose();
              m_GadgetSubscriptions.Remove(removed);
            }
              
            // Remove returns false for a gadget that was not a child, so the layout is only
            // recomputed when membership really changed.
            if (m_Children.Remove(removed))
              UpdateContent();
          },
          () =>
          {
            // On reset every subscription is disposed and the children are cleared, then both are
            // rebuilt from the source's current contents; ToList gives a copy because the
            // dictionary is edited inside the loop.
            foreach (var pair in m_GadgetSubscriptions.ToList())
            {
              pair.Value?.Dispose();
              m_GadgetSubscriptions.Remove(pair.Key);
            }
            
            while (m_Children.Count > 0)
              m_Children.RemoveAt(m_Children.Count - 1);

            var mGadget = WrappedItem as GraphicGadgetMirror;
            if (mGadget == null)
              return;

            var mProvider = mGadget.MirrorProvider;
            if (mProvider == null)
              return;

            var id = Id;

            foreach (var g in mProvider.Children)
            {
              m_GadgetSubscriptions[g] =  CreateParentGroupSubscription(g);

              if (g.ParentGroupId.Equals(id))
                m_Children.Add(g);
            }

            if (m_Children.Count > 0)
              UpdateContent();
          });

        // The initial fill does not call UpdateContent itself; the constructor's InitializeView
        // does that afterwards.
        var id1 = Id;

        foreach (var ch in mirror.Children)
        {
          m_GadgetSubscriptions[ch] = CreateParentGroupSubscription(ch);

          if (ch.ParentGroupId.Equals(id1))
            m_Children.Add(ch);
        }

      }
      else
      {
        // Same handling as the mirror branch, but over the page's own gadget list.
        m_PageGadgetsCollectionSubscription = PageView.Gadgets.AddCollectionChangedHandler(added =>
          {
            if (!m_GadgetSubscriptions.ContainsKey(added))
              m_GadgetSubscriptions[added] = CreateParentGroupSubscription(added);

            if (added.ParentGroupId.Equals(Id))
            {
              m_Children.Add(added);
              UpdateContent();
            }
          },
          removed =>
          {
            IDisposable subscription;
            if (m_GadgetSubscriptions.TryGetValue(removed, out subscription))
            {
              subscription?.Dispose();
              m_GadgetSubscriptions.Remove(removed);
            }
              
            if (m_Children.Remove(removed))
              UpdateContent();
          },
          () =>
          {
            foreach (var pair in m_GadgetSubscriptions.ToList())
            {
              pair.Value?.Dispose();
              m_GadgetSubscriptions.Remove(pair.Key);
            }

            while (m_Children.Count > 0)
              m_Children.RemoveAt(m_Children.Count - 1);

            if (PageView == null)
              return;

            var id = Id;

            foreach (var g in PageView.Gadgets)
            {
              m_GadgetSubscriptions[g] =  CreateParentGroupSubscription(g);

              if (g.ParentGroupId.Equals(id))
                m_Children.Add(g);
            }

            if (m_Children.Count > 0)
              UpdateContent();
          });

        var id1 = Id;

        foreach (var ch in PageView.Gadgets)
        {
          m_GadgetSubscriptions[ch] = CreateParentGroupSubscription(ch);

          if (ch.ParentGroupId.Equals(id1))
            m_Children.Add(ch);
        }
      }
    }

    /// <summary>
    /// Keeps IsParentGroupSelected in step with membership: added children take the group's current
    /// selection, removed ones are cleared, and a reset reapplies the state to all current
    /// children.
    /// </summary>
    private void OnChildrenCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
    {
      if (e.Action == NotifyCollectionChangedAction.Add && e.NewItems != null)
        foreach (var gadget in e.NewItems.OfType<IGraphicGadgetView>())
          gadget.IsParentGroupSelected = IsSelected;

      if (e.Action == NotifyCollectionChangedAction.Remove && e.OldItems != null)
        foreach (var gadget in e.OldItems.OfType<IGraphicGadgetView>())
          gadget.IsParentGroupSelected = false;

      if (e.Action == NotifyCollectionChangedAction.Reset)
        foreach (var ch in Children)
          ch.IsParentGroupSelected = IsSelected;
    }

    /// <summary>
    /// Watches only ParentGroupId on one gadget and adds it to or removes it from the children
    /// whenever its value starts or stops matching this group's Id.
    /// </summary>
    private IDisposable CreateParentGroupSubscription(IGraphicGadgetView target)
    {
      return target.AddPropertyChangedHandler((gadget) =>
        {
          if (m_Children.Contains(gadget))
          {
            if (!gadget.ParentGroupId.Equals(Id))
            {
              m_Children.Remove(gadget);
              UpdateContent();
            }
          }
          else
          {
            if (gadget.ParentGroupId.Equals(Id))
            {
              m_Children.Add(gadget);
              UpdateContent();
            }
          }
        }, "ParentGroupId");

    }

    protected override void InitializeView()
    {
      base.InitializeView();

      UpdateContent();
    }

    /// <summary>
    /// A width or height change rescales the children, while a left or top change only translates
    /// them.
    /// </summary>
    protected override void OnWrappedItemPropertyChanged(string propertyName)
    {
      base.OnWrappedItemPropertyChanged(propertyName);

      if (propertyName == GadgetProperties.WidthProperty.Name)
        UpdateContent();

      if (propertyName == GadgetProperties.HeightProperty.Name)
        UpdateContent();

      if (propertyName == GadgetProperties.LeftProperty.Name)
        UpdateContent(true);

      if (propertyName == GadgetProperties.TopProperty.Name)
        UpdateContent(true);
    }

    public void UpdateContent(bool onlyMove = false)
    {
      var gadgets = Children.ToArray();

      if (gadgets.Length == 0)
        return;

      var groupLeft = Left;
      var groupTop = Top;
      var groupWidth = Width;
      var groupHeight = Height;

      // The move-only path needs a previous layout; before one exists, a move falls through to the
      // full layout.
      if (onlyMove && m_LastLeft.HasValue && m_lastTop.HasValue)
      {
        foreach (var gadgetView in gadgets)
        {
          // For example, with a last left of 100 and a new group left of 130, a child at 110 moves
          // to 140.
          gadgetView.Left = gadgetView.Left - m_LastLeft.Value + groupLeft;
          gadgetView.Top = gadgetView.Top  - m_lastTop.Value + groupTop;
        }

        m_LastLeft = groupLeft;
        m_lastTop = groupTop;

        return;
      }
      
      // All child bounds are read before any are written, because the writes in the loop below
      // would otherwise change the bounding box while it is in use.
      var gratesGadgetPositions = gadgets.ToDictionary((ch) => ch, (ch) => new[]
        {
          GadgetProperties.LeftProperty.Get(ch.WrappedItem),
          GadgetProperties.TopProperty.Get(ch.WrappedItem),
          GadgetProperties.WidthProperty.Get(ch.WrappedItem),
          GadgetProperties.HeightProperty.Get(ch.WrappedItem)
        }
      );

      var minLeft = gratesGadgetPositions.Values.Min((d) => d[0]);
      var maxRight = gratesGadgetPositions.Values.Max((d) => d[0] + d[2]);

      var minTop = gratesGadgetPositions.Values.Min((d) => d[1]);
      var maxBottom = gratesGadgetPositions.Values.Max((d) => d[1] + d[3]);

      var currentGadgetGroupWidth = maxRight - minLeft;
      var currentGadgetGroupHeight = maxBottom - minTop;

      // Scale is group size over the children's joint extent: children spanning 50 to 150 (width
      // 100) in a group of width 200 give xCoef 2, so a child at left 100 with width 50 gets left
      // groupLeft + 100 and width 100. A zero extent gives 1 when the group size is also 0, and 0
      // otherwise.
      var xCoef = currentGadgetGroupWidth == 0 ? (currentGadgetGroupWidth == groupWidth ? 1 : 0) : (decimal)groupWidth / currentGadgetGroupWidth;
      var yCoef = currentGadgetGroupHeight == 0 ? (currentGadgetGroupHeight == groupHeight ? 1 : 0) : (decimal)groupHeight / currentGadgetGroupHeight;

      foreach (var kvp in gratesGadgetPositions)
      {
        var gadget = kvp.Key;
        var positions = kvp.Value;

        // AwayFromZero rounding turns a scaled 2.5 into 3 rather than 2.
        gadget.Left = groupLeft + (int) System.Math.Round((positions[0] - minLeft) * xCoef, 0, MidpointRounding.AwayFromZero);
        gadget.Width = (int) System.Math.Round(positions[2] * xCoef, 0, MidpointRounding.AwayFromZero);

        gadget.Top = groupTop + (int) System.Math.Round((positions[1] - minTop) * yCoef, 0, MidpointRounding.AwayFromZero);
        gadget.Height = (int) System.Math.Round(positions[3] * yCoef, 0, MidpointRounding.AwayFromZero);

        // Turned off so a child keeps the size the group gave it.
        GadgetProperties.AutoUpdateSizeProperty.Set(gadget.WrappedItem, false);
      }

      // Stored after a full layout too, so the next move is measured from this position.
      m_LastLeft = groupLeft;
      m_lastTop = groupTop;
    }





    /// <summary>
    /// Children show that their group is selected.
    /// </summary>
    protected override void OnSelected()
    {
      base.OnSelected();

      foreach (var ch in Children)
        ch.IsParentGroupSelected = true;
    }

    protected override void OnDeselected()
    {
      base.OnDeselected();

      foreach (var ch in Children)
        ch.IsParentGroupSelected = false;
    }

    public override void OnDeleted()
    {
      base.OnDeleted();

      // Only a page whose wrapped item is a GraphicEditorPageImpl is cleaned up; otherwise the
      // children stay on the page.
      var pageView = (IGraphicEditorPageView)PageView;
      var pageGadgets = (pageView?.WrappedItem as GraphicEditorPageImpl)?.Gadgets;

      if (pageGadgets == null)
        return;

      // Iterates a copy, since Children may change while the children are deleted and removed from
      // the page.
      foreach (var ch in Children.ToList())
      {
        ch.OnDeleted();

        pageGadgets.Remove(ch.WrappedItem);
      }
    }

    /// <summary>
    /// The source subscription is dropped first so no handler runs during teardown. Children are
    /// then removed one by one while OnChildrenCollectionChanged is still attached, so each has its
    /// IsParentGroupSelected cleared before the handler is detached.
    /// </summary>
    protected override void OnDisposing()
    {
      base.OnDisposing();

      if (m_PageGadgetsCollectionSubscription != null)
      {
        m_PageGadgetsCollectionSubscription.Dispose();
        m_PageGadgetsCollectionSubscription = null;
      }

      if (m_GadgetSubscriptions != null)
      {
        foreach (var pair in m_GadgetSubscriptions.ToList())
        {
          pair.Value?.Dispose();
          m_GadgetSubscriptions.Remove(pair.Key);
        }
         
        m_GadgetSubscriptions = null;
      }

      if (m_Children != null)
      {
        while (m_Children.Count > 0)
          m_Children.RemoveAt(0);

        m_Children.CollectionChanged -= OnChildrenCollectionChanged;
      }
    }
  }
}
