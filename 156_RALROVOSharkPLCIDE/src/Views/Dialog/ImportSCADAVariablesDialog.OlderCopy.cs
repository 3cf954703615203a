/*
 * Dialog logic whose result is the chosen import method, exposed as four boolean properties that
 * suit radio buttons. The constructor sets a preselected method (AddAll by default) and marks a
 * result as present. It then subscribes to changes of Result, so every change raises notifications
 * for all four booleans. That lets the previous option clear and the new one show as selected. The
 * subscription is disposed with the dialog.
 */
using System;
using RALROVO.ApplicationModel.View.Dialog;
using RALROVO.Core.Extensions;

namespace RALROVO.SharkPLC.IDE.Views.Dialog
{
	public class ImportSCADAVariablesDialog : DialogLogicBase<ImportSCADAVariablesMethod>
	{
		public bool IsImportMethod_AddAll
		{
			get { return Result == ImportSCADAVariablesMethod.AddAll; }
			// Only a true value is applied: binding a checked radio button selects this mode, and
			// unchecking one never clears the result.
			set { if (value) Result = ImportSCADAVariablesMethod.AddAll; }
		}

		public bool IsImportMethod_AddNewOnly
		{
			get { return Result == ImportSCADAVariablesMethod.AddNewOnly; }
			set { if (value) Result = ImportSCADAVariablesMethod.AddNewOnly; }
		}

		public bool IsImportMethod_UpdateExisting
		{
			get { return Result == ImportSCADAVariablesMethod.UpdateExisting; }
			set { if (value) Result = ImportSCADAVariablesMethod.UpdateExisting; }
		}

		public bool IsImportMethod_UpdateExistingAndAddNew
		{
			get { return Result == ImportSCADAVariablesMethod.UpdateExistingAndAddNew; }
			set { if (value) Result = ImportSCADAVariablesMethod.UpdateExistingAndAddNew; }
		}

		private IDisposable m_Subscription;

		public ImportSCADAVariablesDialog(ImportSCADAVariablesMethod importMethod = ImportSCADAVariablesMethod.AddAll)
		{
			Result = importMethod;
			// Marking the result present at once means the preselected method counts as the result
			// even if no option is changed.
			HasResult = true;

			Initialize();
		}

		private void Initialize()
		{
			// Listens only to Result; all four flags are re-raised because one change turns one
			// flag off and another on.
			m_Subscription = this.AddPropertyChangedHandler(
				_ =>
				{
					RaisePropertyChanged(nameof(IsImportMethod_AddAll));
					RaisePropertyChanged(nameof(IsImportMethod_AddNewOnly));
					RaisePropertyChanged(nameof(IsImportMethod_UpdateExisting));
					RaisePropertyChanged(nameof(IsImportMethod_UpdateExistingAndAddNew));
				},
				nameof(Result)
				);
		}

		protected override void OnDisposing()
		{
			if (m_Subscription != null)
				m_Subscription.Dispose();

			base.OnDisposing();
		}
	}
}
