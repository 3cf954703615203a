using System.Collections.Generic;
using RALROVO.Diagrams.Wpf.AdornersBase;

namespace RALROVO.Diagrams.Wpf.Adorners
{
    /// <summary>The adorners of an element or type (the adorners resolver's value). Written from its callers (300).</summary>
    public class AdornersList : List<AdornerBase>
    {
        public AdornersList(IEnumerable<AdornerBase> adorners) : base(adorners)
        {
        }
    }
}
