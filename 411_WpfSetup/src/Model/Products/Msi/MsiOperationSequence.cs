using System.Collections.Generic;
using System.Linq;
using WpfSetup.Controller;

namespace WpfSetup.Model.Products.Msi
{
    /// <summary>One package run: the package and its products' steps, keyed in installation order.</summary>
    public class MsiOperationResult
    {
        public MsiSource MsiSource { get; }

        public SortedDictionary<int, ProductBase> ActionSequence { get; } = new SortedDictionary<int, ProductBase>();

        public IEnumerable<KeyValuePair<int, ProductBase>> ActionSequenceReversed => ActionSequence.Reverse();

        public MsiOperationResult(MsiSource msiSource)
        {
            MsiSource = msiSource;
        }
    }

    /// <summary>
    /// Orders the chosen groups' products by installation priority and gathers them by package: one
    /// run per package, the packages in the order of their first product.
    /// </summary>
    public class MsiOperationSequence
    {
        private readonly List<ProductGroupBase> _Groups;

        public MsiOperationSequence(List<ProductGroupBase> groups)
        {
            _Groups = groups;
        }

        public List<MsiOperationResult> GetResult()
        {
            var result = new List<MsiOperationResult>();
            int step = 0;
            var ordered = _Groups.SelectMany(g => g.Products.Select(p => new { Group = g, Product = p }))
                .OrderBy(x => (int)x.Product.Priority);
            foreach (var item in ordered)
            {
                MsiSource source = item.Group.GetMsiSourceByProduct(item.Product);
                MsiOperationResult operation = result.FirstOrDefault(r => r.MsiSource == source);
                if (operation == null)
                {
                    operation = new MsiOperationResult(source);
                    result.Add(operation);
                }
                operation.ActionSequence.Add(step++, item.Product);
            }
            return result;
        }

        public List<MsiOperationResult> GetResultReversed()
        {
            List<MsiOperationResult> result = GetResult();
            result.Reverse();
            return result;
        }
    }
}
