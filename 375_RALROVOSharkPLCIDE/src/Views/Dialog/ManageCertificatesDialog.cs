/*
 * Downloads a controller's certificate and key stores, shows them in a management tab and uploads
 * changed stores back. The constructor builds the parsers, the ActionMediator, the commands and
 * both tabs, then starts a download. When the download finishes, HandleResult parses each raw
 * store and pushes the assets into the matching tab manager, and only then is HasResult set, which
 * enables editing. The upload command logs in and sends each changed, non-empty store. If any send
 * reports success, it downloads again with validation on. The mediator's IsExecuting and Message
 * changes drive IsEditable, CanClose and the three message properties.
 */
using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.Definitions.Commands;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.View.Dialog;
using RALROVO.Core;
using RALROVO.Core.Collections;
using RALROVO.Core.Extensions;
using RALROVO.Core.Gettext;
using RALROVO.Drivers.SscpClient;
using RALROVO.Drivers.SscpParser;
using RALROVO.SharkPLC.IDE.Definitions;
using RALROVO.SharkPLC.IDE.Definitions.Certificates;
using RALROVO.SharkPLC.IDE.Definitions.Commands;
using RALROVO.SharkPLC.IDE.Definitions.Tasks;
using RALROVO.SharkPLC.IDE.Definitions.X509;
using RALROVO.SharkPLC.IDE.Resources;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;

namespace RALROVO.SharkPLC.IDE.Views.Dialog
{
    public sealed class ManageCertificatesDialog : DialogLogicBase<bool>, ILocallyCommandable, ICommandable, ICanClose
    {
        public const int RuntimeCertificateBufferLimit = 1048576;

        /// <summary>
        /// Subscription to the mediator's property changes, created in Initialize and disposed in
        /// OnDisposed.
        /// </summary>
        private IDisposable m_ActionSubscription;

        /// <summary>
        /// The single inspector window reused by InspectAsset; it is reset to null when the window
        /// closes, so the next inspection creates a new window.
        /// </summary>
        private AssetInspector m_AssetInspectorWindow;

        private Item m_Controller;

        private RALROVO.SharkPLC.IDE.Definitions.X509.CertificateParser m_CertificateParser;

        private RALROVO.SharkPLC.IDE.Definitions.X509.KeyParser m_KeyParser;

        /// <summary>
        /// Holds the raw store bytes keyed by identifier; the download task receives it and
        /// HandleResult reads from it.
        /// </summary>
        private DownloadCertificatesResult m_DownloadResult;

        public ActionMediator Mediator { get; private set; }

        public DownloadCertificatesResult DownloadResult
        {
            get
            {
                return this.m_DownloadResult;
            }
            set
            {
                base.ChangeProperty<DownloadCertificatesResult>(ref this.m_DownloadResult, value, "DownloadResult");
            }
        }

        /// <summary>
        /// The most recent download bundle, replaced by each call to BeginCertificateDownload.
        /// </summary>
        private TaskBundle<TaskBundleParameters, ErrorCodes> DownloadFromControllerTask { get; set; }

        public const int DownloadTabIndex = 1;

        public const int ManagementTabIndex = 0;

        private int m_SelectedTabIndex;

        private string m_StatusMessage;

        private string m_WarningMessage;

        private string m_ErrorMessage;

        /// <summary>
        /// Compares against the literal 0, which is ManagementTabIndex.
        /// </summary>
        public bool IsManagementTabActive
        {
            get
            {
                return this.SelectedTabIndex == 0;
            }
        }

        public int SelectedTabIndex
        {
            get
            {
                return this.m_SelectedTabIndex;
            }
            set
            {
                // Computed before ChangeProperty, because afterwards the field already equals
                // value and a change could no longer be detected. The dependent
                // IsManagementTabActive is raised only on a real change.
                bool tabChanged = !(value == this.m_SelectedTabIndex);
                base.ChangeProperty<int>(ref this.m_SelectedTabIndex, value, "SelectedTabIndex");
                if (tabChanged)
                {
                    base.RaisePropertyChanged("IsManagementTabActive");
                }
            }
        }

        public ManagementTab ManagementTab { get; private set; }

        public DownloadTab DownloadTab { get; private set; }

        public string StatusMessage
        {
            get
            {
                return this.m_StatusMessage;
            }
            set
            {
                base.ChangeProperty<string>(ref this.m_StatusMessage, value, "StatusMessage");
            }
        }

        public string WarningMessage
        {
            get
            {
                return this.m_WarningMessage;
            }
            set
            {
                base.ChangeProperty<string>(ref this.m_WarningMessage, value, "WarningMessage");
            }
        }

