/*
 * Supplies property-grid rules for "channel" items. The Mbus protocol's number-of-attempts
 * property gets an editable view and a check that rejects zero. Every other property gets empty
 * rules.
 */
using System;
using RALROVO.ApplicationModel.Presentation;
using RALROVO.ApplicationModel.View;
using RALROVO.ApplicationModel.View.SimplePropertyGrid;
using RALROVO.Core.Gettext;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.SharkPLC.IDE.Definitions.Tasks;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.SharkPLC.IDE.Definitions.Hw;

namespace RALROVO.SharkPLC.IDE.Definitions.View
{
    static class PropertyGridRulesChannel
    {
        /// <summary>
        /// The attribute pair registers this generator instance for items defined as "channel".
        /// </summary>
        [ItemDefinition, Definition("channel")]
        static SimplePropertyGridPart m_MbusRules = new MbusPropertyGenerator();

        public class MbusPropertyGenerator : SimplePropertyGridRulesGenerator
        {
            protected override SimplePropertyGridRules GenerateRulesFor<T>(global::RALROVO.ApplicationModel.Infrastructure.Document.PropertyDefinitionBase<T> prop,
                object targetSource, object target)
            {
                if (prop.Equals(MbusProtocol.NumberOfAttemptsProperty))
                {
                    var rule = new SimplePropertyGridRules<ushort>
                    {
                       View = new EditablePropertyViewWrapper<ushort>(new SimplePropertyView<ushort>(target, prop)),
                       Validation = (x, val) => 
                       {
                           // The value is a ushort, so this test rejects only 0; returning the
                           // exception reports the error instead of throwing it.
                           if (val < 1)
                           {
                               return new ArgumentException(GT._("Number of attempts has to be greater than zero"));
                           }

                           // A null result means the value is accepted.
                           return null;
                       }
                    };
                    return rule;
                }

                // All other properties keep the default empty rules.
                return SimplePropertyGridRulesGenerator.EmptyRules<T>();;
            }
        }
    }
}
