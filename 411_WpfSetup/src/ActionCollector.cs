/*
 * Runs a WPF setup wizard's install, uninstall and upgrade passes over a set of MSI packages and
 * exposes their progress as bindable properties. A derived class supplies Products. Each run
 * method filters the product groups by InstallationAction and orders them into per-package
 * operations with MsiOperationSequence. For each package it runs the products' pre-steps on a
 * worker task, launches the MSI through WixSharp's GenericSetup, awaits a TaskCompletionSource
 * that the SetupComplete handler completes, then runs the post-steps. Every step's OperationResult
 * is added to OperationResults on the UI dispatcher, and the final status depends on those results
 * plus a failure flag that the setup handlers set.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using WpfSetup.Controller;
using WpfSetup.Helpers;
using WpfSetup.Model;
using WpfSetup.Model.Products.Msi;
using WpfSetup.Model.Products.Msi.Client;
using WpfSetup.Model.Products.Msi.Server;
using WpfSetup.Model.Requirements;

namespace WpfSetup {
    /// <summary>
    /// Abstract base for the wizard models: derived classes supply Products, and this class holds
    /// the requirements, the three commands and the MSI progress state the view binds to, raising
    /// change notifications through PropertyChangedNotifierBase.
    /// </summary>
    public abstract class ActionCollector : PropertyChangedNotifierBase, IDisposable {
        /// <summary>
        /// The Requirements setter raises no change notification, unlike the MSI and flag
        /// properties below; the constructor fills it once.
        /// </summary>
        private ObservableCollection<IRequirement> _Requirements;

        private string _MsiCurrentAction;
        private int _MsiProgressTotal;
        private int _MsiProgessCurrentPosition;
        private string _MsiStatus;
        /// <summary>
        /// Set only when an MSI run ends with a nonzero error code, to the text
        /// MsiErrorCodesDictionary returns for that code.
        /// </summary>
        private string _MsiMessage;

        private string _InstallationDirectory;

        /// <summary>
        /// Set true around each batch of product pre or post steps that runs on a worker task, and
        /// back to false when the batch ends.
        /// </summary>
        private bool _IsBusy;
        private bool _IsBusyProgress;
        private bool _IsSetupComplete;
        /// <summary>
        /// Starts true from the constructor, is cleared at the start of every run and is set again
        /// at its end, whatever the outcome.
        /// </summary>
        private bool _CanExit;

        private readonly Commands.ShowMainMenuCommand _ShowMainMenuCommand;
        private readonly Commands.ShowServiceWindowCommand _ShowServiceWindowCommand;
        private readonly Commands.ApplicationExitCommand _ApplicationExitCommand;

        /// <summary>
        /// Receives one entry per product for each pre or post step. Its Result values decide
        /// whether a run ends as "Complete" or as "Error".
        /// </summary>
        private ObservableCollection<OperationResult> _OperationResults;

        /// <summary>
        /// Each group carries an InstallationAction that the run methods filter on.
        /// OnPropertyChanged also walks these groups to push the installation directory into every
        /// product.
        /// </summary>
        public abstract ObservableCollection<ProductGroupBase> Products { get; }
        public ObservableCollection<IRequirement> Requirements {
            get { return _Requirements; }
            set { _Requirements = value; }
        }

        public string MsiCurrentAction {
            get { return _MsiCurrentAction; }
            set {
                _MsiCurrentAction = value;
                RaisePropertyChanged("MsiCurrentAction");
            }
        }
        public int MsiProgressTotal {
            get { return _MsiProgressTotal; }
            set {
                _MsiProgressTotal = value;
                RaisePropertyChanged("MsiProgressTotal");
            }
        }
        public int MsiProgessCurrentPosition {
            get { return _MsiProgessCurrentPosition; }
            set {
                _MsiProgessCurrentPosition = value;
                RaisePropertyChanged("MsiProgessCurrentPosition");
            }
        }
        public string MsiStatus {
            get { return _MsiStatus; }
            set {
                _MsiStatus = value;
                RaisePropertyChanged("MsiStatus");
            }
        }
        public string MsiMessage {
            get { return _MsiMessage; }
            set {
                _MsiMessage = value;
                RaisePropertyChanged("MsiMessage");
            }
        }

        public string InstallationDirectory {
            get { return _InstallationDirectory; }
            set {
                _InstallationDirectory = value;
                RaisePropertyChanged("InstallationDirectory");
            }
        }

        public bool IsBusy {
            get { return _IsBusy; }
            set {
                _IsBusy = value;
                RaisePropertyChanged("IsBusy");
            }
        }
        public bool IsBusyProgress {
            get { return _IsBusyProgress; }
            set {
                _IsBusyProgress = value;
                RaisePropertyChanged("IsBusyProgress");
            }
        }
        /// <summary>
        /// Every run method sets this to true as its last step, both on success and on error.
        /// </summary>
        public bool IsSetupComplete {
            get { return _IsSetupComplete; }
            set {
                _IsSetupComplete = value;
                RaisePropertyChanged("IsSetupComplete");
            }
        }
        public bool CanExit {
            get { return _CanExit; }
            set {
                _CanExit = value;
                RaisePropertyChanged("CanExit");
            }
        }
        public Commands.ShowMainMenuCommand ShowMainMenuCommand {
            get { return _ShowMainMenuCommand; }
        }
        public Commands.ShowServiceWindowCommand ShowServiceWindowCommand {
            get { return _ShowServiceWindowCommand; }
        }
        public Commands.ApplicationExitCommand ApplicationExitCommand {
            get { return _ApplicationExitCommand; }
        }

        public ObservableCollection<OperationResult> OperationResults {
            get { return _OperationResults; }
            set { _OperationResults = value; }
        }

        private List<MsiSource> _MsiSources;

        /// <summary>
        /// The GenericSetup for the current MSI run. Each Start*Task method replaces it, and
        /// GenericSetup_SetupComplete reads its MsiErrorCode.
        /// </summary>
        private WixSharp.UI.GenericSetup _GenericSetupReference;
        /// <summary>
        /// Bridges the event-based setup to await. A run creates it before starting the MSI,
        /// GenericSetup_SetupComplete completes it, and the run sets it back to null afterwards.
        /// </summary>
        private TaskCompletionSource<object> _InstallationTask;
        /// <summary>
        /// Reset at the start of each run and set when any MSI in that run returns a nonzero code,
        /// so one failed package ends the whole run with "Error" even if every product step
        /// succeeded.
        /// </summary>
        private bool _MsiSetupFailed;

        public ActionCollector() : base() {
            CanExit = true;

            _MsiSources = MsiController.GetVersions();

            // Reuses the directory recorded in the registry when the product is installed, and
            // otherwise takes the default path from StaticPaths. Assigning the field bypasses the
            // setter, so OnPropertyChanged does not push this value into Products here.
            if (RegistryController.GetIsInstalled()) _InstallationDirectory = RegistryController.GetRegistryDirectoryInstallation();
            else _InstallationDirectory = StaticPaths.ZalnofenScadaDefaultInstallationPath;

            var reqCon = new RequirementsController();
            // Requirements is read from the static RequirementsController.Requirements after a
            // controller instance has been constructed.
            Requirements = RequirementsController.Requirements;

            // The collection is created on the dispatcher thread, and every later Add also goes
            // through Dispatcher.Invoke, so all changes happen on the thread that owns the WPF
            // bindings to it.
            Application.Current.Dispatcher.Invoke(() => OperationResults = new ObservableCollection<OperationResult>());
            _ShowMainMenuCommand = new Commands.ShowMainMenuCommand(this);
            _ShowServiceWindowCommand = new Commands.ShowServiceWindowCommand(this);
            _ApplicationExitCommand = new Commands.ApplicationExitCommand();
        }
        
        /// <summary>
        /// Processes every group marked Remove first, package by package, and then every group
        /// marked Add. Each package gets its pre-steps, an MSI run with a REMOVE or ADDLOCAL query,
        /// and then its post-steps. GlobalPostInstall runs only when no MSI failed and every
        /// recorded result succeeded.
        /// </summary>
        protected async Task StartInstallation() {
            // Invoke with DispatcherPriority.Send runs synchronously ahead of other queued
            // dispatcher work, so CanExit is already false before any step begins.
            Application.Current.Dispatcher.Invoke(() => CanExit = false, DispatcherPriority.Send);
            List<ProductGroupBase> addList = this.Products.Where(a => a.InstallationAction == InstallationAction.Add).ToList();
            _MsiSetupFailed = false;
            List<ProductGroupBase> removeList = this.Products.Where(a => a.InstallationAction == InstallationAction.Remove).ToList();
            
            var mosAdd = new MsiOperationSequence(addList);
            var operationSequenceAdd = mosAdd.GetResult();

            var mosRemove = new MsiOperationSequence(removeList);
            var operationSequenceRemove = mosRemove.GetResult();

            // The directory is written to the registry before any package runs, so it is recorded
            // even if a later step fails.
            RegistryController.WriteRegistryDirectoryInstallation(InstallationDirectory);
            
            // Counts packages for the status text. With three remove operations the status reads
            // (1/3), (2/3) and then (3/3). The counter is reset to 1 before the add loop.
            int msiStep = 1;
            foreach (var operation in operationSequenceRemove) {
                MsiStatus = String.Format("Installing from source: {0} ({1}/{2})", operation.MsiSource.MsiFileInfo.Name, msiStep, operationSequenceRemove.Count());
                Application.Current.Dispatcher.Invoke(() => IsBusy = true, DispatcherPriority.Send);
                await Task.Run(() => {
                    // Pre-uninstall steps run in ActionSequenceReversed order, the reverse of
                    // install order. The MSI query below still lists features from the forward
                    // ActionSequence.
                    foreach (var item in operation.ActionSequenceReversed) {
                        OperationResult res = item.Value.PreUninstall();
                        res.ActionStepType = ActionStepType.PreUninstall;
                        res.OperationName = item.Value.Name;

                        // Each result is added through the dispatcher as soon as it is produced,
                        // so the list fills step by step while the worker task keeps going.
                        App.Current.Dispatcher.Invoke(() => {
                            OperationResults.Add(res);
                        });
                    }
                });
                Application.Current.Dispatcher.Invoke(() => IsBusy = false, DispatcherPriority.Send);
                // The refresh matters because StartInstallationTask chooses StartRepair for an
                // installed package and StartInstall otherwise.
                operation.MsiSource.UpdateIsInstalled();

                // The completion source must exist before the setup starts, because
                // GenericSetup_SetupComplete calls SetResult on it. The await resumes only after
                // that callback.
                _InstallationTask = new TaskCompletionSource<object>();
                // For features A and B this gives "CUSTOM_UI=true REMOVE=A,B " with a trailing
                // space.
                string q = BuildRemoveQuery(operation.ActionSequence.Values, operation.MsiSource);
                StartInstallationTask(operation.MsiSource, q);
                await _InstallationTask.Task;
                _InstallationTask = null;

                // Refreshed again so that the post-steps and any later package see the state after
                // this MSI run.
                operation.MsiSource.UpdateIsInstalled();

                Application.Current.Dispatcher.Invoke(() => MsiStatus = "Removing services ...", DispatcherPriority.Send);
                Application.Current.Dispatcher.Invoke(() => IsBusy = true, DispatcherPriority.Send);
                await Task.Run(() => {
                    foreach (var item in operation.ActionSequenceReversed) {
                        OperationResult res = item.Value.PostUninstall();
                        res.ActionStepType = ActionStepType.PostUninstall;
                        res.OperationName = item.Value.Name;
                        App.Current.Dispatcher.Invoke(() => {
                            OperationResults.Add(res);
                        });
                    }
                });
                Application.Current.Dispatcher.Invoke(() => IsBusy = false, DispatcherPriority.Send);
                msiStep++;
            }
            msiStep = 1;
            // Mirrors the remove loop, but runs pre-install and post-install steps in forward
            // ActionSequence order and passes an ADDLOCAL query with INSTALLDIR.
            foreach (var operation in operationSequenceAdd) {
                MsiStatus = String.Format("Installing from source: {0} ({1}/{2})", operation.MsiSource.MsiFileInfo.Name, msiStep, operationSequenceAdd.Count());
                Application.Current.Dispatcher.Invoke(() => IsBusy = true, DispatcherPriority.Send);
                await Task.Run(() => {
                    foreach (var item in operation.ActionSequence) {
                        OperationResult res = item.Value.PreInstall();
                        res.ActionStepType = ActionStepType.PreInstall;
                        res.OperationName = item.Value.Name;
                        App.Current.Dispatcher.Invoke(() => {
                            OperationResults.Add(res);
                        });
                    }
                });
                Application.Current.Dispatcher.Invoke(() => IsBusy = false, DispatcherPriority.Send);

                operation.MsiSource.UpdateIsInstalled();
                
                _InstallationTask = new TaskCompletionSource<object>();
                string q = BuildAddQuery(operation.ActionSequence.Values, operation.MsiSource);
                StartInstallationTask(operation.MsiSource, q);
                await _InstallationTask.Task;
                _InstallationTask = null;
                operation.MsiSource.UpdateIsInstalled();

                Application.Current.Dispatcher.Invoke(() => MsiStatus = "Installing services ...", DispatcherPriority.Send);
                Application.Current.Dispatcher.Invoke(() => IsBusy = true, DispatcherPriority.Send);
                await Task.Run(() => {
                    foreach (var item in operation.ActionSequence) {
                        OperationResult res = item.Value.PostInstall();
                        res.ActionStepType = ActionStepType.PostInstall;
                        res.OperationName = item.Value.Name;
                        App.Current.Dispatcher.Invoke(() => {
                            OperationResults.Add(res);
                        });
                    }
                });
                Application.Current.Dispatcher.Invoke(() => IsBusy = false, DispatcherPriority.Send);
                msiStep++;
            }
            // Success needs both conditions: no MSI error code and every OperationResult.Result
            // true. All is true for an empty collection, so a run that recorded no results ends as
            // "Installation Complete" provided no MSI failed.
            if (!_MsiSetupFailed && OperationResults.All(or => or.Result)) {
                Application.Current.Dispatcher.Invoke(() => IsBusy = true, DispatcherPriority.Send);
                // Only the add operations are passed in, so the W3SVC restart depends only on
                // products being added.
                GlobalPostInstall(operationSequenceAdd);
                Application.Current.Dispatcher.Invoke(() => IsBusy = false, DispatcherPriority.Send);
                
                Application.Current.Dispatcher.Invoke(() => MsiStatus = "Installation Complete", DispatcherPriority.Send);
            } else {
                Application.Current.Dispatcher.Invoke(() => MsiStatus = "Error", DispatcherPriority.Send);
            }
            Application.Current.Dispatcher.Invoke(() => CanExit = true, DispatcherPriority.Send);
            // Set after CanExit on both the success and the error path.
            IsSetupComplete = true;
        }

        /// <summary>
        /// Removes whole packages. Groups marked Remove are ordered by GetResultReversed, and each
        /// package gets pre-uninstall steps, a full MSI uninstall without a feature query, and then
        /// post-uninstall steps.
        /// </summary>
        protected async Task UninstallAll() {
            Application.Current.Dispatcher.Invoke(() => CanExit = false, DispatcherPriority.Send);
            List<ProductGroupBase> products = this.Products.Where(a => a.InstallationAction == InstallationAction.Remove).ToList();
            _MsiSetupFailed = false;
            var mos = new MsiOperationSequence(products);

            var operationSequence = mos.GetResultReversed();
            foreach (var operation in operationSequence) {
                Application.Current.Dispatcher.Invoke(() => IsBusy = true, DispatcherPriority.Send);
                await Task.Run(() => {
                    foreach (var item in operation.ActionSequenceReversed) {
                        OperationResult res = item.Value.PreUninstall();
                        res.ActionStepType = ActionStepType.PreUninstall;
                        res.OperationName = item.Value.Name;
                        App.Current.Dispatcher.Invoke(() => {
                            OperationResults.Add(res);
                        });
                    }
                });
                Application.Current.Dispatcher.Invoke(() => IsBusy = false, DispatcherPriority.Send);
                
                _InstallationTask = new TaskCompletionSource<object>();
                // StartUninstallAllTask passes no query, so the package is uninstalled as a whole
                // rather than feature by feature.
                StartUninstallAllTask(operation.MsiSource);
                await _InstallationTask.Task;
                _InstallationTask = null;

                Application.Current.Dispatcher.Invoke(() => IsBusy = true, DispatcherPriority.Send);
                await Task.Run(() => {
                    foreach (var item in operation.ActionSequenceReversed) {
                        OperationResult res = item.Value.PostUninstall();
                        res.ActionStepType = ActionStepType.PostUninstall;
                        res.OperationName = item.Value.Name;
                        App.Current.Dispatcher.Invoke(() => {
                            OperationResults.Add(res);
                        });
                    }
                });
                Application.Current.Dispatcher.Invoke(() => IsBusy = false, DispatcherPriority.Send);
            }
            // Uses the same success rule as installation: no MSI error and every recorded result
            // true.
            if (!_MsiSetupFailed && OperationResults.All(or => or.Result))
                Application.Current.Dispatcher.Invoke(() => MsiStatus = "Uninstallation Complete", DispatcherPriority.Send);
            else {
                Application.Current.Dispatcher.Invoke(() => MsiStatus = "Error", DispatcherPriority.Send);
            }
            Application.Current.Dispatcher.Invoke(() => CanExit = true, DispatcherPriority.Send);
            IsSetupComplete = true;
        }

        /// <summary>
        /// Upgrades groups marked Upgrade in forward order. Pre-upgrade and post-upgrade steps run
        /// only for products whose IsProductInstalled reports Installed. That check runs separately
        /// before and after the MSI, so a product the MSI leaves uninstalled gets no PostUpgrade.
        /// </summary>
        protected async Task StartUpgrade() {
            Application.Current.Dispatcher.Invoke(() => CanExit = false, DispatcherPriority.Send);
            List<ProductGroupBase> products = this.Products.Where(a => a.InstallationAction == InstallationAction.Upgrade).ToList();
            _MsiSetupFailed = false;
            var mos = new MsiOperationSequence(products);

            var operationSequence = mos.GetResult();
            foreach (var operation in operationSequence) {

                Application.Current.Dispatcher.Invoke(() => IsBusy = true, DispatcherPriority.Send);
                await Task.Run(() => {
                    foreach (var item in operation.ActionSequence) {
                        if (item.Value.IsProductInstalled() == InstallationState.Installed) {
                            OperationResult res = item.Value.PreUpgrade();
                            res.ActionStepType = ActionStepType.PreUpgrade;
                            res.OperationName = item.Value.Name;

                            App.Current.Dispatcher.Invoke(() => {
                                OperationResults.Add(res);
                            });
                        }
                    }
                });
                Application.Current.Dispatcher.Invoke(() => IsBusy = false, DispatcherPriority.Send);

                _InstallationTask = new TaskCompletionSource<object>();
                // The query lists only the features of products that report Installed at this
                // moment.
                string q = BuildUpgadeQuery(operation.ActionSequence.Values, operation.MsiSource);
                // StartUpgradeTask always calls StartInstall and never StartRepair, whatever the
                // package's IsInstalled state.
                StartUpgradeTask(operation.MsiSource, q);
                await _InstallationTask.Task;
                _InstallationTask = null;

                Application.Current.Dispatcher.Invoke(() => IsBusy = true, DispatcherPriority.Send);
                await Task.Run(() => {
                    foreach (var item in operation.ActionSequence) {
                        if (item.Value.IsProductInstalled() == InstallationState.Installed) {
                            OperationResult res = item.Value.PostUpgrade();
                            res.ActionStepType = ActionStepType.PostUpgrade;
                            res.OperationName = item.Value.Name;
                            
                            App.Current.Dispatcher.Invoke(() => {
                                OperationResults.Add(res);
                            });
                        }
                    }
                });
                Application.Current.Dispatcher.Invoke(() => IsBusy = false, DispatcherPriority.Send);
            }
            // The same rule decides the outcome: any MSI error code or any false Result gives
            // "Error".
            if (!_MsiSetupFailed && OperationResults.All(or => or.Result)) Application.Current.Dispatcher.Invoke(() => MsiStatus = "Upgrade Complete", DispatcherPriority.Send);
            else {
                Application.Current.Dispatcher.Invoke(() => MsiStatus = "Error", DispatcherPriority.Send);
            }
            Application.Current.Dispatcher.Invoke(() => CanExit = true, DispatcherPriority.Send);
            IsSetupComplete = true;
        }

        /// <summary>
        /// Builds the Windows Installer property string. INSTALLDIR is quoted so that paths with
        /// spaces survive, and ADDLOCAL is a comma list of feature names in product order. For
        /// directory C:\Apps and features A and B the result is "CUSTOM_UI=true
        /// INSTALLDIR="C:\Apps" ADDLOCAL=A,B ". With no products, ADDLOCAL is left empty.
        /// </summary>
        private string BuildAddQuery(IEnumerable<ProductBase> products, MsiSource msiSource) {
            StringBuilder sb = new StringBuilder();
            sb.Append("CUSTOM_UI=true");
            sb.Append(" ");
            sb.Append("INSTALLDIR=\"" + _InstallationDirectory + "\"");
            sb.Append(" ");
            sb.Append("ADDLOCAL=");
            sb.Append(string.Join(",", products.Select(prod => prod.GetFeatureName())));

            sb.Append(" ");
            return sb.ToString();
        }
        /// <summary>
        /// Carries no INSTALLDIR, only the comma list of features for REMOVE, in the order given.
        /// </summary>
        private string BuildRemoveQuery(IEnumerable<ProductBase> products, MsiSource msiSource) {
            StringBuilder sb = new StringBuilder();
            sb.Append("CUSTOM_UI=true");
            sb.Append(" ");
            sb.Append("REMOVE=");
            sb.Append(string.Join(",", products.Select(prod => prod.GetFeatureName())));
            sb.Append(" ");
            return sb.ToString();
        }
        /// <summary>
        /// Lists only features whose product reports Installed, re-evaluating IsProductInstalled
        /// here. When no product is installed, ADDLOCAL= is followed by nothing.
        /// </summary>
        private string BuildUpgadeQuery(IEnumerable<ProductBase> products, MsiSource msiSource) {
            StringBuilder sb = new StringBuilder();
            sb.Append("CUSTOM_UI=true");
            sb.Append(" ");
            sb.Append("INSTALLDIR=\"" + _InstallationDirectory + "\"");
            sb.Append(" ");
            sb.Append("ADDLOCAL=");
            sb.Append(string.Join(",", products.Where(prod => prod.IsProductInstalled() == InstallationState.Installed).Select(prod => prod.GetFeatureName())));

            sb.Append(" ");
            return sb.ToString();
        }

        /// <summary>
        /// Restarts the W3SVC service once if any product in the given operations implements
        /// IWebService, and returns true in both cases.
        /// </summary>
        private bool GlobalPostInstall(List<MsiOperationResult> collection) {
            if(SequenceContainsType(collection, typeof(IWebService))) {
                ServiceController.RebootService("W3SVC");
            }

            return true;
        }

        /// <summary>
        /// Wires the four handlers to a new GenericSetup for this package's MSI file and starts it.
        /// Completion is reported only through the SetupComplete handler, which the caller awaits
        /// through _InstallationTask.
        /// </summary>
        private void StartInstallationTask(MsiSource msiSource, string query) {
            if (_GenericSetupReference != null) _GenericSetupReference = null;
            _GenericSetupReference = new WixSharp.UI.GenericSetup(msiSource.MsiFileInfo.FullName, true);
            _GenericSetupReference.ActionStarted += GenericSetup_ActionStarted;
            _GenericSetupReference.SetupStarted += GenericSetup_SetupStarted;
            _GenericSetupReference.SetupComplete += GenericSetup_SetupComplete;
            _GenericSetupReference.ProgressChanged += GenericSetupReference_ProgressChanged;
            // An installed package is repaired and an uninstalled one is installed. Either way the
            // query carries the ADDLOCAL or REMOVE feature selection.
            if (msiSource.IsInstalled) {
                _GenericSetupReference.StartRepair(query);
            } else {
                _GenericSetupReference.StartInstall(query);
            }
        }
        private void StartUninstallAllTask(MsiSource msiSource) {
            if (_GenericSetupReference != null) _GenericSetupReference = null;
            _GenericSetupReference = new WixSharp.UI.GenericSetup(msiSource.MsiFileInfo.FullName, true);
            _GenericSetupReference.ActionStarted += GenericSetup_ActionStarted;
            _GenericSetupReference.SetupStarted += GenericSetup_SetupStarted;
            _GenericSetupReference.SetupComplete += GenericSetup_SetupComplete;
            _GenericSetupReference.ProgressChanged += GenericSetupReference_ProgressChanged;
            
            _GenericSetupReference.StartUninstall(null);
        }
        private void StartUpgradeTask(MsiSource msiSource, string query) {
            if (_GenericSetupReference != null) _GenericSetupReference = null;
            _GenericSetupReference = new WixSharp.UI.GenericSetup(msiSource.MsiFileInfo.FullName, true);
            _GenericSetupReference.ActionStarted += GenericSetup_ActionStarted;
            _GenericSetupReference.SetupStarted += GenericSetup_SetupStarted;
            _GenericSetupReference.SetupComplete += GenericSetup_SetupComplete;
            _GenericSetupReference.ProgressChanged += GenericSetupReference_ProgressChanged;
            _GenericSetupReference.StartInstall(query);
        }

        /// <summary>
        /// An error code of 0 counts as success; any other code sets the failure flag and looks up
        /// a message. SetResult is called on both paths, so the awaiting run always continues and
        /// decides the final status itself. The method relies on _InstallationTask having been
        /// created before the setup started.
        /// </summary>
        private void GenericSetup_SetupComplete() {
            int errorCode = _GenericSetupReference.MsiErrorCode;
            if (errorCode == 0) {
                MsiStatus = "MSI Setup Complete";
                MsiCurrentAction = "-";
            } else {
                MsiStatus = "MSI Setup Error";
                _MsiSetupFailed = true;
                MsiMessage = MsiErrorCodesDictionary.GetByErrorCode(errorCode);
            }

            _InstallationTask.SetResult(null);
        }

        private void GenericSetup_SetupStarted() {
            MsiStatus = "Installation in progress ...";
        }
        /// <summary>
        /// The total is assigned only when it differs, which avoids a change notification on every
        /// tick, while the position is assigned every time. The sender is cast with as and used
        /// directly, so it must be a GenericSetup.
        /// </summary>
        private void GenericSetupReference_ProgressChanged(object sender, EventArgs e) {
            var genericSetup = sender as WixSharp.UI.GenericSetup;
            if (MsiProgressTotal != genericSetup.ProgressTotal) MsiProgressTotal = genericSetup.ProgressTotal;
            MsiProgessCurrentPosition = genericSetup.ProgressCurrentPosition;
        }
        /// <summary>
        /// Shows the name of the MSI action now running. The success path of
        /// GenericSetup_SetupComplete resets it to "-".
        /// </summary>
        private void GenericSetup_ActionStarted(object sender, EventArgs e) {
            MsiCurrentAction = (sender as WixSharp.UI.GenericSetup).CurrentActionName;
        }

        /// <summary>
        /// Finds every type in the executing assembly that implements IRequirement and has a public
        /// parameterless constructor. It creates one instance of each, runs Check on it and adds
        /// it. The order follows Assembly.GetTypes, which does not guarantee any order.
        /// </summary>
        protected ObservableCollection<IRequirement> GetRequirements() {
            LogController.Info("Loading - Requirements");
            ObservableCollection<IRequirement> requirements = new ObservableCollection<IRequirement>();
            var tinterface = Assembly.GetExecutingAssembly().GetTypes().Where(t => t.GetInterfaces().Contains(typeof(IRequirement)) && t.GetConstructor(Type.EmptyTypes) != null);
            foreach (var t in tinterface) {
                IRequirement req = Activator.CreateInstance(t) as IRequirement;
                req.Check();
                requirements.Add(req);
            }
            return requirements;
        }
        /// <summary>
        /// Keeps Requirements_PropertyChanged attached to exactly the items in the collection:
        /// added items subscribe and removed items unsubscribe. The foreach casts each item to
        /// RequirementBase, so an IRequirement of any other type throws InvalidCastException here.
        /// </summary>
        private void Requirements_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e) {
            if (e.NewItems != null) {
                foreach (RequirementBase c in e.NewItems) c.PropertyChanged += Requirements_PropertyChanged;
            }
            if (e.OldItems != null) {
                foreach (RequirementBase c in e.OldItems) c.PropertyChanged -= Requirements_PropertyChanged;
            }
        }
        private void Requirements_PropertyChanged(object sender, PropertyChangedEventArgs e) {
        }

        /// <summary>
        /// Checks every product in every operation by the interface's simple name through
        /// Type.GetInterface(string). Once a match is found, the remaining products are still
        /// visited but no longer tested.
        /// </summary>
        private bool SequenceContainsType(List<MsiOperationResult> collection, Type type) {
            bool res = false;
            foreach (var item in collection) {
                foreach (var prod in item.ActionSequence.Values) {
                    if (!res) {
                        if (prod.GetType().GetInterface(type.Name) != null) {
                            res = true;
                        }
                    }
                }
            }
            return res;
        }

        #region OVERRIDES
        /// <summary>
        /// When InstallationDirectory changes through its setter, every product in every group gets
        /// the new RootInstallationPath before listeners are notified. All other property names
        /// pass straight to the base.
        /// </summary>
        protected override void OnPropertyChanged(string propertyName) {
            if (propertyName == "InstallationDirectory") {
                foreach (var pgroup in Products) {
                    foreach (var prod in pgroup.Products) {
                        prod.RootInstallationPath = InstallationDirectory;
                    }
                }
            }
            base.OnPropertyChanged(propertyName);
        }

        /// <summary>
        /// Has no body here. Because it is virtual, derived classes may override it.
        /// </summary>
        public virtual void Dispose() {

        }
        #endregion
    }
}
