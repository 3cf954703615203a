/*
 * Builds state-to-text mappings for TPG-typed values shown in the HMI. The states come either from
 * descriptions stored on an object or from a TPG descriptor's default states. Every path turns
 * each description into a mapping through a converter delegate and drops the states the converter
 * rejects. The default converters accept a state whose value converts to a decimal and produce a
 * Value mapping that carries the description as its text. Stored descriptions take precedence over
 * the type's defaults; the gadget variants reach the type through the gadget's link, and
 * CreateTPGStateNameForGadget uses them to look up one state's text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel;
using RALROVO.SharkPLC.IDE.Definitions.FbdModel;
using RALROVO.SharkPLC.IDE.Definitions.LibraryModel;
using RALROVO.SharkPLC.IDE.Definitions.StTypeDescriptors;
using RALROVO.SharkPLC.ImageParser;
using RALROVO.Core.Extensions;

namespace RALROVO.SharkPLC.IDE.Definitions.Hmi.Base
{
    public static class StateMappingsHelpersHmi
    {
        public delegate bool PersistentStateDescriptionConverter<TMapping>(PersistentStateDescription stateDescription, out TMapping mapping);
        public delegate bool StateDescriptionConverter<TMapping>(IStateDescription stateDescription, out TMapping mapping);

        /// <summary>
        /// Returning false with a null mapping makes the calling loops skip this state instead of
        /// failing the whole list.
        /// </summary>
        static private bool DefaultStateDescriptionConverterImpl(IStateDescription state, out StateMapping mapping)
        {
            if(TryGetMappingValue(state.Value, out decimal value))
            {
                mapping = new StateMapping
                {
                    MappingType = StateMappingType.Value,
                    Value = value,
                    Text = state.Description
                };
                return true;
            }

            mapping = null;
            return false;
        }

        /// <summary>
        /// Same conversion as above, applied to stored state descriptions.
        /// </summary>
        static private bool DefaultPersistentStateDescriptionConverterImpl(PersistentStateDescription state, out StateMapping mapping)
        {
            if(TryGetMappingValue(state.Value, out decimal value))
            {
                mapping = new StateMapping
                {
                    MappingType = StateMappingType.Value,
                    Value = value,
                    Text = state.Description
                };
                return true;
            }

            mapping = null;
            return false;
        }

        public static StateDescriptionConverter<StateMapping> DefaultStateDescriptionConverter = DefaultStateDescriptionConverterImpl;
        public static PersistentStateDescriptionConverter<StateMapping> DefaultPersistentStateDescriptionConverter = DefaultPersistentStateDescriptionConverterImpl;


        /// <summary>
        /// Checks three sources in order and returns the first that applies: descriptions stored on
        /// the target, then the TPG descriptor of an FbdNode's variable type, then that of a
        /// VariableModel's type. Returns null when none fits.
        /// </summary>
        public static IList<TMapping> CreateTPGStatesForPropertyGridTarget<TMapping>(object propertyGridTarget, StateDescriptionConverter<TMapping> stateConverter, PersistentStateDescriptionConverter<TMapping> persistentStateConverter)
            where TMapping : IStateMapping
        {
            // A stored array wins even when it is empty or every entry is rejected, giving an
            // empty list instead of falling back to the type's default states.
            if(TryCreateFromTargetMappings<TMapping>(propertyGridTarget, out IList<TMapping> states, persistentStateConverter))
            {
                return states;
            }

            if(propertyGridTarget is FbdNode FbdNode && FbdNode.GetVariableType().IsTPG(out IStTypeTpgDescriptor descriptor))
            {
                return CreateTPGStatesFromTPGDescriptor(descriptor, stateConverter);
            }

            // The as-cast yields null when the model's type is not a Compiler.STLib.Type, and
            // descriptor is reused from the failed FbdNode test above.
            if(propertyGridTarget is VariableModel varModel && (varModel.Type as Compiler.STLib.Type).IsTPG(out descriptor))
            {
                return CreateTPGStatesFromTPGDescriptor(descriptor, stateConverter);
            }

            return null;
        }

        /// <summary>
        /// The result keeps the descriptor's order and is a new list; it may be empty.
        /// </summary>
        public static IList<TMapping> CreateTPGStatesFromTPGDescriptor<TMapping>(IStTypeTpgDescriptor tpgDescriptor, StateDescriptionConverter<TMapping> converter) where TMapping : IStateMapping
        {
            IEnumerable<IStateDescription> defaultStates = tpgDescriptor.GetDefaultStates();
            List<TMapping> tpgStates = new List<TMapping>();

            foreach(IStateDescription state in defaultStates)
            {
                if(converter(state, out TMapping mapping))
                {
                    tpgStates.Add(mapping);
                }
            }

            return tpgStates;
        }

        public static TMappings CreateTPGStateMappingsForGadget<TMappings, TMapping>(object gadget, Func<IList<TMapping>, TMappings> mappingsFactory, StateDescriptionConverter<TMapping> stateConverter, PersistentStateDescriptionConverter<TMapping> persistentStateConverter)
            where TMappings : class
            where TMapping : IStateMapping
        {
            // Anything that is not an IHmiLinkedGadget, or has no link, gets null.
            if(gadget is IHmiLinkedGadget linkedGadget)
            {
                IHmiLinkBase link = linkedGadget.Link;

                if(link == null)
                {
                    return null;
                }

                // The link's target object is checked like a property-grid target, so states
                // stored on it override the type's defaults.
                if(TryCreateFromTargetMappings(link.TargetObject, out IList<TMapping> states, persistentStateConverter))
                {
                    return mappingsFactory(states);
                }

                IStTypeTpgDescriptor tpgDescriptor = null;
                // When a type section is found, the variable type is not consulted even if that
                // section is not a TPG; the method then returns null.
                if(LinkHelpers.TryGetTypeSection(link, out DataTypeSection typeSection))
                {
                    typeSection.IsTPG(out tpgDescriptor);
                }
                else if(LinkHelpers.TryGetVariableType(link, out var type))
                {
                    type.IsTPG(out tpgDescriptor);
                }

                if(tpgDescriptor != null)
                {
                    states = CreateTPGStatesFromTPGDescriptor(tpgDescriptor, stateConverter);
                    return mappingsFactory(states);
                }
            }

            return null;
        }

        public static Tuple<string, bool> CreateTPGStateNameForGadget(object gadget, decimal stateId)
        {
            // Example: with the default converters and mappings valued 0, 1 and 2, stateId 2
            // returns the text of the value-2 mapping paired with true. The first match wins if
            // values repeat. Null means no mapping matched or no mappings could be built.
            StateMappings stateMappings = CreateTPGStateMappingsForGadget(gadget, (mappings) => new StateMappings(StateMappingType.Value, mappings), DefaultStateDescriptionConverter, DefaultPersistentStateDescriptionConverter);

            if(stateMappings != null)
            {
                StateMapping stateMapping = stateMappings.FirstOrDefault(mapping => mapping.MappingType == StateMappingType.Value && mapping.Value == stateId);

                if(stateMapping != null)
                {
                    return Tuple.Create(stateMapping.Text, true);
                }
            }

            return null;
        }

        static private bool TryCreateFromTargetMappings<TMapping>(object propertyGridTarget, out IList<TMapping> stateMappings, PersistentStateDescriptionConverter<TMapping> converter) where TMapping : IStateMapping
        {
            stateMappings = null;

            if(propertyGridTarget == null)
            {
                return false;
            }

            // A null array means nothing is stored on the target; that and a null target are the
            // only cases that return false.
            PersistentStateDescription[] persistentStates = TemporaryPropertiesTpg.TpgStateDescriptions.Get(propertyGridTarget);

            if(persistentStates != null)
            {
                stateMappings = new List<TMapping>(persistentStates.Length);
                for(int i = 0; i < persistentStates.Length; ++i)
                {
                    if(converter(persistentStates[i], out TMapping mapping))
                    {
                        stateMappings.Add(mapping);
                    }
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// Tries a numeric conversion first, then a boolean one. For example, 3 gives 3; true gives
        /// 1; a string that is neither numeric nor boolean gives 0 and false. Convert.ToDecimal
        /// turns null into 0, so a null value counts as success with 0.
        /// </summary>
        public static bool TryGetMappingValue(object genericValue, out decimal mappingValue)
        {
            try
            {
                mappingValue = Convert.ToDecimal(genericValue);
                return true;
            }
            catch { }

            // Reached only when the numeric conversion threw; for example, the string "True"
            // becomes 1 here and "False" becomes 0.
            try
            {
                mappingValue = Convert.ToDecimal(Convert.ToBoolean(genericValue));
                return true;
            }
            catch { }

            mappingValue = default(decimal);
            return false;
        }
    }
}
