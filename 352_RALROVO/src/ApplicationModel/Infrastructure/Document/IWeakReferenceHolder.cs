using System;

namespace RALROVO.ApplicationModel.Infrastructure.Document
{
   /// <summary>
   /// Hold a weak reference.
   /// </summary>
   public interface IWeakReferenceHolder
   {
      /// <summary>
      /// Property keeps reference to itself.
      /// </summary>
      WeakReference SelfRef { get; }
   }
}
