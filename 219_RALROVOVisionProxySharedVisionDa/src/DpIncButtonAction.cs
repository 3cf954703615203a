/*
 * Button action reported as BA_INCREMENT. It carries no data of its own beyond what the base class
 * serializes.
 */
using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.Vision.Proxy.Shared.VisionDataModel
{
	[SerializationGuid("F4658D43-C3EA-49B6-8D64-5C5FE571604B")]
	public class DpIncButtonAction : DpButtonAction
	{
		public override BUTTON_ACTION ButtonActionClass => BUTTON_ACTION.BA_INCREMENT;
	}
}
