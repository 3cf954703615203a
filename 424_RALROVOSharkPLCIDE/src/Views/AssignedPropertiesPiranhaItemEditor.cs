/*
 * Builds a property-grid editor for assignable properties that carry Piranha parameters. Five rows
 * (name, offset, byte count, shift value, read-only flag) are each created by
 * SimplePropertyGrid.GenerateSingle over the Targets array. The factories run only when a row
 * property is first read, so Targets and TargetSource must be set before the grid asks for the
 * rows. Offset and byte count are checked together against the initial configuration size of each
 * target's device. The shift value is bounded by the bit width given by the byte count. Parameter
 * objects are created as PiranhaAssignablePropertyParameters, which is the type every row casts
 * to.
 */
using System;

using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.View;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.View.SimplePropertyGrid;
using RALROVO.SharkPLC.IDE.Definitions;
using RALROVO.SharkPLC.IDE.Definitions.Hw;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using static RALROVO.SharkPLC.IDE.Definitions.View.PropertyGridRules;
using RALROVO.Core.Extensions;
using RALROVO.Core.Gettext;

namespace RALROVO.SharkPLC.IDE.Views
{
	/// <summary>
	/// Editor for PrototypeAssignableProperty items. All rows share the Targets array, and the
	/// offset and byte-count checks also read TargetSource, element by element.
	/// </summary>
	public class AssignedPropertiesPiranhaItemEditor : ModelViewModel<PrototypeAssignableProperty>, IAssignedPropertiesItemEditor
	{
    /// <summary>
    /// Read in parallel with Targets by index: TargetSource[i] belongs to Targets[i]. It must hold
    /// at least as many entries as Targets or the validation loops index past its end. Entries that
    /// are not an Item are skipped.
    /// </summary>
    public object[] TargetSource { get; set; }
		/// <summary>
		/// Handed to each row when that row is first built. Assigning a new array later does not
		/// rebuild rows already created, but the validation loops read its current Length each time
		/// they run.
		/// </summary>
		public PrototypeAssignableProperty[] Targets { get; set; }


    /// <summary>
    /// Each Lazy field holds the factory for one grid row. The row is built on the first read of
    /// the matching public property and then reused.
    /// </summary>
    private Lazy<IViewModel> m_PropertyName;
    public IViewModel PropertyName { get { return m_PropertyName.Value; } }

    private Lazy<IViewModel> m_Offset;
    public IViewModel Offset { get { return m_Offset.Value; } }
    
    private Lazy<IViewModel> m_ByteCount;
    public IViewModel ByteCount { get { return m_ByteCount.Value; } }

    private Lazy<IViewModel> m_ShiftValue;
    public IViewModel ShiftValue { get { return m_ShiftValue.Value; } }

    private Lazy<IViewModel> m_ReadOnly;
    public IViewModel ReadOnly { get { return m_ReadOnly.Value; } }

