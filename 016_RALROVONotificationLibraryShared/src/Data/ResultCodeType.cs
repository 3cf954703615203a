/*
 * Outcome codes carried by Result; ConditionEvalCtx returns Ok, NotExists and AlreadyExists.
 */
namespace RALROVO.NotificationLibrary.Shared.Data
{
    public enum ResultCodeType
    {
        Ok,
        AlreadyExists,
        NotExists,
        Validation,
        NotInitialized,
        ValidationButValidObjectsRunning = 10,
        Error = 100
    }
}
