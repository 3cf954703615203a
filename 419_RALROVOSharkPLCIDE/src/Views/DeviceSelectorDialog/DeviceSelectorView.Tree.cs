using System;
using System.Linq;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.View;
using RALROVO.Core.Collections;
using RALROVO.Core.Extensions;

namespace RALROVO.SharkPLC.IDE.Views.DeviceSelectorDialog
{
  public partial class DeviceSelector
  {
    private IDisposable m_ChildrenUpdaterSubscription;

    /// <summary>
    /// (the class's other half never came; written from its fields, its item views and the
    /// sibling tree view SelectVariableDialogBaseTreeView): the tree's rows. Adds and removes in
    /// Children add or remove the item with its visible descendants in FlatView, a reset rebuilds
    /// FlatView; then the root category's categories and devices become the roots.
    /// </summary>
    private void InitializeTreeView()
    {
      FlatView = new ObservableCollectionEx<DeviceSelectorItemView>();
      Children = new ObservableCollectionImpl<DeviceSelectorItemView>();
      m_ChildrenUpdaterSubscription =
        Children.AddCollectionChangedHandler(x => x.AddSelfAndVisibleChildren(this),
                                             x => x.RemoveSelfAndVisibleChildren(this),
                                             () =>
                                             {
                                               FlatView.Clear();
                                               foreach (var child in Children)
                                                 child.AddSelfAndVisibleChildren(this);
                                             });
      foreach (var model in m_TreeModelRoot.Children.OfType<DeviceItemModelBase>().ToArray())
        Children.Add(new DeviceSelectorItemView(model));
    }

    /// <summary>
    /// (as above; as 419's table export and AlarmChannelsView take theirs): the column
    /// rules registered for this view, highest priority first (none
    /// registered: no columns).
    /// </summary>
    private void InitializeColumns()
    {
      object[] generators;
      if (!DefinitionManager.Current.GetDefinition(this).Metadata.TryGetValue(typeof(EnumeratedSimpleDataGridRulesGenerator).ToString(), out generators))
        generators = new object[0];
      m_ColumnRules = generators
        .OfType<EnumeratedSimpleDataGridRulesGenerator>()
        .SelectMany(generator => generator.GenerateRulesFor(this))
        .OfType<ResourceColumnDataGridRules>()
        .OrderBy(r => -r.Priority)
        .ToArray();
    }
  }
}
