/*
 * Drives the archive-solution dialog. It loads the current solution's archive settings, lets the
 * user edit a name mask containing placeholder tokens and choose a target folder, and publishes an
 * ArchiveDialogResult once everything checks out. Setting Name, SequenceNumber, SequenceDigits or
 * CustomSolutionName runs TranslateOutputName, which expands the mask into OutputName and then
 * calls UpdateResult; setting Location calls UpdateResult directly. UpdateResult clears HasResult
 * first and sets Result and HasResult again only after the name, the folder and the target file
 * pass every check; otherwise it leaves an ErrorMessage. The commands insert tokens at the text
 * box caret, open a folder picker, or toggle the two lock flags.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Text.RegularExpressions;

using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.Definitions.Commands;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.View.Dialog;

using RALROVO.Controls.Wpf;

using RALROVO.SharkPLC.IDE.Definitions;
using RALROVO.SharkPLC.IDE.Definitions.Behavior.Rules;
using ArchiveSettingsModel = RALROVO.SharkPLC.IDE.Definitions.ArchiveSettingsModel;
using RALROVO.SharkPLC.IDE.Definitions.Commands;
using RALROVO.SharkPLC.IDE.Solution.Resources;

using RALROVO.Core.Utility;
using RALROVO.Core.Extensions;
using RALROVO.Core.Gettext;

namespace RALROVO.SharkPLC.IDE.Views.Dialog
{
	public sealed class ArchiveDialog : CompoundDialogLogic<ArchiveDialogResult>, ICommandable
	{
		#region Fields
		private string m_ErrorMessage = null;
		private string m_OutputName;
		private int m_SequenceNumber;
		private bool m_SequenceFormLocked;
		private bool m_NameFormLocked;
		private int m_SequenceDigits;
		private string m_CustomSolutionName;

		/// <summary>
		/// The first SolutionDocument in the global "solution_items" lookup, or null if that lookup
		/// holds none. The relative root, the solution name and every stored archive setting are
		/// read from it.
		/// </summary>
		private readonly Item m_Solution;
		private readonly ValueDialog<string> m_FileNameDialog;
		private readonly ValueDialog<string> m_LocationDialog;
		/// <summary>
		/// Splits the mask into runs without '[' and bracketed tokens. For example, "[N]_[D]"
		/// yields "[N]", "_" and "[D]". A '[' with no closing ']' matches neither branch, so "a[b"
		/// yields only "a" and "b".
		/// </summary>
		private readonly Regex m_OutputNamePattern;
		/// <summary>
		/// The solution's definition stream directory. Relative locations are combined with it, and
		/// it is the fallback archive folder.
		/// </summary>
		private readonly string m_RelativePathRoot;
		private readonly string m_SolutionName;

		/// <summary>
		/// Tokens recognised in the mask: [N] expands to the custom or solution name, [S] to the
		/// zero-padded sequence number, [D] to the date and [T] to the time.
		/// </summary>
		private const string m_NameReplaceFunction = "[N]";
		private const string m_SequenceReplaceFunction = "[S]";
		private const string m_DateReplaceFunction = "[D]";
		private const string m_TimeReplaceFunction = "[T]";
		#endregion
		#region Interface
		public string Caption { get; set; }

		public string ErrorMessage
		{
			get
			{
				return m_ErrorMessage;
			}

			set
			{
				ChangeProperty(ref m_ErrorMessage, value);
			}
		}

		/// <summary>
		/// The mask text lives in the file-name child dialog, which was created with the not-empty
		/// and file-name rules; UpdateResult reads that dialog's HasResult and ErrorMessage.
		/// </summary>
		public string Name
		{
			get
			{
				return m_FileNameDialog.Value;
			}

			set
			{
				m_FileNameDialog.Value = value;
				RaisePropertyChanged(nameof(Name));
				TranslateOutputName();
			}
		}

		private string m_LocationUserFriendly;
		/// <summary>
		/// The path as the user typed or picked it. The setter forwards it to Location, which may
		/// resolve it against the solution directory, so the two values can differ.
		/// </summary>
		public string LocationUserFriendly
		{
			get
			{
				return m_LocationUserFriendly;
			}
			set
			{
				ChangeProperty(ref m_LocationUserFriendly, value);
				Location = value;
			}
		}

		public string Location
		{
			get
			{
				return m_LocationDialog.Value;
			}

			set
			{
				string locationFilePath = ResolveIfNecessary(value);
				FilePathHelpers.FixPath(ref locationFilePath);
				m_LocationDialog.Value = locationFilePath;

				RaisePropertyChanged(nameof(Location));
				UpdateResult();
			}
		}

		/// <summary>
		/// Empty values, values with invalid path characters, and rooted values are returned
		/// unchanged. Anything else is joined to the solution directory; for example, "backup"
		/// under root "C:\Proj" becomes "C:\Proj\backup". Invalid characters are tested first so
		/// they never reach Path.IsPathRooted or Path.Combine, which can throw on them.
		/// </summary>
		private string ResolveIfNecessary(string value)
		{
			if(string.IsNullOrEmpty(value))
				return value;
			if(FilePathHelpers.InvalidPathCharactersPresent(value))
				return value;
			if(Path.IsPathRooted(value))
				return value;
			return Path.Combine(m_RelativePathRoot, value);
		}

		public string OutputName
		{
			get
			{
				return m_OutputName;
			}

			private set
			{
				ChangeProperty(ref m_OutputName, value);
			}
		}

		public int SequenceNumber
		{
			get
			{
				return m_SequenceNumber;
			}

			set
			{
				ChangeProperty(ref m_SequenceNumber, value);
				TranslateOutputName();
			}
		}

		/// <summary>
		/// Scratch value used by the token-insert commands to carry the caret position across the
		/// Name update.
		/// </summary>
		public int CaretIndex
		{
			get;
			set;
		}

		public bool SequenceFormLocked
		{
			get
			{
				return m_SequenceFormLocked;
			}

			set
			{
				ChangeProperty(ref m_SequenceFormLocked, value);
			}
		}

		public bool NameFormLocked
		{
			get
			{
				return m_NameFormLocked;
			}

			set
			{
				ChangeProperty(ref m_NameFormLocked, value);
			}
		}

		public int SequenceDigits
		{
			get
			{
				return m_SequenceDigits;
			}

			set
			{
				ChangeProperty(ref m_SequenceDigits, value);
				TranslateOutputName();
			}
		}

		public string CustomSolutionName
		{
			get
			{
				return m_CustomSolutionName;
			}

			set
			{
				ChangeProperty(ref m_CustomSolutionName, value);
				TranslateOutputName();
			}
		}

		/// <summary>
		/// Padding widths offered for SequenceDigits.
		/// </summary>
		public int[] Digits { get; } = new int[] { 1, 2, 3, 4, 5, 6, 7 };
		#endregion
		#region Construction
		public ArchiveDialog()
		{
			m_Solution = GlobalContext.LookupManager.GlobalLookup["solution_items"].OfType<SolutionDocument>().FirstOrDefault();
			m_RelativePathRoot = ItemProperties.DefinitionStreamDirectoryProperty.Get(m_Solution);
			m_SolutionName = ItemProperties.NameProperty.Get(m_Solution);
			m_OutputNamePattern = new Regex("[^\\[]+|\\[[^\\]]+\\]", RegexOptions.Compiled);

			m_FileNameDialog = ValueDialog<string>.Create(Strings.NameColon, SolutionRules.ValidateNameNotEmpty, SolutionRules.ValidateFileName);
			// This must be set before the setters below, because each of them calls
			// TranslateOutputName, and Regex.Matches throws on a null Name.
			m_FileNameDialog.Value = string.Empty;

			m_LocationDialog = ValueDialog<string>.Create(Strings.LocationColon, SolutionRules.ValidateNameNotEmpty, SolutionRules.ValidatePathName);

			Caption = GT._("Archive solution");
			OutputName = string.Empty;

			// The dialog proposes the number after the last stored one, so a stored 4 shows as 5.
			SequenceNumber = ArchiveSettingsModel.ArchiveSettingsModel.SequenceNumber.Get(m_Solution) + 1;
			SequenceDigits = ArchiveSettingsModel.ArchiveSettingsModel.SequenceDigits.Get(m_Solution);
			CustomSolutionName = ArchiveSettingsModel.ArchiveSettingsModel.SolutionCustomName.Get(m_Solution);

			string archiveLocation = ArchiveSettingsModel.ArchiveSettingsModel.ArchiveLocation.Get(m_Solution);
			// With no stored location, archives default to the solution's own directory.
			if(string.IsNullOrEmpty(archiveLocation))
			{
				archiveLocation = m_RelativePathRoot;
			}

			LocationUserFriendly = FilePathHelpers.WithoutExtendedPrefix(archiveLocation);
			// Name is assigned last, so its expansion uses the sequence, digits and custom name
			// already loaded above.
			Name = ArchiveSettingsModel.ArchiveSettingsModel.ArchiveMask.Get(m_Solution);

			UpdateResult();

			AttachToChild(m_FileNameDialog);
			AttachToChild(m_LocationDialog);

			CommandList.AddRange(
				new RoutedCommandModel<object>(
					BaseCommands.Browse,
					p =>
					{
						FolderBrowserDialog folderBrowserDialog = new FolderBrowserDialog
						{
							Title = Caption + " " + GT._("location"),
							FolderPath = Location
						};
						// The picked folder goes through LocationUserFriendly, so it takes the
						// same resolve and fix path as typed input.
						DialogLogicExtension.ShowCommonDialog(folderBrowserDialog, (FolderBrowserDialog result) => { LocationUserFriendly = result.FolderPath; }, null);
					}
				),
				new RoutedCommandModel<object>(
					ArchiveSolutionCommands.AddName,
					p =>
					{
						// The command parameter is expected to be the mask TextBox. The token is
						// inserted at its caret and the caret is moved past it; for example, caret
						// 4 in "abc_def" with "[D]" gives "abc_[D]def" and caret 7.
						System.Windows.Controls.TextBox textBox = p as System.Windows.Controls.TextBox;
						CaretIndex = textBox.CaretIndex;
						Name = Name.Insert(CaretIndex, m_NameReplaceFunction);
						TranslateOutputName();
						textBox.CaretIndex = CaretIndex + m_NameReplaceFunction.Length;
					},
					p => true
				),
				new RoutedCommandModel<object>(
					ArchiveSolutionCommands.AddDate,
					p =>
					{
						System.Windows.Controls.TextBox textBox = p as System.Windows.Controls.TextBox;
						CaretIndex = textBox.CaretIndex;
						Name = Name.Insert(CaretIndex, m_DateReplaceFunction);
						TranslateOutputName();
						textBox.CaretIndex = CaretIndex + m_DateReplaceFunction.Length;
					},
					p => true
				),
				new RoutedCommandModel<object>(
					ArchiveSolutionCommands.AddTime,
					p =>
					{
						System.Windows.Controls.TextBox textBox = p as System.Windows.Controls.TextBox;
						CaretIndex = textBox.CaretIndex;
						Name = Name.Insert(CaretIndex, m_TimeReplaceFunction);
						TranslateOutputName();
						textBox.CaretIndex = CaretIndex + m_TimeReplaceFunction.Length;
					},
					p => true
				),
				new RoutedCommandModel<object>(
					ArchiveSolutionCommands.AddSequence,
					p =>
					{
						System.Windows.Controls.TextBox textBox = p as System.Windows.Controls.TextBox;
						CaretIndex = textBox.CaretIndex;
						Name = Name.Insert(CaretIndex, m_SequenceReplaceFunction);
						TranslateOutputName();
						textBox.CaretIndex = CaretIndex + m_SequenceReplaceFunction.Length;
					},
					p => true
				),
				new RoutedCommandModel<object>(
					ArchiveSolutionCommands.NameFormLock,
					p => NameFormLocked = !NameFormLocked,
					p => true
				),
				new RoutedCommandModel<object>(
					ArchiveSolutionCommands.SequenceFormLock,
					p => SequenceFormLocked = !SequenceFormLocked,
					p => true
				)
			);
			TranslateOutputName();
		}
		#endregion

		/// <summary>
		/// Rebuilds OutputName from the mask. Plain runs and unknown bracketed tokens such as "[X]"
		/// are copied as they are, and known tokens are substituted. For example, mask "[N]_[S]"
		/// with name "Plant", sequence 7 and 3 digits gives "Plant_007.zip". A mask that expands to
		/// nothing gives an empty OutputName, which UpdateResult treats as no result.
		/// </summary>
		private void TranslateOutputName()
		{
			MatchCollection codeMatches = m_OutputNamePattern.Matches(Name);
			string tempName = string.Empty;
			foreach(Match match in codeMatches)
			{
				if(match.Value.StartsWith("[") && match.Value.EndsWith("]"))
				{
					switch(match.Value)
					{
						case m_NameReplaceFunction:
							{
								// An empty custom name falls back to the solution name. That
								// assignment re-enters this method through the CustomSolutionName
								// setter before this loop continues with the new name.
								Tuple<bool, string> result_N = SolutionRules.ValidateNameNotEmpty(CustomSolutionName);
								if(result_N.Item1 == false)
									CustomSolutionName = m_SolutionName;
								result_N = SolutionRules.ValidateFileName(CustomSolutionName);
								// An invalid name sets the error and returns early, leaving
								// OutputName, Result and HasResult as they were.
								if(result_N.Item1 == false)
								{
									ErrorMessage = result_N.Item2;
									return;
								}
								else
									tempName += CustomSolutionName;
								break;
							}
						case m_DateReplaceFunction:
							{
								// Date and time come from the local clock at the moment of
								// expansion, so they change only when the mask is re-expanded.
								tempName += DateTime.Now.ToString("yyyy-MM-dd");
								break;
							}
						case m_TimeReplaceFunction:
							{
								tempName += DateTime.Now.ToString("HH-mm-ss");
								break;
							}
						case m_SequenceReplaceFunction:
							{
								// PadLeft only widens the number and never truncates it: 7 with 3
								// digits gives "007", but 1234 with 3 digits stays "1234".
								tempName += SequenceNumber.ToString().PadLeft(SequenceDigits, '0');
								break;
							}
						default:
							{
								tempName += match.Value;
								break;
							}
					}
				}
				else
				{
					tempName += match.Value;
				}
			}
			OutputName = tempName != string.Empty ? tempName + ".zip" : string.Empty;
			UpdateResult();
		}

		private void UpdateResult()
		{
			// HasResult is cleared first, so every early return below leaves the dialog without a
			// result.
			HasResult = false;
			if(m_FileNameDialog.HasResult == false)
			{
				ErrorMessage = m_FileNameDialog.ErrorMessage;
				return;
			}
			// An empty output name returns without touching ErrorMessage.
			if(string.IsNullOrEmpty(OutputName))
				return;

			DirectoryInfo directoryInfo;
			// The location must be a rooted path to an existing directory.
			if(TryGetDirectoryInfo(Location, out directoryInfo) == false)
			{
				ErrorMessage = GT._("Output directory does not exist on given path.");
				return;
			}

			FileInfo fileInfo;
			if(IsValidFilename(directoryInfo.FullName, OutputName, out fileInfo) == false)
			{
				ErrorMessage = GT._("File name contains unsupported characters.");
				return;
			}
			else
			{
				// Refresh rereads the disk, so Exists reflects the file system now and not when
				// the FileInfo was built.
				fileInfo.Refresh();
				if(fileInfo.Exists)
				{
					ErrorMessage = GT._("File exist on given path.");
					return;
				}
			}
			ErrorMessage = null;

			// The result gets only the file part of the expanded name, the raw mask, and the
			// folder's full path.
			Result = new ArchiveDialogResult(fileInfo.Name, Name, directoryInfo.FullName, CustomSolutionName, SequenceNumber, SequenceDigits);
			HasResult = true;
		}

		/// <summary>
		/// Returns false when the combined path cannot form a FileInfo. After an ArgumentException,
		/// fi stays null, so the final check also returns false.
		/// </summary>
		private static bool IsValidFilename(string directoryName, string fileName, out FileInfo fi)
		{
			fi = null;
			try
			{
				string filePath = Path.Combine(directoryName, fileName);
				fi = new FileInfo(filePath);
			}
			catch(ArgumentException)
			{
			}
			catch(PathTooLongException)
			{
				return false;
			}
			catch(NotSupportedException)
			{
				return false;
			}

			return fi != null;
		}

		/// <summary>
		/// Succeeds only for a non-empty, rooted path naming an existing directory. An attribute
		/// value of -1 means the path was not found, and a path to a file lacks the Directory flag;
		/// any exception also yields false.
		/// </summary>
		private static bool TryGetDirectoryInfo(string path, out DirectoryInfo dirInfo)
		{
			dirInfo = null;

			if(string.IsNullOrEmpty(path))
				return false;

			try
			{
				if(Path.IsPathRooted(path) == false)
					return false;

				dirInfo = new DirectoryInfo(path);
				if(dirInfo.Attributes != (FileAttributes)(-1) && (dirInfo.Attributes & FileAttributes.Directory) == FileAttributes.Directory)
					return true;
			}
			catch
			{
				return false;
			}

			return false;
		}
	}
}
