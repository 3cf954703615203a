namespace RALROVO.SharkPLC.IDE.Definitions.CompilationModel
{
	using System.Collections.Generic;
	using System.Linq;

	/// <summary>
	/// A controller's retain (NVRAM) memory layout, written from its callers (the deploy task): the
	/// retained variables' uids and sizes in image order. Its text form is what the retain
	/// persistence flags compare with the layout deployed before, so any change of order, uid or size
	/// tells the retained structure changed.
	/// </summary>
	public class MemoryLayout
	{
		public readonly List<MemoryNvramLayoutItem> NvramLayout = new List<MemoryNvramLayoutItem>();

		/// <summary>"uid:size" per item, ';'-separated.</summary>
		public string GetNvramLayoutString()
		{
			return string.Join(";", NvramLayout.Select(x => x.Uid + ":" + x.Size));
		}
	}
}
