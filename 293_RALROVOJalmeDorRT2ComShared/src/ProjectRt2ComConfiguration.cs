/*
 * Holds a project's RT2Com driver list as a serializable, mergeable plugin data item: ReadFrom and
 * WriteTo map Drivers to an XML list of abstract objects, and Merge concatenates the driver lists
 * of two configurations.
 */
using System;

#pragma warning disable CS1591

namespace RALROVO.JalmeDor.RT2Com.Shared
{
	[RALROVO.Core.Persistence.Serialization.SerializationGuidAttribute("33CAA72A-B104-49C9-AE7E-7CCCC3472AC5")]
	public struct ProjectRt2ComConfiguration : Core.Extensibility.IMergeableAndSerializable
	{
		readonly static RALROVO.Core.License.AutoLicenceCheck m_LicenceCheck = new RALROVO.Core.License.AutoLicenceCheck();
		public AsyncDriverBase[] Drivers;

		public void ReadFrom(Core.Persistence.Serialization.IReader reader)
		{
			System.Collections.Generic.IList<Core.Persistence.Serialization.IRalrovoSerializable> dd = reader.ReadListOfAbstractObjects(
				Extensions.Rt2ComsXmlNamespace, "drivers", "driver");
			if (dd != null)
			{
				// OfType keeps only AsyncDriverBase instances, so other deserialized objects are
				// dropped; a missing list leaves Drivers null.
				Drivers = System.Linq.Enumerable.ToArray(System.Linq.Enumerable.OfType<AsyncDriverBase>(dd));
			} else
				Drivers = null;
		}
		public void WriteTo(Core.Persistence.Serialization.IWriter writer)
		{
			// A null list writes nothing, which ReadFrom turns back into null.
			if (Drivers != null)
				writer.WriteListOfAbstractObjects<AsyncDriverBase>(
					Extensions.Rt2ComsXmlNamespace, "drivers", "driver", Drivers);
		}

		public string DefaultName => "rt2ComCfg";
		public Guid TypeId => Core.Persistence.Serialization.SerializationGuidAttribute.GetTypeGuid(GetType());

		public static Guid PluginDataTypeId => Core.Persistence.Serialization.SerializationGuidAttribute.GetTypeGuid(typeof(ProjectRt2ComConfiguration));
		public bool Merge(Core.Extensibility.IMergeable other)
		{
			if (other is ProjectRt2ComConfiguration)
			{
				var cfg = (ProjectRt2ComConfiguration)other;
				// Existing drivers come first, followed by the other configuration's; nothing is
				// deduplicated, and a null list on either side counts as empty.
				var driversList = new System.Collections.Generic.List<AsyncDriverBase>(Drivers ?? new AsyncDriverBase[0]);
				if (cfg.Drivers != null)
					driversList.AddRange(cfg.Drivers);
				Drivers = driversList.ToArray();
				return true;
			} else
				return false;
		}
	}
}
