using System;
using System.Collections.Generic;
using System.ComponentModel;

using RALROVO.JalmeDor.SCADA.Application.Shared.Gadgets;

namespace RALROVO.JalmeDor.SCADA.Application.Shared.Schemas.PropertyGridImplementation
{
	/// <summary>
	/// Exposes one entry of a screen list to a property grid; the descriptor keeps an index into
	/// the shared list, so reordering or removing entries makes it point at another screen or out
	/// of range.
	/// </summary>
	internal class SchemaCollectionPropertyDescriptor : PropertyDescriptor
	{
		#region SchemaCollectionPropertyDescriptor members
		private List<GadgetsContainer> schemas;
		private int index = -1;
		/// <summary>
		/// Name is "#" plus the index, e.g. "#2".
		/// </summary>
		public SchemaCollectionPropertyDescriptor(List<GadgetsContainer> schemas, int index) : base("#" + index.ToString(), null)
		{
			this.schemas = schemas;
			this.index = index;
		}
		#endregion

		#region Overriding PropertyDescriptor class members
		public override AttributeCollection Attributes
		{
			get { return new AttributeCollection(null); }
		}

		public override bool CanResetValue(object component)
		{
			return true;
		}

		public override Type ComponentType
		{
			get { return schemas.GetType(); }
		}

		public override string DisplayName
		{
			get 
			{
				GadgetsContainer o = schemas[index];
				// Shown as name plus element count, e.g. "Main (12 gadgets)".
				return o.PanelName + " (" + o.Count + " gadgets)";
			}
		}

		public override object GetValue(object component)
		{
			return schemas[index];
		}

		public override bool IsReadOnly
		{
			get { return false; }
		}

		public override string Name
		{
			get { return "#" + index.ToString(); }
		}

		public override Type PropertyType
		{
			get { return schemas[index].GetType(); }
		}

		public override void ResetValue(object component)
		{
		}

		public override bool ShouldSerializeValue(object component)
		{
			return true;
		}

		/// <summary>
		/// Only the screen name can be edited; the value must be a string or the cast throws.
		/// </summary>
		public override void SetValue(object component, object value)
		{
            ((GadgetsContainer)schemas[index]).PanelName = (string)value;
		}		
		#endregion
	}	
}
