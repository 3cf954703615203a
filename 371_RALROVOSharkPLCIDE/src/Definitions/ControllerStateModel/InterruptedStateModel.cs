/*
 * Describes a controller that has stopped, with an optional exception error code, an optional
 * breakpoint and a call stack of StackEntryModel frames. Update merges only when the source is the
 * same kind of stop as this one. It then copies the error code and breakpoint and rebuilds the
 * stack entries so that they are tied to this model's controller.
 */
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Collections;
using RALROVO.Core.Extensions;
using RALROVO.Core.Utility;
using RALROVO.Drivers.SscpParser;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.SharkPLC.IDE.Definitions.WatchingModel;

namespace RALROVO.SharkPLC.IDE.Definitions.ControllerStateModel
{
   public class InterruptedStateModel : PropertyChangedNotifierBase, IUpdatable<InterruptedStateModel>
   {
      readonly ItemReference m_Controller;
      ExceptionErrorCode? m_ErrorCode;
      Breakpoint m_Breakpoint;

      public Item Controller
      {
         get { return m_Controller == null ? null : m_Controller.Element; }
      }

      public Breakpoint Breakpoint
      {
         get { return m_Breakpoint; }
         set { DoPropertyChange(ref m_Breakpoint, value); }
      }

      public ExceptionErrorCode? ErrorCode
      {
         get { return m_ErrorCode; }
         set { DoPropertyChange(ref m_ErrorCode, value); }
      }

      public IObservableList<StackEntryModel> Stack { get; private set; }

      internal InterruptedStateModel(Item controller)
      {
         Stack = new ObservableCollectionImpl<StackEntryModel>();
         m_Controller = controller.GetRefSafe();
      }

      /// <summary>
      /// Builds a controller-less model prefilled with the given frames. The cast on null picks the
      /// internal Item constructor instead of this params constructor.
      /// </summary>
      public InterruptedStateModel(params StackEntryModel[] stack): this((Item)null)
      {
         Stack.AddRange(stack);
      }

      bool IUpdatable<InterruptedStateModel>.Update(InterruptedStateModel source)
      {
         // Returns false without copying anything when exactly one side has an error code, or
         // exactly one side has a breakpoint. For example, if this model stopped at a breakpoint
         // and the source carries an error code but no breakpoint, nothing changes.
         if (source.m_ErrorCode.HasValue ^ m_ErrorCode.HasValue || source.Breakpoint == null ^ Breakpoint == null) return false;

         this.ErrorCode = source.ErrorCode;
         this.Breakpoint = source.Breakpoint;

         // Every new frame is created with this model's Controller, so stack entries point at the
         // same controller. UpdateList's result becomes the return value.
         return this.Stack.UpdateList(source.Stack, (old, @new) => { old = new StackEntryModel(Controller); Updater.Update(old, @new); return old; });
      }

   }
}
