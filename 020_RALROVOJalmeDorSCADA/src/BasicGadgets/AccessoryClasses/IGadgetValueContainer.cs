/*
 * Lets a gadget hand out its state values as a plain object array.
 */
namespace RALROVO.JalmeDor.SCADA.BasicGadgets.AccessoryClasses
{
  public interface IGadgetValueContainer
  {
    object[] GetValueList();
  }
}
