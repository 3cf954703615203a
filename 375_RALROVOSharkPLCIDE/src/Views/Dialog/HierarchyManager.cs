/*
 * Keeps an observable list of X.509 certificate assets for one certificate store target on a
 * controller, and counts how many came from the controller and how many were added from outside.
 * The Browse command reads the chosen PEM/CRT files, parses them into certificates and appends
 * them as external assets. The Clear command deletes the store file on the controller over an SSCP
 * client, checks the store listing to confirm it is gone, then empties the list. Every collection
 * change runs OnAssetsChange, which updates the counters, the empty-file warning and HasChange.
 * UpdateAssets swaps in controller-origin assets and records the baseline that HasChange compares
 * against, while StreamAssets joins all encoded assets into a single UTF-8 stream.
 */
using System;
using System.Buffers;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using Microsoft.Win32;
using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.Definitions;
using RALROVO.ApplicationModel.Definitions.Commands;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Lookup;
using RALROVO.Drivers.SscpClient;
using RALROVO.Drivers.SscpParser;
using RALROVO.SharkPLC.IDE.Definitions;
using RALROVO.SharkPLC.IDE.Definitions.Certificates;
using RALROVO.SharkPLC.IDE.Definitions.X509;
using RALROVO.Core.Collections;
using RALROVO.Core.Extensions;
using RALROVO.Core.Gettext;
using RALROVO.Core.Utility;
using RALROVO.SharkPLC.ImageParser.Utilities;

namespace RALROVO.SharkPLC.IDE.Views.Dialog
{
    /// <summary>
    /// Handles the list of certificates
    /// </summary>
    public sealed class HierarchyManager : ViewModelBase, IX509AssetManager
    {
        /// <summary>
        /// Commands runner
        /// </summary>
        public ActionMediator Mediator { get; }
        /// <summary>
        /// Context content
        /// </summary>
        public string Content { get; }
        /// <summary>
        /// List of assets
        /// </summary>
        public IObservableList<IX509Asset> Assets { get; }
        /// <summary>
        /// Parser
        /// </summary>
        public IX509AssetParser Parser { get; }
        /// <summary>
        /// Target name for UI elements
        /// </summary>
        public string TargetUserFriendly { get; }
        /// <summary>
        /// Target name used by sscp selectors
        /// </summary>
        public string CertStoreTarget { get; }
        /// <summary>
        /// The tree view itself
        /// </summary>
        public HierarchyManagerTreeView TreeView { get; private set; }
        /// <summary>
        /// Changed status
        /// </summary>
        public bool HasChange { get => m_HasChange; set => ChangeProperty(ref m_HasChange, value); }
        /// <summary>
        /// Present when a warning is issued.
        /// </summary>
        public string WarningMessage { get => m_WarningMessage; set => ChangeProperty(ref m_WarningMessage, value); }

        /// <summary>
        /// Controller item the Clear command uses to create and log in an SSCP client.
        /// </summary>
        private readonly ApplicationModel.Infrastructure.Document.Item m_Controller;

        /// <summary>
        /// Handle from AddCollectionChangedHandler; Dispose releases it so later changes no longer
        /// reach OnAssetsChange.
        /// </summary>
        private IDisposable m_AssetsSubscription;
        /// <summary>
        /// Number of External-origin assets in Assets; raised on Add, lowered on Remove and
        /// recomputed on Reset.
        /// </summary>
        private int m_ExternalCounter;

        /// <summary>
        /// Controller-origin count recorded by the last controller load in UpdateAssets; HasChange
        /// compares the current count with it.
        /// </summary>
        private int m_InitialControllerCount;
        /// <summary>
        /// Current number of Controller-origin assets; lowered on Remove and recomputed on Reset,
        /// but not raised on Add, because UpdateAssets sets it directly.
        /// </summary>
        private int m_CurrentControllerCount;

        private volatile LookupBase m_Lookup;
        private bool m_HasChange;
        private string m_WarningMessage;

