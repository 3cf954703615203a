/*
 * Arrays of keys, target types and target type ids that describe a property target handler, plus
 * two shared key constants.
 */
using System;

namespace RALROVO.SharkPLC.IDE.Definitions
{
	public interface IPropertyTargetHandlerMetadata
	{
		string[] Keys { get; }
		Type[] TargetTypes { get; }
		string[] TargetTypeIds { get; }
	}

	public static class PropertyTargetHandlerKeys
	{
		public const string MetadataKey = "Metadata";
		public const string LibraryElementSourceKey = "LibraryElementSource";
	}
}
