/*
 * Builds a property-grid editor for the Modbus settings of assigned prototype properties. Each of
 * the eight public view-model properties is backed by a Lazy that, on first read, calls its Create
 * method, which pairs a getter and a setter over the Targets array and passes them, with flags and
 * rules, to SimplePropertyGrid.GenerateSingle. Start register, register count, EEPROM storage and
 * shift value are read from and written to the item's ModbusAssignablePropertyParameters, while
 * name, both arguments and read-only live on the PrototypeAssignableProperty itself. Targets must
 * be set before any of these properties is first read, and reassigning it later does not rebuild
 * views already created.
 */
using System;

using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.View;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.View.SimplePropertyGrid;

using RALROVO.SharkPLC.IDE.Definitions;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.SharkPLC.IDE.Definitions.View;
using static RALROVO.SharkPLC.IDE.Definitions.View.PropertyGridRules;

using RALROVO.Core.Gettext;

namespace RALROVO.SharkPLC.IDE.Views
{
	/// <summary>
	/// Exposes one lazily built grid view per editable field, all bound to the same Targets array.
	/// </summary>
	public class AssignedPropertiesModbusItemEditor : ModelViewModel<PrototypeAssignableProperty>, IAssignedPropertiesItemEditor
	{
		public object[] TargetSource { get; set; }

		/// <summary>
		/// Every Create method reads this array at the moment its view is first built, so it has to
		/// be filled before the view properties are accessed.
		/// </summary>
		public PrototypeAssignableProperty[] Targets { get; set; }

		/// <summary>
		/// Only wires up the Lazy wrappers; no grid view is generated here, which lets Targets be
		/// assigned after construction.
		/// </summary>
		public AssignedPropertiesModbusItemEditor() : base("", default)
		{
			m_PropertyName = new Lazy<IViewModel>(CreatePropertyName);
			m_StartRegister = new Lazy<IViewModel>(CreateStartRegister);
			m_RegisterCount = new Lazy<IViewModel>(CreateRegisterCount);
			m_StoredInEeprom = new Lazy<IViewModel>(CreateStoredInEeprom);
			m_ShiftValue = new Lazy<IViewModel>(CreateShiftValue);
			m_Argument1 = new Lazy<IViewModel>(CreateArgument1);
			m_Argument2 = new Lazy<IViewModel>(CreateArgument2);
			m_ReadOnly = new Lazy<IViewModel>(CreateReadOnly);
		}

		/// <summary>
		/// Re-raises the wrapped item's change under the same property name, so bindings on this
		/// editor refresh whenever the underlying item changes.
		/// </summary>
		protected override void OnWrappedItemPropertyChanged(string propertyName)
		{
			RaisePropertyChanged(propertyName);
		}

		/// <summary>
		/// Returns the parameter type that the start register, register count, EEPROM and shift
		/// value accessors cast AssignedParameters to.
		/// </summary>
		public Parameters CreateNewParameters()
		{
			return new ModbusAssignablePropertyParameters();
		}

		private Lazy<IViewModel> m_PropertyName;
		/// <summary>
		/// Builds the name view, whose getter picks the first available of three names.
		/// </summary>
		private IViewModel CreatePropertyName()
		{
			PrototypeAssignableProperty[] target = (PrototypeAssignableProperty[])Targets;
			string propertyExpression = "value";
			Func<PrototypeAssignableProperty, string> getter = (x) =>
			{
				string userName = PrototypeAssignableProperty.UserPropertyName.Get(x);
				// A null and an empty user name are treated alike, so clearing the name falls back
				// to the metadata names.
				if (userName == null || userName == "")
				{
					// Falls back to the DisplayName metadata of the underlying property.
					string displayName = MetadataProperties.DisplayName.Get(PrototypeAssignableProperty.Property.Get(x));
					if (displayName == null)
					{
						// Last fallback: with no user name and no display name, the property's own
						// Name is shown.
						return PrototypeAssignableProperty.Property.Get(x).Name;
					}
					return displayName;
				}
				return userName;
			};
			// Writes only the user name; writing an empty string makes the getter fall back to the
			// display name again.
			Action<PrototypeAssignableProperty, string> setter = (x, value) =>
			{
				PrototypeAssignableProperty.UserPropertyName.Set(x, value);
			};
			// Every view in this class is built with this same flag combination.
			PropertyFlags flags = PropertyFlags.NoSerialization | PropertyFlags.ReadOnly | PropertyFlags.RefreshOnItemPropertyChange;
			SimplePropertyGridRules[] rules = new SimplePropertyGridRules[2]
			{
				new CommonWrappingRules<object>(),
				new SimplePropertyGridRules<string>
				{
					View = new SimplePropertyView<string>(null, null),
				},
			};
			IViewModel view = SimplePropertyGrid.GenerateSingle<object, PrototypeAssignableProperty, string>(null, target, propertyExpression, getter, setter, "", flags, rules);
			return view;
		}
		/// <summary>
		/// The first read runs CreatePropertyName through the Lazy; later reads return the cached
		/// view.
		/// </summary>
		public IViewModel PropertyName { get { return m_PropertyName.Value; } }

