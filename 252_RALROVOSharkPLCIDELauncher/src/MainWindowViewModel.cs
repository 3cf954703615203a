/*
 * Backs the IDE version picker window. It holds a prompt message and a fixed list of
 * installations, shown in name order through the list's default collection view. OK stores the
 * current selection in Result and closes the window through CloseWindowAction, which the window
 * must assign before any command runs. Cancel only closes, leaving Result null. OK is enabled only
 * while an item is selected.
 */
using RALROVO.ApplicationModel.View.Sorting;
using RALROVO.Controls.Wpf.Commands;
using RALROVO.Core.Utility;
using RALROVO.SharkPLC.IDE.Views;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Data;

namespace RALROVO.SharkPLC.IDE.Launcher
{
public class MainWindowViewModel : PropertyChangedNotifierBase
{
ProductInstallationView m_SelectedItem;
string m_Message;

public string Message
{
get
{
return m_Message;
}
set
{
DoPropertyChange(ref m_Message, "Message", value);
}
}

public IEnumerable<ProductInstallationView> InstalledIDE { get; set; }

public Action CloseWindowAction { get; set; }
public DelegateCommand<object> CancelCommand { get; set; }
public DelegateCommand<object> OkCommand { get; set; }

public ProductInstallationView SelectedItem
{
get
{
return m_SelectedItem;
}
set
{
DoPropertyChange(ref m_SelectedItem, "SelectedItem", value);
// OK's enabled state depends on the selection, so bound buttons must re-query it on each change.
OkCommand.RaiseCanExecuteChanged();
}
}

public ProductInstallationView Result { get; private set; }

public MainWindowViewModel(string message, IEnumerable<ProductInstallationView> installedIde)
{
Message = message;

// ToArray fixes the list once, so the default view sorts a stable collection. A null input gives
// an empty list, in which case OK can never be enabled.
InstalledIDE = (installedIde ?? Enumerable.Empty<ProductInstallationView>()).ToArray();

// apply sorting
ListCollectionView sortableItemList = (ListCollectionView)CollectionViewSource.GetDefaultView(InstalledIDE);
// The sorter is set on the shared default view, so any control bound to InstalledIDE shows items
// ordered by ProductName.
sortableItemList.CustomSort = new ProductInstallationSort
{
SortDirection = ListSortDirection.Descending,
SortOrder = 1
};

Result = null;
CancelCommand = new DelegateCommand<object>((x) => { if (CloseWindowAction != null) CloseWindowAction(); });
OkCommand = new DelegateCommand<object>((x) => { Result = SelectedItem; CloseWindowAction(); }
, (x) => SelectedItem != null
);
}

private class ProductInstallationSort : SortBase
{
protected override int CompareImplementation(object x, object y)
{
// Identical references, including two nulls, compare equal without any type check.
if (x == y) return 0;

ProductInstallationView xProduct = x as ProductInstallationView;
ProductInstallationView yProduct = y as ProductInstallationView;
// Installation items sort before any other object: x as an installation against y as something
// else gives -1, and the reverse gives 1.
if (xProduct == null || yProduct == null)
{
// put installation items before other items
if (xProduct != null)
return -1;
else
return 1;
}

return NameStringSortComparer.Compare(xProduct.ProductName, yProduct.ProductName);
}
}
}
}
