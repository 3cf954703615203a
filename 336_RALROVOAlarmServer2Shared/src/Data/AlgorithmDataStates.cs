/*
 * Internal run states of enabled groups, disabled groups and graphs. ExternalDataStates folds them
 * into the public enums, so a new member here reports ProcessingChanges (or Disabled, for disabled
 * groups) unless a case is added there.
 */
namespace RALROVO.AlarmServer2.Shared.Data
{
    public enum EnabledGroupInternalDataState
    {
        NotProcessedYet = 0,
        Stopped = 1,
        ToRemove = 2,
        GroupToRestartImmediately = 3,
        GroupToRestartWhenPossible = 4,
        RunningWholeGroup = 5,
        RunningPartOfGroup = 6,
        InErrorWholeGroup = 7,
        SomeGraphChanged = 8
    }

    public enum DisabledGroupInternalDataState
    {
        DisabledByGroup = 0,
        DisabledBecauseGraphsDisabled = 1,
        DisabledBecauseGraphsNotFound = 2
    }

    public enum GraphInternalDataState
    {
        Running = 0,
        ToRemove = 1,
        ToRun = 2,
        ToRestartImmediately = 3,
        ToRestartWhenPossible = 4,
        InError = 5
    }
}
