/*
 * String-valued Tpg state definition with its own serialization GUID, adding no members.
 */
using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.SharkPLC.IDE.HmiData
{
    [SerializationGuid("FFCDE6D4-9C64-4429-9384-2348D4990337")]
    public class ScadaTpgState : TpgStateDefinition<string>
    {
    }
}
