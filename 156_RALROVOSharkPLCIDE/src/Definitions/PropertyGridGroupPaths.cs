using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.View.PropertyGrid;
using GT = RALROVO.Core.Gettext.GT;

namespace RALROVO.SharkPLC.IDE.Definitions
{
    /// <summary>
    /// Contains group paths for property groups introduced by this module.
    /// </summary>
    public class PropertyGridGroupPaths
    {
        /// <summary>
        /// Single-level group path. Properties that carry it appear under the "SCADA API" heading
        /// in the property grid.
        /// </summary>
        public static readonly PropertyPath SCADAPropertinorvaTiaPath = new PropertyPath
        {
            "SCADA API"
        };

        /// <summary>
        /// The same group under the name the data point table gadget's metadata uses.
        /// </summary>
        public static readonly PropertyPath ScadaPropertinorvaTiaPath = SCADAPropertinorvaTiaPath;
    }
}
