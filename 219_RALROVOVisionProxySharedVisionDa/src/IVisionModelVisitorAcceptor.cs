namespace RALROVO.Vision.Proxy.Shared.VisionDataModel
{
    /// <summary> Represents visitor interface. </summary>
	public interface IVisionModelVisitorAcceptor
	{
        /// <summary> Represents <c>Visitor Design Pattern</c> injection method. </summary>
        /// <param name="visitor">
        /// Represents <c>Visitor Design Pattern</c> injection component.
        /// </param>
		void Accept( IVisionModelVisitor visitor );
	}
}
