/*
 * Supplies the behavior every installable product shares: registry-backed install state, lifecycle
 * steps, validation and the attributes that describe settings fields. Each public Pre/Post
 * Install, Uninstall and Upgrade method first writes registry markers under the product's Name,
 * then logs the step, then calls the matching abstract hook that a subclass implements. Property
 * changes pass through OnPropertyChanged, which copies InstallationAction down to dependencies and
 * starts a background Validate. Validate fills an error dictionary filtered by the current
 * InstallationAction and raises ErrorsChanged and HasErrors for bindings. The constructor resolves
 * the root path and versions before any subclass constructor body runs.
 */
using RALROVO.Core.License;
using Microsoft.Win32;
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using WpfSetup.Controller;
using WpfSetup.Helpers;

namespace WpfSetup.Model
{
    public abstract class ProductBase : PropertyChangedNotifierBase, INotifyDataErrorInfo
    {
        #region INotifyDataErrorInfo
        /// <summary>
        /// Maps each property name to its current messages. Validate writes to it on thread-pool
        /// threads started by ValidateAsync, while GetErrors and HasErrors read it.
        /// </summary>
        private ConcurrentDictionary<string, List<string>> _errors = new ConcurrentDictionary<string, List<string>>();

        public event EventHandler<DataErrorsChangedEventArgs> ErrorsChanged;

        /// <summary>
        /// HasErrors is raised after each change so that bindings re-query it. OnPropertyChanged
        /// skips validation for the name HasErrors.
        /// </summary>
        public void OnErrorsChanged(string propertyName)
        {
            var handler = ErrorsChanged;
            if (handler != null)
                handler(this, new DataErrorsChangedEventArgs(propertyName));

            RaisePropertyChanged("HasErrors");
        }

        public IEnumerable GetErrors(string propertyName)
        {
            // A null name returns an empty list. A name with no entry returns null, the default
            // that TryGetValue leaves in its out variable.
            if (propertyName != null)
            {
                _errors.TryGetValue(propertyName, out List<string> errors);

                return errors;
            }

            return new List<string>();
        }

        public bool HasErrors
        {
            get
            {
                // Entries holding null or empty lists do not count, so keys whose messages are all
                // gone leave this false.
                if (_errors.Count == 0)
                {
                    return false;
                }
                else
                {
                    var hasErrors = _errors.Any(kv => kv.Value != null && kv.Value.Count > 0);
                    return hasErrors;
                }
            }
        }

        readonly object _lock = new object();

        public Task ValidateAsync()
        {
            // Runs Validate on a thread-pool thread. OnPropertyChanged does not await the returned
            // task, and the lock in Validate keeps overlapping runs from interleaving.
            return Task.Run(() => Validate());
        }

