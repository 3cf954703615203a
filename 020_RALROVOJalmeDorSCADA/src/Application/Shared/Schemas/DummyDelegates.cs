/*
 * Delegate used to report which gadget was added.
 */
using RALROVO.JalmeDor.SCADA.Application.Shared.Gadgets;

namespace RALROVO.JalmeDor.SCADA.Application.Shared.Schemas
{
  public delegate void GadgetAddedEventHandler(GadgetBase addedGadget);  
}
