/*
 * Contract for reading and setting a gadget-wide stretch flag; DigitalSetterGadget keeps the flag
 * per value and answers with fixed behaviour.
 */
namespace RALROVO.JalmeDor.SCADA.BasicGadgets.AccessoryClasses
{
  public interface IStretch
  {
    bool GetStretch();
    void SetStretch(bool stretch);
  }
}
