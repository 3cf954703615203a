using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using WpfSetup.Model;

namespace WpfSetup
{
    /// <summary>
    /// The suite's products as the job windows list them: one group per main product, holding the
    /// products it brings along (its dependencies and standalone dependencies).
    /// </summary>
    public static class SetupProducts
    {
        public static ObservableCollection<ProductGroupBase> CreateGroups()
        {
            var mainProducts = new List<ProductBase>
            {
                new ZalnofenScadaServer(),
                new ZalnofenUserPolicy(),
                new ZalnofenAlarmServer(),
                new ZalnofenDatabase(),
                new ZalnofenDatabaseAdapter(),
            };
            var groups = new ObservableCollection<ProductGroupBase>();
            foreach (ProductBase product in mainProducts)
            {
                var members = new List<ProductBase> { product };
                if (product is IProductDependencyMaster master)
                    members.AddRange(master.Dependencies.OfType<ProductBase>());
                if (product is IProductDependencyStandaloneMaster standaloneMaster)
                    members.AddRange(standaloneMaster.StandaloneDependencies.OfType<ProductBase>());
                groups.Add(new InstallProductGroup(members, product.Name, (product as IProduct)?.Hint));
            }
            return groups;
        }
    }
}
