/*
 * Dialog logic for importing a legacy HMI menu template. The user picks a template type (LCD or
 * HT102), a target PLC or terminal, a menu source file and a name; for HT102 files, each
 * connection named in the file must also be mapped to a controller or data source. Input changes,
 * made directly or through selector and collection subscriptions, all lead to UpdateResult.
 * UpdateResult revalidates everything, sets the error messages and, on success, sets HasResult and
 * builds a LegacyHmiTemplateImportInfo. Successful choices are kept in static fields to prefill
 * the next dialog, and a solution load clears them.
 */
using Document = RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Definitions.Commands;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.View;
using RALROVO.ApplicationModel.View.Dialog;
using RALROVO.Core.Collections;
using RALROVO.Core.Extensions;
using RALROVO.Core.Gettext;
using RALROVO.Core.Utility;
using RALROVO.SharkPLC.IDE.Definitions;
using RALROVO.SharkPLC.IDE.Definitions.Behavior.Rules;
using RALROVO.SharkPLC.IDE.Definitions.Events;
using RALROVO.SharkPLC.IDE.Definitions.HmiEditor;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.SharkPLC.IDE.HmiEditor.Resources;
using RALROVO.SharkPLC.IDE.Views.SolutionModel;
using RALROVO.SharkPLC.IDE.Views.Utility;
using Microsoft.Practices.Composite.Presentation.Events;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.IO;
using System.Linq;

namespace RALROVO.SharkPLC.IDE.Views.Dialog
{
	public class ImportHmiTemplateDialog : CompoundDialogLogic<ImportHmiTemplateDialog.LegacyHmiTemplateImportInfo>, ILocallyCommandable, ICommandable
	{
		/// <summary>
		/// One row of the connection mapping: a connection name read from the menu file, paired
		/// with its own selector over controllers and data sources. Its SelectedPlc change
		/// notification is what the dialog listens to in order to revalidate.
		/// </summary>
		public class ConnectionEntry : PropertyChangedNotifierBase, IDisposable
		{
			private string m_ConnectionName;

			private ISelectorView<ItemView> m_PlcSelector;

			public string ConnectionName => m_ConnectionName;

			public IEnumerable<ItemView> FilteredPlcs => m_PlcSelector.FilteredItems;

			public ItemView SelectedPlc
			{
				get
				{
					return m_PlcSelector.SelectedItem as ItemView;
				}
				set
				{
					m_PlcSelector.SelectedItem = value;
					RaisePropertyChanged("SelectedPlc");
				}
			}

			public ConnectionEntry(string connectionName, ISelectorView<Item> baseSelector)
			{
				m_ConnectionName = connectionName;
				// The entry owns the view selector created here and releases it in Dispose.
				m_PlcSelector = baseSelector.ToViewSelector().Value;
			}

			public void Dispose()
			{
				if (m_PlcSelector is IDisposable)
				{
					(m_PlcSelector as IDisposable).Dispose();
				}
			}
		}

		/// <summary>
		/// The value handed out as the dialog's Result. Plc and Terminal are whatever is selected
		/// when the result is built, whichever type is chosen; Connections is filled only for HT102
		/// templates and is null otherwise.
		/// </summary>
		public class LegacyHmiTemplateImportInfo
		{
			public string Name { get; private set; }

			public HmiTemplateType Type { get; private set; }

			public ItemReference Plc { get; private set; }

			public ItemReference Terminal { get; private set; }

			public string Path { get; private set; }

			public Dictionary<string, ItemReference> Connections { get; private set; }

			public LegacyHmiTemplateImportInfo(string Name, HmiTemplateType Type, ItemReference Plc, ItemReference Terminal, string Path, Dictionary<string, ItemReference> Connections)
			{
				this.Name = Name;
				this.Type = Type;
				this.Plc = Plc;
				this.Terminal = Terminal;
				this.Path = Path;
				this.Connections = Connections;
			}
		}

		/// <summary>
		/// Static subscription that runs on the UI thread when a solution loads. It forgets the
		/// remembered values so a new solution is not prefilled from the previous one.
		/// </summary>
		[EventSubscription]
		private static readonly IDisposable m_SolutionLoaded = SolutionEvents.SolutionLoadedEvent.Subscribe(delegate
		{
			m_LastName = null;
			m_LastPath = null;
			m_LastPlc = null;
			m_LastTerminal = null;
			m_LastHmiTemplateType = null;
		}, ThreadOption.UIThread);

