/*
 * Declares an action that takes no parameter and reports IsServerProperty as false. It has no
 * default execution: ExecuteActionInDefaultManner always throws, so this action must be carried
 * out by some path other than the default one. The DefaultName "applyChangesAction" identifies it.
 */
using RALROVO.Core.Access.Authentication;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.SCADA.Shared.Data;
using RALROVO.SCADA.Shared.Events;
using RALROVO.SCADA.Shared.Plugins.DPProperties;

namespace RALROVO.SCADA.Data.BasicDPProperties.ActionProperties
{
    [SerializationGuidAttribute("36FC1C1E-B6C6-4960-AD51-8C91592F1009")]
    public class ApplyChangesActionProperty : DPActionProperty
    {
        public ApplyChangesActionProperty(DataPoint parentDataPoint)
            : this("???", parentDataPoint)
        {
        }

        public ApplyChangesActionProperty(string name, DataPoint parentDataPoint)
            : base(name, parentDataPoint)
        {
        }

        public override bool IsServerProperty
        {
            get
            {
                return false;    // The execution need not be executed on the server
            }
        }

        /// <summary>
        /// No wrapper is returned, so a caller has nothing to fill in before executing.
        /// </summary>
        public override ActionParameterSerializationWrapper CreateActionParameterWrapper()
        {
            return null;
        }

        /// <summary>
        /// Always throws InvalidOperationException. The base default-manner path must never be used
        /// for this action.
        /// </summary>
        public override ExecuteActionResult ExecuteActionInDefaultManner(ActionParameterSerializationWrapper parameter, PrincipalBase principal, IEventSystemRegister eventSystems)
        {
            throw new System.InvalidOperationException("This property cannot be used in default manner.");
        }

        public override string DefaultName
        {
            get { return "applyChangesAction"; }
        }
    }
}
