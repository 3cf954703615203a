using System;

namespace RALROVO.Core.Collections
{
   /// <summary>
   /// Notify dictionary changed.
   /// </summary>
   public interface INotifyDictionaryChanged
   {
      /// <summary>
      /// Occurs when [item changed].
      /// </summary>
      event EventHandler<NotifyDictionaryChangedEventArgs> ItemChangedGeneric;
   }
}
