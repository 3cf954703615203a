namespace RALROVO.SCADA.Shared.History
{
	/// <summary>
	/// Provides a connection between the Value property history and the RALROVO SCADA kernel.
	/// </summary>
	/// <remarks>
	/// One provider can provide data history for one or more <see cref="DataPoint"/>s - as many providers as many history types.
	/// </remarks>
	/// <remarks>An administrator can define its own history properties that can be used as default in the SCADA kernel.</remarks>
	public interface IValuePropertyHistoryRegister
	{
		/// <summary>
		/// Registers the value property history provider under the specified name.
		/// </summary>
		/// <param name="descriptor">The current show name of the history type provider.</param>
		/// <param name="provider">The history value provider itself.</param>
		/// <remarks>An attempt to register an object with the same name twice will result in the first one being overwritten.</remarks>
		void Add(ValueHistoryDescriptor descriptor, IValuePropertyHistoryProvider provider);
	}
}
