/*
 * Holds one snapshot of a controller's memory figures as bindable properties, each a 16-bit
 * unsigned count whose setter goes through DoPropertyChange. A model that is already bound to a
 * view is refreshed by handing a freshly filled instance to Update. Update copies the figures onto
 * this instance one by one.
 */
using RALROVO.Core.Utility;

namespace RALROVO.SharkPLC.IDE.Definitions.ControllerStateModel
{
	public class MemoryStateModel : PropertyChangedNotifierBase, IUpdatable<MemoryStateModel>
	{
		/// <summary>
		/// Update does not copy Valid, so an Update call leaves it as it was; only its own setter
		/// changes it.
		/// </summary>
		private bool m_Valid;
		/// <summary>
		/// Every size below is a ushort, so each holds 0 to 65535; anything larger only fits after
		/// a cast that wraps it.
		/// </summary>
		private ushort m_TotalHeap;
		private ushort m_FreeHeap;
		private ushort m_FreeHeapBeforeLoad;
		private ushort m_TotalCodeSpace;
		private ushort m_FreeCodeSpace;
		private ushort m_RetainSize;
		private ushort m_SectionVmexTotal;
		private ushort m_SectionRtcmTotal;
		private ushort m_SectionOtherTotal;
		private ushort m_AllocatorTotalSize;
		private ushort m_AllocatorFreeSpace;
		public bool Valid
		{
			get { return m_Valid; }
			set { this.DoPropertyChange(ref m_Valid, "Valid", value); }
		}

		public ushort TotalHeap
		{
			get { return m_TotalHeap; }
			set { this.DoPropertyChange(ref m_TotalHeap, "TotalHeap", value); }
		}

		public ushort FreeHeapBeforeLoad
		{
			get { return m_FreeHeapBeforeLoad; }
			set { this.DoPropertyChange(ref m_FreeHeapBeforeLoad, "FreeHeapBeforeLoad", value); }
		}

		public ushort FreeHeap
		{
			get { return m_FreeHeap; }
			set { this.DoPropertyChange(ref m_FreeHeap, "FreeHeap", value); }
		}

		public ushort TotalCodeSpace
		{
			get { return m_TotalCodeSpace; }
			set { this.DoPropertyChange(ref m_TotalCodeSpace, "TotalCodeSpace", value); }
		}

		public ushort FreeCodeSpace
		{
			get { return m_FreeCodeSpace; }
			set { this.DoPropertyChange(ref m_FreeCodeSpace, "FreeCodeSpace", value); }
		}

		public ushort RetainSize
		{
			get { return m_RetainSize; }
			set { this.DoPropertyChange(ref m_RetainSize, "RetainSize", value); }
		}

		public ushort SectionVmexTotal
		{
			get { return m_SectionVmexTotal; }
			set { this.DoPropertyChange(ref m_SectionVmexTotal, "SectionVmexTotal", value); }
		}

		public ushort SectionRtcmTotal
		{
			get { return m_SectionRtcmTotal; }
			set { this.DoPropertyChange(ref m_SectionRtcmTotal, "SectionRtcmTotal", value); }
		}

		public ushort SectionOtherTotal
		{
			get { return m_SectionOtherTotal; }
			set { this.DoPropertyChange(ref m_SectionOtherTotal, "SectionOtherTotal", value); }
		}

		public ushort AllocatorTotalSize
		{
			get { return m_AllocatorTotalSize; }
			set { this.DoPropertyChange(ref m_AllocatorTotalSize, "AllocatorTotalSize", value); }
		}

		public ushort AllocatorFreeSpace
		{
			get { return m_AllocatorFreeSpace; }
			set { this.DoPropertyChange(ref m_AllocatorFreeSpace, "AllocatorFreeSpace", value); }
		}

		/// <summary>
		/// Copies each figure except Valid from source in place, so bindings to this instance stay
		/// attached. Source must not be null, since its properties are read at once. It returns
		/// true whatever the values, so the result does not say whether anything changed.
		/// </summary>
		public bool Update(MemoryStateModel source)
		{
			this.TotalHeap = source.TotalHeap;
			this.FreeHeapBeforeLoad = source.FreeHeapBeforeLoad;
			this.FreeHeap = source.FreeHeap;
			this.TotalCodeSpace = source.TotalCodeSpace;
			this.FreeCodeSpace = source.FreeCodeSpace;
			this.RetainSize = source.RetainSize;
			this.SectionVmexTotal = source.SectionVmexTotal;
			this.SectionRtcmTotal = source.SectionRtcmTotal;
			this.SectionOtherTotal = source.SectionOtherTotal;
			this.AllocatorTotalSize = source.AllocatorTotalSize;
			this.AllocatorFreeSpace = source.AllocatorFreeSpace;
			return true;
		}
	}
}
