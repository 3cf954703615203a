/*
 * Builds the view models for a dialog tab that manages certificates and keys in a controller's
 * certificate store. ManagementTab creates six managers in a fixed order: two hierarchy managers
 * for the default and user CA sets, and four simple managers for the server and web server
 * certificate and key. It looks them up by store identifier through that order. Each SimpleManager
 * holds parsed assets and re-encodes them after every update to report their size, and it exposes
 * the encoded text as a stream. Its Browse command loads a local file, and its Clear command
 * deletes the file on the controller over SSCP and then checks the store listing.
 */
using System;
using System.IO;
using System.Text;
using System.Linq;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Windows.Input;
using Microsoft.Win32;
using RALROVO.Core;
using RALROVO.Core.Utility;
using RALROVO.Core.Gettext;
using RALROVO.Core.Extensions;
using RALROVO.Core.Collections;
using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.Definitions.Commands;
using RALROVO.Controls.Wpf;
using RALROVO.SharkPLC.IDE.Controls;
using RALROVO.SharkPLC.IDE.Definitions;
using RALROVO.SharkPLC.IDE.Definitions.Hw;
using RALROVO.SharkPLC.IDE.Definitions.Hw.Base;
using RALROVO.SharkPLC.IDE.Definitions.Hw.Declarations.X509;
using RALROVO.SharkPLC.IDE.Definitions.Hw.Collections;
using RALROVO.SharkPLC.IDE.Definitions.Certificates;
using RALROVO.SharkPLC.IDE.Definitions.X509;
using RALROVO.Drivers.SscpClient;
using RALROVO.Drivers.SscpParser;
using MessageBox = RALROVO.SharkPLC.IDE.Controls.MessageBox;
namespace RALROVO.SharkPLC.IDE.Views.Dialog {
public sealed class ManagementTab : RALROVO.ApplicationModel.ListViewModelBase<IX509AssetManager>, IActivable, IFocusable, IGuiContextProvider, ILocallyCommandable, ICommandable, IDisposable {
	public ActionMediator Mediator { get; }

	public IList<HierarchyManager> HierarchyManagers { get; private set; }

	public IList<SimpleManager> SimpleManagers { get; private set; }

	public ManagementTab(object parent, Item controller, ActionMediator mediator, CertificateParser certParser, KeyParser keyParser)
	: base(parent)
	{
		Mediator = mediator;
		InitializeChildren(controller, mediator, certParser, keyParser);
	}

	private void InitializeChildren(Item controller, ActionMediator mediator, CertificateParser certParser, KeyParser keyParser)
	{
		// The order of this array matters: the three lookup methods below return children by fixed
		// index, so inserting or reordering an entry breaks their identifier mapping.
		Children.AddRange(new IX509AssetManager[] {
			new HierarchyManager(controller, mediator, "def_ca", GT._("Default Certificates"), GT._("Manage Default Certificates"), certParser),
			new HierarchyManager(controller, mediator, "usr_ca", GT._("User Certificates"), GT._("Manage User Certificates"), certParser),
			new SimpleManager(controller, mediator, "srv_cert", GT._("Server Certificate"), certParser),
			new SimpleManager(controller, mediator, "srv_key", GT._("Server Private Key"), keyParser),
			new SimpleManager(controller, mediator, "web", GT._("Web Server Certificate"), certParser),
			new SimpleManager(controller, mediator, "web_key", GT._("Web Server Key"), keyParser),
		});

		// Both typed lists are built once, right after the children are added, so children added
		// later would not appear in them.
		HierarchyManagers = Children.OfType<HierarchyManager>().ToList();
		SimpleManagers = Children.OfType<SimpleManager>().ToList();
	}

