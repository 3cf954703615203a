/*
 * Shows a network's parameters as a solution-tree node whose children are one view per network
 * interface entry, each obtained from the views manager under the
 * "ControllerConfigurationItemView" key. The node keeps its rows in step with the flat list of the
 * enclosing SolutionDocumentView: expanding adds child rows, collapsing removes them, and a
 * rebuild removes old rows, disposes the old views and adds the new ones. Children are rebuilt at
 * construction, when the Nics property of the parameters changes, and when a parent is set under a
 * document, which also adapts the parameters to that document's context. Selecting the node
 * attaches a lazily built lookup to the document's lookup, and deselecting detaches it. Copy,
 * paste and delete are refused, and Dispose drops both subscriptions and disposes the children.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Threading;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.Definitions;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.Lookup;
using RALROVO.ApplicationModel.View;
using RALROVO.Controls.Wpf;
using RALROVO.Core;
using RALROVO.Core.Collections;
using RALROVO.Core.Extensions;
using RALROVO.Core.Gettext;
using RALROVO.Core.Nt;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.SharkPLC.IDE.Definitions;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;

namespace RALROVO.SharkPLC.IDE.Views.SolutionTree;

public class NetworkItemView : ViewModelBase, ISolutionItemView, IFocusSelectOnLoad, IDisposable
{
    // The tree's automation id (ISolutionItemView), the class name as 419's solution items give theirs
    public string AutomationId => "NetworkItemView";

    private bool m_Disposed;
    private ObservableCollectionImpl<ISolutionItemView> m_Children = new ObservableCollectionImpl<ISolutionItemView>();
    /// <summary>
    /// Each instance takes the next value of a shared counter, and Interlocked keeps the values
    /// distinct even when nodes are built on several threads.
    /// </summary>
    private int m_AbsoluteOrder = Interlocked.Increment(ref SolutionDocumentView.ABSOLUTE_ORDER_COUNTER);
    private Lazy<LookupBase> m_Lookup;
    private IDisposable m_NicsChangedSubscription;
    private IDisposable m_ParentInfoSubscription;
    public bool m_ExpandAllowed = true;
    private bool m_IsExpanded;

    public Core.Collections.IObservableEnumerable<ISolutionItemView> Children => m_Children;

    public AdvancedNetworkParameters AdvancedNetworkParameters { get; private set; }

    public string Name
    {
        get { return GT._("Network"); }
    }

    public string EditName
    {
        get { return Name; }
        set { }
    }

    public bool EditNameMode => false;

    public BitmapSource Icon { get; protected set; }

    public virtual SolidColorBrush IconColorOverlay => null;

    public BitmapSource OverlayIcon { get; }

    public bool FocusOnLoad { get; set; }

    public bool SelectOnLoad { get; set; }

    public IParentInfo<object> ParentInfo { get; private set; }

    /// <summary>
    /// With a parent of depth 0 this gives DEPTH_STEP; a parent that is null or not ITreeOrder
    /// gives 0.
    /// </summary>
    public int Depth =>
        ParentInfo.Parent is ITreeOrder<object> p ? p.Depth + SolutionDocumentView.DEPTH_STEP : 0;

    public int AbsoluteOrder => m_AbsoluteOrder;

    public bool ExpandAllowed
    {
        get { return m_ExpandAllowed; }
        set
        {
            DoPropertyChange(ref m_ExpandAllowed, nameof(ExpandAllowed), value);
            RaisePropertyChanged(nameof(IsExpandable));
        }
    }

    /// <summary>
    /// A node with no children can't expand even when ExpandAllowed is true, so UpdateChildren
    /// raises a change for this property after every rebuild.
    /// </summary>
    public bool IsExpandable => ExpandAllowed && m_Children.Count() > 0;

    public bool IsExpanded
    {
        get { return m_IsExpanded; }
        set
        {
            SolutionDocumentView doc = this.GetPredecessor<SolutionDocumentView>();
            // Outside a document the setter does nothing, so the stored state stays as it was.
            if (doc != null && m_IsExpanded != value)
            {
                if (value)
                {
                    //восстановить виды
                    AddVisibleChildren(doc);
                    //установить свойство после добавления, т.к. сбор элементов в плоский список зависит от состояния IsExpanded
                    DoPropertyChange(ref m_IsExpanded, nameof(IsExpanded), value);
                }
                else
                {
                    // сначала установить свойство, т.к. сбор элементов в плоский список зависит от состояния IsExpanded
                    DoPropertyChange(ref m_IsExpanded, nameof(IsExpanded), value);
                    //убрать виды
                    RemoveVisibleChildren(doc);
                }
            }
        }
    }

    /// <summary>
    /// True when there are no IExpandable ancestors, because All over an empty sequence is true.
    /// </summary>
    public bool IsParentChainExpanded => this.Parents().OfType<IExpandable>().All(p => p.IsExpanded);

    public NetworkItemView(AdvancedNetworkParameters advancedNetworkParameters)
    {
        AdvancedNetworkParameters = advancedNetworkParameters;
        ParentInfo = new ParentInfo();
        // Only changes to Parent trigger this; without a SolutionDocumentView above the node
        // nothing is adapted or rebuilt.
        m_ParentInfoSubscription = ParentInfo.AddPropertyChangedHandler(x =>
        {
            SolutionDocumentView doc = this.GetPredecessor<SolutionDocumentView>();

            if (doc != null)
            {
                // Привязать параметры сети к контексту документа
                IDocumentContext context = doc.WrappedItem?.GetContext();
                context?.AdaptDocumentPart(AdvancedNetworkParameters);
                // Обновить список контроллеров
                UpdateChildren();
            }
        }, nameof(IParentInfo<object>.Parent));
        IsVisible = true;
        InitIcon();
        SetupLookup();
        // If no document is found above the node yet, this only fills the child list and leaves
        // every flat list alone.
        UpdateChildren();
        // The subscription is kept so Dispose can stop later rebuilds.
        m_NicsChangedSubscription = AdvancedNetworkParameters.AddPropertyChangedHandler(x => { UpdateChildren(); }, AdvancedNetworkParameters.Nics.Name);
    }

    private void InitIcon()
    {
        // The icon path comes from Icon0 metadata registered for the runtime type, so a subclass
        // can supply its own.
        string iconRes = MetadataProperties.Icon0.Get(GetType()) as string;

        Icon = BitmapHelpers.TryGetBitmapImage(iconRes);
    }

    private void SetupLookup()
    {
        // Built on first use, so the node is added to ContextsList and its lookup is fetched only
        // once, at the first selection.
        m_Lookup = new Lazy<LookupBase>(() =>
        {
            // добавление себя
            ContextsList.Add(this);
            // получение контекстов
            LookupBase lookup = GlobalContext.LookupManager.GetLookup(this, true);
            // Подмена контекста ISelectable на объект владелец (прокладка). Сделана из за того что в контроллере контексты повторяются.
            lookup.SetValue(
                typeof(ISelectable).Name, new object[] { this });

            return lookup;
        });
    }

    protected override void OnSelected()
    {
        // Once disposed, selection changes no longer touch the document's lookup.
        if (m_Disposed)
        {
            return;
        }
        // The document's lookup comes from the document above this node, so the node has to sit
        // under a document when it is selected.
        GlobalContext.LookupManager.GetLookup(this.GetPredecessor<SolutionDocumentView>(), true).AddChild(m_Lookup.Value);
    }

    protected override void OnDeselected()
    {
        if (m_Disposed)
        {
            return;
        }
        GlobalContext.LookupManager.GetLookup(this.GetPredecessor<SolutionDocumentView>(), true).RemoveChild(m_Lookup.Value);
    }

    public void AddSelfAndVisibleChildren(SolutionDocumentView root)
    {
        // The node's row goes first and each child recurses, so the flat list ends up in
        // depth-first order.
        root.FlatView.Add(this);
        if (IsExpanded)
        {
            AddVisibleChildren(root);
        }
    }

    private void AddVisibleChildren(SolutionDocumentView root)
    {
        if (m_Children != null)
        {
            foreach (ISolutionItemView child in m_Children)
            {
                child.AddSelfAndVisibleChildren(root);
            }
        }
    }

    public void RemoveSelfAndVisibleChildren(SolutionDocumentView root)
    {
        root.FlatView.Remove(this);
        // Children are removed whatever IsExpanded says, because the whole branch is leaving the
        // list.
        RemoveVisibleChildren(root);
    }

    private void RemoveVisibleChildren(SolutionDocumentView root)
    {
        if (m_Children != null)
        {
            foreach (ISolutionItemView child in m_Children)
            {
                child.RemoveSelfAndVisibleChildren(root);
            }
        }
    }

    public void UpdateChildren()
    {
        // новое представление
        List<ISolutionItemView> children = new List<ISolutionItemView>();
        if (AdvancedNetworkParameters != null)
        {
            // Reads the Nics value stored on these parameters; a null result leaves the new list
            // empty.
            IEnumerable<NetworkInterfaceParameters> nics = AdvancedNetworkParameters.Nics.Get(AdvancedNetworkParameters);
            if (nics != null)
            {
                foreach (NetworkInterfaceParameters networkInterfaceParameters in nics)
                {
                    // Any interface for which the manager returns no ISolutionItemView is skipped
                    // and gets no row.
                    ISolutionItemView childView =
                        ViewsManager.GetView("ControllerConfigurationItemView", networkInterfaceParameters) as
                            ISolutionItemView;
                    if (childView != null)
                    {
                        // задание родителя и добавление в новый список
                        childView.ParentInfo.ParentSetter = this;
                        children.Add(childView);
                    }
                }
            }
        }

        // Если имели отношение непосредственно к документу и были раскрыты видим, то убрать
        SolutionDocumentView root = this.GetPredecessor<SolutionDocumentView>();
        if (root != null && IsExpanded)
        {
            // Old rows have to leave the flat list while they are still in m_Children, because
            // after DisposeChildren they can no longer be found.
            RemoveVisibleChildren(root);
        }

        // Old views are disposed and cleared before the new ones are added, so the two sets are
        // never mixed.
        DisposeChildren();
        m_Children.AddRange(children);

        // Если имеем отношение непосредственно к документу и были раскрыты видим, то добавить
        if (root != null && IsParentChainExpanded && IsExpanded)
        {
            // New rows are shown only when every ancestor is expanded too; otherwise they would
            // appear under a collapsed branch.
            AddVisibleChildren(root);
        }

        // One refresh after both edits lets the view redraw once per rebuild.
        root?.CollectionViewRefresh();
        RaisePropertyChanged(nameof(IsExpandable));
    }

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
        // Matches CanCopy returning false, so callers must check it first.
        throw new NotSupportedException();
    }

    public void Paste(IRalrovoSerializable o)
    {
        throw new NotSupportedException();
    }

    public bool CanDelete()
    {
        return false;
    }

    public void Delete()
    {
        throw new NotSupportedException();
    }

    public IEnumerable<IViewModel> GetChildrenViews()
    {
        return m_Children;
    }

    /// <summary>
    /// Makes the base class's change notification public, so other code can raise it for this node.
    /// </summary>
    public void RaisePropertyChanged(string propertyName)
    {
        base.RaisePropertyChanged(propertyName);
    }

    public void Dispose()
    {
        if (!m_Disposed)
        {
            // The flag is set first, so a second Dispose does nothing and the selection handlers
            // return early from now on.
            m_Disposed = true;

            m_ParentInfoSubscription?.Dispose();
            m_NicsChangedSubscription?.Dispose();
            // With the parameters cleared, any later UpdateChildren builds an empty child list.
            AdvancedNetworkParameters = null;
            DisposeChildren();
        }
    }

    private void DisposeChildren()
    {
        // Only children that implement IDisposable are disposed, but all of them are removed from
        // the list.
        foreach (ISolutionItemView child in m_Children)
        {
            if (child is IDisposable d)
            {
                d.Dispose();
            }
        }

        m_Children.Clear();
    }
}
