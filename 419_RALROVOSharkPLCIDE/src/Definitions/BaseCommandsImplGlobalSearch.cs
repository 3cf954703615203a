/*
 * Runs a find-by-name command as an ordered chain of steps that share state through
 * GlobalSearchCommandContract. The chain takes the search settings from the command parameter or a
 * dialog, collects the projects of the current selection, narrows the scope to exactly one item,
 * matches item names under that item, and shows the sorted results. Each step after the first
 * returns at once if the current command context is canceled. Names are matched with a regex built
 * from the search settings, and each result's path comes from walking up its Item parents.
 */
using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Extensions;
using RALROVO.SharkPLC.IDE.Controls;
using RALROVO.SharkPLC.IDE.Definitions.Commands;
using RALROVO.SharkPLC.IDE.Infrastructure;
using RALROVO.SharkPLC.IDE.Infrastructure.HelperStructures;
using RALROVO.SharkPLC.IDE.Views.Dialog;
using RALROVO.SharkPLC.IDE.Views.GlobalSearch;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using System.Windows.Input;
using RALROVO.Core.Gettext;
using RALROVO.ApplicationModel.Data;
using RALROVO.ApplicationModel.Definitions.Commands;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;

namespace RALROVO.SharkPLC.IDE.Definitions
{
  /// <summary>
  /// A class for implementing Global Search (Find in Files).
  /// </summary>
  public static class BaseCommandsImplGlobalSearch
  {
    /// <summary>
    /// The result of the last search dialog display.
    /// Used to restore the old search information when the
    /// dialog is opened again.
    /// </summary>
    private static GlobalSearchInfo m_GlobalSearchDialogLastResult = null;

    /// <summary>
    /// The last argument is the can-execute condition. It requires a solution item in
    /// solution_items, and either no RoutedCommand keyed singleton activity or an active internal
    /// activity context.
    /// </summary>
    [RALROVO.ApplicationModel.Definitions.CompositionAttributes.CommandImplementation()]
    static ICommand m_GlobalSearchCommandImplementation = CommandFactory.CreateCompound(
      BaseCommands.GlobalSearch,
      new CommandPartColl<object>() {
        GlobalSearchCommandContract.Dialog_0,
        async param => {
          // A GlobalSearchInfo passed as the parameter skips the dialog, so a caller can search
          // without user input.
          if(param is GlobalSearchInfo info) {
            GlobalSearchCommandContract.SearchInfo = info;
          } else {
            // The dialog is seeded with the previous result, and its new result is kept for the
            // next time the dialog opens.
            m_GlobalSearchDialogLastResult = await GlobalSearchDialog.Create(m_GlobalSearchDialogLastResult).ShowAsync(GT._("Find")).OnResult();
            GlobalSearchCommandContract.SearchInfo = m_GlobalSearchDialogLastResult;
          }
        },

        RC.When(GlobalSearchCommandContract.Dialog_0),

        GlobalSearchCommandContract.Scope_1,
        delegate (object param) {
          //do not execute if skipped
          if (CommandContext.Current.IsCanceled()) return;

          // Takes every project among the ancestors-or-self of each selected Item. Several
          // selected nodes in one project can add that project more than once, and nothing here
          // filters duplicates.
          var allProjects = GlobalContext.LookupManager.UIContextLookup["ISelectable"].OfType<Item>().SelectMany(x => x.ParentsAndSelf().WhereIsItem("project").OfType<Item>());

          foreach(var item in allProjects) {
            GlobalSearchCommandContract.SearchScope.Add(item);
          }
        },

        RC.When(GlobalSearchCommandContract.Scope_1),

        GlobalSearchCommandContract.ScopeCheck_2,
        delegate (object param) {
          //do not execute if skipped
          if (CommandContext.Current.IsCanceled()) return;

          // If the current-project scope is requested and nothing useful is selected, this falls
          // back to the first project in the solution items.
          if(GlobalSearchCommandContract.SearchInfo.Scope == GlobalSearchInfo.ScopeType.CurrentProject && GlobalSearchCommandContract.SearchScope.Count == 0) {
            var projItem = (Item)GlobalContext.LookupManager.GlobalLookup["solution_items"].WhereIsItem("project").FirstOrDefault();
            if(projItem != null) GlobalSearchCommandContract.SearchScope.Add(projItem);
          }

          // Any scope that is still empty becomes the whole solution. First() cannot fail here
          // because the can-execute condition already requires a solution item.
          if(GlobalSearchCommandContract.SearchScope.Count == 0) {
            GlobalSearchCommandContract.SearchScope.Add((Item)GlobalContext.LookupManager.GlobalLookup["solution_items"].WhereIsItem("solution").First());
          }

          // Trims the scope to its first entry, so a selection that spans several projects
          // searches only the first project found.
          while(GlobalSearchCommandContract.SearchScope.Count > 1) {
            GlobalSearchCommandContract.SearchScope.Remove(GlobalSearchCommandContract.SearchScope.Last());
          }
        },

        RC.When(GlobalSearchCommandContract.ScopeCheck_2),

        GlobalSearchCommandContract.Search_3,
        delegate (object param) {
          //do not execute if skipped
          if (CommandContext.Current.IsCanceled()) return;

          // Searches the scope item and all of its descendants. Because the cancel check is passed
          // in, enumeration stops part-way if the command is canceled.
          foreach(var item in
            FindAllByInfo(
              GlobalSearchCommandContract.SearchScope
                .SelectMany(x => (IEnumerable<object>)x.DescendantsAndSelf())
                .OfType<Item>(),
              x => x.GetName(),
              () => CommandContext.Current.IsCanceled())
              ) {
            // Each match adds one result, and both SourceObject and SourceItem refer to the
            // matched Item.
            GlobalSearchCommandContract.Results.Add(new GlobalSearchResult() {
              ScopeTypeText = GT._("Solution Explorer"),
              SourceObjectName = item.GetName(),
              SourceObject = item,
              SourceItem = item,
              SourceObjectType = GT._("Solution Explorer Item"),
              Path = GetItemPath(item)
            });
          }
        },

        RC.When(GlobalSearchCommandContract.Search_3),

        GlobalSearchCommandContract.Show_4,
        delegate (object param) {
          //do not execute if skipped
          if (CommandContext.Current.IsCanceled()) return;

          //only display results if background search is not activated
          if (GlobalSearchCommandContract.SearchInfo.IsBackgroundSearch)
            return;

          //fill results into global search results view
          GlobalSearchResultsView.Current.SetNewSearchResults(
            GlobalSearchCommandContract.Results.OrderBy(x => x.ScopeTypeText).ThenBy(x => x.Path).ThenBy(x => x.SourceObjectName).ThenBy(x => x.SourceObjectType));

          // This check runs after the results are sorted by scope text, path, name and type. With
          // no matches, a message box reports the searched text.
          if(GlobalSearchCommandContract.Results.Count == 0)
            MessageBox.Show(SH.Format(GT._("Text \"{0}\" not found in Solution."), GlobalSearchCommandContract.SearchInfo.Text), GT._("Global search dialog"), RALROVO.Controls.Wpf.MessageBoxButton.OK);
        }
      },
      param => GlobalContext.LookupManager.GlobalLookup["solution_items"].WhereIsItem("solution").FirstOrDefault() != null && (!KeyedSingletonActivityContext.AnyKeyOfType<RoutedCommand>() || InternalActivityContext.IsActive));