	/// <summary>
	/// Only the two CA identifiers are accepted; any other string, including a valid simple-manager
	/// identifier, throws ArgumentException.
	/// </summary>
	public HierarchyManager GetCertificateManager(string identifier)
	{
		switch (identifier)
		{
			case "def_ca": return (HierarchyManager)Children[0];
			case "usr_ca": return (HierarchyManager)Children[1];
			default: throw new ArgumentException("Invalid identifier `"+identifier+"`");
		}
	}

	public SimpleManager GetSimpleManager(string identifier)
	{
		switch (identifier)
		{
			case "srv_cert": return (SimpleManager)Children[2];
			case "srv_key": return (SimpleManager)Children[3];
			case "web": return (SimpleManager)Children[4];
			case "web_key": return (SimpleManager)Children[5];
			default: throw new ArgumentException("Invalid identifier `"+identifier+"`");
		}
	}

	/// <summary>
	/// Covers all six identifiers and returns the child as the common interface, so callers need no
	/// cast.
	/// </summary>
	public IX509AssetManager GetItemManager(string identifier)
	{
		switch (identifier)
		{
			case "def_ca": return Children[0];
			case "usr_ca": return Children[1];
			case "srv_cert": return Children[2];
			case "srv_key": return Children[3];
			case "web": return Children[4];
			case "web_key": return Children[5];
			default: throw new ArgumentException("Invalid identifier `"+identifier+"`");
		}
	}

	#region IDisposable

	/// <summary>
	/// Disposes only the children that implement IDisposable, then empties the list, so the typed
	/// lists still hold references to the disposed managers.
	/// </summary>
	public void Dispose()
	{
		foreach (var item in Children.OfType<IDisposable>())
		{
			item.Dispose();
		}

		Children.Clear();
	}

	#endregion
}

public sealed class SimpleManager : ViewModelBase, ILocallyCommandable, ICommandable, IChild<ICommandable>, IGuiContextProvider, IX509AssetManager, IViewModel, IDisposable {
	private readonly Item m_Controller;

	public ActionMediator Mediator { get; }

	public IParentInfo<ICommandable> ParentInfo { get; }

	public IObservableList<IX509Asset> Assets { get; }

	public string TargetUserFriendly { get; }

	public string CertStoreTarget { get; }

	/// <summary>
	/// Cached concatenation of all encoded assets, refreshed by EncodeAssets and read by
	/// StreamAssets and the size display.
	/// </summary>
	private string m_Encoded;
	private string m_Content;
	public string Content
	{
		get => m_Content; 
		set => ChangeProperty(ref m_Content, value);
	}

	private bool m_HasChange;
	public bool HasChange
	{
		get => m_HasChange; 
		set => ChangeProperty(ref m_HasChange, value);
	}

	public IX509AssetParser Parser { get; }

	public SimpleManager(Item controller, ActionMediator mediator, string certStoreTarget, string targetUserFriendly,
		IX509AssetParser parser)
	{
		ParentInfo = new ParentInfo<ICommandable>();
		Assets = new ObservableCollectionEx<IX509Asset>();

		m_Controller = controller;
		Mediator = mediator;

		CertStoreTarget = certStoreTarget;
		TargetUserFriendly = targetUserFriendly;
		// Until the first update, the displayed text is just the friendly target name.
		Content = TargetUserFriendly;
		Parser = parser;

		// Declare commands
		CommandList.AddRange(new ICommand[]
		{
			// Open
			new RoutedCommandModel<object>(BaseCommands.Browse, OpenExecuted, OpenCanExecute),
			// Remove
			new RoutedCommandModel<object>(BaseCommands.Clear, RemoveExecuted, RemoveCanExecute),
		});
	}

	/// <summary>
	/// Encodes the assets the same way EncodeAssets does, but returns only the UTF-8 byte count and
	/// leaves the cached m_Encoded unchanged.
	/// </summary>
	public int GetEncodedSize()
	{
		var builder = new StringBuilder();
		foreach (var asset in Assets)
		{
			builder.Append(asset.Encode(Parser.Encoding));
		}

		return Encoding.UTF8.GetByteCount(builder.ToString());
	}

