using System.Windows.Media;
using RALROVO.Controls.Wpf;
using RALROVO.SharkPLC.IDE.Definitions.LibraryModel;
using RALROVO.SharkPLC.IDE.Views.Dialog;

namespace RALROVO.SharkPLC.IDE.Views;

/// <summary>
/// View for an SCADA DP table mapping entry
/// </summary>
public class ScadaStateMappingView : StateMappingViewBase<ScadaStateMapping>
{
	private bool m_IsAlarmState;

	/// <summary>
	/// value is an alarm state for an possibly added SCADA alarm dp
	/// </summary>
	public bool IsAlarmState
	{
		get => m_IsAlarmState;
		set => DoPropertyChange(ref m_IsAlarmState, nameof(IsAlarmState), value);
	}

	/// <summary>
	/// Initializes a new instance
	/// </summary>
	public ScadaStateMappingView()
	{
	}

	/// <inheritdoc />
	public override void InitializeView(ScadaStateMapping? stateMapping, StateMappingType mappingType, int orderIndex = 0, bool isUnknownValueVisible = true)
	{
		base.InitializeView(stateMapping, mappingType, orderIndex, isUnknownValueVisible);

		// the stateMapping can be null
		if (stateMapping == null)
			return;

		// Written to the field, not the property, so loading a mapping raises no property change.
		// With a null mapping the flag keeps its current value.
		m_IsAlarmState = stateMapping.IsAlarmState;
	}

	/// <inheritdoc />
	public override ScadaStateMapping GetStateMapping()
	{
		// Ok, but extensible
		return new ScadaStateMapping
		{
			MappingType = MappingType,
			Value = Value,
			AndMask = AndMask,
			NopMask = NopMask,
			Text = Text,
			IsUnknownValue = IsUnknownValue,
			IsDefaultState = IsDefaultState,
			IsAlarmState = IsAlarmState,
		};
	}
}

/// <summary>
/// view for <see cref="ScadaTpgStateMapping"/>
/// </summary>
public class ScadaTpgStateMappingView : StateMappingViewBase<ScadaTpgStateMapping>
{
	private Color m_Color;
	/// <summary>
	/// color
	/// </summary>
	public Color Color
	{
		get => m_Color;
		set => DoPropertyChange(ref m_Color, nameof(Color), value);
	}

	/// <summary>
	/// ctor
	/// </summary>
	public ScadaTpgStateMappingView()
	{
	}

	/// <inheritdoc />
	public override void InitializeView(ScadaTpgStateMapping? stateMapping, StateMappingType mappingType, int orderIndex = 0, bool isUnknownValueVisible = true)
	{
		// With a null mapping the colour keeps its current value.
		base.InitializeView(stateMapping, mappingType, orderIndex, isUnknownValueVisible);

		// the stateMapping can be null
		if (stateMapping == null)
			return;

		// Black is the fallback for colour text that does not convert. GetStateMapping writes the
		// colour back as text with Color.ToString, e.g. black becomes #FF000000.
		m_Color = ColorConverterHelper.TryConvertToColor(stateMapping.Color, out var color) ? color : Colors.Black;
	}

	/// <inheritdoc />
	public override ScadaTpgStateMapping GetStateMapping()
	{
		// Ok, but extensible
		return new ScadaTpgStateMapping
		{
			MappingType = StateMappingType.Value,
			Value = Value,
			Text = Text,
			Color = Color.ToString()
		};
	}
}
