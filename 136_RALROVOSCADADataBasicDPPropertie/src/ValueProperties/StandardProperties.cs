using System;
using System.Collections.Generic;

using RALROVO.Core;
using RALROVO.Core.Utility;
using RALROVO.Core.Persistence;
using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.SCADA.Data.BasicDPProperties.ValueProperties
{
	/// <summary>
	/// Visual properties for a single dp property.
	/// </summary>
	[SerializationGuid("1264A39E-7B21-40B1-9303-79590586DFB5")]
    public struct StandardProperties
        : IRalrovoSerializable
    {
		#region IRalrovoSerializable Members

		public string DefaultName { get { return "stdProps"; } }
		public Guid TypeId { get { return SerializationGuidAttribute.GetTypeGuid(GetType()); } }

		#endregion

		#region Properties

		/// <summary>
		/// Gets/sets the name of the property.
		/// </summary>
		public string PropertyName;

		/// <summary>
		/// Gets/sets the properties.
		/// </summary>
		public IStandardVisualProperties[] Properties;

		#endregion

		#region IRalrovoSerializable Members

		public void ReadFrom(RALROVO.Core.Persistence.Serialization.IReader reader)
		{
			// A missing name reads as an empty string rather than null.
			this.PropertyName = reader.ReadValueAsElement<string>("http://dev.example/scada/basic-props", "pn", "").InternSafe();
			try
			{
				IList<IRalrovoSerializable> props =
					reader.ReadListOfAbstractObjects("http://dev.example/scada/basic-props", "props", "p");
#pragma warning disable 1590
				if (props != null)
				{
					// The array is sized from all items read. Items that are not
					// IStandardVisualProperties are skipped, which leaves null slots at the end: 3
					// items with 1 unmatched give [a, b, null].
					this.Properties = new IStandardVisualProperties[props.Count];
					int i = 0;
					foreach (IRalrovoSerializable o in props)
					{
						IStandardVisualProperties svp = o as IStandardVisualProperties;
						if (svp != null)
							this.Properties[i++] = svp;
					}
				}
#pragma warning restore 1590
			}
			catch (System.Exception) { }
		}

		public void WriteTo(RALROVO.Core.Persistence.Serialization.IWriter writer)
		{
			writer.WriteValueAsElement<string>("http://dev.example/scada/basic-props", "pn", this.PropertyName);
			// Null and empty arrays both write nothing, so both read back as null.
			if (this.Properties != null && this.Properties.Length > 0)
				writer.WriteListOfAbstractObjects<IStandardVisualProperties>("http://dev.example/scada/basic-props", "props", "p", this.Properties);
		}

		#endregion
    }

	/// <summary>
	/// Stores standard visual properties.
	/// </summary>
	[SerializationGuid("C030D551-95F0-40A0-9969-0878DE791CEB")]
	public struct StandardVisualPropertiesValue
		: IRalrovoSerializable
	{
		/// <summary>
		/// Value representing no changes.
		/// </summary>
		public static readonly StandardVisualPropertiesValue Empty = new StandardVisualPropertiesValue();

		#region equality operators

		/// <summary>
		/// Equals operator.
		/// </summary>
		/// <param name="x">X.</param>
		/// <param name="y">Y.</param>
		/// <returns>If they are equal.</returns>
		public static bool operator ==(StandardVisualPropertiesValue x, StandardVisualPropertiesValue y)
		{
			// Both clauses are the same test. The last branch compares array references, so two
			// separate arrays with equal contents are unequal.
			if ((x.Properties == null && y.Properties == null) ||
				(x.Properties == null && y.Properties == null))
				return true;
			else if ((x.Properties == null && y.Properties != null) ||
					 (x.Properties != null && y.Properties == null))
				return false;
			else
				return x.Properties.Equals(y.Properties);
		}

		/// <summary>
		/// Unequals operator.
		/// </summary>
		/// <param name="x">X.</param>
		/// <param name="y">Y.</param>
		/// <returns>If they are not equal.</returns>
		public static bool operator !=(StandardVisualPropertiesValue x, StandardVisualPropertiesValue y)
		{
			return !(x == y);
		}

		/// <summary>
		/// Checks if the value is the same.
		/// </summary>
		/// <param name="obj">The value to check against.</param>
		/// <returns>true, if they are same.</returns>
		public override bool Equals(object obj)
		{
			// A boxed value of any other type, even a derived-looking one, compares unequal.
			if (obj == null || obj.GetType() != typeof(StandardVisualPropertiesValue))
				return false;

			return this == (StandardVisualPropertiesValue)obj;
		}

		/// <summary>
		/// ToString.
		/// </summary>
		/// <returns>string.</returns>
		public override string ToString()
		{
			// An array's ToString returns its type name, not its contents.
			if (this.Properties != null)
				return this.Properties.ToString();
			else
				return string.Empty;
		}

		#endregion

		#region utility methods

		/// <summary>
		/// Get the <see cref="StandardProperties"/> for a dp property.
		/// </summary>
		/// <param name="propName">The name of the dp property to get visual
		/// properties for.</param>
		/// <param name="props">Output. Is set to the standard properties struct containing
		/// the visual properties.</param>
		/// <returns>true, if visual properties existed for the requested dp property.</returns>
		public bool GetStandardVisualPropertiesForDpProperty(string propName, out StandardProperties props)
		{
			if (this.Properties != null)
			{
				foreach (var p in this.Properties)
				{
					// The first entry with a matching name wins; a later duplicate name is never
					// returned.
					if (p.PropertyName == propName)
					{
						props = p;
						return true;
					}
				}
			}
			props = default(StandardProperties);
			return false;
		}

		/// <summary>
		/// Gets a standard visual property for a dp property and property type.
		/// </summary>
		/// <param name="propName">Name of the dp property.</param>
		/// <param name="propType">Type of the standard visual property.</param>
		/// <returns>Standard visual property.</returns>
		public IStandardVisualProperties GetStandardVisualPropertyForDpProperty(string propName, StandardVisualPropertyType propType)
		{
			if (this.Properties != null)
			{
				foreach (var p in this.Properties)
				{
					// Only the first entry with a matching name and a non-null list is searched. A
					// null slot left by StandardProperties.ReadFrom would throw at
					// vp.PropertyType.
					if (p.PropertyName == propName && p.Properties != null)
					{
						foreach (IStandardVisualProperties vp in p.Properties)
						{
							if (vp.PropertyType == propType)
								return vp;
						}
					}
				}
			}

			return null;
		}

		#endregion

		#region Properties

		/// <summary>
		/// Gets/sets the properties.
		/// </summary>
		public StandardProperties[] Properties;

		#endregion

		#region IRalrovoSerializable Members

		public string DefaultName { get { return "stdVis"; } }
		public Guid TypeId { get { return SerializationGuidAttribute.GetTypeGuid(GetType()); } }

		/// <summary>
		/// Any read failure is swallowed and Properties keeps its previous value.
		/// </summary>
		public void ReadFrom(IReader reader)
		{
			try
			{
				IList<StandardProperties> props =
					reader.ReadListOfObjects<StandardProperties>("http://dev.example/scada/basic-props", "props", "p");
#pragma warning disable 1058
				if (props != null)
				{
					this.Properties = new StandardProperties[props.Count];
					props.CopyTo(this.Properties, 0);
				}
#pragma warning restore 1058
			}
#pragma warning disable 1058
			catch { }
#pragma warning restore 1058
		}

		public void WriteTo(IWriter writer)
		{
			if (this.Properties != null && this.Properties.Length > 0)
				writer.WriteListOfObjects<StandardProperties>("http://dev.example/scada/basic-props", "props", "p", this.Properties);
		}

		#endregion
    }
}
