/*
 * Models a group of installer products that the UI selects and acts on as one. Selecting the group
 * or setting its action passes the value on to every member product. The constructor copies the
 * members into an observable collection and listens for changes to any member's HasErrors to
 * recompute the group flag. It also resolves each member's MSI package and snapshots whether all
 * or any members are installed. Those installed flags are fixed at construction and are not
 * refreshed if a product's state later changes.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using WpfSetup.Controller;
using WpfSetup.Helpers;

namespace WpfSetup.Model
{
    public class ProductGroupBase : PropertyChangedNotifierBase
    {
        private ObservableCollection<ProductBase> _Products;
        public ObservableCollection<ProductBase> Products
        {
            get { return _Products; }
            set
            {
                _Products = value;
                RaisePropertyChanged("Products");
            }
        }

        private List<MsiSource> _MsiSources;
        public List<MsiSource> MsiSources { get { return _MsiSources; } }

        private string _GroupName;
        public string GroupName { get { return _GroupName; } }

        private string _GroupTooltip;
        public string GroupTooltip { get { return _GroupTooltip; } }

        private bool _IsSelected;
        public bool IsSelected
        {
            get { return _IsSelected; }
            // Raises the group's own notification before pushing the value down, so each product's
            // setter then runs in turn. Clearing the group clears every member.
            set
            {
                _IsSelected = value;
                RaisePropertyChanged("IsSelected");

                if (this.Products != null)
                {
                    foreach (ProductBase item in this.Products)
                        item.IsSelected = value;
                }
            }
        }

        private bool _HasErrors;
        public bool HasErrors
        {
            get { return _HasErrors; }
            set
            {
                _HasErrors = value;
                RaisePropertyChanged("HasErrors");
            }
        }

        private readonly bool _IsGroupAllInstalled;
        public bool IsGroupAllInstalled { get { return _IsGroupAllInstalled; } }

        private readonly bool _IsGroupAnyInstalled;
        public bool IsGroupAnyInstalled { get { return _IsGroupAnyInstalled; } }

        private InstallationAction _InstallationAction;
        public InstallationAction InstallationAction
        {
            get { return _InstallationAction; }
            // Members receive the action before the group raises its change, so handlers reading
            // the products already see the new action applied.
            set
            {
                _InstallationAction = value;
                SetActionToProducts(value);
                RaisePropertyChanged("InstallationAction");
            }
        }
        #region Logic

        public ProductGroupBase(List<ProductBase> groupMembers, string groupName, string groupTooltip)
        {
            _Products = new ObservableCollection<ProductBase>();
            foreach (ProductBase item in groupMembers)
                _Products.Add(item);
            // The listener fires when HasErrors changes on any product in Products, and the
            // handler below recomputes the group flag from scratch each time.
            OcPropertyChangedListener<ProductBase> propertyChangedListener = OcPropertyChangedListener.Create(this.Products, "HasErrors");
            propertyChangedListener.PropertyChanged += delegate (object sender, PropertyChangedEventArgs args)
            {
                // A product counts only if it has errors, is in the Installed or NotInstalled
                // state, and is set to Upgrade, Remove or Add. A faulty product with any other
                // action or state leaves the group flag clear.
                HasErrors = Products.Any(p => p.HasErrors && (p.IsProductInstalled() == InstallationState.NotInstalled || p.IsProductInstalled() == InstallationState.Installed) && (p.InstallationAction == InstallationAction.Upgrade || p.InstallationAction == InstallationAction.Remove || p.InstallationAction == InstallationAction.Add));
            };

            _GroupName = groupName;
            _GroupTooltip = groupTooltip;
            _MsiSources = GetMsiSources();
            // On an empty group All yields true and Any yields false.
            _IsGroupAllInstalled = _Products.All(p => p.IsProductInstalled() == InstallationState.Installed);
            _IsGroupAnyInstalled = _Products.Any(p => p.IsProductInstalled() == InstallationState.Installed);
        }

        /// <summary>
        /// Looks up each product's package by file name in MsiController.GetVersions(). First
        /// throws InvalidOperationException when a product's MsiSourceName matches no version.
        /// Products that share a package collapse to one entry through Distinct.
        /// </summary>
        private List<MsiSource> GetMsiSources()
        {
            List<MsiSource> msiSourcesFound = new List<MsiSource>();
            foreach (ProductBase p in _Products)
            {
                msiSourcesFound.Add(MsiController.GetVersions().Where(s => s.MsiFileInfo.Name == p.MsiSourceName).First());
            }

            List<MsiSource> result = msiSourcesFound.Distinct().ToList();

            return result;
        }

        private void SetActionToProducts(InstallationAction action)
        {
            foreach (ProductBase p in _Products)
            {
                p.InstallationAction = action;
            }
        }

        /// <summary>
        /// Integer average of the members' priority values, truncated. For example, priorities 1, 2
        /// and 2 give 5 / 3 = 1.
        /// </summary>
        public int GetPriorityWeight()
        {
            int weight = 0;
            foreach (ProductBase p in _Products)
            {
                weight += (int)p.Priority;
            }
            return weight / _Products.Count;
        }

        /// <summary>
        /// Returns null when no resolved source matches the product's package name, for example for
        /// a product that was not a member at construction.
        /// </summary>
        public MsiSource GetMsiSourceByProduct(ProductBase product)
        {
            return _MsiSources.Where(m => m.MsiFileInfo.Name == product.MsiSourceName).FirstOrDefault();
        }

        public List<ProductBase> GetInstalledProducts()
        {
            return _Products.Where(p => p.IsProductInstalled() == InstallationState.Installed).ToList();
        }

        public bool StartInstall()
        {
            return true;
        }

        public bool StartUninstall()
        {
            return true;
        }

        public bool StartUpgrade()
        {
            return true;
        }
        #endregion
    }
}
