/*
 * Registers, for "device" items, a generator that gives every property a default
 * SimplePropertyGridRules with no custom visibility, validation or view.
 */
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.View.SimplePropertyGrid;
using RALROVO.Core.Extensions;
using RALROVO.SharkPLC.ExecutableImage.Net.DaikinITc.Communications.Drivers.Client.Daikin;
using RALROVO.SharkPLC.IDE.Definitions.Hw;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;

namespace RALROVO.SharkPLC.IDE.Definitions.View
{
    internal static class PropertyGridRulesDeviceDaikinItc
    {

        #region Properties

        [ItemDefinition, Definition("device")]
        private static SimplePropertyGridPart m_DaikinDeviceRules = new DaikinDeviceRulesGenerator();
        public class DaikinDeviceRulesGenerator : SimplePropertyGridRulesGenerator
        {
            protected override SimplePropertyGridRules GenerateRulesFor<T>(PropertyDefinitionBase<T> prop,
                object targetSource, object target)
            {
                // The same default rules are returned for any property, whatever targetSource and
                // target are.
                return new SimplePropertyGridRules<T>();

            }
        }

        #endregion
    }
}
