/*
 * Metadata attribute marking an exported property-target handler with the key and target type it
 * serves, optionally narrowed by a type id string.
 */
using System;
using System.ComponentModel.Composition;

namespace RALROVO.SharkPLC.IDE.Definitions
{
	/// <summary>
	/// Because multiple uses are allowed, MEF gathers each property across all instances into an
	/// array in the export metadata.
	/// </summary>
	[AttributeUsage(AttributeTargets.Property | AttributeTargets.Field, AllowMultiple = true)]
	[MetadataAttribute]
	public class PropertyTargetHandlerExportAttribute : Attribute
	{
		public PropertyTargetHandlerExportAttribute(string key, Type targetType)
		{
			// An empty key is rejected with ArgumentNullException just as a null one is; the same
			// holds for targetTypeId below.
			if(string.IsNullOrEmpty(key))
			{
				throw new ArgumentNullException(nameof(key));
			}

			if(targetType == null)
			{
				throw new ArgumentNullException(nameof(targetType));
			}

			TargetTypes = targetType;
			Keys = key;
		}

		public PropertyTargetHandlerExportAttribute(string key, Type targetType, string targetTypeId)
		{
			if(string.IsNullOrEmpty(key))
			{
				throw new ArgumentNullException(nameof(key));
			}

			if(targetType == null)
			{
				throw new ArgumentNullException(nameof(targetType));
			}

			if(string.IsNullOrEmpty(targetTypeId))
			{
				throw new ArgumentNullException(nameof(targetTypeId));
			}

			TargetTypes = targetType;
			TargetTypeIds = targetTypeId;
			Keys = key;
		}

		public string Keys { get; private set; }
		public Type TargetTypes { get; private set; }
		public string TargetTypeIds { get; private set; }
	}
}