        /// <summary>
        /// Validates the object through data annotations, then reconciles the error dictionary in
        /// two passes. Keys that no result names any more are removed, then each member named in
        /// the results has its messages replaced. Whether messages are stored depends on
        /// InstallationAction: Upgrade keeps them only where the property's Settings attribute has
        /// ElementUsage All or Upgrade, Remove keeps none, and Add and None keep all. ErrorsChanged
        /// is raised for every member named in the results, even when nothing was stored.
        /// </summary>
        public void Validate()
        {
            lock (_lock)
            {
                var validationContext = new ValidationContext(this, null, null);
                var validationResults = new List<ValidationResult>();
                // Passing true checks every validation attribute on each property, not only
                // Required.
                Validator.TryValidateObject(this, validationContext, validationResults, true);

                //clear all previous _errors
                foreach (var kv in _errors.ToList())
                {
                    // A key survives only while at least one result still names it. If the results
                    // name only A, an old entry for B is removed and ErrorsChanged is raised for
                    // B.
                    if (validationResults.All(r => r.MemberNames.All(m => m != kv.Key)))
                    {
                        _errors.TryRemove(kv.Key, out List<string> outError);
                        OnErrorsChanged(kv.Key);
                    }
                }

                //group the validation results into property _errors
                var q = from r in validationResults
                        from m in r.MemberNames
                        group r by m into g
                        select g;

                // A result that names two members is grouped under both, so one message can appear
                // on two properties.
                foreach (var prop in q)
                {
                    var messages = prop.Select(r => r.ErrorMessage).ToList();

                    // The old list is dropped first because TryAdd does not overwrite an existing
                    // key.
                    if (_errors.ContainsKey(prop.Key))
                    {
                        _errors.TryRemove(prop.Key, out List<string> outError);
                    }
                    PropertyInfo propertyInfo = GetType().GetProperty(prop.Key);

                    // Member names that are not public properties of the runtime type skip the
                    // switch, so their messages are dropped while ErrorsChanged is still raised.
                    if(propertyInfo != null)
                    {
                        // GetCustomAttribute of Settings also matches the derived TextBox,
                        // CheckBox, ComboBox and LicenseSelect attributes.
                        Settings settings = propertyInfo.GetCustomAttribute<Settings>();

                        switch(InstallationAction)
                        {
                            case InstallationAction.Upgrade:
                                {
                                    if(settings.ElementUsage == ElementUsage.All || settings.ElementUsage == ElementUsage.Upgrade)
                                    {
                                        _errors.TryAdd(prop.Key, messages);
                                    }
                                    break;
                                }
                            case InstallationAction.Remove:
                                {
                                    // Under Remove every named key was deleted just above and
                                    // nothing is added back. With the stale pass, this leaves the
                                    // dictionary empty and HasErrors false.
                                    break;
                                }
                            case InstallationAction.Add:
                                {
                                    _errors.TryAdd(prop.Key, messages);
                                    break;
                                }
                            case InstallationAction.None:
                                {
                                    _errors.TryAdd(prop.Key, messages);
                                    break;
                                }
                        }
                    }

                    OnErrorsChanged(prop.Key);
                }
            }
        }

        #endregion

        #region ProductBase
        /// <summary>
        /// The base constructor reads Name and MsiSourceName before any subclass constructor body
        /// runs. Overrides must therefore return values that do not depend on fields a subclass
        /// constructor sets.
        /// </summary>
        public abstract string Name { get; }
        public abstract string MsiSourceName { get; }
        /// <summary>
        /// Global override to dermine before which service there product will be installed.
        /// </summary>
        public abstract InstallationPriority Priority { get; }
        /// <summary>
        /// Reads Software\Caldelio Control System s.r.o.\Zalnofen SCADA\&lt;Name&gt; under the current
        /// user; any missing key, or an Installed value other than the exact string "True", means
        /// NotInstalled.
        /// </summary>
        public InstallationState IsProductInstalled()
        {
            RegistryKey regKey = Registry.CurrentUser.OpenSubKey("Software");
            RegistryKey regKeyDc = regKey.OpenSubKey("Caldelio Control System s.r.o.");

            if (regKeyDc != null)
            {
                RegistryKey regKeyProd = regKeyDc.OpenSubKey("Zalnofen SCADA");
                
                if (regKeyProd != null)
                {
                    RegistryKey regKeyProdName = regKeyProd.OpenSubKey(Name);

                    if (regKeyProdName != null)
                    {
                        string installed = (string)regKeyProdName.GetValue("Installed");
                        if (installed == "True")
                        {
                            return InstallationState.Installed;
                        }
                        else
                        {
                            return InstallationState.NotInstalled;
                        }
                    }
                    else
                    {
                        return InstallationState.NotInstalled;
                    }
                }
                else
                {
                    return InstallationState.NotInstalled;
                }
            }
            else
            {
                return InstallationState.NotInstalled;
            }

        }
        /// <summary>
        /// Reads the registry afresh rather than CurrentInstallationState. True sets the product to
        /// the opposite of its present state: Installed becomes PreparedForUninstall and
        /// NotInstalled becomes PreparedForInstallation. False resets it to NotDetermined.
        /// IsProductInstalled returns only those two states, so exactly one branch applies when
        /// value is true.
        /// </summary>
        protected void DetermineInstallationState(bool value)
        {
            InstallationState current = IsProductInstalled();

            if (value)
            {
                if (current == InstallationState.Installed)
                    SetProcessAction(InstallationState.PreparedForUninstall);

                if (current == InstallationState.NotInstalled)
                    SetProcessAction(InstallationState.PreparedForInstallation);
            }
            else
            {
                SetProcessAction(InstallationState.NotDetermined);
            }
        }
        /// <summary>
        /// Sets the state on the product itself and, for a dependency master, on each of its
        /// dependencies too. Both branches reach the product through the IProduct interface.
        /// </summary>
        public void SetProcessAction(InstallationState installationState)
        {
            if (GetType().GetInterfaces().Contains(typeof(IProductDependencyMaster)) == true)
            {
                IProduct product = this as IProduct;
                product.ProcessAction = installationState;

                IProductDependencyMaster dependencyMaster = this as IProductDependencyMaster;
                foreach (var dp in dependencyMaster.Dependencies)
                {
                    dp.ProcessAction = installationState;
                }
            }
            else
            {
                IProduct product = this as IProduct;
                product.ProcessAction = installationState;
            }
        }
        #endregion

