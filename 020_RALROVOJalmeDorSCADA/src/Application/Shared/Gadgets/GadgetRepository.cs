namespace RALROVO.JalmeDor.SCADA.Application.Shared.Gadgets
{
	/// <summary>
	/// The gadget library's tabs; LibraryManipulation files each basic gadget under one of them (GadgetDescription's tab index).
	/// </summary>
	public class GadgetRepository
	{
		public enum Tabs { AnalogIndicator, DigitalIndicator, AnalogPlusMinus, DigitalSetter, AlarmIndicator, Meter, TimeProgram, Graph, Text, PushButton, Image, ProgressBarTab }
	}
}
