namespace RALROVO.ApplicationModel
{
   /// <summary>
   /// Interface automation identifiable.
   /// </summary>
   public interface IAutomationIdentifiable
    {
       /// <summary>
       /// Gets the automation id.
       /// </summary>
       string AutomationId { get; }
    }
}
