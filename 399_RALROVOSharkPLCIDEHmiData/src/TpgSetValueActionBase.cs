/*
 * Two-level base for Tpg set-value actions. The non-generic layer holds three variable-reference
 * URIs and a title, and the generic layer adds an array of state definitions. Every override calls
 * its base first, so OnEventAction data comes first, then the URIs and title, then the state list.
 * Each concrete subclass supplies ElementKeyName. Both the write and the read of stateDefinitions
 * pass it, so the two sides stay matched.
 */
using System;
using RALROVO.Core.Persistence.Serialization;
using System.Linq;

namespace RALROVO.SharkPLC.IDE.HmiData
{
    /// <summary>
    /// "abstract" non-generic definition to be used for HMI validation (prevent double translation, etc.) 
    /// </summary>
    public abstract class TpgSetValueActionBase : OnEventAction
    {
        public const string XML_ATTRIBUTE_schedulesVarRef = "schedulesVarRef";
        public const string XML_ATTRIBUTE_exceptionsVarRef = "exceptionsVarRef";
        public const string XML_ATTRIBUTE_defaultVarRef = "defaultVarRef";
        public const string XML_ATTRIBUTE_title = "title";

        public abstract string ElementKeyName { get; }

        public Uri SchedulesVarRef { get; set; }
        public Uri ExceptionsVarRef { get; set; }
        public Uri DefaultVarRef { get; set; }

        public string Title { get; set; }

        protected TpgSetValueActionBase()
            : base()
        {
            // Set after the base constructor runs, so every Tpg action starts on "onLeftDown"
            // unless something changes it later.
            Event = "onLeftDown";  // default value for this action type
        }

        public override void WriteTo(IWriter writer)
        {
            base.WriteTo(writer);

            writer.WriteValueAsAttribute(Namespaces.shark_hmi, XML_ATTRIBUTE_schedulesVarRef, SchedulesVarRef);
            writer.WriteValueAsAttribute(Namespaces.shark_hmi, XML_ATTRIBUTE_exceptionsVarRef, ExceptionsVarRef);
            writer.WriteValueAsAttribute(Namespaces.shark_hmi, XML_ATTRIBUTE_defaultVarRef, DefaultVarRef);

            writer.WriteValueAsAttribute(Namespaces.shark_hmi, XML_ATTRIBUTE_title, Title);
        }
        public override void ReadFrom(IReader reader)
        {
            base.ReadFrom(reader);

            // A missing reference attribute reads as null instead of failing. Title is read with
            // no explicit fallback.
            SchedulesVarRef = reader.ReadValueAsAttribute<Uri>(Namespaces.shark_hmi, XML_ATTRIBUTE_schedulesVarRef, null);
            ExceptionsVarRef = reader.ReadValueAsAttribute<Uri>(Namespaces.shark_hmi, XML_ATTRIBUTE_exceptionsVarRef, null);
            DefaultVarRef = reader.ReadValueAsAttribute<Uri>(Namespaces.shark_hmi, XML_ATTRIBUTE_defaultVarRef, null);

            Title = reader.ReadValueAsAttribute<string>(Namespaces.shark_hmi, XML_ATTRIBUTE_title);
        }
    }
    public abstract class TpgSetValueActionBase<TState> : TpgSetValueActionBase
        where TState : TpgStateDefinitionBase
    {
        public const string XML_ELEMENT_stateDefinitions = "stateDefinitions";

        public TState[] StateDefinitions { get; set; }

        public override void WriteTo(IWriter writer)
        {
            base.WriteTo(writer);
            writer.WriteListOfObjects(Namespaces.shark_hmi, XML_ELEMENT_stateDefinitions, ElementKeyName, StateDefinitions);
        }
        public override void ReadFrom(IReader reader)
        {
            base.ReadFrom(reader);

            // A null list leaves StateDefinitions unchanged, so defaults set by a subclass
            // constructor survive when the element is missing. A non-null list replaces the whole
            // array.
            var lst = reader.ReadListOfObjects<TState>(Namespaces.shark_hmi, XML_ELEMENT_stateDefinitions, ElementKeyName);
            if (lst != null)
            {
                StateDefinitions = lst.ToArray();
            }
        }
    }
}
