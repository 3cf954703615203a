using RALROVO.Core.Persistence.Serialization;
using System;

namespace RALROVO.Core.Access.Control
{
	/// <summary>
	/// Base for named permissions that are either allowed or denied; subclasses define what
	/// identifies an item apart from the allow flag.
	/// </summary>
	public abstract class PermissionItem 
		: IRalrovoSerializable
	{
		#region Fields
		private bool m_Allow;
		private string m_Name;
		#endregion

		#region Properties
		/// <summary>
		/// Gets or sets a value indicating whether this permission should be granted.
		/// </summary>
		public bool Allow
		{
			get
			{
				return this.m_Allow;
			}
			set
			{
				this.m_Allow = value;
			}
		}

		/// <summary>
		/// Gets or sets the name of the permission.
		/// </summary>
		public string Name
		{
			get
			{
				return this.m_Name;
			}
			set
			{
				this.m_Name = value;
			}
		}
		#endregion

		#region Ctors
		public PermissionItem()
		{
		}

		public PermissionItem(string name, bool allow)
		{
			this.m_Name = name;
			this.m_Allow = allow;
		}
		#endregion

		#region Public abstract methods
		public abstract bool EqualsButOmittingAllowFlag(PermissionItem anotherItem);

		/// <summary>
		/// Hash that agrees with EqualsButOmittingAllowFlag: the subclasses compare fields of their
		/// own, so all items of one type share it (the comparer adds the type's hash).
		/// </summary>
		public virtual int GetHashCodeButOmittingAllowFlag() => 0;

		public abstract PermissionItem DeepClone();
		#endregion

		#region IRalrovoSerializable implementation
		public abstract Guid TypeId { get; }

		public abstract string DefaultName { get; }

		public virtual void ReadFrom(IReader reader)
		{
			// A missing name reads as empty and a missing allow flag as deny.
			this.m_Name = reader.ReadValueAsAttribute<string>(Permissions.PermissionsXmlNamespace, "name", "");
			this.m_Allow = reader.ReadValueAsAttribute<bool>(Permissions.PermissionsXmlNamespace, "allow", false);
		}

		public virtual void WriteTo(IWriter writer)
		{
			writer.WriteValueAsAttribute<string>(Permissions.PermissionsXmlNamespace, "name", this.m_Name);
			writer.WriteValueAsAttribute<bool>(Permissions.PermissionsXmlNamespace, "allow", this.m_Allow);
		}
		#endregion
	}
}
