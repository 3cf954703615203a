using System;
using System.Linq;
using System.IO;

namespace RALROVO.SharkPLC.ExecutableImage.Zalrator.Communications.Drivers.Client.Arion
{
	/// <summary>
	/// implementation of a Zalrator Arion  driver section
	/// </summary>
	public partial class ZalratorArionSection : ClientDriverSection
	{
		#region Private fields
		private TimeSpan m_PauseBetweenTelegrams;
		#endregion

		#region Construction and Destruction

		/// <summary>
		/// Constructs an Arion driver section from image
		/// </summary>
		/// <param name="image">The image as owner</param>
		/// <param name="commErrorVariableFqName">The communication error variable as fq-name (Variable/Program/Image.Variable or Variable</param>
		/// <param name="prioRefreshVariableFqName">The priority refresh variable as fq-name (Variable/Program/Image.Variable or Variable</param>
		/// <param name="sectionCustomDataLikeVersion">The version of the internal structure</param>
		public ZalratorArionSection(SharkExecutableImage image, string commErrorVariableFqName, string prioRefreshVariableFqName,
			ulong sectionCustomDataLikeVersion, TimeSpan pauseBetweenTelegrams)
			:base (image, commErrorVariableFqName, prioRefreshVariableFqName, sectionCustomDataLikeVersion, Constants.Marker_ZalratorArion)
		{
            // Stored only for serialization; it is written as whole milliseconds.
            this.m_PauseBetweenTelegrams = pauseBetweenTelegrams;
		}
		#endregion



		#region Re-/Write from/to Archive

		protected override void WriteContent(BinaryWriter bw, UidMapper uidMapper)
		{
			// Fractions of a millisecond are truncated by the cast, so 1.9 ms is written as 1. A
			// span above about 49.7 days or below zero does not fit a UInt32.
			RALROVO.Core.Platforms.GenericBitConverter.WriteUInt32(this.Image.Endianness, (uint)this.m_PauseBetweenTelegrams.TotalMilliseconds, bw);
			// The pause is written ahead of the base content, so a reader must consume these four
			// bytes first.
			base.WriteContent(bw, uidMapper);
		}
		#endregion

		// Reading these sections is not supported (their variables' Read throws, as in the first commit), so
		// the reader's address factories, which 236's current section base declares, are not either
		public override DeviceAddress CreateDeviceAddress() => throw new NotSupportedException();

		public override GroupAddress CreateGroupAddress(VariableGroup group) => throw new NotSupportedException();

		public override VariableAddress CreateVariableAddress(VariableGroup group) => throw new NotSupportedException();
	}
}
