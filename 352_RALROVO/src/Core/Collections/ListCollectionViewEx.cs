using System.Collections;
using System.Windows.Data;

namespace RALROVO.Core.Collections
{
    /// <summary>The collection view the framework's observable collections make for themselves.</summary>
    public class ListCollectionViewEx : ListCollectionView
    {
        public ListCollectionViewEx(IList list) : base(list)
        {
        }
    }
}
