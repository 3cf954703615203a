/*
 * Holds the StateModel passed to its constructor and exposes it through a property that can only
 * be set inside the class; it has no other state or behaviour.
 */
using System.ComponentModel.Composition;

using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.Core.Extensions;
using RALROVO.Core.Utility;

namespace RALROVO.SharkPLC.IDE.Definitions.ControllerStateModel
{
   public class ServicesModel
   {
      public StateModel StateModel { get; private set; }

      public ServicesModel(StateModel stateModel)
      {
         this.StateModel = stateModel;
      }
   }
}