        /// <summary>
        /// Constructs a new certificate manager instance
        /// </summary>
        public HierarchyManager(ApplicationModel.Infrastructure.Document.Item controller, ActionMediator mediator, string certStoreTarget, string targetUserFriendly, string content, IX509AssetParser parser)
        {
            m_Controller = controller;
            m_Lookup = GlobalContext.LookupManager.GetLookup(this, true);

            Mediator = mediator;
            CertStoreTarget = certStoreTarget;
            TargetUserFriendly = targetUserFriendly;
            Parser = parser;

            m_ExternalCounter = 0;

            Assets = new ObservableCollectionEx<IX509Asset>();
            // Subscribing while the list is still empty lets both counters start at zero and track
            // every later change.
            m_AssetsSubscription = Assets.AddCollectionChangedHandler(OnAssetsChange);
            Content = content;

            // The tree view is built over the same Assets instance, so it sees every change made
            // here.
            TreeView = new HierarchyManagerTreeView(CertStoreTarget, Assets)
            {
                ParentInfo = { ParentSetter = this }
            };
            ContextsList.Add(this);

            CommandList.AddRange(new List<ICommand>
            {
                new RoutedCommandModel<object>(BaseCommands.Browse, async delegate(object a)
                {
                    // Several files may be picked, and the filter limits the choice to .pem and
                    // .crt files.
                    var dlg = new OpenFileDialog
                    {
                        Title = GT._("Add Certificates Dialog"),
                        Filter = GT._("Base64 ASCII Certificate File|*.pem;*.crt"),
                        Multiselect = true,
                        CheckFileExists = true,
                        CheckPathExists = true
                    };

                    await dlg.ShowAsync().OnResult();

                    // An empty selection leaves the list untouched.
                    if(dlg.FileNames.Length == 0)
                        return;

                    // Both commands can only run while Mediator.IsExecuting is false, per their
                    // can-execute lambdas.
                    using (var context = Mediator.CreateContext())
                    {
                        context.Notify(GT._("Processing file(s)..."), ActionMediator.MessageTag.Status);
                        var hasError = false;
                        var builder = new StringBuilder();
                        foreach (var file in dlg.FileNames)
                        {
                            var fileInfo = new FileInfo(file);

                            // Each file is read on the thread pool and its text appended, so a
                            // single Parse call sees all selected files as one text.
                            builder.Append(await Task.Run(() => fileInfo.ReadTextSafe(handler: (op, ex) =>
                            {
                                hasError = true;
                            })));
                        }

                        var result = builder.ToString();
                        builder.Clear();

                        // Parsed entries are tagged External, and only Certificate instances are
                        // kept; any other asset kind in the files is dropped.
                        var entries = (await Task.Run(() => Parser.Parse(result, X509AssetOrigin.External)
                            .OfType<Certificate>().ToList()));
                        if(entries.Count > 0)
                        {
                            // With External origin, UpdateAssets appends the certificates after
                            // the existing assets.
                            UpdateAssets(entries, X509AssetOrigin.External, context);
                        }
                        else
                        {
                            context.Notify(GT._("File(s) contained no valid data."), ActionMediator.MessageTag.Error);
                        }
                    }
                }, _=>!Mediator.IsExecuting),
                new RoutedCommandModel<object>(BaseCommands.Clear, async delegate(object a)
                {
                    using (var context = Mediator.CreateContext())
                    {
                        try
                        {
                            context.Notify(SH.Format(GT._("Deleting file {0}"), CertStoreTarget), ActionMediator.MessageTag.Status);
                            // The client is created with the context's cancellation token and
                            // disposed by the using block below.
                            var (client, address) = await m_Controller.CreateClientAndLoginAsync(context.Token);
                            using (client)
                            {
                                // The store file path is "/certstore/" followed by the target
                                // name.
                                await Task.Run(() => client.DeleteFile(address, "/certstore/"+CertStoreTarget));

                                using (var stream = new MemoryStream())
                                {
                                    // The store listing is read back as tab-separated names; a
                                    // failed read, or the target still being listed, throws, so
                                    // Assets is cleared only when the deletion is confirmed.
                                    if (!await Task.Run(() => client.ReceiveData(address, "/certstore/~~~list", stream)))
                                        throw new SscpErrorException(ErrorCodes.Unknown);
                                    var result = Encoding.UTF8.GetString(stream.ToArray());
                                    if (result.Split('\t').Contains(CertStoreTarget))
                                        throw new SscpErrorException(ErrorCodes.Unknown);
                                }

                                // Clearing raises a Reset, which recomputes both counters to zero
                                // and sets the empty-file warning.
                                Assets.Clear();
                            }
                        }
                        catch (OperationCanceledException)
                        {
                        }
                        catch (SscpErrorException sse)
                        {
                            // Only NoSuchFile produces a message here; other SSCP error codes end
                            // the command without one.
                            if(sse.ErrorCode == ErrorCodes.NoSuchFile)
                                context.Notify(SH.Format(GT._("{0} - not present on controller"), TargetUserFriendly), ActionMediator.MessageTag.Error);
                        }
                        catch (Exception ex)
                        {
                            context.Notify(ex.Message, ActionMediator.MessageTag.Error);
                        }
                    }
                }, _=>!Mediator.IsExecuting),
            });
        }

