using System;
using System.ComponentModel;

namespace RALROVO.SharkPLC.IDE.Definitions.Hmi.Base
{
    /// <summary>
    /// Gadgets that appear in the toolbox must implement this interface. This is the information to be used in toolbox, while the type described in this interface belongs to the actual implementation.
    /// </summary>
    public interface IHmiGadgetDefinition
    {
        /// <summary>
        /// Unique gadget name
        /// </summary>
        string Name
        {
            // Must be unique across the toolbox, because gadgets are told apart by this name.
            get;
        }

        /// <summary>
        /// Gadget category relates to the stringfor localization, and needs to be used in case we have the same gadget name in two different languages; .e.g "ReversedButton".
        /// </summary>
        string Category
        {
            // Disambiguates gadgets that share a name across languages, so it must stay stable for
            // localization lookup.
            get;
        }

        /// <summary>
        /// Image URI (SingleUseImageSource)
        /// </summary>
        Uri Icon
        {
            // Toolbox image only; it has no effect on the runtime gadget.
            get;
        }

        /// <summary>
        /// Implementation of gadget.  
        /// </summary>
        Type Type
        {
            // The real implementation type that is instantiated, as distinct from this toolbox
            // description.
            get;
        }
    }
}
