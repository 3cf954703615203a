/*
 * Describes a section's header (marker, length, version and the marker as a string), and the
 * factory interfaces used while loading an image. One builds sections by marker and the other
 * builds channel endpoints by type byte, and each lists the codes it can handle.
 */
using System;
using System.Collections.Generic;

namespace RALROVO.SharkPLC.ExecutableImage
{
	/// <summary>
	/// Stores static size information about an image.
	/// </summary>
	public struct SectionInformation
	{
		public UInt32 Marker;
		public UInt32 SectionLength;
		public UInt64 SectionCustomDataLikeVersion;
		public string StringMarker;
	}

	#region Load/Save

	public interface ISectionCreator
	{
		IEnumerable<UInt32> AvailableMarkers { get; }
		T CreateSection<T>(ImagePartBase parent, UInt32 marker, UInt64 sectionCustomDataLikeVersion) where T : ImagePartBase;
	}

	public interface IEndpointCreator
	{
		IEnumerable<byte> AvailableTypes { get; }
		T CreateEndpoint<T>(ChannelSection channel, byte type, UInt32 channelId) where T : ImagePartBase;
	}
	#endregion
}