        public string ErrorMessage
        {
            get
            {
                return this.m_ErrorMessage;
            }
            set
            {
                base.ChangeProperty<string>(ref this.m_ErrorMessage, value, "ErrorMessage");
            }
        }

        /// <summary>
        /// False until the first download has completed and while any mediator action runs. The
        /// Cancel command's CanExecute relies on the opposite condition.
        /// </summary>
        public bool IsEditable
        {
            get
            {
                return base.HasResult && !this.Mediator.IsExecuting;
            }
        }

        /// <summary>
        /// Mirrors IsEditable, so the dialog cannot close before the first result or while a
        /// download or upload is running.
        /// </summary>
        public bool CanClose
        {
            get
            {
                return this.IsEditable;
            }
        }

        /// <summary>
        /// Initialize must run first, because the download uses Mediator and DownloadResult, and
        /// its completion uses the ManagementTab managers.
        /// </summary>
        public ManageCertificatesDialog(Item controller)
        {
            this.Initialize(controller);
            this.BeginCertificateDownload(false);
        }

        protected override void OnDisposed()
        {
            this.ManagementTab?.Dispose();
            this.ManagementTab = null;
            // Disposing the subscription stops further mediator changes from updating this dialog.
            this.m_ActionSubscription.Dispose();
            this.m_ActionSubscription = null;
        }

        /// <summary>
        /// The context created here stays open across the asynchronous download and is disposed
        /// only in the continuation. isValidating is passed through HandleResult to the two client
        /// CA managers.
        /// </summary>
        private void BeginCertificateDownload(bool isValidating = false)
        {
            ActionMediator.ActionContext context = this.Mediator.CreateContext(null, null, true);
            context.Notify(GT._("Downloading controller certificates..."), ActionMediator.MessageTag.Status);
            // The shared DownloadResult is handed to the task; HandleResult later reads RawData
            // from that same object.
            this.DownloadFromControllerTask = RALROVO.Core.Extensions.TaskExtensions.Invoke(DownloadCertificatesTask.Bundle, (TaskBundleParameters)context.Token, this.DownloadResult);
            RALROVO.Core.Extensions.TaskExtensions.AsActivity(this.DownloadFromControllerTask).ContinueInContext(delegate(TaskBundleContext<TaskBundleParameters, ErrorCodes> ac)
            {
                TaskBundle<TaskBundleParameters, ErrorCodes> taskBundle = ac.TaskBundle;
                TaskOperationResult? operationResult = taskBundle.OperationResult;
                // Matches only when OperationResult has a value and that value is Error. The
                // driver result is then turned into ErrorMessage.
                if (operationResult.GetValueOrDefault() == TaskOperationResult.Error && operationResult != null)
                {
                    this.ErrorMessage = CommandImplCommon.GetErrorMessageDriverCommand(taskBundle.Result);
                }
                // Runs even after an error, so the managers are updated with whatever RawData
                // holds at that point.
                this.HandleResult(isValidating);
                // Set only after all managers are updated, so editing commands do not enable on
                // half-filled tabs.
                this.HasResult = true;
                context.Dispose();
                context = null;
            });
        }

        /// <summary>
        /// Processes six stores: the two client CA stores go to hierarchy managers with the
        /// validation flag, and the four server stores go to simple managers. Each identifier must
        /// be both a RawData key and a manager name in ManagementTab.
        /// </summary>
        private void HandleResult(bool isValidating = false)
        {
            this.HandleClientCertificates("def_ca", isValidating);
            this.HandleClientCertificates("usr_ca", isValidating);
            this.HandleServerAssets("srv_cert", RALROVO.SharkPLC.IDE.Definitions.X509.X509AssetType.Certificate);
            this.HandleServerAssets("srv_key", RALROVO.SharkPLC.IDE.Definitions.X509.X509AssetType.PrivateKey);
            this.HandleServerAssets("web", RALROVO.SharkPLC.IDE.Definitions.X509.X509AssetType.Certificate);
            this.HandleServerAssets("web_key", RALROVO.SharkPLC.IDE.Definitions.X509.X509AssetType.PrivateKey);
        }

        private void HandleClientCertificates(string identifier, bool isValidating = false)
        {
            byte[] rawData = this.DownloadResult.RawData[identifier];
            IEnumerable<IX509Asset> certificates = this.m_CertificateParser.Parse(rawData, RALROVO.SharkPLC.IDE.Definitions.X509.X509AssetOrigin.Controller);
            HierarchyManager manager = ManagementTab.GetCertificateManager(identifier);
            // Parsing runs on the calling thread. Only UpdateAssets is marshalled to the UI
            // context, and Send waits until it has finished.
            GlobalContext.UIContext.Send(delegate (object _)
            {
                manager.UpdateAssets(certificates, RALROVO.SharkPLC.IDE.Definitions.X509.X509AssetOrigin.Controller, null, isValidating);
            });
        }