    /// <summary>
    /// Build a <see cref="Regex"/> object for the provided <see cref="GlobalSearchInfo"/> instance.
    /// </summary>
    /// <param name="info"></param>
    /// <returns></returns>
    public static Regex CreateSearchRegex(GlobalSearchInfo info)
    {
      // Escaping makes regex metacharacters match literally, so "a.b" becomes "a\.b" and matches
      // "a.b" but not "axb".
      var searchString = info.Text;
      searchString = Regex.Escape(searchString);
      if (info.WholeWord)
      {
        // With WholeWord set, "Motor" matches "Motor 1" but not "Motor1", because there is no word
        // boundary between "r" and "1".
        searchString = @"\b" + searchString + @"\b";
      }

      // Matching ignores case unless MatchCase is set, which clears all options.
      RegexOptions searchOptions = RegexOptions.IgnoreCase;
      if (info.MatchCase)
      {
        searchOptions = RegexOptions.None;
      }
      return new Regex(searchString, searchOptions);
    }

    /// <summary>
    /// Find all objects in the provided collection according to the provided search information.
    /// </summary>
    /// <typeparam name="T"></typeparam>
    /// <param name="sourceCollection"></param>
    /// <param name="nameGetter"></param>
    /// <param name="isCancelledGetter"></param>
    /// <returns></returns>
    public static IEnumerable<T> FindAllByInfo<T>(IEnumerable<T> sourceCollection, Func<T, string> nameGetter, Func<bool> isCancelledGetter)
    {
      // This is an iterator, so SearchInfo is read when enumeration starts, not when the method is
      // called, and it must be set by then. The regex is built once per enumeration.
      var info = GlobalSearchCommandContract.SearchInfo;
      var filter = CreateSearchRegex(info);

      foreach (var item in sourceCollection)
      {
        // Cancellation is checked before each item, and a null getter means the search never
        // cancels.
        if (isCancelledGetter != null && isCancelledGetter()) break;

        // Items whose name is null or empty are skipped. nameGetter is called twice for each item
        // that has a name.
        if (!string.IsNullOrEmpty(nameGetter(item)) && filter.IsMatch(nameGetter(item)))
          yield return item;
      }
    }

    /// <summary>
    /// Get path information form <see cref="Item"/> object and all above <see cref="Item"/>s in the
    /// chain.
    /// </summary>
    /// <param name="item"></param>
    /// <returns></returns>
    public static string GetItemPath(Item item)
    {
      // Recurses up through Item parents and joins their names with "/". For example, solution
      // "S", project "P" and item "Main" give "S/P/Main". A parent that is not an Item ends the
      // path at the current name.
      if (item.Parent != null && item.Parent is Item)
      {
        return GetItemPath((Item)item.Parent) + "/" + item.GetName();
      }
      else
      {
        return item.GetName();
      }
    }
  }
}
