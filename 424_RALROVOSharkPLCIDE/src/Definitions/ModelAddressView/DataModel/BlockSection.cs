/*
 * Base class for one section of a DataBlock: it takes its type and its starting element from the
 * parent, and tracks write state, value status and last communication time through ChangeProperty.
 * Derived sections define what a pending write is and respond to the data-changed and
 * write-processed callbacks.
 */
using RALROVO.Core.Utility;
using RALROVO.SharkPLC.Compiler.STLib;
using System;

namespace RALROVO.SharkPLC.IDE.Definitions.ModelAddressView.DataModel
{
	/// <summary>
	/// Abstract class representing a declared section in a protocol block
	/// </summary>
	public abstract class BlockSection : PropertyChangedNotifierBase
	{

		#region Data
		public DataBlock Parent { get; protected set; }
		protected bool m_IsWriteProcessed;
		protected ValueStatus m_Status;
		#endregion

		#region Properties

		public ElementaryType Type => Parent.Type;
		public abstract bool IsWritePending { get;  }
		public bool IsWriteProcessed
		{
			get => m_IsWriteProcessed;
			set => ChangeProperty(ref m_IsWriteProcessed, value);
		}

		public ushort ElementOffset { get; }
		/// <summary>
		/// The absolute element address is the parent's start plus this offset, cast to ushort: a
		/// parent start of 10 with offset 3 gives 13.
		/// </summary>
		public ushort StartingElement => (ushort)(Parent.StartingElement + ElementOffset);
		public ValueStatus Status
		{
			get => m_Status;
			set => ChangeProperty(ref m_Status, value);
		}
		public DateTime LastComm
		{
			get => m_LastComm;
			set => ChangeProperty(ref m_LastComm, value);
		}
		protected DateTime m_LastComm = DateTime.MinValue;

		#endregion

		#region C'Tor

		public BlockSection(DataBlock parent, ushort offset)
		{
			Parent = parent;
			ElementOffset = offset;
		}
		#endregion

		#region Methods

		/// <summary>
		/// Copies the status fields from a poll result; the update's Target is not checked against
		/// this section.
		/// </summary>
		public virtual void ProcessUpdate(SectionUpdate update)
		{
			IsWriteProcessed = update.IsWriteProcessed;
			Status = update.Status;
			LastComm = update.TimeStamp;
		}

		public abstract void OnDataChanged();
		public abstract void OnWriteProcessed();

		#endregion

		public struct SectionUpdate
		{
			public BlockSection Target { get; set; }
			public bool IsWriteProcessed { get; set; }
			public ValueStatus Status { get; set; }
			public DateTime TimeStamp { get; set; }
		}
	}
}