    /// <summary>
    /// Passes an empty string to the base and only registers the row factories, so no grid object
    /// exists until a row property is read.
    /// </summary>
    public AssignedPropertiesPiranhaItemEditor()
    : base("")
    {
      // Display-only name row: its setter does nothing, so an edit never reaches the model.
      m_PropertyName = new Lazy<IViewModel>(() =>
      {
        return SimplePropertyGrid.GenerateSingle<object, PrototypeAssignableProperty, string>(
                      context: null,
                      targets: Targets,
                      valueName: "value",
                      getValue: x =>
                      {
                        // Uses the display-name metadata of the underlying property when present.
                        // When that metadata is null it falls back to the property's own Name.
                        string disp = MetadataProperties.DisplayName.Get(PrototypeAssignableProperty.Property.Get(x));
                        if (disp == null)
                          return PrototypeAssignableProperty.Property.Get(x).Name;
                        else
                          return disp;
                      },
                      setValue: (x, value) => { },
                      defaultValue: "",
                      syncFlags: (PropertyFlags.ReadOnly | PropertyFlags.NoUndo | PropertyFlags.ModifyDocument),
                      rules: new SimplePropertyGridRules[] { 
									new CommonWrappingRules<object>() { },
									new SimplePropertyGridRules<string>() {
                            View = new SimplePropertyView<string>()
                            }
                      }
                );
      });

      // Offset row, read from and written to the Piranha parameters attached to each target.
      m_Offset = new Lazy<IViewModel>(() =>
      {
        return SimplePropertyGrid.GenerateSingle<object, PrototypeAssignableProperty, int>(
                        context: null,
                        targets: Targets,
                        valueName: "value",
                        getValue: x =>
                        {
                          // The assigned parameters are cast with 'as' to the Piranha type before
                          // Offset is read. The setter below follows the same path.
                          PiranhaAssignablePropertyParameters param = PrototypeAssignableProperty.AssignedParameters.Get(x) as PiranhaAssignablePropertyParameters;
                          return PiranhaAssignablePropertyParameters.Offset.Get(param);
                        },
                        setValue: (x, value) =>
                        {
                          PiranhaAssignablePropertyParameters param = PrototypeAssignableProperty.AssignedParameters.Get(x) as PiranhaAssignablePropertyParameters;
                          PiranhaAssignablePropertyParameters.Offset.Set(param, value);
                        },
                        defaultValue: 0,
                        syncFlags: (PropertyFlags.ReadOnly | PropertyFlags.NoUndo | PropertyFlags.ModifyDocument),
                        rules: new SimplePropertyGridRules[] { 
                          new CommonWrappingRules<object>() { },
                          new SimplePropertyGridRules<int>() {
                            View = new EditablePropertyViewWrapper<int>(new SimplePropertyView<int>()),
                            Validation = (x, v) =>
                                          {
                                            // Checks the proposed offset v against every target's
                                            // device. The error from the first device whose limit
                                            // is exceeded is returned, and null means the value is
                                            // accepted. Targets without an Item source, or without
                                            // a matching hardware item, add no constraint.
                                            for (int i = 0; i < Targets.Length; ++i)
                                            {
                                              Item device = TargetSource[i] as Item;
                                              if (device != null)
                                              {
                                                // Looks up the hardware item with the "device" key
                                                // through ParentsAndSelfFirstOrDefault. When nothing
                                                // is found, this target is skipped.
                                                Item hardware = device.ParentsAndSelfFirstOrDefault("device");

                                                if (hardware != null)
                                                {
                                                  PiranhaDeviceParameters prms = DeviceProperties.DeviceParameters.Get(hardware) as PiranhaDeviceParameters;

                                                  // The device's initial configuration size is the
                                                  // exclusive upper end for offset plus byte count.
                                                  UInt32 max = PiranhaDeviceParameters.InitialConfigurationSize.Get(prms);

                                                  PiranhaAssignablePropertyParameters param = PrototypeAssignableProperty.AssignedParameters.Get(x) as PiranhaAssignablePropertyParameters;


                                                  // Uses the byte count already stored on x. Example:
                                                  // max 16 and byte count 4 accept offset 12 (4 + 12 =
                                                  // 16, not above 16) and reject offset 13 (17). The
                                                  // message then shows the range 0..15.
                                                  if (PiranhaAssignablePropertyParameters.ByteCount.Get(param) + v > max)
                                                    return new Exception(SH.Format(GT._("Offset + Byte count out of range 0..{0}"), max - 1));
                                                }
                                              }
                                            }
                                            return null;
                                          }
                          }
                        }
          );
      });

      // Byte-count row. It mirrors the offset row, but the value being validated is the byte
      // count.
      m_ByteCount = new Lazy<IViewModel>(() =>
      {
        return SimplePropertyGrid.GenerateSingle<object, PrototypeAssignableProperty, int>(
                        context: null,
                        targets: Targets,
                        valueName: "value",
                        getValue: x =>
                        {
                          PiranhaAssignablePropertyParameters param = PrototypeAssignableProperty.AssignedParameters.Get(x) as PiranhaAssignablePropertyParameters;
                          return PiranhaAssignablePropertyParameters.ByteCount.Get(param);
                        },
                        setValue: (x, value) =>
                        {
                          PiranhaAssignablePropertyParameters param = PrototypeAssignableProperty.AssignedParameters.Get(x) as PiranhaAssignablePropertyParameters;
                          PiranhaAssignablePropertyParameters.ByteCount.Set(param, value);
                        },
                        defaultValue: 0,
                        syncFlags: (PropertyFlags.ReadOnly | PropertyFlags.NoUndo | PropertyFlags.ModifyDocument),
                        rules: new SimplePropertyGridRules[] { 
                          new CommonWrappingRules<object>() { },
                          new SimplePropertyGridRules<int>() {
                            View = new EditablePropertyViewWrapper<int>(new SimplePropertyView<int>()),
                            Validation = (x, v) =>
                                          {
                                            // Same per-target device walk as the offset check: the
                                            // first device whose limit is exceeded produces the
                                            // error.
                                            for (int i = 0; i < Targets.Length; ++i)
                                            {
                                              Item device = TargetSource[i] as Item;
                                              if (device != null)
                                              {
                                                Item hardware = device.ParentsAndSelfFirstOrDefault("device");

                                                if (hardware != null)
                                                {
                                                  PiranhaDeviceParameters prms = DeviceProperties.DeviceParameters.Get(hardware) as PiranhaDeviceParameters;

                                                  UInt32 max = PiranhaDeviceParameters.InitialConfigurationSize.Get(prms);

                                                  PiranhaAssignablePropertyParameters param = PrototypeAssignableProperty.AssignedParameters.Get(x) as PiranhaAssignablePropertyParameters;


                                                  // Adds the stored offset to the proposed byte count.
                                                  // Example: offset 10 and max 16 accept count 6 (16)
                                                  // and reject count 7 (17).
                                                  if (PiranhaAssignablePropertyParameters.Offset.Get(param) + v > max)
                                                    return new Exception(SH.Format(GT._("Offset + Byte count out of range 0..{0}"), max - 1));
                                                }
                                              }
                                            }
                                            return null;
                                          }
                          }
                        }
        );
      });

      // Shift row, held as a byte. Its bound depends only on the target's own byte count and needs
      // no device lookup.
      m_ShiftValue = new Lazy<IViewModel>(() =>
      {
        return SimplePropertyGrid.GenerateSingle<object, PrototypeAssignableProperty, byte>(
                        context: null,
                        targets: Targets,
                        valueName: "value",
                        getValue: x =>
                        {
                          PiranhaAssignablePropertyParameters param = PrototypeAssignableProperty.AssignedParameters.Get(x) as PiranhaAssignablePropertyParameters;
                          return PiranhaAssignablePropertyParameters.ShiftValue.Get(param);
                        },
                        setValue: (x, value) =>
                        {
                          PiranhaAssignablePropertyParameters param = PrototypeAssignableProperty.AssignedParameters.Get(x) as PiranhaAssignablePropertyParameters;
                          PiranhaAssignablePropertyParameters.ShiftValue.Set(param, value);
                        },
                        defaultValue: (byte)0,
                        syncFlags: (PropertyFlags.ReadOnly | PropertyFlags.NoUndo | PropertyFlags.ModifyDocument),
                        rules: new SimplePropertyGridRules[] { 
                          new CommonWrappingRules<object>() { },
                          new SimplePropertyGridRules<byte>() {
                            View = new EditablePropertyViewWrapper<byte>(new SimplePropertyView<byte>()),
                            Validation = (i, v) => {
                                PiranhaAssignablePropertyParameters param = PrototypeAssignableProperty.AssignedParameters.Get(i) as PiranhaAssignablePropertyParameters;

                                // The bound is the number of bits in the assigned bytes. Example:
                                // byte count 2 gives 16, so shifts 0..15 pass and 16 is rejected.
                                // With byte count 0 every value is rejected.
                                int shiftBound = PiranhaAssignablePropertyParameters.ByteCount.Get(param) * 8;

                                    if (v >= shiftBound)
                                      return new Exception(SH.Format(GT._("Value out of range 0..{0}"), shiftBound - 1));

                                return null;
                            }
                          }
                        }
        );
      });

      // Read-only flag row. Unlike the other editable rows, it reads and writes ReadOnly on the
      // assignable property itself, not on its Piranha parameters.
      m_ReadOnly = new Lazy<IViewModel>(() =>
      {
        return SimplePropertyGrid.GenerateSingle<object, PrototypeAssignableProperty, bool>(
                        context: null,
                        targets: Targets,
                        valueName: "value",
                        getValue: x =>
                        {
                          return PrototypeAssignableProperty.ReadOnly.Get(x);
                        },
                        setValue: (x, value) =>
                        {
                          PrototypeAssignableProperty.ReadOnly.Set(x, value);
                        },
                        defaultValue: false,
                        syncFlags: (PropertyFlags.ReadOnly | PropertyFlags.NoUndo | PropertyFlags.ModifyDocument),
                        rules: new SimplePropertyGridRules[] { 
									new CommonWrappingRules<object>() { },
									new SimplePropertyGridRules<bool>() {
                            View = new EditablePropertyViewWrapper<bool>(new SimplePropertyView<bool>())
                            }
                        }
                );
      });
    }

    /// <summary>
    /// Re-raises change notifications from the wrapped item under the same property name, so
    /// bindings on this editor see the model's changes.
    /// </summary>
    protected override void OnWrappedItemPropertyChanged(string propertyName)
    {
      this.RaisePropertyChanged(propertyName);
    }


    /// <summary>
    /// Supplies the parameter object for a newly assigned property. It is a
    /// PiranhaAssignablePropertyParameters, matching the cast each row makes when it reads
    /// AssignedParameters.
    /// </summary>
    public RALROVO.ApplicationModel.Infrastructure.Document.Parameters CreateNewParameters()
    {
      return new PiranhaAssignablePropertyParameters();
    }
  }
}