		private static string m_LastName;

		private static string m_LastPlc;

		private static string m_LastTerminal;

		private static string m_LastPath;

		private bool m_IsInSimpleMode;

		private bool m_NameSelectedAll;

		private static HmiTemplateType? m_LastHmiTemplateType;

		private HmiTemplateType m_SelectedHmiTemplateType;

		/// <summary>
		/// Only these two types are offered; when no type is remembered, the first one, LCD,
		/// becomes the default.
		/// </summary>
		private static readonly IEnumerable<HmiTemplateType> m_AllowedHmiTemplateTypes = new HmiTemplateType[2]
		{
			HmiTemplateType.LCD_SCREENS,
			HmiTemplateType.HT102_SCREENS
		};

		private ISelectorView<ItemView> m_PlcSelector;

		private ISelectorView<ItemView> m_TerminalSelector;

		/// <summary>
		/// The file whose connections were last read; UpdateResult rereads connections only when
		/// FilePath differs from it.
		/// </summary>
		private string m_LastPathForConnections;

		private IDisposable m_Subscription;

		/// <summary>
		/// Reentrancy guard: UpdateResult sets properties whose change notifications can call
		/// UpdateResult again, and a call made while this flag is set returns at once.
		/// </summary>
		private volatile bool m_SkipUpdateResult;

		public ValueDialog<string> NameDialog { get; private set; }

		public bool NameSelectedAll
		{
			get
			{
				return m_NameSelectedAll;
			}
			set
			{
				DoPropertyChange(ref m_NameSelectedAll, "NameSelectedAll", value);
			}
		}

		public ItemView SelectedPlc
		{
			get
			{
				return m_PlcSelector.SelectedItem as ItemView;
			}
			set
			{
				// Writes after disposal are ignored, because the subscriptions and selectors are
				// being torn down.
				if (!base.IsDisposed)
				{
					m_PlcSelector.SelectedItem = value;
					RaisePropertyChanged("SelectedPlc");
				}
			}
		}

		public string PlcName
		{
			get
			{
				return m_PlcSelector.Text;
			}
			set
			{
				if (!base.IsDisposed)
				{
					m_PlcSelector.Text = value;
					UpdateResult(fixTypeSelection: true);
				}
			}
		}

		public IEnumerable<ItemView> FilteredPlcs => m_PlcSelector.FilteredItems;

		public ItemView SelectedTerminal
		{
			get
			{
				return m_TerminalSelector.SelectedItem as ItemView;
			}
			set
			{
				if (!base.IsDisposed)
				{
					m_TerminalSelector.SelectedItem = value;
					RaisePropertyChanged("SelectedTerminal");
				}
			}
		}

		public string TerminalName
		{
			get
			{
				return m_TerminalSelector.Text;
			}
			set
			{
				if (!base.IsDisposed)
				{
					m_TerminalSelector.Text = value;
					UpdateResult(fixTypeSelection: true);
				}
			}
		}

		public IEnumerable<ItemView> FilteredTerminals => m_TerminalSelector.FilteredItems;

		private string m_PlcErrorMessage;

		public string PlcErrorMessage
		{
			get
			{
				return m_PlcErrorMessage;
			}
			set
			{
				DoPropertyChange(ref m_PlcErrorMessage, "PlcErrorMessage", value);
			}
		}

		private string m_TerminalErrorMessage;

		public string TerminalErrorMessage
		{
			get
			{
				return m_TerminalErrorMessage;
			}
			set
			{
				DoPropertyChange(ref m_TerminalErrorMessage, "TerminalErrorMessage", value);
			}
		}

		private string m_FilePath;

		private string m_FilePathErrorMessage;

		public IEnumerable<HmiTemplateType> AllowedHmiTemplateTypes => m_AllowedHmiTemplateTypes;

		public HmiTemplateType SelectedHmiTemplateType
		{
			get
			{
				return m_SelectedHmiTemplateType;
			}
			set
			{
				DoPropertyChange(ref m_SelectedHmiTemplateType, "SelectedHmiTemplateType", value);
				UpdateResult(fixTypeSelection: true);
			}
		}

		public string FilePath
		{
			get
			{
				return m_FilePath;
			}
			set
			{
				DoPropertyChange(ref m_FilePath, "FilePath", value);
				UpdateResult();
			}
		}

		public bool ShowConnections { get; private set; }

