namespace RALROVO.ApplicationModel
{
   /// <summary>
   /// Provides information about current element can be closed or not.
   /// </summary>
   public interface ICanClose
   {
      /// <summary>
      /// Gets a value indicating whether this instance can close.
      /// </summary>
      /// <value>
      ///   <c>true</c> if this instance can close; otherwise, <c>false</c>.
      /// </value>
      bool CanClose { get; }
   }
}