	#region Implementation of IDisposable

	public void Dispose()
	{
		
	}

	#endregion

	#region Implementation of IX509AssetManager

	/// <summary>
	/// Replaces the whole asset list and refreshes the summary text. Notifications are deferred
	/// while the list is cleared and refilled.
	/// </summary>
	public void UpdateAssets(
		IEnumerable<IX509Asset> assets,
		X509AssetOrigin origin,
		ActionMediator.ActionContext context = null,
		bool isValidating = false)
	{
		var collection = (ObservableCollectionEx<IX509Asset>)Assets;
		using (collection.DeferNotifications())
		{
			collection.Clear();
			if (assets.Any())
			{
				collection.AddRange(assets);
			}

			// Only assets loaded from a local file mark the manager as changed; assets read from
			// the controller reset the flag.
			HasChange = origin == X509AssetOrigin.External;
			// An empty controller result shows the not-present text and returns before encoding,
			// so m_Encoded is left as it was.
			if (origin == X509AssetOrigin.Controller && collection.Count == 0)
			{
				Content = SH.Format(GT._("{0} - not present on controller"), TargetUserFriendly);
				return;
			}

			// Encode the current list of assets
			EncodeAssets();

			// Calculate the percentage of selected controller flash memory
			var size = Encoding.UTF8.GetByteCount(m_Encoded);
			// Example: 524288 bytes gives 524288 / 1048576 * 100 = 50.00 percent, which is shown
			// as 512 KB.
			var percent = size / (double)1.048576e+6*100.0;

			// Update content
			Content = SH.Format(GT._("{0} - {1}/{2} KB - {3}%"), 
				TargetUserFriendly, size / 1024, 1048, percent.ToString("F"));

			// Check for oversize
			if (size > 1048576)
			{
				// Notify
				context?.Notify(
					SH.Format(
						GT._("{0} would be too large and might not work correctly, limit: {1}/{2} KB - {3}%"),
						TargetUserFriendly,
						size / 1024,
						1048,
						percent.ToString("F")),
					ActionMediator.MessageTag.Warning);
			}
		}
	}
	#endregion

	/// <summary>
	/// Joins every asset's encoding in list order, using the parser's encoding setting, and stores
	/// the result for StreamAssets.
	/// </summary>
	private void EncodeAssets()
	{
		// Alloc
		var builder = new StringBuilder();
		foreach (var asset in Assets)
		{
			builder.Append(asset.Encode(Parser.Encoding));
		}

		// Store
		m_Encoded = builder.ToString();
	}

	/// <summary>
	/// Returns a read-only stream of the UTF-8 bytes of the last encoding, so it reflects the
	/// assets as of the latest UpdateAssets call that reached the encoding step.
	/// </summary>
	public MemoryStream StreamAssets()
	{
		// Return memory stream
		return new MemoryStream(Encoding.UTF8.GetBytes(m_Encoded), false);
	}

	#region Command Handlers