        /// <summary>
        /// Reacts to changes in the internal asset collection
        /// </summary>
        private void OnAssetsChange(INotifyCollectionChanged sender, NotifyCollectionChangedEventArgs args)
        {
            switch (args.Action)
            {
                case NotifyCollectionChangedAction.Remove:
                    {
                        // Removed items lower both counters by their origin; for example, removing
                        // one controller and two external assets subtracts 1 and 2.
                        var (currentController, currentExternal) = CountChangedAssets(args.OldItems.OfType<IX509Asset>());

                        Interlocked.Add(ref m_ExternalCounter, -currentExternal);
                        Interlocked.Add(ref m_CurrentControllerCount, -currentController);
                    }
                    break;
                case NotifyCollectionChangedAction.Reset:
                    // When the extended args carry ResetAddedItems, the counters are rebuilt from
                    // those items; otherwise the whole current list is recounted.
                    if (args is NotifyCollectionChangedEventArgsEx exx)
                    {
                        var (cur, curExt) = CountChangedAssets(exx.ResetAddedItems.OfType<IX509Asset>());
                        Interlocked.Exchange(ref m_ExternalCounter, curExt);
                        Interlocked.Exchange(ref m_CurrentControllerCount, cur);
                    }
                    else
                    {
                        var (cur, curExt) = CountChangedAssets(Assets);
                        Interlocked.Exchange(ref m_ExternalCounter, curExt);
                        Interlocked.Exchange(ref m_CurrentControllerCount, cur);
                    }
                    break;

                case NotifyCollectionChangedAction.Add:
                    // On Add only external items are counted; the controller count for inserted
                    // controller assets comes from UpdateAssets.
                    var (_, currentExternalAdd) = CountChangedAssets(args.NewItems.OfType<IX509Asset>());

                    Interlocked.Add(ref m_ExternalCounter, currentExternalAdd);

                    break;


                default:
                    break;
            }

            // Both counters at zero means the list holds nothing to upload, which is reported as a
            // warning.
            if (m_ExternalCounter == 0 && m_CurrentControllerCount == 0)
            {
                WarningMessage = GT._("Can't upload empty certificate file.");
            }
            else
            {
                WarningMessage = null;
            }

            // For example, with a baseline of 3 controller assets, removing one gives 2, which
            // differs from 3, so HasChange is true; any external asset also makes it true.
            HasChange = m_ExternalCounter > 0 || m_CurrentControllerCount != m_InitialControllerCount;
        }

        /// <summary>
        /// Counts all assets with origin as controller and origin as external
        /// </summary>
        private (int origin, int external) CountChangedAssets(IEnumerable<IX509Asset> assets)
        {
            // The first tuple element counts Controller-origin assets; origins other than
            // Controller and External are not counted.
            var external = 0;
            var origin = 0;
            foreach (var asset in assets.Select(asset => asset.Origin))
            {
                switch (asset)
                {
                    case X509AssetOrigin.Controller:
                        origin++;
                        break;

                    case X509AssetOrigin.External:
                        external++;
                        break;
                }
            }
            return (origin, external);
        }

        /// <summary>
        /// Disposes the instance
        /// </summary>
        public void Dispose()
        {
            // Unsubscribing before the final Clear keeps that Clear from updating the counters and
            // the warning.
            m_AssetsSubscription?.Dispose();
            m_AssetsSubscription = null;

            TreeView?.Dispose();
            TreeView = null;

            Assets.Clear();
        }

        /// <summary>
        /// Updates the internal collection of assets with asigned origin
        /// </summary>
        public void UpdateAssets(IEnumerable<IX509Asset> assets, X509AssetOrigin origin,
            ActionMediator.ActionContext context = null, bool isValidating = false)
        {
            // The cast relies on Assets being the ObservableCollectionEx created in the
            // constructor.
            var observable = (ObservableCollectionEx<IX509Asset>) Assets;
            // The changes below are made under DeferNotifications, so their notifications are
            // deferred until the block ends.
            using (observable.DeferNotifications())
            {
                // Validation first empties the whole list, external assets included.
                if (isValidating)
                    observable.Clear();
                if (origin == X509AssetOrigin.Controller)
                {
                    //we get the old instances unloaded so we can reattach to hierarchy later on.
                    var unloaded = observable.Where(ch => ch.Origin == X509AssetOrigin.Controller).ToList();
                    // The incoming sequence is enumerated here and again by InsertRange, so it
                    // must give the same items both times.
                    m_InitialControllerCount = assets.Count();
                    m_CurrentControllerCount = m_InitialControllerCount;
                    observable.RemoveRange(unloaded);
                    // Controller assets go to the front; for example, [C1, E1] loaded with [C2,
                    // C3] becomes [C2, C3, E1].
                    observable.InsertRange(0, assets);
                }
                else
                {
                    // Non-controller assets are appended after everything already present.
                    observable.AddRange(assets);
                }
            }
        }

        /// <summary>
        /// Streams this instance's internal assets
        /// </summary>
        public MemoryStream StreamAssets()
        {
            var builder = new StringBuilder();
            foreach (var asset in Assets)
            {
                // Each asset is encoded with the parser's encoding and appended in list order.
                builder.Append(asset.Encode(Parser.Encoding));
            }
            // The text is converted to UTF-8 bytes, and the returned stream is read-only because
            // the writable flag is false.
            return new MemoryStream(Encoding.UTF8.GetBytes(builder.ToString()), false);
        }

    }
}
