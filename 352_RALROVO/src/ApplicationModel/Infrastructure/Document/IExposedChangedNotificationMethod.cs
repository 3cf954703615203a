/*
 * Exposes RaisePropertyChanged so callers can raise notification for a named property.
 */
namespace RALROVO.ApplicationModel.Infrastructure.Document
{
    public interface IExposedChangedNotificationMethod
    {
        void RaisePropertyChanged(string propertyName);
    }
}
