namespace RALROVO.ApplicationModel.Infrastructure
{
    /// <summary>
    /// Represents overall result of an ITask children operation
    /// </summary>
    public enum TaskOperationResult
    {
        Succeeded,
        Failed,
        Cancelled,

        // other names the modules (419 and others) use for the same results
        Success = Succeeded,
        Successful = Succeeded,
        Succeded = Succeeded,
        Sucess = Succeeded,
        SUCCESS = Succeeded,
        SuccessCompletion = Succeeded,
        Completed = Succeeded,
        OK = Succeeded,
        Ok = Succeeded,
        Failure = Failed,
        Error = Failed,
        Fail = Failed,
        FAIL = Failed,
        Faulted = Failed,
        FailureCompletion = Failed,
        Cancel = Cancelled,
        Canceled = Cancelled,
        CANCELED = Cancelled,
        Aborted = Cancelled,
    }
}
