namespace RALROVO.SharkPLC.IDE.Views.Dialog
{
	using RALROVO.ApplicationModel.Infrastructure.Document;
	using RALROVO.SharkPLC.IDE.Definitions.Tasks;
	using RALROVO.SharkPLC.IDE.Definitions.HwPlatformModel;

	/// <summary>
	/// Common result of a controller dialog: the target item and the options chosen for it.
	/// </summary>
	public class ControllerOperationResultBase
	{
		public Item Controller { get; set; }

		/// <summary>
		/// Gets or sets ProbeMethod
		/// </summary>
		public PlcProbingMethod ProbeMethod { get; set; }

		/// <summary>
		/// Gets or sets RebootControllerAfterFinish
		/// </summary>
		public bool RebootControllerAfterFinish { get; set; }

		/// <summary>
		/// The controller may be null; the base stores it as given.
		/// </summary>
		public ControllerOperationResultBase(Item controller)
		{
			this.Controller = controller;
		}
	}
}
