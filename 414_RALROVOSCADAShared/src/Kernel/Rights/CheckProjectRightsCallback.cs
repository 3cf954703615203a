/*
 * Gets a project and its effective rights table and returns a yes-or-no decision as a bool.
 */
using RALROVO.Core.Access.Control;
using RALROVO.SCADA.Shared.Data;

namespace RALROVO.SCADA.Shared.Kernel.Rights
{
    public delegate bool CheckProjectRightsCallback(Project project, GenericEffectiveRightsTable projectRightsTable);

}
