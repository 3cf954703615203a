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
    }
}
