/*
 * A stateless base exception model whose update always reports nothing copied, and a
 * runtime-exception subclass carrying partition id, stack trace and id that copies them from
 * another runtime exception.
 */
using RALROVO.Core.Utility;

namespace RALROVO.SharkPLC.IDE.Definitions.ControllerStateModel
{
   public class ExceptionModel : PropertyChangedNotifierBase, IUpdatable<ExceptionModel>
   {
      /// <summary>
      /// The base has no state to copy, so its update always returns false.
      /// </summary>
      bool IUpdatable<ExceptionModel>.Update(ExceptionModel source)
      {
         return false;
      }
   }

   /// <summary>
   /// rtexception ='exception running code'
   /// </summary>
   public class RtExceptionModel : ExceptionModel, IUpdatable<ExceptionModel>, IUpdatable<RtExceptionModel>
   {
      public string PartitionId { get; private set; }
      public string StackTrace { get; private set; }
      public int Id { get; private set; }

      /// <summary>
      /// Routes the base interface to the typed update. A source of another ExceptionModel type
      /// becomes null through "as", which makes the typed update return false.
      /// </summary>
      bool IUpdatable<ExceptionModel>.Update(ExceptionModel source)
      {
         return ((IUpdatable<RtExceptionModel>)this).Update(source as RtExceptionModel);
      }

      bool IUpdatable<RtExceptionModel>.Update(RtExceptionModel source)
      {
         // These are auto-properties, so copying them raises no property-change notification.
         if (source is null) return false;

         this.PartitionId = source.PartitionId;
         this.StackTrace = source.StackTrace;
         this.Id = source.Id;

         return true;
      }
   }
}