		private Lazy<IViewModel> m_StartRegister;
		/// <summary>
		/// Builds the start register view, which shows a 1-based number while the parameters store
		/// it 0-based.
		/// </summary>
		private IViewModel CreateStartRegister()
		{
			PrototypeAssignableProperty[] target = (PrototypeAssignableProperty[])Targets;
			string propertyExpression = "value";
			Func<PrototypeAssignableProperty, Int32> getter = (x) =>
			{
				// The as cast gives null when the item's parameters are of another type.
				ModbusAssignablePropertyParameters parameters = PrototypeAssignableProperty.AssignedParameters.Get(x) as ModbusAssignablePropertyParameters;
				// Adds one for display, so a stored register of 0 appears as 1 and a stored 99
				// appears as 100.
				return ModbusAssignablePropertyParameters.StartingRegister.Get(parameters) + 1;
			};
			Action<PrototypeAssignableProperty, Int32> setter = (x, value) =>
			{
				ModbusAssignablePropertyParameters parameters = PrototypeAssignableProperty.AssignedParameters.Get(x) as ModbusAssignablePropertyParameters;
				// Subtracts one before storing, so entering 100 stores 99; getter and setter
				// together keep the round trip unchanged.
				ModbusAssignablePropertyParameters.StartingRegister.Set(parameters, value - 1);
			};
			// Validation runs on the displayed 1-based value, not on the stored one.
			Func<object, int, Exception> validation = (x, value) =>
			{
				// Accepting 1 to 65535 on screen means the stored register stays within 0 to
				// 65534; 0 or 65536 returns a translated error instead of null.
				if (value < 1 || value > 65535)
				{
					return new Exception(GT._("Value out of range 1..65535"));
				}
				return null;
			};
			PropertyFlags flags = PropertyFlags.NoSerialization | PropertyFlags.ReadOnly | PropertyFlags.RefreshOnItemPropertyChange;
			// Only this view attaches a Validation rule; the other numeric views accept any value
			// of their type.
			SimplePropertyGridRules[] rules = new SimplePropertyGridRules[2]
			{
				new CommonWrappingRules<object>(),
				new SimplePropertyGridRules<Int32>
				{
					View = new EditablePropertyViewWrapper<Int32>(new SimplePropertyView<Int32>(null, null), null, null),
					Validation = validation,
				}
			};
			IViewModel view = SimplePropertyGrid.GenerateSingle<object, PrototypeAssignableProperty, Int32>(null, target, propertyExpression, getter, setter, 0, flags, rules);
			return view;
		}
		public IViewModel StartRegister { get { return m_StartRegister.Value; } }

		private Lazy<IViewModel> m_RegisterCount;
		/// <summary>
		/// Builds the register count view; the value is shown and stored unchanged, with no offset
		/// and no range check.
		/// </summary>
		private IViewModel CreateRegisterCount()
		{
			PrototypeAssignableProperty[] target = (PrototypeAssignableProperty[])Targets;
			string propertyExpression = "value";
			Func<PrototypeAssignableProperty, Int32> getter = (x) =>
			{
				ModbusAssignablePropertyParameters parameters = PrototypeAssignableProperty.AssignedParameters.Get(x) as ModbusAssignablePropertyParameters;
				return ModbusAssignablePropertyParameters.RegisterCount.Get(parameters);
			};
			Action<PrototypeAssignableProperty, Int32> setter = (x, value) =>
				{
					ModbusAssignablePropertyParameters parameters = PrototypeAssignableProperty.AssignedParameters.Get(x) as ModbusAssignablePropertyParameters;
					ModbusAssignablePropertyParameters.RegisterCount.Set(parameters, value);
				};
			PropertyFlags flags = PropertyFlags.NoSerialization | PropertyFlags.ReadOnly | PropertyFlags.RefreshOnItemPropertyChange;
			SimplePropertyGridRules[] rules = new SimplePropertyGridRules[2]
			{
				new CommonWrappingRules<object>(),
				new SimplePropertyGridRules<Int32>
				{
					View = new EditablePropertyViewWrapper<Int32>(new SimplePropertyView<Int32>(null, null), null, null),
				}
			};
			IViewModel view = SimplePropertyGrid.GenerateSingle<object, PrototypeAssignableProperty, Int32>(null, target, propertyExpression, getter, setter, 0, flags, rules);
			return view;
		}
		public IViewModel RegisterCount { get { return m_RegisterCount.Value; } }

