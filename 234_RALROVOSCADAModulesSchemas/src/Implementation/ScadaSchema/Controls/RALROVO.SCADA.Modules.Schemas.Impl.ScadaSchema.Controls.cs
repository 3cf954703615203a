/*
 * Declares GraphKind, a choice between a time graph and a quarter-hour maximum graph, whose
 * explicit numbers 0 and 1 fix each member's integer value.
 */
using System.Windows.Shapes;
using System.Windows;
using RALROVO.SCADA.Shared.Schemas;
using RALROVO.SCADA.Shared.Schemas.Dynamism.Data;
using RALROVO.SCADA.Shared.Schemas.Dynamism.Logic;
using System.Windows.Controls;
using Line = System.Windows.Shapes.Line;
using RALROVO.Core.Persistence.Serialization;
using System.Xml.Serialization;
using RALROVO.SCADA.Shared.Schemas.Dynamism;
using RALROVO.SCADA.Shared.Schemas.ScadaSchema.Controls;

namespace RALROVO.SCADA.Modules.Schemas.Implementation.ScadaSchema.Controls
{
	public enum GraphKind
	{
		TimeGraph = 0,
		QuarterHourMaxGraph = 1
	}
}
