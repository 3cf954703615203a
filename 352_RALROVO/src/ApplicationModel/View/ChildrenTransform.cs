using System.Collections.Generic;

namespace RALROVO.ApplicationModel.View
{
    /// <summary>
    /// Represents a transformation of a list of member views using a rule
    /// defined elsewhere.
    /// </summary>
    public delegate IEnumerable<Tout> ChildrenTransform<in Tin, out Tout>(IEnumerable<Tin> input);
}