		private Lazy<IViewModel> m_StoredInEeprom;
		/// <summary>
		/// Builds the EEPROM storage view as an editable boolean read from the item's Modbus
		/// parameters.
		/// </summary>
		private IViewModel CreateStoredInEeprom()
		{
			PrototypeAssignableProperty[] target = (PrototypeAssignableProperty[])Targets;
			string propertyExpression = "value";
			Func<PrototypeAssignableProperty, bool> getter = (x) =>
			{
				ModbusAssignablePropertyParameters parameters = PrototypeAssignableProperty.AssignedParameters.Get(x) as ModbusAssignablePropertyParameters;
				return ModbusAssignablePropertyParameters.StoredInEeprom.Get(parameters);
			};
			Action<PrototypeAssignableProperty, bool> setter = (x, value) =>
				{
					ModbusAssignablePropertyParameters parameters = PrototypeAssignableProperty.AssignedParameters.Get(x) as ModbusAssignablePropertyParameters;
					ModbusAssignablePropertyParameters.StoredInEeprom.Set(parameters, value);
				};
			PropertyFlags flags = PropertyFlags.NoSerialization | PropertyFlags.ReadOnly | PropertyFlags.RefreshOnItemPropertyChange;
			SimplePropertyGridRules[] rules = new SimplePropertyGridRules[2]
			{
				new CommonWrappingRules<object>(),
				new SimplePropertyGridRules<bool>
				{
					View = new EditablePropertyViewWrapper<bool>(new SimplePropertyView<bool>(null, null), null, null),
				}
			};
			// Passes true in the same argument position where the read-only view passes false.
			IViewModel view = SimplePropertyGrid.GenerateSingle<object, PrototypeAssignableProperty, bool>(null, target, propertyExpression, getter, setter, true, flags, rules);
			return view;
		}
		public IViewModel StoredInEeprom { get { return m_StoredInEeprom.Value; } }

		private Lazy<IViewModel> m_ShiftValue;
		/// <summary>
		/// Builds the shift value view; because the type is Byte, values are limited to 0 to 255 by
		/// the type itself.
		/// </summary>
		private IViewModel CreateShiftValue()
		{
			PrototypeAssignableProperty[] target = (PrototypeAssignableProperty[])Targets;
			string propertyExpression = "value";
			Func<PrototypeAssignableProperty, Byte> getter = (x) =>
			{
				ModbusAssignablePropertyParameters parameters = PrototypeAssignableProperty.AssignedParameters.Get(x) as ModbusAssignablePropertyParameters;
				return ModbusAssignablePropertyParameters.ShiftValue.Get(parameters);
			};
			Action<PrototypeAssignableProperty, Byte> setter = (x, value) =>
				{
					ModbusAssignablePropertyParameters parameters = PrototypeAssignableProperty.AssignedParameters.Get(x) as ModbusAssignablePropertyParameters;
					ModbusAssignablePropertyParameters.ShiftValue.Set(parameters, value);
				};
			PropertyFlags flags = PropertyFlags.NoSerialization | PropertyFlags.ReadOnly | PropertyFlags.RefreshOnItemPropertyChange;
			SimplePropertyGridRules[] rules = new SimplePropertyGridRules[2]
			{
				new CommonWrappingRules<object>(),
				new SimplePropertyGridRules<Byte>
				{
					View = new EditablePropertyViewWrapper<Byte>(new SimplePropertyView<Byte>(null, null), null, null),
				}
			};
			IViewModel view = SimplePropertyGrid.GenerateSingle<object, PrototypeAssignableProperty, Byte>(null, target, propertyExpression, getter, setter, 0, flags, rules);
			return view;
		}
		public IViewModel ShiftValue { get { return m_ShiftValue.Value; } }

