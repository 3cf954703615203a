/*
 * Event subscription metadata exposing a single string Id for the subscription.
 */
namespace RALROVO.ApplicationModel.Definitions.CompositionAttributes
{
    public interface IEventSubscriptionMetadata
    {
        string Id { get; }
    }
}
