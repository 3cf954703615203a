namespace RALROVO.ApplicationModel.Infrastructure
{
   /// <summary>
   /// Lets subscriptions be removed by token without knowing the event's payload type.
   /// </summary>
   internal interface IEventBase
   {
      /// <summary>
      ///   Removes the subscription represented by <paramref name = "token" /> . If there is no subscription
      ///   with that information, the method does nothing.
      /// </summary>
      /// <param name = "token">Token representing the subscription to remove.</param>
      void Unsubscribe(Microsoft.Practices.Composite.Events.SubscriptionToken token);
   }
}
