using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Text;
using RALROVO.Core.Validation;
using RALROVO.SharkPLC.IDE.Definitions;
using RALROVO.SharkPLC.IDE.Hmi.Base.Views.PropertyController;
using RALROVO.SharkPLC.IDE.Views;

namespace RALROVO.SharkPLC.IDE.Views
{
	/// <summary>
	/// Represents the <see cref="DpTableDisplayTypeParameters"/>
	/// </summary>
	public class DpTableDisplayTypeParametersView : ViewModelBase<DpTableDisplayTypeParameters>
	{
		/// <summary>
		/// Gets or sets if SCADA import shall be done after the data is loaded
		/// </summary>
		public bool ImportScadaVariables
		{
			get
			{
  return WrappedItem.ImportScadaVariables;
}
			set
			{
  // The value lives in the wrapped parameters object; its field is passed by ref so the view
  // updates the model and notifies bindings in one step, with no copy in the view.
  DoPropertyChange(ref WrappedItem.ImportScadaVariables, nameof(ImportScadaVariables), value);
}
		}

		/// <inheritdoc />
		public DpTableDisplayTypeParametersView(DpTableDisplayTypeParameters dpTableDisplayTypeParameters) : base(dpTableDisplayTypeParameters)
		{
		}
	}
}
