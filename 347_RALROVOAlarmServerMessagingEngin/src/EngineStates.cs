namespace RALROVO.AlarmServer.Messaging.EngineV2
{
    // The names under which the engine's parts compare the engine state (EngineStateBarrier's
    // current state, the EngineOrchestrator.ENGINE_STATE_* values). Read from the callers: parts
    // leave the engine loop once it has stopped; conditions, collections and reactions evaluate
    // while it runs; the actions rebuild their maps once a new messaging configuration is in; the
    // hosts take an engine that has stopped for failed.

    public static class EngineStates
    {
        public const int BREAK = EngineOrchestrator.ENGINE_STATE_STOPPED;
        public const int RUNNING = EngineOrchestrator.ENGINE_STATE_RUNNING;
        public const int AS_CHANGE_INIT = EngineOrchestrator.ENGINE_STATE_AS_CHANGE_INIT;
        public const int MSG_CHANGE_INIT = EngineOrchestrator.ENGINE_STATE_MSG_CHANGE_INIT;
        public const int GETTING_MSG_CONFIG = EngineOrchestrator.ENGINE_STATE_GETTING_MSG_CONFIG;
        public const int GETTING_AS_CONFIG = EngineOrchestrator.ENGINE_STATE_GETTING_AS_CONFIG;
        public const int FINISHING = EngineOrchestrator.ENGINE_STATE_FINISHING;
        public const int STARTING = EngineOrchestrator.ENGINE_STATE_STARTING;
    }

    public static class EngineState
    {
        public const int EvaluationPoint = EngineOrchestrator.ENGINE_STATE_RUNNING;
        public const int EvaluationPointCauseDriven = EngineOrchestrator.ENGINE_STATE_RUNNING;
        // The hosts (392) check this: an engine that stopped without being asked to has failed.
        public const int Error = EngineOrchestrator.ENGINE_STATE_STOPPED;
    }

    public static class RunModeStates
    {
        public const int Active = EngineOrchestrator.ENGINE_STATE_RUNNING;
        public const int Prepare = EngineOrchestrator.ENGINE_STATE_MSG_CHANGE_INIT;
    }

    public static class EvaluationState
    {
        public const int Enable = EngineOrchestrator.ENGINE_STATE_RUNNING;
    }
}
