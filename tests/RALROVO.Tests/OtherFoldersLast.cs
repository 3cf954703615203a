using System.Collections.Generic;
using System.Linq;
using Xunit;
using Xunit.Abstractions;

[assembly: TestCollectionOrderer("RALROVO.Tests.OtherFoldersLast", "RALROVO.Tests")]

namespace RALROVO.Tests
{
    /// <summary>
    /// The tests that run a program's code in a domain based in its own folder run after all others. Mono shares an
    /// assembly's image between domains, and the first domain to resolve one of its references fixes it for all:
    /// RALROVO.dll resolved there takes the folder's Newtonsoft.Json, Northwoods.Go and System.Text.Json in this
    /// domain too, beside this domain's own (a gadget no GoObject of the view's, a JsonException not one's own).
    /// </summary>
    public class OtherFoldersLast : ITestCollectionOrderer
    {
        public const string Collection = "Domains based in other programs' folders";

        public IEnumerable<ITestCollection> OrderTestCollections(IEnumerable<ITestCollection> collections)
            => collections.OrderBy(c => c.DisplayName == Collection).ToList();
    }
}