		private Lazy<IViewModel> m_Argument1;
		/// <summary>
		/// Builds the first argument view; unlike the register fields, this value is read from and
		/// written to the PrototypeAssignableProperty directly rather than its parameters.
		/// </summary>
		private IViewModel CreateArgument1()
		{
			PrototypeAssignableProperty[] target = (PrototypeAssignableProperty[])Targets;
			string propertyExpression = "value";
			Func<PrototypeAssignableProperty, Int32> getter = (x) =>
			{
				return PrototypeAssignableProperty.Argument1.Get(x);
			};
			Action<PrototypeAssignableProperty, Int32> setter = (x, value) =>
				{
					PrototypeAssignableProperty.Argument1.Set(x, value);
				};
			PropertyFlags flags = PropertyFlags.NoSerialization | PropertyFlags.ReadOnly | PropertyFlags.RefreshOnItemPropertyChange;
			SimplePropertyGridRules[] rules = new SimplePropertyGridRules[2]
			{
				new CommonWrappingRules<object>(),
				new SimplePropertyGridRules<Int32>
				{
					View = new EditablePropertyViewWrapper<Int32>(new SimplePropertyView<Int32>(null, null), null, null),
				}
			};
			IViewModel view = SimplePropertyGrid.GenerateSingle<object, PrototypeAssignableProperty, Int32>(null, target, propertyExpression, getter, setter, 0, flags, rules);
			return view;
		}
		public IViewModel Argument1 { get { return m_Argument1.Value; } }

		private Lazy<IViewModel> m_Argument2;
		/// <summary>
		/// Builds the second argument view, stored on the item directly exactly like the first
		/// argument.
		/// </summary>
		private IViewModel CreateArgument2()
		{
			PrototypeAssignableProperty[] target = (PrototypeAssignableProperty[])Targets;
			string propertyExpression = "value";
			Func<PrototypeAssignableProperty, Int32> getter = (x) =>
			{
				return PrototypeAssignableProperty.Argument2.Get(x);
			};
			Action<PrototypeAssignableProperty, Int32> setter = (x, value) =>
				{
					PrototypeAssignableProperty.Argument2.Set(x, value);
				};
			PropertyFlags flags = PropertyFlags.NoSerialization | PropertyFlags.ReadOnly | PropertyFlags.RefreshOnItemPropertyChange;
			SimplePropertyGridRules[] rules = new SimplePropertyGridRules[2]
			{
				new CommonWrappingRules<object>(),
				new SimplePropertyGridRules<Int32>
				{
					View = new EditablePropertyViewWrapper<Int32>(new SimplePropertyView<Int32>(null, null), null, null),
				}
			};
			IViewModel view = SimplePropertyGrid.GenerateSingle<object, PrototypeAssignableProperty, Int32>(null, target, propertyExpression, getter, setter, 0, flags, rules);
			return view;
		}
		public IViewModel Argument2 { get { return m_Argument2.Value; } }

		private Lazy<IViewModel> m_ReadOnly;
		/// <summary>
		/// Builds the view for the item's own ReadOnly value, which is a field being edited here
		/// and separate from the PropertyFlags.ReadOnly flag passed to the grid.
		/// </summary>
		private IViewModel CreateReadOnly()
		{
			PrototypeAssignableProperty[] target = (PrototypeAssignableProperty[])Targets;
			string propertyExpression = "value";
			Func<PrototypeAssignableProperty, bool> getter = (x) =>
			{
				return PrototypeAssignableProperty.ReadOnly.Get(x);
			};
			Action<PrototypeAssignableProperty, bool> setter = (x, value) =>
				{
					PrototypeAssignableProperty.ReadOnly.Set(x, value);
				};
			PropertyFlags flags = PropertyFlags.NoSerialization | PropertyFlags.ReadOnly | PropertyFlags.RefreshOnItemPropertyChange;
			SimplePropertyGridRules[] rules = new SimplePropertyGridRules[2]
			{
				new CommonWrappingRules<object>(),
				new SimplePropertyGridRules<bool>
				{
					View = new EditablePropertyViewWrapper<bool>(new SimplePropertyView<bool>(null, null), null, null),
				}
			};
			IViewModel view = SimplePropertyGrid.GenerateSingle<object, PrototypeAssignableProperty, bool>(null, target, propertyExpression, getter, setter, false, flags, rules);
			return view;
		}
		/// <summary>
		/// Like the other view properties, the view is generated on first read and reused
		/// afterwards.
		/// </summary>
		public IViewModel ReadOnly { get { return m_ReadOnly.Value; } }
	}
}