        /// <summary>
        /// Subclass constructors fill this field. CurrentInstallationState exposes it without
        /// rereading the registry.
        /// </summary>
        protected InstallationState _CurrentInstallationState;
        string _RootInstallationPath;
        public string RootInstallationPath
        {
            get { return _RootInstallationPath; }
            set
            {
                _RootInstallationPath = value;
            }
        }
        public abstract InstallationAction InstallationAction { get; set; }
        readonly Version _Version;
        public Version Version
        {
            get { return _Version; }
        }

        readonly Version _ProductInternalVersion;
        public Version ProductInternalVersion
        {
            get { return _ProductInternalVersion; }
        }

        readonly ProductRegistryModel _ProductRegistryModel;
        public ProductRegistryModel ProductRegistryModel
        {
            get { return _ProductRegistryModel; }
        }

        public abstract List<Type> RequirementsTypes { get; }

        bool _IsSelected;
        public bool IsSelected
        {
            get
            {
                return _IsSelected;
            }
            set
            {
                _IsSelected = value;
                RaisePropertyChanged("IsSelected");
            }
        }

        public ProductBase()
        {
            // The root path comes from the registry when the suite is recorded as installed, and
            // otherwise from the default path.
            if (RegistryController.GetIsInstalled())
                _RootInstallationPath = RegistryController.GetRegistryDirectoryInstallation();
            else
                _RootInstallationPath = StaticPaths.ZalnofenScadaDefaultInstallationPath;

            // The version is taken from the first MSI entry whose file name equals MsiSourceName.
            // With no match, First throws and the product cannot be constructed.
            _Version = MsiController.GetVersions().Where(a => a.MsiFileInfo.Name == MsiSourceName).Select(a => a.Version).First();

            _ProductRegistryModel = new ProductRegistryModel(Name, MsiSourceName, _Version);

            VersionController versionController = new VersionController();
            // GetVersion receives this instance before the subclass constructor body has run.
            _ProductInternalVersion = versionController.GetVersion(this);
        }

        public InstallationState CurrentInstallationState
        {
            get
            {
                return _CurrentInstallationState;
            }
        }
        public abstract string InstallationPath
        {
            get;
        }

        /// <summary>
        /// A change to InstallationAction copies the new value to every dependency and every
        /// standalone dependency. Every property name except HasErrors then starts a background
        /// validation, including InstallationAction itself, which matters because Validate filters
        /// its errors by that value.
        /// </summary>
        protected override void OnPropertyChanged(string propertyName)
        {
            if (propertyName != null)
            {
                if (propertyName == nameof(InstallationAction))
                {
                    if (this is IProductDependencyMaster == true)
                    {
                        foreach (IProductDependency a in (this as IProductDependencyMaster).Dependencies)
                        {
                            a.InstallationAction = InstallationAction;
                        }
                    }
                    if (this is IProductDependencyStandaloneMaster == true)
                    {
                        foreach (IProductDependencyStandalone a in (this as IProductDependencyStandaloneMaster).StandaloneDependencies)
                        {
                            a.InstallationAction = InstallationAction;
                        }
                    }
                }
                if(propertyName != nameof(HasErrors))
                    ValidateAsync();
            }
        }

