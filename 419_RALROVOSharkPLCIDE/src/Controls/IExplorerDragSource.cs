namespace RALROVO.SharkPLC.IDE.Controls
{
	/// <summary>
	/// Marker for items in explorer, that should not be dragged onto adorners - applicable 
	/// for element models
	/// </summary>
	public interface IExplorerDragSource
	{
		/// <summary>
		/// True when the item is already adorner content.
		/// </summary>
		bool IsAdornerContent { get; }
	}
}
