/*
 * Defines an action property that only stores user script source text with its data point.
 * Executing it in the default manner returns ExecuteActionResult.Nothing, and it asks for no
 * action parameter. The script text is serialized after the base property's content as the
 * scriptSource element. The description class creates instances without script text.
 */
using RALROVO.Core.Access.Authentication;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.SCADA.Shared.Data;
using RALROVO.SCADA.Shared.Events;
using RALROVO.SCADA.Shared.Plugins.DPProperties;

namespace RALROVO.SCADA.Data.BasicDPProperties.ActionProperties
{
    [SerializationGuid("CDF110AA-A02E-46CB-AE7C-ACDAA0109395")]
    public class UserScriptActionProperty : DPActionProperty
    {
        private string m_ScriptSource;

        /// <summary>
        /// Has no setter, so only the three-argument constructor or deserialization fills it; the
        /// two shorter constructors leave it null.
        /// </summary>
        public string ScriptSource
        {
            get { return m_ScriptSource; }
        }

        public UserScriptActionProperty(DataPoint parentDataPoint)
            : this("???", parentDataPoint)
        {
        }

        public UserScriptActionProperty(string name, DataPoint parentDataPoint)
            : base(name, parentDataPoint)
        {
        }

        public UserScriptActionProperty(string name, string scriptSource, DataPoint parentDataPoint)
            : base(name, parentDataPoint)
        {
            m_ScriptSource = scriptSource;
        }

        public override bool IsServerProperty
        {
            get { return false; }
        }

        public override bool IsDefinitionProperty
        {
            get { return false; }
        }

        public override ActionParameterSerializationWrapper CreateActionParameterWrapper()
        {
            return null;
        }

        public override ExecuteActionResult ExecuteActionInDefaultManner(ActionParameterSerializationWrapper parameter
            , PrincipalBase principal, IEventSystemRegister eventSystems, IActionsRegister executeActions)
        {
            // No script is run and no log is written on this path.
            return ExecuteActionResult.Nothing;
        }

        public override string DefaultName
        {
            get { return "userScriptAction"; }
        }

        protected override void ReadContent_AlreadyLockedBySyncLockForDPPropertyAccess(IReader reader)
        {
            base.ReadContent_AlreadyLockedBySyncLockForDPPropertyAccess(reader);
            // An absent element falls back to the empty string.
            m_ScriptSource = reader.ReadValueAsElement("http://dev.jalmedor.eu/scada/basic-props", "scriptSource",
                "");
        }

        protected override void WriteContent_AlreadyLockedBySyncLockForDPPropertyAccess(IWriter writer)
        {
            // Base content is written before the script, matching the read order above.
            base.WriteContent_AlreadyLockedBySyncLockForDPPropertyAccess(writer);
            writer.WriteValueAsElement("http://dev.jalmedor.eu/scada/basic-props", "scriptSource", m_ScriptSource);
        }
    }

    public class UserScriptActionPropertyDescription : DPPropertyDescription
    {
        public UserScriptActionPropertyDescription()
            : base("User script")
        {
        }

        public override bool IsActionProperty
        {
            get { return true; }
        }

        public override DPProperty CreateInstance(params object[] creationParameters)
        {
            // Builds an instance with no script source from the name at index 0 and the parent
            // data point at index 1.
            return new UserScriptActionProperty((string)creationParameters[0],
                (DataPoint)creationParameters[1]);
        }
    }
}