        /// <summary>
        /// Only IProduct instances change. A selected product that implements ILicensed becomes
        /// Valid with a non-empty LicensePath and Invalid otherwise. A selected product without a
        /// license keeps its status, and an unselected one goes back to Default.
        /// </summary>
        public void GetIsValid()
        {
            if (this is IProduct == true)
            {
                if ((this as IProduct).Selected == true)
                {
                    if (this.GetType().GetInterfaces().Contains(typeof(ILicensed)))
                    {
                        if (!string.IsNullOrEmpty((this as ILicensed).LicensePath))
                        {
                            SetIsValid(ValidityStatus.Valid);
                        }
                        else
                        {
                            SetIsValid(ValidityStatus.Invalid);
                        }
                    }
                }
                else
                {
                    SetIsValid(ValidityStatus.Default);
                }
            }
        }
        private void SetIsValid(ValidityStatus value)
        {
            // The interface check makes this do nothing for types that do not implement IProduct.
            if (this.GetType().GetInterfaces().Contains(typeof(IProduct)))
            {
                (this as IProduct).ValidityStatus = value;
            }
        }

        public OperationResult PreInstall()
        {
            // The registry markers are written before the hook runs, so they remain even if
            // PreInstallInternal returns an error.
            RegistryController.WriteToProductRegistry(Name, "Installing", "True");
            RegistryController.WriteToProductRegistry(Name, "Version", ProductInternalVersion.ToString());
            RegistryController.WriteToProductRegistry(Name, "Msi Package Version", ProductRegistryModel.MsiPackageVersion.ToString());
            RegistryController.WriteToProductRegistry(Name, "Msi Package Name", ProductRegistryModel.MsiPackageName);

            LogStep("PREINSTALL");
            return PreInstallInternal();
        }
        public OperationResult PostInstall()
        {
            RegistryController.DeleteFromProductRegistry(Name, "Installing");
            // Installed=True, which IsProductInstalled checks, is written before
            // PostInstallInternal runs and stays even if that hook fails. The Installing marker
            // left by PreInstall is removed.
            RegistryController.WriteToProductRegistry(Name, "Installed", "True");
            RegistryController.WriteToProductRegistry(Name, "Installed Date", DateTime.Now.ToString(RegistryController.RegistryDateTimeFormat));

            LogStep("POSTINSTALL");
            return PostInstallInternal();
        }
        public OperationResult PreUninstall()
        {
            RegistryController.WriteToProductRegistry(Name, "Uninstalling", "True");

            LogStep("PREUNINSTALL");
            return PreUninstallInternal();
        }
        public OperationResult PostUninstall()
        {
            // Deleting the whole product key makes IsProductInstalled report NotInstalled from
            // here on, whatever the hook returns.
            RegistryController.DeleteProductFromRegistry(Name);

            LogStep("POSTUNINSTALL");
            return PostUninstallInternal();
        }

        public OperationResult PreUpgrade()
        {
            // Unlike PreInstall, the package version written here is Version itself, the one
            // matched from the MSI list at construction.
            RegistryController.WriteToProductRegistry(Name, "Msi Package Version", this.Version.ToString());
            RegistryController.WriteToProductRegistry(Name, "Version", ProductInternalVersion.ToString());

            LogStep("PREUPGRADE");
            return PreUpgradeInternal();
        }
        
        public OperationResult PostUpgrade()
        {
            RegistryController.WriteToProductRegistry(Name, "Upgraded Date", DateTime.Now.ToString(RegistryController.RegistryDateTimeFormat));

            LogStep("POSTUPGRADE");
            return PostUpgradeInternal();
        }

        public void LogStep(string action)
        {
            // The three checks are independent, so a type implementing more than one of these
            // interfaces logs one line per match. A type that is both IProduct and
            // IProductDependencyMaster logs two lines.
            if (this is IProductDependencyMaster)
            {
                LogController.Action(action, "(Dependency Master) " + Name);
            }
            if (this is IProductDependency)
            {
                LogController.Action(action, "(Dependency) " + Name);
            }
            if (this is IProduct)
            {
                LogController.Action(action, "(Standalone) " + Name);
            }
        }