        private void HandleServerAssets(string identifier, RALROVO.SharkPLC.IDE.Definitions.X509.X509AssetType type)
        {
            byte[] rawData = this.DownloadResult.RawData[identifier];
            // The Certificate type uses the certificate parser; any other type, here PrivateKey,
            // uses the key parser.
            IX509AssetParser parser = (type == RALROVO.SharkPLC.IDE.Definitions.X509.X509AssetType.Certificate) ? (IX509AssetParser)this.m_CertificateParser : this.m_KeyParser;
            IEnumerable<IX509Asset> assets = parser.Parse(rawData, RALROVO.SharkPLC.IDE.Definitions.X509.X509AssetOrigin.Controller);
            SimpleManager manager = ManagementTab.GetSimpleManager(identifier);
            GlobalContext.UIContext.Send(delegate (object _)
            {
                // Server stores always pass false for the validation flag, even on a re-download
                // after upload.
                manager.UpdateAssets(assets, RALROVO.SharkPLC.IDE.Definitions.X509.X509AssetOrigin.Controller, null, false);
            });
        }

        private void Initialize(Item controller)
        {
            this.m_Controller = controller;
            this.m_DownloadResult = new DownloadCertificatesResult(controller);
            this.Mediator = new ActionMediator();
            this.m_CertificateParser = new RALROVO.SharkPLC.IDE.Definitions.X509.CertificateParser(new RALROVO.SharkPLC.IDE.Definitions.X509.PemEncodingStrategy(64, RALROVO.SharkPLC.IDE.Definitions.X509.X509AssetType.Certificate));
            // Kept as a local because the InspectAsset command captures it for AssetInspector.
            PemEncodingStrategy keyEncoding = new RALROVO.SharkPLC.IDE.Definitions.X509.PemEncodingStrategy(64, RALROVO.SharkPLC.IDE.Definitions.X509.X509AssetType.PrivateKey);
            this.m_KeyParser = new RALROVO.SharkPLC.IDE.Definitions.X509.KeyParser(keyEncoding);
            // The string.Empty filter subscribes to every property. Message tags are checked as
            // independent flags, so one message can set several of the status, warning and error
            // properties.
            this.m_ActionSubscription = WeakExtensions.AddPropertyChangedHandler<ActionMediator>(this.Mediator, delegate (ActionMediator service, string name)
            {
                if (!(name == "Message"))
                {
                    if (name == "IsExecuting")
                    {
                        this.RaisePropertyChanged("IsEditable");
                        this.RaisePropertyChanged("CanClose");
                    }
                }
                else
                {
                    if (service.Message.Tag.HasFlag(ActionMediator.MessageTag.Status))
                    {
                        this.StatusMessage = service.Message.Content;
                    }
                    if (service.Message.Tag.HasFlag(ActionMediator.MessageTag.Warning))
                    {
                        this.WarningMessage = service.Message.Content;
                    }
                    if (service.Message.Tag.HasFlag(ActionMediator.MessageTag.Error))
                    {
                        this.ErrorMessage = service.Message.Content;
                    }
                }
            }, new string[] { string.Empty });
            // Each command pairs an action with a CanExecute predicate built on IsEditable or the
            // mediator state.
            this.CommandList.AddRange(new ICommand[]
            {
                new RoutedCommandModel<object>(BaseCommands.Cancel, delegate(object _)
                {
                    // Enabled only while an action runs and cancellation has not already been
                    // requested.
                    this.Mediator.Cancel();
                }, (object _) => this.Mediator.IsExecuting && !this.Mediator.Token.IsCancellationRequested),
                new RoutedCommandModel<object>(ManageCertificatesCommands.DownloadCertificates, delegate(object _)
                {
                    this.BeginCertificateDownload(false);
                }, (object _) => this.IsEditable),
                new RoutedCommandModel<object>(ManageCertificatesCommands.UploadCertificates, async delegate(object _)
                {
                    // Becomes true if any SendData call returns true, which triggers a validating
                    // re-download after the context is closed.
                    bool validateUpload = false;
                    // The using block ensures this context is disposed before
                    // BeginCertificateDownload creates its own context.
                    using (ActionMediator.ActionContext context = this.Mediator.CreateContext(null, null, true))
                    {
                        context.Notify(GT._("Connecting..."), ActionMediator.MessageTag.Status);
                        try
                        {
                            (SharkClient<byte>, byte) tuple = await ClientHelpers.CreateClientAndLoginAsync(controller, context.Token);
                            SharkClient<byte> sharkClient = tuple.Item1;
                            byte address = tuple.Item2;
                            // Uses the same predicate as CanExecute, so a changed store that now
                            // holds no assets is never uploaded.
                            foreach (IX509AssetManager manager in this.ManagementTab.Children.Where((IX509AssetManager c) => c.HasChange && c.Assets.Count > 0))
                            {
                                context.Notify(SH.Format(GT._("Uploading {0}..."), manager.TargetUserFriendly), ActionMediator.MessageTag.Status);
                                // StreamAssets runs on the thread pool, and each stream is
                                // disposed after its own send.
                                using (MemoryStream stream = await Task.Run(() => manager.StreamAssets()))
                                {
                                    // Sends to "/certstore/" plus the manager's target, with the
                                    // stream length cast to uint and the current UTC time.
                                    if (await Task.Run(() => sharkClient.SendData(address, stream, "/certstore/" + manager.CertStoreTarget, (uint)stream.Length, DateTime.UtcNow, context.Token)))
                                    {
                                        validateUpload = true;
                                    }
                                }
                            }
                        }
                        catch (OperationCanceledException)
                        {
                        }
                        catch (SscpErrorException ex)
                        {
                            // A protocol error is shown through the mediator as an error message,
                            // and the remaining managers are skipped.
                            context.Notify(ex.Message, ActionMediator.MessageTag.Error);
                        }
                    }
                    // Runs the download with isValidating true, so the hierarchy managers receive
                    // the validation flag.
                    if (validateUpload)
                    {
                        this.BeginCertificateDownload(true);
                    }
                }, (object _) => this.IsEditable && this.ManagementTab.Children.Any((IX509AssetManager c) => c.HasChange && c.Assets.Count > 0)),
                new RoutedCommandModel<object>(ManageCertificatesCommands.InspectAsset, delegate(object parameter)
                {
                    // The parameter may be a single asset or a sequence of assets; ToAssets
                    // normalises both cases.
                    IEnumerable<IX509Asset> assets = this.ToAssets(parameter);
                    // A window that is already open is reused and only its assets are replaced, so
                    // at most one inspector exists at a time.
                    if (this.m_AssetInspectorWindow == null)
                    {
                        this.m_AssetInspectorWindow = new AssetInspector(assets, keyEncoding);
                        this.m_AssetInspectorWindow.Owner = Application.Current.MainWindow;
                        this.m_AssetInspectorWindow.Title = GT._("Details");
                        // Clearing the field on Closing makes the next invocation build a fresh
                        // window instead of touching a closed one.
                        this.m_AssetInspectorWindow.Closing += delegate(object s, CancelEventArgs e)
                        {
                            this.m_AssetInspectorWindow = null;
                        };
                    }
                    else
                    {
                        this.m_AssetInspectorWindow.SetAssets(assets);
                    }
                    this.m_AssetInspectorWindow.Show();
                }, (object parameter) => this.IsEditable && this.IsAnyAsset(parameter))
            });
            // The tabs are created last. ManagementTab receives this dialog, the mediator and both
            // parsers, while DownloadTab receives only the certificate encoding.
            this.ManagementTab = new ManagementTab(this, controller, this.Mediator, this.m_CertificateParser, this.m_KeyParser);
            this.DownloadTab = new DownloadTab(controller, this.Mediator, this.m_CertificateParser.Encoding);
        }

        /// <summary>
        /// A sequence is returned unchanged, a single asset is wrapped in a one-element array, and
        /// anything else, including null, yields an empty sequence.
        /// </summary>
        private IEnumerable<IX509Asset> ToAssets(object parameter)
        {
            IEnumerable<IX509Asset> assets = parameter as IEnumerable<IX509Asset>;
            if (assets != null)
            {
                return assets;
            }
            IX509Asset asset = parameter as IX509Asset;
            if (asset != null)
            {
                return new IX509Asset[] { asset };
            }
            return Enumerable.Empty<IX509Asset>();
        }

        /// <summary>
        /// True for a single asset or a non-empty sequence. Any() only enumerates as far as the
        /// first element.
        /// </summary>
        private bool IsAnyAsset(object parameter)
        {
            if (parameter is IX509Asset)
            {
                return true;
            }
            IEnumerable<IX509Asset> source = parameter as IEnumerable<IX509Asset>;
            return source != null && source.Any<IX509Asset>();
        }
    }
}
