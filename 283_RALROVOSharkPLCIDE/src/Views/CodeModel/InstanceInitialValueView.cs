/*
 * Exposes a variable's instance initial value, whether it may be edited, and an editor for it.
 * ValueEditor builds a new single-property grid on each read. It returns null when the variable is
 * not writable, has no such property, or its type has no base type. Otherwise the base type's
 * descriptor supplies the editing rules.
 */
using System;
using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.View;
using RALROVO.ApplicationModel.View.SimplePropertyGrid;
using RALROVO.SharkPLC.Compiler.Backend;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel;
using RALROVO.SharkPLC.IDE.Definitions.Commands;
using RALROVO.SharkPLC.IDE.Definitions.Tasks;
using RALROVO.SharkPLC.IDE.Definitions.View;
using RALROVO.SharkPLC.IDE.Definitions.StTypeDescriptors;


namespace RALROVO.SharkPLC.IDE.Views.CodeModel
{
	public class InstanceInitialValueView : ModelViewModel<VariableModel>, IDisposable
	{
		public string InstanceInitialValue
		{
			get { return WrappedItem.GetInstanceInitialValue(); }
		}

		public bool IsWritable
		{
			get { return PropertyGridRulesVariableBrowser.WritebilityPredicateInstanceInitialValueProperty(WrappedItem); }
		}
		
		public IViewModel ValueEditor
		{
			get
			{
				if(!IsWritable)
					return null;

				var vmProperty = PropertyGridHelpersRefactor.GetCreateInstanceInitialValueProperty(WrappedItem);
				if(vmProperty == null) return null;

				// The base type, not the declared type, picks the descriptor, so aliases of one
				// base type share the same editing rules.
				var baseType = BackendHelpers.GetTypeBaseType((Compiler.STLib.Type)WrappedItem.Type);
				if(baseType == null) return null;

				var stTypeDescriptor = StTypeDescriptorManager.Current.GetDescriptor<IStTypePropertyGridDescriptor>(baseType);

				return SimplePropertyGrid.GenerateSingle(WrappedItem, vmProperty,
					stTypeDescriptor.CreateStRules(baseType, vmProperty));
			}
		}

		public InstanceInitialValueView(VariableModel model)
			: base("instanceinitialvalueview", model)
		{
		}

		protected override void OnWrappedItemPropertyChanged(string propertyName)
		{
			// Any change on the wrapped variable re-announces InstanceInitialValue, because the
			// getter reads it fresh and cannot tell which change affected it.
			RaisePropertyChanged(nameof(InstanceInitialValue));

			base.OnWrappedItemPropertyChanged(propertyName);
		}

		public void Dispose()
		{
		}
	}
}
