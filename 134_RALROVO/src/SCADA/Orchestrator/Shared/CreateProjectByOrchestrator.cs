/*
 * Request and response shapes for creating a project through the orchestrator. They extend the
 * project-storage create types with target selection, the possible and used targets, and a phase
 * that reports whether targets are still being negotiated or the project has been created.
 */
using RALROVO.SCADA.ProjectStorage.Shared;
using Newtonsoft.Json;

namespace RALROVO.SCADA.Orchestrator.Shared
{
    public class CreateProjectByOrchestratorInput : CreateProjectInput
    {
        public bool UseFirstRecommendedTargets;
        public string TargetProjectStorageId;

        /// <summary>
        /// Overrides the base hook so this input always reports that a domain is needed.
        /// </summary>
        protected override bool DomainNeeded() => true;
    }

    public class CreateProjectByOrchestratorOutput : CreateProjectOutput
    {
        public CreateProjectByOrchestratorPhase Phase;
        public string Message;

        public string[] PossibleProjectStorageIds;

        public string[] PossibleScadaInstanceIds;
        public string UsedScadaServerExecId;
        public string UsedProjectStorageId;
    }

    [JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
    public enum CreateProjectByOrchestratorPhase
    {
        NegotiatingTargets = 1,
        ProjectCreated = 2,
    }
}
