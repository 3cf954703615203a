/*
 * Presents a port of an FBD node to the editor. It combines the port model with its node's ladder
 * type and its setting to decide visibility, tooltips and negation, and it tracks whether the
 * port's variable is resolved. Change notifications come from the wrapped port, from the node's
 * ladder property and from the port setting, and each is mapped to the view property names that
 * bindings use. In remote debugging, Value builds a ValueView for the port's variable and caches
 * it per debug scope and graph version. Hiding a port removes its links and reshapes the node's
 * links after layout.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Threading;

using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.Extensions;
using RALROVO.Core.Extensions;
using RALROVO.Core.Gettext;
using RALROVO.Core.MultiThreading;
using RALROVO.Core.Utility;
using RALROVO.Diagrams.Graphs;
using RALROVO.Diagrams.Graphs.Wpf;
using RALROVO.SharkPLC.IDE.Definitions;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel;
using RALROVO.SharkPLC.IDE.Definitions.WatchingModel;
using RALROVO.SharkPLC.IDE.Views.CodeModel;

using RALROVO.SharkPLC.Compiler.STLib;
using RALROVO.SharkPLC.IDE.Definitions.View;
using RALROVO.SharkPLC.IDE.Definitions.FbdModel;
using RALROVO.SharkPLC.IDE.Modules.Core.Services;
using RALROVO.ApplicationModel.View;

namespace RALROVO.SharkPLC.IDE.Views.FbdEditor
{
  // the debug value cell the variable browser shows too (the Views namespace's ValueView is another class)
  using ValueView = RALROVO.SharkPLC.IDE.Views.VariableBrowser.ValueView;
  using NodesBase = RALROVO.Diagrams.Graphs.Wpf.NodesBase;

  public class PortView : ModelViewModel<FbdPort>, IPortView, IDisposable
  {
    #region Fields

    /// <summary>
    /// Holds the node's ladder-type subscription and the setting's subscription together; both are
    /// released in Dispose.
    /// </summary>
    private IDisposable m_Subscription;
    /// <summary>
    /// Watches IsResolved on the port's current variable and is replaced whenever the Variable
    /// changes.
    /// </summary>
    private IDisposable m_VariableSubscription;
    IDisposable m_ValuePropertyChangedSubscription;

    #endregion

    #region Properties

    public string Name => WrappedItem.GetDisplayName();

    public string AutomationDescription => Name;

    public string NameTooltipInfo
    {
      get
      {
        return WrappedItem.GetDisplayName();
      }
    }

    public string TypenameTooltipInfo
    {
      get
      {
        return WrappedItem.GetDisplayTypeName();
      }
    }

    public string AdditionalTooltipInfo
    {
      get
      {
        string info = WrappedItem.Node.GetAdditionalInfo();

        if (!string.IsNullOrWhiteSpace(info))
        {
          return SH.Format(GT._("{0} parameter"), info);
        }

        return GT._("parameter");
      }
    }

    public bool IsGetOrSet
    {
      get
      {
        return WrappedItem.Node != null
            && WrappedItem.Node.Call == null
            && WrappedItem.Node.GetSet != null;
      }
    }

    public Diagrams.Graphs.Wpf.NodesBase.PortOrientation Orientation { get; set; }

    public int LayoutOrder
    {
      get { return WrappedItem.LayoutOrder; }
      set { WrappedItem.LayoutOrder = value; }
    }

    public bool HasDefaultValue => WrappedItem.GetHasDefaultValue();

    public bool IsVisible
    {
      // The rules apply in order. With no node, the port is hidden. Outside a ladder, the port is
      // shown unless a setting hides it. On a ladder get/set node, a left-oriented port on a Right
      // ladder or a right-oriented port on a Left ladder is always shown. Any other ladder port
      // needs a visible setting, so a missing setting hides it here.
      get
      {
        var node = WrappedItem.Node;

        if (node == null)
        {
          return false;
        }

        var setting = WrappedItem.Setting;
        var type = FbdEditorProperties.Ladder.Get(node);

        if (type == LadderType.None)
        {
          return setting == null || setting.Visible;
        }
        else if (IsGetOrSet)
        {
          if (type == LadderType.Right
              && Orientation == NodesBase.PortOrientation.Left)
          {
            return true;
          }
          else if (type == LadderType.Left
                   && Orientation == NodesBase.PortOrientation.Right)
          {
            return true;
          }
        }

        return setting != null && setting.Visible;
      }
    }

    public Visibility Visibility
    {
      get { return IsVisible ? Visibility.Visible : Visibility.Collapsed; }
    }

    public bool IsDynamic
    {
      get
      {
        if (!WrappedItem.Node.IsCall)
        {
          return false;
        }

        return WrappedItem.Variable is ExpressionReference;
      }
    }

    public bool IsEnEno
    {
      get
      {
        return WrappedItem.GetIsEnEno();
      }
    }

    public bool IsValueVisible
    {
      get
      {
        // The value shows for output ports. It also shows for input ports on Right ladder nodes
        // while the value is in manual mode. In both cases the port must be visible and Value must
        // exist, and reading Value may build the view.
        var port = WrappedItem;

        // .. only display value for output ports as well as input ports of left ladder nodes
        // .. when editdebugging is active
        if (port.IsOutputPort
           || (port.IsInputPort
               && FbdEditorProperties.Ladder.Get(port.Node) == LadderType.Right
               && IsInManualMode))
        {
          if (IsVisible && Value != null)
            return true;
        }

        return false;
      }
    }

    public bool IsInManualMode
    {
      get
      {
        var valueView = Value as ValueView;

        return valueView != null && valueView.IsInManualMode;
      }
    }

    public bool IsInCommError
    {
      get
      {
        var valueView = Value as ValueView;

        return valueView != null && valueView.IsInCommError;
      }
    }

    public bool WriteOnChange
    {
      get
      {
        return FbdModelProperties.WriteOnChange.Get(WrappedItem);
      }
    }

    public bool IsNegated
    {
      get
      {
        return WrappedItem.Setting != null && WrappedItem.Setting.Negated;
      }
    }

    public bool IsPublicInputOutput
    {
      get
      {
        // Turns false when the value view reports a communication error or the variable is
        // unresolved.
        return WrappedItem.Setting != null && WrappedItem.Setting.IsPublicInputOutput && IsResolved && IsInCommError is false;
      }
    }

    /// <summary>
    /// Holds the graph version the cached view was built for; it starts at -1 before any view is
    /// built.
    /// </summary>
    long m_FbdGraphVersion = -1;

    public IViewModel Value
    {
      // Outside remote debugging, this returns null and leaves the cache alone. Otherwise the
      // cached view is reused while the scope and graph version both match. On a mismatch, the old
      // view is disposed and a new one is built if the scope has a controller and the variable
      // resolves in it. A failed build still records the scope and version, so null is returned
      // until one of them changes.
      get
      {
        if (EditingModes.RemoteDebug.IsCurrent() is false)
        {
          return null;
        }

        var debugScope = WatchingProperties.DebugScopeProperty.Get(WrappedItem.Node.Graph);
        var nodeGraphVersion = ((FbdGraph)WrappedItem.Node.Graph).Version;

        // if the DebugScope and FbdGraph is unchanged, we can reuse the ValueView item
        if (EqualityComparer<DebugScope>.Default.Equals(m_DebugScope, debugScope) && nodeGraphVersion == m_FbdGraphVersion)
        {
          return m_Value;
        }

        m_FbdGraphVersion = nodeGraphVersion;
        m_DebugScope = debugScope;

        m_ValuePropertyChangedSubscription?.Dispose();
        m_ValuePropertyChangedSubscription = null;
        m_Value?.Dispose();
        m_Value = null;

        if (debugScope == null || debugScope.Controller == null)
        {
          return null;
        }

        var variableModel = WrappedItem.GetVariableModel(debugScope.ScopeRef);

        if (variableModel?.Element == null)
        {
          return null;
        }

        m_Value?.Dispose();

        m_Value = new ValueView(variableModel.Element, debugScope.Controller);


        m_ValuePropertyChangedSubscription?.Dispose();

        Action propChanged = () =>
        {
          //We rely on this only here, don't add other properties!!!
          RaisePropertyChanged("IsValueVisible");
          RaisePropertyChanged("IsInManualMode");
          RaisePropertyChanged("IsInCommError");
        };

        m_ValuePropertyChangedSubscription = m_Value.AddPropertyChangedHandler(
          _ => propChanged(),
          nameof(m_Value.IsInManualMode),
          nameof(m_Value.IsInCommError));

        // Fires once right away so that bindings pick up the state of the new view, not only its
        // later changes.
        propChanged();

        return m_Value;
      }
    }

    public string Unit => WrappedItem.Get(PropertyGridRulesTemporaryProperties.Unit);

    public bool IsResolved
    {
      get { return m_IsResolved; }
      private set { this.DoPropertyChange(ref m_IsResolved, nameof(IsResolved), value); }
    }
    private bool m_IsResolved;

    #endregion

    public PortView(FbdPort port) : base("property_provider", port)
    {
      Orientation = port.Orientation;

      // The node subscription watches only the ladder type and reports it as a Visible change,
      // because the ladder type feeds IsVisible. The setting subscription passes every property
      // name through.
      m_Subscription = CompoundDisposable.Create(
        port.Node?.AddPropertyChangedHandler(
          _ => OnSettingsPropertyChanged("Visible"),
          FbdEditorProperties.Ladder.Name),
        port.Setting?.AddPropertyChangedHandler(
          (x, propName) => OnSettingsPropertyChanged(propName),
          string.Empty)
        );

      if (port.Variable != null)
      {
        m_VariableSubscription = port.Variable.AddPropertyChangedHandler(
          (x) => RefreshResolved(),
          nameof(port.Variable.IsResolved));
      }

      RefreshResolved();
    }

    private readonly ParentInfo m_ParentInfo = new ParentInfo();

    #region Methods

    /// <summary>
    /// Makes bindings re-read the value-related properties. Re-reading Value is what reuses or
    /// rebuilds the ValueView.
    /// </summary>
    public void RefreshValue()
    {
      RaisePropertyChanged("IsDefaultEditMode");
      RaisePropertyChanged("Value");
      RaisePropertyChanged("IsValueVisible");
      RaisePropertyChanged("IsInManualMode");
      RaisePropertyChanged("Unit");
    }


    private void RefreshResolved()
    {
      // Because && binds tighter than ||, an expression reference counts as resolved when
      // IsResolved is true or when its Element is non-null. A port with no variable or with a
      // scoped reference is always resolved.
      IsResolved = WrappedItem.Variable == null
                || WrappedItem.Variable is ScopedVariableReference
                || WrappedItem.Variable is ExpressionReference refExpr && refExpr.IsResolved
                || WrappedItem.Variable.Element != null;


    }

    void OnSettingsPropertyChanged(string propertyName)
    {
      if (propertyName == "DefaultValue")
      {
        RaisePropertyChanged("HasDefaultValue");
      }
      if (propertyName == "Visible")
      {
        RaisePropertyChanged("IsVisible");
        RaisePropertyChanged("Visibility");
        RaisePropertyChanged("IsValueVisible");
        // UpdateLinks reads Setting.Visible, so it runs only when the port has a setting.
        if (WrappedItem.Setting != null)
          UpdateLinks();

        RaisePropertyChanged("IsInManualMode");
      }

      if (propertyName == "Negated")
      {
        RaisePropertyChanged("IsNegated");
      }

      if (propertyName == "IsPublicInputOutput")
      {
        RaisePropertyChanged("IsPublicInputOutput");
      }
    }

    private void UpdateLinks()
    {
      IDocumentContext context = WrappedItem.GetContext();

      // If we are in an undo/redo context, return because the links will be properly restored.
      if (context != null && context.UndoManager.PerformingUndoRedo)
      {
        return;
      }

      // If the visibility changed to hidden, remove all associated links.
      if (WrappedItem.Setting.Visible == false)
      {
        // Loops over a snapshot array because links are removed from the same collection inside
        // the loop.
        foreach (var link in WrappedItem.Node.Graph.Links.ToArray())
        {
          if (link.From == WrappedItem
           || link.To == WrappedItem)
          {
            WrappedItem.Node.Graph.Links.Remove(link);
          }
        }
      }

      // Runs at Loaded priority so that link geometry is recomputed after layout has applied the
      // port's new visibility. Link views are looked up through the parent FbdEditor's dgMain
      // graph.
      Dispatcher.CurrentDispatcher.BeginInvoke(
        new Action(() =>
        {
          // Update the Link, since a port was shown or hidden
          foreach (var graphLink in WrappedItem.Node.Graph.Links)
          {
            if (WrappedItem.Node.Ports.Contains(graphLink.From)
            || WrappedItem.Node.Ports.Contains(graphLink.To))
            {
              var linkView = Graph.GetGraph((ParentInfo.Parent as FbdEditor).dgMain).GetViewFor(graphLink);

              if (linkView != null)
                linkView.UpdateGeometry();
            }
          }

        }), DispatcherPriority.Loaded);
    }

    protected override void OnWrappedItemPropertyChanged(string propertyName)
    {
      if (propertyName == FbdModelProperties.WriteOnChange.Name)
      {
        RaisePropertyChanged("WriteOnChange");
      }

      if (propertyName == "LayoutOrder")
      {
        RaisePropertyChanged(nameof(LayoutOrder));
      }

      if (propertyName == "Variable")
      {
        // The IsResolved watcher moves from the old variable to the new one before IsResolved is
        // recomputed.
        if (m_VariableSubscription != null)
        {
          m_VariableSubscription.Dispose();
          m_VariableSubscription = null;
        }

        if (WrappedItem.Variable != null)
        {
          m_VariableSubscription = WrappedItem.Variable.AddPropertyChangedHandler(
            (x) => RefreshResolved(),
            nameof(WrappedItem.Variable.IsResolved));
        }

        RaisePropertyChanged(nameof(Name));

        RefreshResolved();
      }
    }

    #endregion

    #region IParent implementation

    public IParentInfo<object> ParentInfo => m_ParentInfo;

    #endregion


    #region IDisposable implementation

    void IDisposable.Dispose()
    {
      // Releases every subscription together with the cached ValueView.
      if (m_Subscription != null)
      {
        m_Subscription.Dispose();
        m_Subscription = null;
      }

      m_Value?.Dispose();
      m_ValuePropertyChangedSubscription?.Dispose();
      m_ValuePropertyChangedSubscription = null;
      if (m_VariableSubscription != null)
      {
        m_VariableSubscription.Dispose();
        m_VariableSubscription = null;
      }
    }

    #endregion

    DebugScope m_DebugScope;
    ValueView m_Value;

    /// <summary>
    /// Passes a runtime value update to the cached ValueView. It does nothing if no view has been
    /// built, for example outside remote debugging.
    /// </summary>
    internal void UpdateVariableRuntimeInfo(RALROVO.ApplicationModel.Infrastructure.Document.Item controller, VariableModel rootVar, Definitions.CodeModel.Service.VariableValueNode node)
    {
      m_Value?.OnVariableValueNodeChanged(controller, rootVar, node);
    }
  }
}
