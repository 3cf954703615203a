
/*
 * Carries one option flag used when setting a project's state.
 */
namespace RALROVO.SCADA.Shared.Data
{
    public struct SetProjectStateOptions
    {
        public bool setTargetState;
    }
}
