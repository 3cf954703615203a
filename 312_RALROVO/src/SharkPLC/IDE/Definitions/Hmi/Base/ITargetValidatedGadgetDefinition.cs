/*
 * A gadget definition that checks its validity for a target, optionally also given an array of
 * gadgets.
 */
using RALROVO.SharkPLC.IDE.Definitions.Hw.Base;

namespace RALROVO.SharkPLC.IDE.Definitions.Hmi.Base
{
  public interface ITargetValidatedGadgetDefinition : IHmiGadgetDefinition
  {
    bool IsValidForTarget(object target);

    bool IsValidForTarget(object target, IHmiGadget[] gadgets);
  }
}
