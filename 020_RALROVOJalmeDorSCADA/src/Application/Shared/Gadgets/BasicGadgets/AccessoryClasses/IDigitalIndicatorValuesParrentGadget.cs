/*
 * Contract between a gadget and the DigitalIndicatorValue states it owns. A state calls
 * ParrentGadgetChanged when its text, bitmap, stretch or visual attributes change, and it resizes
 * ParrentGeometry when stretch is switched off.
 */
using System.Collections.Generic;
using RALROVO.JalmeDor.SCADA.BasicGadgets.AccessoryClasses;

namespace RALROVO.JalmeDor.SCADA.Application.Shared.Gadgets.BasicGadgets.AccessoryClasses
{
  public interface IDigitalIndicatorValuesParrentGadget
  {
    List<DigitalIndicatorValue> DigitalIndicatorValues { get; set; }
    void Add(DigitalIndicatorValue div);
    void ParrentGadgetChanged();
    RectangleGeometry ParrentGeometry { get; }
  }
}
