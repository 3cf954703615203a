/*
 * Bundles the deploy target item and platform that an HMI editor works against. When built from an
 * editor deploy context, it also holds the commissioning session stored on the target's
 * "controller" ancestor. The context constructor copies the active target and platform and then
 * looks up that session. The other constructor takes both values directly and leaves Session null.
 */
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Extensions;
using RALROVO.SharkPLC.IDE.Definitions.DeployPlatformsModel;
using RALROVO.SharkPLC.IDE.Definitions.HmiCommissioningModel;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;

namespace RALROVO.SharkPLC.IDE.HmiGraphicEditor.Definitions.ViewModel
{
    public sealed class HmiCommissioningContext
    {
        public HmiCommissioningContext(Item target, DeployPlatform platform)
        {
            Target = target;
            Platform = platform;
        }

        public HmiCommissioningContext(IEditorDeployContext context)
        {
            Target = context.ActiveTarget;
            // A null ActivePlatform gives a null Platform here rather than throwing, which makes
            // IsValid false.
            Platform = context.ActivePlatform?.Platform;

            // Must run after Target is set because GetSession reads it; a null ActiveTarget leaves
            // Session null.
            Session = GetSession();
        }

        public Item Target { get; }

        public DeployPlatform Platform { get; }

        public HmiCommissioningSession Session { get; }

        /// <summary>
        /// Session is not checked here, so a context can be valid and still have no session.
        /// </summary>
        public bool IsValid => Target != null && Platform != null;

        private HmiCommissioningSession GetSession()
        {
            // The null-conditional steps mean a missing target, or no controller ancestor, yields
            // null instead of an exception.
            var controller = Target?.ParentsFirstOrDefault("controller");
            return controller?.Get<HmiCommissioningSession>(ControllerPropertiesHmiCommissioning.HmiCommissioningSession);
        }
    }
}
