using RALROVO.Core.Collections;
using System.Collections.Specialized;
using System.Threading;

namespace RALROVO.SharkPLC.IDE.Hmi.Base.Views
{
   /// <summary>
   /// Wrapper for enumerables
   /// If collection change events happen on not the same thread as the target collection,
   /// this wrapper passes the events on in the right context
   /// </summary>
   public class ObservableCollectionSynchronousContextWrapper<T> : ObservableCollectionWrapper<T>
   {
      /// <summary>
      /// Captured at construction; null means handlers are called on whatever thread raises the
      /// event.
      /// </summary>
      private SynchronizationContext m_TargetContext;
      /// <summary>
      /// The wrapping delegate is kept because Detach has to remove the same delegate that Attach
      /// added, not the caller's handler.
      /// </summary>
      private NotifyCollectionChangedEventHandler m_ContextWrapper;

      /// <summary>
      /// ctor
      /// </summary>
      public ObservableCollectionSynchronousContextWrapper()
      {
         // Must be built on the UI thread, otherwise the wrong context, or none, is captured.
         m_TargetContext = SynchronizationContext.Current;
      }

      /// <summary>
      /// ctor
      /// </summary>
      public ObservableCollectionSynchronousContextWrapper(SynchronizationContext context)
      {
         m_TargetContext = context;
      }

      ///<inheritdoc />
      protected override void Attach(INotifyCollectionChanged wrapped,
                                     NotifyCollectionChangedEventHandler handler)
      {
         m_ContextWrapper = (s, args) =>
         {
            // Calling directly on the target thread avoids a needless post and any chance of
            // blocking on itself.
            if (m_TargetContext == null || m_TargetContext == SynchronizationContext.Current)
            {
               handler(s, args);
               return;
            }
            // Send blocks the raising thread until the handler has run, so the change is seen in
            // the same order as it happened.
            m_TargetContext.Send(_ => { handler(s, args); }, null);
         };
         base.Attach(wrapped, m_ContextWrapper);
      }

      ///<inheritdoc />
      protected override void Detach(INotifyCollectionChanged wrapped,
                                     NotifyCollectionChangedEventHandler handler)
      {
         // Removes the stored wrapper; a second Attach overwrites it, so only the last attached
         // one can be detached.
         base.Detach(wrapped, m_ContextWrapper);
      }
   }

}
