/*
 * Maps internal group and graph states to the enums used in actual-state responses. Group states
 * arrive as a generic value and are matched by runtime type. Enabled states keep four stable
 * values and fold the rest into ProcessingChanges, while every disabled state becomes Disabled.
 */
namespace RALROVO.AlarmServer2.Shared.Data
{
    public static class ExternalDataStates
    {
        /// <summary>
        /// TGroupState is unconstrained, so the type test runs at run time. Any type other than the
        /// two group enums throws, for example a GraphInternalDataState.
        /// </summary>
        public static GroupExternalDataState ConvertInternalGroupState<TGroupState>(TGroupState groupState)
        {
            if (groupState is EnabledGroupInternalDataState internalDataState)
            {
                switch (internalDataState)
                {
                    case EnabledGroupInternalDataState.InErrorWholeGroup: return GroupExternalDataState.InErrorWholeGroup;
                    case EnabledGroupInternalDataState.Stopped: return GroupExternalDataState.Stopped;
                    case EnabledGroupInternalDataState.RunningWholeGroup: return GroupExternalDataState.RunningWholeGroup;
                    case EnabledGroupInternalDataState.RunningPartOfGroup: return GroupExternalDataState.RunningPartOfGroup;
                    // NotProcessedYet, ToRemove, both restart states and SomeGraphChanged land
                    // here.
                    default: return GroupExternalDataState.ProcessingChanges;
                };
            }
            else if (groupState is DisabledGroupInternalDataState disabledInternalDataState)
            {
                switch (disabledInternalDataState)
                {
                    // All three disabled reasons collapse to one value, so clients cannot see the
                    // reason.
                    default: return GroupExternalDataState.Disabled;
                };
            }
            else
            {
                throw new System.Exception($"Unsupported type of state on conversion to GroupExternalDataState: {typeof(TGroupState)}");
            }
        }
        public static GraphExternalDataState ConvertInternalGraphState(GraphInternalDataState graphState)
        {
            switch (graphState)
            {
                case GraphInternalDataState.Running: return GraphExternalDataState.Running;
                case GraphInternalDataState.InError: return GraphExternalDataState.InError;
                // ToRemove, ToRun and both restart states report ProcessingChanges.
                default: return GraphExternalDataState.ProcessingChanges;
            }
        }
    }

    /// <summary>
    /// Numbering differs from the internal enum. RunningWholeGroup is 5 internally but 2 here, so
    /// the mapping must go through the switch, never a cast.
    /// </summary>
    public enum GroupExternalDataState
    {
        ProcessingChanges = 0,
        Stopped = 1,
        RunningWholeGroup = 2,
        RunningPartOfGroup = 3,
        InErrorWholeGroup = 4,
        Disabled = 5
    }

    public enum GraphExternalDataState
    {
        Running = 0,
        ProcessingChanges = 1,
        InError = 2
    }
}