        /// <summary>
        /// Runs one embedded script through DomainServerDatabaseController under this product's
        /// Name and turns its boolean result into log lines. The caller receives only true or
        /// false.
        /// </summary>
        protected bool UpdateDomainServerSystemGroups()
        {
            LogController.Info("Configuring system groups");

            DomainServerDatabaseController databaseController = new DomainServerDatabaseController(Name);
            bool dsUpdated = databaseController.ExecuteScript("WpfSetup.Resources.Scripts.Specific.InsertDs1Fixtures_PROCEDURE.sql");

            if (dsUpdated == true)
            {
                LogController.Info("Configuring system groups - OK");
                return true;
            }
            else
            {
                LogController.Error("Cannot configure system groups");
                return false;
            }
        }

        protected abstract OperationResult PreInstallInternal();
        protected abstract OperationResult PostInstallInternal();

        protected abstract OperationResult PreUninstallInternal();
        protected abstract OperationResult PostUninstallInternal();

        protected abstract OperationResult PreUpgradeInternal();
        protected abstract OperationResult PostUpgradeInternal();

        public abstract string GetFeatureName();
    }

    /// <summary>
    /// The constructor arguments fill the inherited Name, Hint, Priority and ElementType.
    /// ElementUsage, which Validate reads during upgrades, can be set only as a named argument and
    /// otherwise keeps the enum's default value.
    /// </summary>
    [AttributeUsage(System.AttributeTargets.Property, AllowMultiple = false)]
    public class CheckBoxSettings : Settings
    {
        public bool DefaultValue { get; set; }

        //To override defaults
        public CheckBoxSettings(string name, string hint, int priority, bool defaultValue)
        {
            Name = name;
            Hint = hint;
            Priority = priority;
            ElementType = ElementType.CheckBox;
            DefaultValue = defaultValue;
        }
    }
    /// <summary>
    /// Follows the same pattern as the other settings attributes, carrying an array of default
    /// values instead of a single one.
    /// </summary>
    [AttributeUsage(System.AttributeTargets.Property, AllowMultiple = false)]
    public class ComboBoxSettings : Settings
    {
        public string[] DefaultValues { get; set; }

        //To override defaults
        public ComboBoxSettings(string name, string hint, int priority, string[] defaultValues)
        {
            Name = name;
            Hint = hint;
            Priority = priority;
            ElementType = ElementType.CheckBox;
            DefaultValues = defaultValues;
        }
    }
    /// <summary>
    /// When no tool type is given, the constructor falls back to the enum member named in its
    /// signature.
    /// </summary>
    [AttributeUsage(System.AttributeTargets.Property, AllowMultiple = false)]
    public class LicenseSelectSettings : Settings
    {
        public LicenceToolType LicenceToolType { get; set; }

        public LicenseSelectSettings(string name, string hint, int priority, LicenceToolType type = LicenceToolType.ZalnofenLicenceTool)
        {
            Name = name;
            Hint = hint;
            Priority = priority;
            ElementType = ElementType.LicenseSelect;
            LicenceToolType = type;
        }
    }
    /// <summary>
    /// Base of the settings attributes. Validate looks it up on a property and reads ElementUsage
    /// when InstallationAction is Upgrade. It declares no AttributeUsage of its own.
    /// </summary>
    public class Settings : Attribute
    {
        public string Name { get; set; }
        public string Hint { get; set; }
        public int Priority { get; set; }
        public ElementType ElementType { get; set; }

        public ElementUsage ElementUsage { get; set; }
    }
    /// <summary>
    /// Follows the same pattern as CheckBoxSettings, with a string default value and the TextBox
    /// element type.
    /// </summary>
    [AttributeUsage(System.AttributeTargets.Property, AllowMultiple = false)]
    public class TextBoxSettings : Settings
    {
        public string DefaultValue { get; set; }

        //To override defaults
        public TextBoxSettings(string name, string hint, int priority, string defaultValue)
        {
            Name = name;
            Hint = hint;
            Priority = priority;
            ElementType = ElementType.TextBox;
            DefaultValue = defaultValue;
        }
    }
}
