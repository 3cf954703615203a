/*
 * Declares a channel property holding a list of DataBlock items. It passes null for both value
 * arguments and sets only the AttrIgnored flag, unlike the persistent, controller-independent,
 * public definitions elsewhere in this model.
 */
using System.Collections.Generic;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.SharkPLC.IDE.Definitions.ModelAddressView.DataModel;

namespace RALROVO.SharkPLC.IDE.Definitions.SolutionModel
{
    public static class ChannelPropertiesHwBase
    {
        [DefinitionAttribute("channel")]
        [ItemDefinition]
        public static readonly SimplePropertyDefinition<IList<DataBlock>> DataBlocksProperty
            = PropertyDefinitions.DefineSimple<IList<DataBlock>>(
                "Channel.AddressView.DataBlocks",
                null,
                null,
                PropertyFlags.AttrIgnored);
    }
}
