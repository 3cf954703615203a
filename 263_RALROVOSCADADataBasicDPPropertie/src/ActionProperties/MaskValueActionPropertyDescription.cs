/*
 * Registers the mask value action as an action property type and builds MaskValueActionProperty
 * instances.
 */
using RALROVO.SCADA.Data.BasicDPProperties.ValueProperties;
using RALROVO.SCADA.Shared.Data;
using RALROVO.SCADA.Shared.Plugins.DPProperties;

namespace RALROVO.SCADA.Data.BasicDPProperties.ActionProperties
{
  public class MaskValueActionPropertyDescription : DPPropertyDescription
  {
    public MaskValueActionPropertyDescription ()
      : base ("Mask value")
    {
    }

    public override bool IsActionProperty {  get { return true; } }

    public override DPProperty CreateInstance (params object[] creationParameters)
    {
      // Expects the name at index 0 and the parent DataPoint at index 1; the target name defaults
      // to Source.
      return new MaskValueActionProperty ((string) creationParameters[0], (DataPoint) creationParameters[1]);
    }
  }
}
