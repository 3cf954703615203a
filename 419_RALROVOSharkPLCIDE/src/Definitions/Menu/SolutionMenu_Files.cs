/*
 * Keeps the list of recently opened solution paths and declares the File menu entries that use it.
 * The list is a lazily created PersistentValueList read from PathNames.RecentFilesPath on first
 * access. PopulateFilesList moves a path to the front, trims the list to ten and writes the whole
 * list back. Loading and saving both swallow every exception, so an unreadable file yields an
 * empty list, and a failed save leaves only the in-memory list changed.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.IO;
using RALROVO.SharkPLC.IDE.Definitions.Commands;
using RALROVO.SharkPLC.IDE.Definitions.ProjectModel;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Definitions.Commands;
using RALROVO.Core.Gettext;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.Core.Extensions;
using RALROVO.Core.Utility;
using RALROVO.Core.Persistence.Xml;
using RALROVO.Core.Persistence.SerializationHelpers;

namespace RALROVO.SharkPLC.IDE.Definitions.Menu
{
	#region Files menu

	static partial class SolutionMenu
	{
		/// <summary>
		/// The first read of Value runs OpenRecentFilesList once; every later caller shares and
		/// mutates that same instance.
		/// </summary>
		static System.Lazy<PersistentValueList<string>> m_RecentSolutions = new System.Lazy<PersistentValueList<string>>(() => OpenRecentFilesList());

		public static IList<string> RecentSolutions
		{
			get
			{
				// Callers get a read-only view, so changes must go through PopulateFilesList to be
				// saved.
				return m_RecentSolutions.Value.AsReadOnly();
			}
		}

		static PersistentValueList<string> OpenRecentFilesList()
		{
			PersistentValueList<string> recentSolutions = null;

			try
			{
				FileAccessLock.PerformActionSafe(PathNames.RecentFilesPath, fs =>
				{
					if (fs != null)
					{
						var serializer = new RalrovoXmlSerializer(fs);
						// A missing root yields an empty list, so the filter below always has a
						// list to walk.
						recentSolutions = serializer.ReadRoot<PersistentValueList<String>>("http://dev.example/shark-ide-2", "rf") ?? new PersistentValueList<String>();

						// filter non-existing paths
						for (var i = recentSolutions.Count - 1; i >= 0; --i)
						{
							if (!File.Exists(recentSolutions[i]))
							{
								// Walking from the end means RemoveAt never shifts an entry still
								// to be checked. The pruned result is written to disk only by a
								// later save.
								recentSolutions.RemoveAt(i);
							}
						}
					}
					return;
				}, FileMode.OpenOrCreate, FileAccess.Read, FileShare.Read, null, null);
			}
			catch
			{ }

			// Stays null when the stream is null or anything throws, so callers always get a list.
			return recentSolutions ?? new PersistentValueList<String>();
		}

		static void SaveRecentFilesList()
		{
			try
			{



				if (!PathNames.UserAppDataPath.Exists)
				{
					FileAccessLock.CreateDirectory(PathNames.UserAppDataPath);
				}

				FileAccessLock.PerformActionSafe(PathNames.RecentFilesPath, fs =>
				{
					if (fs != null)
					{
						// OpenOrCreate does not truncate, so without this a shorter list would
						// leave old trailing bytes after the new XML.
						fs.SetLength(0);
						var serializer = new RalrovoXmlSerializer(fs);
						// Written with the same namespace and "rf" root that OpenRecentFilesList
						// reads back.
						serializer.WriteRoot("http://dev.example/shark-ide-2", "rf", m_RecentSolutions.Value);
					}
					return;
				}, FileMode.OpenOrCreate, FileAccess.Write, FileShare.None, null,
				(op, ex) =>
				{
					// Only the Abort option hands the exception to ThrowPreserved, and the outer
					// catch then discards it.
					if (op == ExceptionHandlingOption.Abort)
					{
						ex.ThrowPreserved();
					}
					return;
				});
			}
			catch (Exception)
			{ }
		}

		public static void PopulateFilesList(string file)
		{
			var recentSolutions = m_RecentSolutions.Value;

			if (recentSolutions.Contains(file))
			{
				recentSolutions.Remove(file);
			}

			// Example: with [a, b, c], opening b gives [b, a, c]; a new d gives [d, a, b, c].
			recentSolutions.Insert(0, file);

			// Only the oldest entries are dropped, keeping at most ten.
			while (recentSolutions.Count > 10)
			{
				recentSolutions.RemoveAt(recentSolutions.Count - 1);
			}

			SaveRecentFilesList();
		}


		[Menu(MenuType = MenuType.File)]
		static readonly MenuPartDefinition m_Main_NewSolution_MenuItem =
			MenuPart.Define(
				MenuPath.Create(BaseMenuPaths.File, "0 New Solution"),
				null,
				SolutionCommands.NewSolution,
				GT._("_New Solution"), GT._("New Solution"), "newSolution"
			);

		[Menu(MenuType = MenuType.File)]
		static readonly MenuPartDefinition m_Main_OpenSolution_MenuItem =
			MenuPart.Define(
				MenuPath.Create(BaseMenuPaths.File, "1 Open Solution"),
				null,
				BaseCommands.Open,
				GT._("_Open Solution"), GT._("Open Solution"), "openSolution"
			);



		[Menu(MenuType = MenuType.File)]
		static readonly MenuPartDefinition m_Main_AddNewProject_MenuItem =
			MenuPart.Define(
				MenuPath.Create(BaseMenuPaths.File_Add, "0 New Project"),
				SolutionCommands.AddNewProject,
				GT._("_New Project")
			);

		[Menu(MenuType = MenuType.File)]
		static readonly MenuPartDefinition m_Main_AddExistingProject_MenuItem =
			MenuPart.Define(
				MenuPath.Create(BaseMenuPaths.File_Add, "2 Existing Project"),
				SolutionCommands.AddProject,
				GT._("_Existing Project")
			);

		[Menu(MenuType = MenuType.File)]
		static readonly MenuPartDefinition m_Main_AddNewLibraryProject_MenuItem =
			MenuPart.Define(
				MenuPath.Create(BaseMenuPaths.File_Add, "3 New Library Project"),
				ProjectKind.Library,
				SolutionCommands.AddNewProject,
				GT._("New _Library Project")
			);

		[Menu(MenuType = MenuType.File)]
		static readonly MenuPartDefinition m_Main_AddExistingLibraryProject_MenuItem =
			MenuPart.Define(
				MenuPath.Create(BaseMenuPaths.File_Add, "4 Existing Library Project"),
				ProjectKind.Library,
				SolutionCommands.AddProject,
				GT._("Existing L_ibrary Project")
			);

		[Menu(MenuType = MenuType.File)]
		static readonly MenuPartDefinition m_Main_AddController_MenuItem =
			MenuPart.Define(
				BaseMenuPaths.File_Add_Controller,
				SolutionCommands.AddController,
				GT._("_Controller")
			);

		[Menu(MenuType = MenuType.File)]
		static readonly MenuPartDefinition m_Main_AddTerminal_MenuItem =
			MenuPart.Define(
				MenuPath.Create(BaseMenuPaths.File_Add, "6 Terminal"),
				SolutionCommands.AddTerminal,
				GT._("_Terminal")
			);

		[Menu(MenuType = MenuType.File)]
		static readonly MenuPartDefinition m_Main_AddDataSource_MenuItem =
			MenuPart.Define(
				MenuPath.Create(BaseMenuPaths.File_Add, "7 DataSource"),
				SolutionCommands.AddDataSource,
				GT._("_Data Source")
			);

		[Menu(MenuType = MenuType.File)]
		static readonly MenuPartDefinition m_Main_RecentFiles_MenuItem =
			MenuPart.Define(
				() =>
				{
					// The zero-padded counter keeps path names in list order when compared as
					// text, for example 0009 before 0010; the appended Guid makes each generated
					// path unique.
					int ctr = 0;
					return RecentSolutions.Select(sln =>
						MenuPart.Define(
							MenuPath.Create(BaseMenuPaths.File_Recent_RecentFiles,
								(ctr++).ToString("D4") + Guid.NewGuid().ToString()
							),
							sln,
							BaseCommands.Open,
							sln.Replace("_", "__")
						).WithMetadata(new Dictionary<string, object> { { "hidegesture", true } })
					).ToArray();
				},
				MenuPredicateExtensions.True
			);

		[Menu(MenuType = MenuType.File)]
		static readonly MenuPartDefinition m_Main_CloseSolution_MenuItem =
			MenuPart.Define(
				MenuPath.Create(BaseMenuPaths.File, "11 Close"),
				SolutionCommands.CloseSolution,
				GT._("_Close Solution")
			);
	}

	#endregion Files menu
}
