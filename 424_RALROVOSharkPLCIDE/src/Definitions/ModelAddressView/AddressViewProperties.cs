/*
 * Declares the property definition, keyed "Channel.AddressView.DataBlocks", under which a channel
 * document holds its list of DataBlock entries. It passes null for the two remaining arguments and
 * sets the NoDesigner flag.
 */
using System.Collections.Generic;
using RALROVO.SharkPLC.IDE.Definitions.ModelAddressView.DataModel;

namespace RALROVO.SharkPLC.IDE.Definitions.ModelAddressView
{
    using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
    using RALROVO.ApplicationModel.Infrastructure.Document;

    public static class AddressViewProperties
    {
        #region Properties

        [ItemDefinition]
        [Definition("channel")]
        public static readonly SimplePropertyDefinition<IList<DataBlock>> DataBlocksProperty =
            PropertyDefinitions.DefineSimple<IList<DataBlock>>("Channel.AddressView.DataBlocks", null, null, PropertyFlags.NoDesigner);

        #endregion
    }
}
