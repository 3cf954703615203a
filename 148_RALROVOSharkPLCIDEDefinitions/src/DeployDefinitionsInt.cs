namespace RALROVO.SharkPLC.IDE.Definitions
{
	/// <summary>
	/// Section version bytes written into executable images, one for each Zalrator section kind.
	/// </summary>
	public static class DeployDefinitionsInt
	{
		public const byte ExecutableImageZalratorArionSectionVersion = 0x01;
		public const byte ExecutableImageZalratorDbNetSectionVersion = 0x02;
	}
}
