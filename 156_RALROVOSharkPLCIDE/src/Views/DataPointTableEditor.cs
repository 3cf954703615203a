/*
 * Hosts the data point table editor as the root of a flat list view over one table template. Its
 * top-level items become child views, and the view manager builds each one as a DataPointView or a
 * GroupView according to the item's type id. Data grid settings are stored under a fixed key, and
 * the name shown comes from the template's parent item.
 */
using System;
using System.Collections.Generic;
using System.Windows.Media.Imaging;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.View;
using RALROVO.Core.Extensions;
using RALROVO.SharkPLC.IDE.Definitions;
using RALROVO.SharkPLC.IDE.Definitions.DpTableTemplateModel;
using RALROVO.ApplicationModel;

namespace RALROVO.SharkPLC.IDE.Views
{
  /// <summary>
  /// View for data point table editor.
  /// </summary>
  public class DataPointTableEditor : FlatViewRootBase<DpTableTemplate, DpTableItem, FlatViewItemBase<DpTableItem, DataPointTableEditor>>
  {
    #region Constants

    public const string DEFAULT_VIEW_KEY = "DATAPOINTTABLEEDITOR_DEFAULTVIEW";
    
    public const string DATAGRID_SETTINGS_KEY = "DataPointTableEditor";

    #endregion

    #region Constructor

    static DataPointTableEditor()
    {
      // A static constructor runs once before the type is first used, so every editor instance
      // finds the mapping from item type id to view class already registered.
      ViewsManager.RegisterKeyGenerator<DpTableItem>(x => x.TypeId);
      ViewsManager.RegisterView<DpTableItem, DataPointView>(DEFAULT_VIEW_KEY, "dpt_data_point", false);
      ViewsManager.RegisterView<DpTableItem, GroupView>(DEFAULT_VIEW_KEY, "dpt_group", false);
    }

    /// <exclude/>
    public DataPointTableEditor(DpTableTemplate dpTableTemplate) : base(DEFAULT_VIEW_KEY, dpTableTemplate)
    {
      UseDataGridSettings = true;
      DataGridSettingsKey = DATAGRID_SETTINGS_KEY;
    }

    #endregion

    protected override string ContainFilterColumnKey
    {
      get
      {
        return "DataPointTableEditor_Name";
      }
    }

    public string Name
    {
      // Null when no template is wrapped; otherwise it is the name of the template's parent item,
      // not of the template itself.
      get { return WrappedItem != null ? ItemProperties.NameProperty.Get(WrappedItem.ParentItem) : null; }
    }

    #region Icon

    BitmapSource m_Icon;

    /// <exclude/>
    public BitmapSource Icon
    {
      get
      {
        // Built on first access and then cached, so later reads return the same bitmap.
        return m_Icon ?? (m_Icon = new BitmapImage(new Uri("pack://application:,,,/RALROVO.SharkPLC.IDE.Solution;component/Resources/Images/File_16_enabled.png")));
      }
    }

    #endregion

    #region Overrides

    /// <exclude/>
    protected override IEnumerable<DpTableItem> GetChildrenSource()
    {
      // Only the top-level items are returned here; nested items are produced by GroupView from
      // each group's own children.
      return WrappedItem.Items;
    }

    #endregion
  }
}
