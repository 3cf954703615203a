namespace RALROVO.ApplicationModel.Infrastructure.Document
{
   /// <summary>
   /// Deferred reference interface.
   /// </summary>
   public interface IDeferredReferenceWeak
   {
      /// <summary>
      /// Tries to get target.
      /// </summary>
      /// <param name="target">The target.</param>
      /// <returns>
      /// True if successfully get target, false if target doesn't exist.
      /// </returns>
      bool TryGetTarget(out object target);
   }
}