	/// <summary>
	/// The dialog title and file filter depend on whether this manager's parser handles
	/// certificates or keys.
	/// </summary>
	private async void OpenExecuted(object obj)
	{
		// Create open file dialog
		var title = Parser.Type == X509AssetType.Certificate ? 
			GT._("Set Certificate Dialog") : 
			GT._("Set Key Dialog");
		var filter = Parser.Type == X509AssetType.Certificate ? 
			GT._("Base64 ASCII Certificate File|*.pem;*.crt") : 
			GT._("Base64 ASCII Key File|*.pem;*.key");
		var openFileDialog = new OpenFileDialog
		{
			Title = title,
			Filter = filter,
			CheckFileExists = true,
			CheckPathExists = true,
		};

		// Alloc context
		using var context = Mediator.CreateContext();
		try
		{
			// Show dialog
			if ((await openFileDialog.ShowAsync()).HasValue)
			{
				var hasError = false;

				// Read file
				context.Notify(GT._("Processing file..."), ActionMediator.MessageTag.Status);
				// The file is read off the UI thread. A read failure is reported through the error
				// callback rather than by an exception, so the flag is the only way to stop here.
				var content = await Task.Run(() =>
					FileAccessLock.ReadTextSafe(new FileInfo(openFileDialog.FileName), null, (op, ex) =>
					{
						// Signal error
						hasError = true;

						// Notify
						context.Notify(ex.Message, ActionMediator.MessageTag.Error);
					}));

				// Check for error
				if (hasError)
				{
					return;
				}

				// Parse certs
				var assets = await Task.Run(() => Parser.Parse(content, X509AssetOrigin.External).ToList(), context.Token);
				// A file with no parsable assets leaves the current list untouched and reports an
				// error instead.
				if (assets.Count > 0)
				{
					// Commit
					UpdateAssets(assets, X509AssetOrigin.External, context);
				}
				else
				{
					context.Notify(GT._("File doesn't contain any valid data."), ActionMediator.MessageTag.Error);
				}
			}
		}
		catch (OperationCanceledException)
		{
			// Ignore
		}
	}

	/// <summary>
	/// Both commands are disabled while the mediator is running another action.
	/// </summary>
	private bool OpenCanExecute(object _)
	{
		return !Mediator.IsExecuting;
	}

	private async void RemoveExecuted(object obj)
	{
		// Only the server private key asks for confirmation before deletion.
		if (CertStoreTarget == "srv_key")
		{ // dangerous
			// Confirm
			if (MessageBox.Show(
					SH.Format(GT._("Are you sure you wish to delete the {0}?"), TargetUserFriendly),
					GT._("Confirmation"), MessageBoxButton.YesNo) != true)
			{
				return;
			}
		}

		// Alloc context
		using var context = Mediator.CreateContext();
		try
		{
			// Create client
			context.Notify(SH.Format(GT._("Deleting file {0}"), CertStoreTarget), ActionMediator.MessageTag.Status);
			// The returned client is disposed when the using block ends, after both the delete and
			// the listing check.
			var (client, address) = await ClientHelpers.CreateClientAndLoginAsync(m_Controller, context.Token);
			using (client)
			{
				// Delete
				await Task.Run(() => client.DeleteFile(address, "/certstore/"+CertStoreTarget));
				
				// List
				using var stream = new MemoryStream();
				// The store listing is a tab-separated list of names. The delete counts as failed
				// if the listing cannot be received or still contains this target's name.
				if (!await Task.Run(() => client.ReceiveData(address, "/certstore/~~~list", stream))
				    || Encoding.UTF8.GetString(stream.ToArray()).Split('\t').Contains(CertStoreTarget))
				{
					// error
					throw new SscpErrorException(Drivers.SscpParser.ErrorCodes.WriteFailed);
				}

				// The local list is cleared only after the controller confirms the removal.
				Assets.Clear();
			}
		}
		catch (OperationCanceledException)
		{
			// Ignore but cancel loading
			return;
		}
		catch (SscpErrorException ex)
		{
			// Only a missing-file error produces a message; any other SSCP error code ends the
			// command without a notification.
			if (ex.ErrorCode == Drivers.SscpParser.ErrorCodes.NoSuchFile)
			{
				context.Notify(SH.Format(GT._("{0} - not present on controller"), TargetUserFriendly), 
					ActionMediator.MessageTag.Error);
			}
			return;
		}
		catch (Exception ex)
		{
			context.Notify(ex.Message, ActionMediator.MessageTag.Error);
			return;
		}
	}

	private bool RemoveCanExecute(object _)
	{
		// Removal requires at least one asset that came from the controller, so assets that were
		// only loaded from a file cannot be deleted.
		return !Mediator.IsExecuting && Assets.Any(asset => asset.Origin == X509AssetOrigin.Controller);
	}

	#endregion Command Handlers
}

}
