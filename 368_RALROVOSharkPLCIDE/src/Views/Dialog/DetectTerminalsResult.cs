/*
 * Carries detection data between the dialogs: detected terminals, two warning flags for the hint,
 * and the chosen terminal.
 */
using System.Collections.Generic;

namespace RALROVO.SharkPLC.IDE.Views.Dialog
{
	public class DetectTerminalsResult : DriverCommandCommissioningResult
	{
		public IEnumerable<KbusTerminals> DetectedTerminals { get; set; }

		public KbusTerminals SelectedTerminal { get; set; }

		public bool IncorrectMapping { get; set; }

		public bool KbusMalfunction { get; set; }
	}
}
