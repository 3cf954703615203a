/*
 * Registers a rules part for "channel" items whose generator returns empty rules for every
 * property, so it adds no rules of its own to the channel's grid.
 */
namespace RALROVO.SharkPLC.IDE.Definitions.View
{
    using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
    using RALROVO.ApplicationModel.Infrastructure.Document;
    using RALROVO.ApplicationModel.View.SimplePropertyGrid;

    static class PropertyGridRulesChannel
    {
        #region m_BacnetRules

        [ItemDefinition, Definition("channel")]
        private static SimplePropertyGridPart m_BacnetRules = new BacnetPropertyGenerator();

        /// <summary>
        /// Property generator for Bacnet
        /// </summary>
        public class BacnetPropertyGenerator : SimplePropertyGridRulesGenerator
        {
            /// <summary>
            /// Ignores prop, targetSource and target and returns EmptyRules&lt;T&gt;() for any T.
            /// </summary>
            protected override SimplePropertyGridRules GenerateRulesFor<T>(PropertyDefinitionBase<T> prop, object targetSource, object target)
            {
                return EmptyRules<T>();
            }
        }

        #endregion
    }
}
