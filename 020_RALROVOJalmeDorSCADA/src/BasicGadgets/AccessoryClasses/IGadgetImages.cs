/*
 * Lets a gadget report every image it holds as a TouchEditImage array, each paired with its path.
 */
using RALROVO.JalmeDor.SCADA.Application.Shared.Gadgets;

namespace RALROVO.JalmeDor.SCADA.BasicGadgets.AccessoryClasses
{
  public interface IGadgetImages
  {
    TouchEditImage[] GetImagesList();
  }
}