		public string FilePathErrorMessage
		{
			get
			{
				return m_FilePathErrorMessage;
			}
			set
			{
				DoPropertyChange(ref m_FilePathErrorMessage, "FilePathErrorMessage", value);
			}
		}

		private IObservableList<ConnectionEntry> m_Connections;

		public IObservableList<ConnectionEntry> ConnectionDefinitions => m_Connections;

		/// <summary>
		/// True once at least one connection entry exists; UpdateConnections raises the change
		/// notification for it.
		/// </summary>
		public bool ConnectionsEditorVisible => m_Connections.Any();

		private ImportHmiTemplateDialog(Func<string, Tuple<bool, string>>[] nameValid, bool isInSimpleMode)
		{
			m_IsInSimpleMode = isInSimpleMode;
			// Restores the last type used in a successful import, or falls back to LCD.
			m_SelectedHmiTemplateType = (m_LastHmiTemplateType ?? AllowedHmiTemplateTypes.First());
			m_PlcSelector = SelectorViewFactoryHmi.ControllerViewSelector.Value;
			// Setting the remembered name as text lets the selector resolve a matching item; if
			// none resolves, the first filtered item is used, or null when the list is empty.
			m_PlcSelector.Text = m_LastPlc;
			if (m_PlcSelector.SelectedItem == null)
			{
				m_PlcSelector.SelectedItem = m_PlcSelector.FilteredItems.FirstOrDefault();
			}
			m_TerminalSelector = SelectorViewFactoryHmi.TerminalViewSelector.Value;
			m_TerminalSelector.Text = m_LastTerminal;
			if (m_TerminalSelector.SelectedItem == null)
			{
				m_TerminalSelector.SelectedItem = m_TerminalSelector.FilteredItems.FirstOrDefault();
			}
			// Child dialog for the name, using the validators passed in by Create; attaching it
			// routes its result changes to OnChildHasResultChanged.
			NameDialog = ValueDialog<string>.Create(Strings.NameColon, nameValid);
			NameDialog.Value = m_LastName;
			NameSelectedAll = true;
			m_Connections = new ObservableCollectionImpl<ConnectionEntry>();
			// Initial validation runs before the handlers below are registered, so it triggers no
			// handler callbacks.
			UpdateResult(fixTypeSelection: true);
			// All handlers are bundled into one disposable released in OnDisposing: selection
			// changes revalidate, text changes only forward the name property change, and
			// collection changes hook or unhook the entries.
			m_Subscription = CompoundDisposable.Create(m_PlcSelector.AddPropertyChangedHandler((ISelectorView<ItemView> v) => UpdateResult(), "SelectedItem"), m_PlcSelector.AddPropertyChangedHandler(delegate(ISelectorView<ItemView> v)
			{
				RaisePropertyChanged("PlcName");
			}, "Text"), m_TerminalSelector.AddPropertyChangedHandler((ISelectorView<ItemView> v) => UpdateResult(), "SelectedItem"), m_TerminalSelector.AddPropertyChangedHandler(delegate(ISelectorView<ItemView> v)
			{
				RaisePropertyChanged("TerminalName");
			}, "Text"), m_Connections.AddCollectionChangedHandler(OnConnectionCollectionChanged));
			CommandList.AddRange(new RoutedCommandModel<object>(BaseCommands.Browse, delegate
			{
				// The filter follows the current type, e.g. HT102 gives "HT102 HMI menu source
				// file|*.ht102menu|All Files|*.*". A cancelled dialog leaves FileName empty, so
				// FilePath becomes empty and validation reports a missing file.
				OpenFileDialog d = new OpenFileDialog
				{
					Title = GT._("Open HMI menu source definition"),
					Filter = SH.Format("{1}|*.{0}|{2}|*.*", (SelectedHmiTemplateType == HmiTemplateType.HT102_SCREENS) ? "ht102menu" : "lcdmenu", (SelectedHmiTemplateType == HmiTemplateType.HT102_SCREENS) ? GT._("HT102 HMI menu source file") : GT._("LCD HMI menu source file"), GT._("All Files"))
				};
				d.ShowDialog();
				FilePath = d.FileName;
			}));
			AttachToChild(NameDialog);
		}

