/*
 * Lets a type report whether validation should be skipped.
 */
namespace RALROVO.AlarmServer.Messaging.DataModel.HelperClasses
{
    internal interface ISuppressValidation
    {
        bool SuppressValidation { get; }
    }
}
