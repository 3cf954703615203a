using System;

using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.View;
using RALROVO.SharkPLC.IDE.Definitions;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel;
using RALROVO.SharkPLC.IDE.Views.SolutionExplorer;

namespace RALROVO.SharkPLC.IDE.Views;

/// <summary>
/// View a <see cref="Variable"/> from the SCADA perspective
///
/// This class is easier for this purpose then editing a raw variable
/// </summary>
public class ScadaValuesView : ModelViewModel<VariableModel>, IEquatable<ScadaValuesView>
{
	#region Constants

	/// <summary>
	/// Object whose hash code is used when no item is wrapped
	/// </summary>
	private static object m_NullHashCodeObject = new();

	#endregion

	#region Class properties

	/// <summary>
	/// Gets the SCADA import property
	/// </summary>
	public bool SCADAImport => ScadaTemporaryProperties.GetSCADAImportDeferred(WrappedItem);

	#endregion

	/// <summary>
	/// Initializes an instance
	/// </summary>
	public ScadaValuesView(VariableModel variableModel) : base("SCADAValuesView", variableModel)
	{
	}

	/// <inheritdoc />
	protected override void OnWrappedItemPropertyChanged(string propertyName)
	{
		// SCADAImport has no backing field and is read from the wrapped variable, so a change of
		// that temporary property must be forwarded here or bindings keep showing the old value.
		if (propertyName == ScadaTemporaryProperties.SCADAImport.Name)
		{
			RaisePropertyChanged(nameof(SCADAImport));
		}
	}

	#region IEquatable implementation

	/// <inheritdoc />
	public override bool Equals(object? obj) => Equals(obj as ScadaValuesView);

	/// <inheritdoc />
	public override int GetHashCode() => (WrappedItem ?? m_NullHashCodeObject).GetHashCode();

	/// <inheritdoc />
	public bool Equals(ScadaValuesView? other) => ReferenceEquals(this, other) || other != null && Equals(other.WrappedItem, WrappedItem);

	#endregion
}
