/*
 * Non-generic base for Tpg actions that stores three variable references, for schedules,
 * exceptions and a default, plus a title, and persists them as attributes after the OnEventAction
 * data. Subclasses must supply ElementKeyName, which the generic TpgSetValueActionBase<TState>
 * uses to name each state-definition entry. The constructor gives every new instance the event
 * "onLeftDown".
 */
using System;
using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.SharkPLC.IDE.HmiData
{
    public abstract class TpgSetValueActionBase : OnEventAction
    {
        public const string XML_ATTRIBUTE_schedulesVarRef = "schedulesVarRef";
        public const string XML_ATTRIBUTE_exceptionsVarRef = "exceptionsVarRef";
        public const string XML_ATTRIBUTE_defaultVarRef = "defaultVarRef";
        public const string XML_ATTRIBUTE_title = "title";


        public Uri SchedulesVarRef { get; set; }
        public Uri ExceptionsVarRef { get; set; }
        public Uri DefaultVarRef { get; set; }
        public string Title { get; set; }


        /// <summary>
        /// Used as the per-entry element name for the stateDefinitions list in both WriteTo and
        /// ReadFrom, so the same name must apply when a file is written and when it is read back.
        /// </summary>
        public abstract string ElementKeyName { get; }

        protected TpgSetValueActionBase()
        {
            Event = "onLeftDown";
        }

        #region IRalrovoSerializable Members

        public override void WriteTo(IWriter writer)
        {
            base.WriteTo(writer);
            writer.WriteValueAsAttribute<Uri>(HmiNamespace.NAMESPACE, TpgSetValueActionBase.XML_ATTRIBUTE_schedulesVarRef, SchedulesVarRef);
            writer.WriteValueAsAttribute<Uri>(HmiNamespace.NAMESPACE, TpgSetValueActionBase.XML_ATTRIBUTE_exceptionsVarRef, ExceptionsVarRef);
            writer.WriteValueAsAttribute<Uri>(HmiNamespace.NAMESPACE, TpgSetValueActionBase.XML_ATTRIBUTE_defaultVarRef, DefaultVarRef);
            writer.WriteValueAsAttribute<string>(HmiNamespace.NAMESPACE, TpgSetValueActionBase.XML_ATTRIBUTE_title, Title);
        }

        public override void ReadFrom(IReader reader)
        {
            base.ReadFrom(reader);
            // Each reference and the title read as null when their attribute is absent.
            SchedulesVarRef = reader.ReadValueAsAttribute<Uri>(HmiNamespace.NAMESPACE, TpgSetValueActionBase.XML_ATTRIBUTE_schedulesVarRef, null);
            ExceptionsVarRef = reader.ReadValueAsAttribute<Uri>(HmiNamespace.NAMESPACE, TpgSetValueActionBase.XML_ATTRIBUTE_exceptionsVarRef, null);
            DefaultVarRef = reader.ReadValueAsAttribute<Uri>(HmiNamespace.NAMESPACE, TpgSetValueActionBase.XML_ATTRIBUTE_defaultVarRef, null);
            Title = reader.ReadValueAsAttribute<string>(HmiNamespace.NAMESPACE, TpgSetValueActionBase.XML_ATTRIBUTE_title, null);
        }

        #endregion IRalrovoSerializable Members
    }
}