		/// <summary>
		/// Keeps entry subscriptions in step with the collection: removed entries are unhooked and
		/// disposed, and added entries are hooked unless the dialog is disposed. Other actions such
		/// as Reset are ignored.
		/// </summary>
		private void OnConnectionCollectionChanged(INotifyCollectionChanged col, NotifyCollectionChangedEventArgs args)
		{
			if (args.Action == NotifyCollectionChangedAction.Remove && args.OldItems != null)
			{
				foreach (ConnectionEntry item in args.OldItems.OfType<ConnectionEntry>())
				{
					item.PropertyChanged -= OnConnectionEntryPropertyChanged;
					item.Dispose();
				}
			}
			if (!base.IsDisposed && args.Action == NotifyCollectionChangedAction.Add && args.NewItems != null)
			{
				foreach (ConnectionEntry addedEntry in args.NewItems.OfType<ConnectionEntry>())
				{
					addedEntry.PropertyChanged += OnConnectionEntryPropertyChanged;
				}
			}
		}

		private void OnConnectionEntryPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (!base.IsDisposed && e.PropertyName == "SelectedPlc")
			{
				UpdateResult();
			}
		}

		/// <summary>
		/// Builds the five name checks: valid for a new hmi_project item, free of characters
		/// invalid in file names, unique among hmi_text_template names within parentScope, not
		/// empty, and a valid file name.
		/// </summary>
		public static ImportHmiTemplateDialog Create(Document.Item parentScope, bool isInSimpleMode = false)
		{
			return new ImportHmiTemplateDialog(new Func<string, Tuple<bool, string>>[5]
			{
				delegate(string name)
				{
					Document.Item item = FactoryPrototype.Create("hmi_project").Instantiate<Document.Item>();
					return SolutionRules.ValidateName(item, name);
				},
				(string name) => Tuple.Create(name.LastIndexOfAny(Path.GetInvalidFileNameChars()) == -1, GT._("Invalid characters in code template's name (some characters are not supported by the file system)")),
				(string name) => Tuple.Create(SolutionRules.IsUnique(name, ItemProperties.NameProperty, "hmi_text_template", parentScope), GT._("There already exists template with the given name.")),
				SolutionRules.ValidateNameNotEmpty,
				SolutionRules.ValidateFileName
			}, isInSimpleMode);
		}

		protected override void OnChildHasResultChanged(IDialogLogic child, bool currentval)
		{
			UpdateResult();
		}

		/// <summary>
		/// The required target depends on the type: LCD needs a PLC, HT102 needs a terminal, and
		/// any other type never resolves.
		/// </summary>
		public bool HasResolvedTarget
		{
			get
			{
				switch (SelectedHmiTemplateType)
				{
				case HmiTemplateType.LCD_SCREENS:
					return SelectedPlc != null;
				case HmiTemplateType.HT102_SCREENS:
					return SelectedTerminal != null;
				default:
					return false;
				}
			}
		}

		/// <summary>
		/// Merges the file's connection names into the existing entries so existing mappings
		/// survive. Example: entries A and B with a file listing B and C: A is removed (and
		/// disposed by the collection handler), B keeps its selection, and C is added unmapped.
		/// </summary>
		private void UpdateConnections()
		{
			string file = FilePath;
			List<string> connections = HmiTextTemplateImporterLcdMenu.GetConnections(file);
			// Recorded only after GetConnections succeeds, so a file that fails to parse is
			// retried on the next validation.
			m_LastPathForConnections = FilePath;
			m_Connections.RemoveRange((from entry in m_Connections
				where !connections.Contains(entry.ConnectionName)
				select entry).ToList());
			m_Connections.AddRange(from name in connections
				where !m_Connections.Any((ConnectionEntry entry) => entry.ConnectionName == name)
				select new ConnectionEntry(name, new SelectorViewFactory.ItemSelectorView(x => x.IsAnyItemOf("controller", "dataSource"))));
			RaisePropertyChanged("ConnectionsEditorVisible");
		}

