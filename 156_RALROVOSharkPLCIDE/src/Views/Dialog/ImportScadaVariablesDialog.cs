using System;
using RALROVO.ApplicationModel.View.Dialog;
using RALROVO.Core.Extensions;

namespace RALROVO.SharkPLC.IDE.Views.Dialog;

/// <summary>
/// Dialog to get if and how a SCADA variables import shall be performed
/// </summary>
public class ImportScadaVariablesDialog : DialogLogicBase<ImportScadaVariablesMethod>
{
	private IDisposable? m_Subscription;

	/// <summary>
	/// Gets or sets if SCADA variables shall be imported
	/// </summary>
	public bool IsImportMethod_AddAll
	{
		get => Result == ImportScadaVariablesMethod.AddAll;
		// The assigned value is ignored: writing false still selects this method.
		set => Result = ImportScadaVariablesMethod.AddAll;
	}
	/// <summary>
	/// Gets or sets if SCADA variables shall be imported
	/// </summary>
	public bool IsImportMethod_AddNewOnly
	{
		get => Result == ImportScadaVariablesMethod.AddNewOnly;
		set => Result = ImportScadaVariablesMethod.AddNewOnly;
	}
	/// <summary>
	/// Gets or sets if SCADA variables shall be imported
	/// </summary>
	public bool IsImportMethod_UpdateExisting
	{
		get => Result == ImportScadaVariablesMethod.UpdateExisting;
		set => Result = ImportScadaVariablesMethod.UpdateExisting;
	}
	/// <summary>
	/// Gets or sets if SCADA variables shall be imported
	/// </summary>
	public bool IsImportMethod_UpdateExistingAndAddNew
	{
		get => Result == ImportScadaVariablesMethod.UpdateExistingAndAddNew;
		set => Result = ImportScadaVariablesMethod.UpdateExistingAndAddNew;
	}

	/// <inheritdoc />
	public ImportScadaVariablesDialog(ImportScadaVariablesMethod importMethod = ImportScadaVariablesMethod.AddAll)
	{
		Result = importMethod;
		// The dialog starts with a result, so the preselected method counts even if the user
		// changes nothing.
		HasResult = true;

		Initialize();
	}

	private void Initialize()
	{
		// Any change of Result re-raises all four flags, because selecting one method also clears
		// the other three.
		m_Subscription = this.AddPropertyChangedHandler(_ =>
		{
			RaisePropertyChanged(nameof(IsImportMethod_AddAll));
			RaisePropertyChanged(nameof(IsImportMethod_AddNewOnly));
			RaisePropertyChanged(nameof(IsImportMethod_UpdateExisting));
			RaisePropertyChanged(nameof(IsImportMethod_UpdateExistingAndAddNew));
		}, nameof(Result));
	}

	/// <inheritdoc />
	protected override void OnDisposing()
	{
		// Unhooks the handler added in Initialize before base disposal.
		if (m_Subscription != null)
		{
			// Removes bound event from the 'AddPropertyChangedHandler'
			m_Subscription.Dispose();
		}

		base.OnDisposing();
	}
}
