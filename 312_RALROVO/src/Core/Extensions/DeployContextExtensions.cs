/*
 * Finds the HMI commissioning session for a deploy context in two steps. TryGetRelevantSession
 * first asks TryGetAssociatedController for the controller item above the context's active target,
 * then reads the session stored on that controller. Both methods follow the Try pattern: when any
 * link in the chain is missing, they return false and a null output.
 */
namespace RALROVO.Core.Extensions
{
    using RALROVO.ApplicationModel.Infrastructure.Document;
    using RALROVO.SharkPLC.IDE.Definitions.DeployPlatformsModel;
    using RALROVO.SharkPLC.IDE.Definitions.HmiCommissioningModel;
    using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;

    /// <summary>
    /// Provide helpful method to manipulate deploy context objects
    /// </summary>
    public static class DeployContextExtensions
	{
        /// <summary>
        /// Try to get relevant commissioning session for selected deploy context.
        /// </summary>
        /// <param name="context">Deploy context</param>
        /// <param name="session">Output commissioning session</param>
        /// <returns>True if operation was successful</returns>
        public static bool TryGetRelevantSession(this IEditorDeployContext context, out HmiCommissioningSession session)
        {
            // A missing context, active target or controller ends the lookup here, so the session
            // property is never read.
            if (!context.TryGetAssociatedController(out Item controller))
            {
                session = null;
                return false;
            }

            session = ControllerPropertiesHmiCommissioning.HmiCommissioningSession.Get(controller);
            return session != null;
        }

        /// <summary>
        /// Try to get associated controller to selected deploy context
        /// </summary>
        /// <param name="context">Deploy context</param>
        /// <param name="controller">Output relevant controller</param>
        /// <returns>True if operation was successful</returns>
        public static bool TryGetAssociatedController(this IEditorDeployContext context, out Item controller)
        {
            // Null-conditional access turns a null context or a null active target into a null
            // controller instead of an exception.
            controller = context?.ActiveTarget?.ParentsAndSelfFirstOrDefault("controller");
            return controller != null;
        }
    }
}
