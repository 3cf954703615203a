/*
 * Builds one row editor per command position for a group of selected alarm GSM channels, so that
 * editing row i changes the i-th command of every selected channel at once. CreateEditors groups
 * the targets' commands by index and gives each group to a new editor as Targets. Each editor
 * exposes four lazily created property-grid view models: Type, Order, Command and
 * ExpectedResponse. Each of these reads and writes its field on all commands in Targets.
 */
using System;
using System.Linq;
using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.View;
using RALROVO.ApplicationModel.View.SimplePropertyGrid;
using static RALROVO.SharkPLC.IDE.Definitions.View.PropertyGridRules;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.SharkPLC.ExecutableImage;
using AlarmChannelGsmCommand = RALROVO.SharkPLC.IDE.Definitions.SolutionModel.AlarmChannelGsmCommand;

namespace RALROVO.SharkPLC.IDE.Views
{
    /// <summary>
    /// AlarmGsmChannelCommandsItemEditor class.
    /// </summary>
	public class AlarmGsmChannelCommandsItemEditor : ModelViewModel<AlarmChannelGsmCommand>
	{
		/// <summary>
		/// The commands sharing one index across the selected channels. Each generated property
		/// view edits all of them together. CreateEditors assigns this in an object initializer,
		/// which runs only after the constructor has finished.
		/// </summary>
		public AlarmChannelGsmCommand[] Targets
		{
			get ;
			set ;
		}
		
			/// <summary>
			/// Lazy defers GenerateSingle until first access. By then the object initializer has
			/// set Targets; building the views in the constructor would capture a null Targets.
			/// </summary>
			readonly Lazy<IViewModel> m_Type;
			readonly Lazy<IViewModel> m_Order;
			readonly Lazy<IViewModel> m_Command;
			readonly Lazy<IViewModel> m_ExpectedResponse;
	
		public IViewModel Type
		{
			get
			{
				return m_Type.Value;
			}
		}
		public IViewModel Order
		{
			get
			{
				return m_Order.Value;
			}
		}
		public IViewModel Command
		{
			get
			{
				return m_Command.Value;
			}
		}
		public IViewModel ExpectedResponse
		{
			get
			{
				return m_ExpectedResponse.Value;
			}
		}

		/// <summary>
		/// Private, so instances come only from CreateEditors. The base gets an empty name and no
		/// wrapped item, because the data lives in Targets instead.
		/// </summary>
		AlarmGsmChannelCommandsItemEditor()
			: base("", null)
		{
			// Edited through an enumerated view over AlarmGsmChannelCommandType, with Post_Reset
			// as the value argument. The flags and wrapping rules match those of the other three
			// properties.
			m_Type = new Lazy<IViewModel>(
				() =>
				   SimplePropertyGrid.GenerateSingle<object, AlarmChannelGsmCommand, AlarmGsmChannelCommandType>(
			       	null,
			       	Targets, "value",
				   	x => x.Type, (x, value) => x.Type = value,
			       	AlarmGsmChannelCommandType.Post_Reset,
			       	PropertyFlags.ValueType | PropertyFlags.DirectEditor | PropertyFlags.DisplayShortValue,
			       	new CommonWrappingRules<object>(),
			       	new SimplePropertyGridRules<AlarmGsmChannelCommandType>
			       	{
			       		View = new EditablePropertyViewWrapper<AlarmGsmChannelCommandType>(
			       			new EnumeratedPropertyView<AlarmGsmChannelCommandType>(null, null))
			       	}));
			
			// The same setup as Type, but for the integer Order field with a plain view and 0 as
			// the value argument.
			m_Order = new Lazy<IViewModel>(
				() =>
				   SimplePropertyGrid.GenerateSingle<object, AlarmChannelGsmCommand, int>(
			       	null,
			       	Targets, "value",
				   	x => x.Order, (x, value) => x.Order = value,
			       	0,
			       	PropertyFlags.ValueType | PropertyFlags.DirectEditor | PropertyFlags.DisplayShortValue,
			       	new CommonWrappingRules<object>(),
			       	new SimplePropertyGridRules<int>
			       	{
			       		View = new EditablePropertyViewWrapper<int>(
			       			new SimplePropertyView<int>(null, null))
			       	}));
			
			// Command and ExpectedResponse below are both plain string views with an empty string
			// as the value argument.
			m_Command = new Lazy<IViewModel>(
				() =>
				   SimplePropertyGrid.GenerateSingle<object, AlarmChannelGsmCommand, string>(
			       	null,
			       	Targets, "value",
				   	x => x.Command, (x, value) => x.Command = value,
			       	"",
			       	PropertyFlags.ValueType | PropertyFlags.DirectEditor | PropertyFlags.DisplayShortValue,
			       	new CommonWrappingRules<object>(),
			       	new SimplePropertyGridRules<string>
			       	{
			       		View = new EditablePropertyViewWrapper<string>(
			       			new SimplePropertyView<string>(null, null))
			       	}));
			
			m_ExpectedResponse = new Lazy<IViewModel>(
				() =>
				   SimplePropertyGrid.GenerateSingle<object, AlarmChannelGsmCommand, string>(
			       	null,
			       	Targets, "value",
				   	x => x.ExpectedResponse, (x, value) => x.ExpectedResponse = value,
			       	"",
			       	PropertyFlags.ValueType | PropertyFlags.DirectEditor | PropertyFlags.DisplayShortValue,
			       	new CommonWrappingRules<object>(),
			       	new SimplePropertyGridRules<string>
			       	{
			       		View = new EditablePropertyViewWrapper<string>(
			       			new SimplePropertyView<string>(null, null))
			       	}));
			
		}

		/// <summary>
		/// Forwards the property name unchanged, so a binding on a wrapped property is refreshed
		/// directly.
		/// </summary>
		protected override void OnWrappedItemPropertyChanged(string propertyName)
		{
			RaisePropertyChanged(propertyName);
		}

		/// <summary>
		/// Pairs each target's command with its index, then groups by index in order of first
		/// appearance. For example, targets with 3 and 2 commands yield 3 editors: rows 0 and 1
		/// edit two commands each, and row 2 edits only the first target's command.
		/// </summary>
		public static AlarmGsmChannelCommandsItemEditor[] CreateEditors(object[] targets)
		{
			return targets.SelectMany(t => AlarmChannelGsmParameters.CommandsProperty.Get(t).Select((o, i) => new {o, i}))
			              .GroupBy(_ => _.i, a => a.o)
			              .Select(s => s.ToArray())
			              .Select(props => new AlarmGsmChannelCommandsItemEditor { Targets = props})
			              .ToArray();
		}
	}
}