		private void UpdateResult(bool fixTypeSelection = false)
		{
			try
			{
				if (m_SkipUpdateResult)
				{
					return;
				}
				m_SkipUpdateResult = true;
				// Cleared first, so the dialog reports no result while it revalidates.
				base.HasResult = false;
				PlcErrorMessage = null;
				TerminalErrorMessage = null;
				FilePathErrorMessage = null;
				switch (SelectedHmiTemplateType)
				{
				case HmiTemplateType.LCD_SCREENS:
					// A typed name that resolves to nothing gets a "doesn't exist" message; empty
					// text gets none here but is caught by the HasResolvedTarget check below.
					PlcErrorMessage = ((SelectedPlc != null || string.IsNullOrEmpty(PlcName)) ? null : SH.Format(GT._("PLC \"{0}\" doesn't exist."), PlcName));
					break;
				case HmiTemplateType.HT102_SCREENS:
					TerminalErrorMessage = ((SelectedTerminal != null || string.IsNullOrEmpty(TerminalName)) ? null : SH.Format(GT._("Terminal \"{0}\" doesn't exist."), TerminalName));
					break;
				}
				// Overwrites the message above whenever no target resolves, so an unresolved typed
				// name ends with the "Please select" text.
				if (!HasResolvedTarget)
				{
					switch (SelectedHmiTemplateType)
					{
					case HmiTemplateType.LCD_SCREENS:
						PlcErrorMessage = GT._("Please select appropriate PLC as data source.");
						break;
					case HmiTemplateType.HT102_SCREENS:
						TerminalErrorMessage = GT._("Please select appropriate Terminal as data source.");
						break;
					}
				}
				// File.Exists also returns false for a null or empty path, so an unchosen file
				// lands here.
				if (!File.Exists(FilePath))
				{
					FilePathErrorMessage = SH.Format(GT._("No such file: '{0}'."), FilePath);
				}
				else if ((SelectedHmiTemplateType != HmiTemplateType.LCD_SCREENS || !FilePath.EndsWith(".lcdmenu", StringComparison.InvariantCultureIgnoreCase))
					&& (SelectedHmiTemplateType != HmiTemplateType.HT102_SCREENS || !FilePath.EndsWith(".ht102menu", StringComparison.InvariantCultureIgnoreCase)))
				{
					// Reached when the extension does not match the type, ignoring case; e.g. LCD
					// with menu.ht102menu, or any other extension.
					FilePathErrorMessage = SH.Format(GT._("Invalid file extension."));
				}
				else if (m_SelectedHmiTemplateType == HmiTemplateType.HT102_SCREENS)
				{
					// Connections are read only for HT102 files with a valid extension, and only
					// when the path changed.
					if (m_LastPathForConnections == null || m_LastPathForConnections != FilePath)
					{
						try
						{
							UpdateConnections();
						}
						catch (Exception)
						{
							FilePathErrorMessage = GT._("Unable to retrieve connections from menu definition file.");
						}
					}
					// Any unmapped entry blocks the result; this also checks the entries kept from
					// before when rereading just failed.
					if (m_Connections.Any((ConnectionEntry entry) => entry.SelectedPlc == null))
					{
						FilePathErrorMessage = GT._("All connections need to be mapped before proceeding any further.");
					}
				}
				// A result needs a valid name and no error for the target or the file.
				if (NameDialog.HasResult && PlcErrorMessage == null && TerminalErrorMessage == null && FilePathErrorMessage == null)
				{
					base.HasResult = true;
					// Remembered for the next dialog only on success; the names are read back as
					// selector text by the constructor.
					m_LastPlc = ((SelectedPlc != null) ? SelectedPlc.Name : null);
					m_LastTerminal = ((SelectedTerminal != null) ? SelectedTerminal.Name : null);
					m_LastName = NameDialog.Result;
					m_LastHmiTemplateType = SelectedHmiTemplateType;
					// The connection dictionary is built only for HT102. It cannot meet a null
					// SelectedPlc, because an unmapped entry would have set FilePathErrorMessage.
					base.Result = new LegacyHmiTemplateImportInfo(NameDialog.Result, SelectedHmiTemplateType, (SelectedPlc == null) ? null : SelectedPlc.WrappedItem, (SelectedTerminal == null) ? null : SelectedTerminal.WrappedItem, FilePath, (SelectedHmiTemplateType == HmiTemplateType.HT102_SCREENS) ? m_Connections.ToDictionary((ConnectionEntry entry) => entry.ConnectionName, (ConnectionEntry entry) => entry.SelectedPlc.WrappedItem) : null);
				}
				else
				{
					base.HasResult = false;
				}
			}
			finally
			{
				m_SkipUpdateResult = false;
			}
		}

		/// <summary>
		/// The entries are disposed directly because the collection is not cleared, so the Remove
		/// branch of the collection handler never runs for them.
		/// </summary>
		protected override void OnDisposing()
		{
			base.OnDisposing();
			if (m_Subscription != null)
			{
				m_Subscription.Dispose();
				m_Subscription = null;
			}
			foreach (ConnectionEntry item in m_Connections)
			{
				item.Dispose();
			}
		}
	}
}
