/*
 * Builds the property-grid rows that edit an internal-bus assignment: channel, register, offset,
 * byte count and shift. Each row is created by a Lazy factory, so its view model is built on the
 * first read of its property and reused afterwards. Each row reads its value from the
 * UplcIBAssignablePropertyParameters held in a PrototypeAssignableProperty's AssignedParameters
 * and writes edits through a setter method on that property. CreateNewParameters supplies that
 * same parameters type, which is the type every read delegate casts to.
 */
using System;
using RALROVO.ApplicationModel.Infrastructure.Document;
using static RALROVO.SharkPLC.IDE.Definitions.View.PropertyGridRules;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.Core.Gettext;
namespace RALROVO.SharkPLC.IDE.Views
{
    /// <summary>
    /// Targets comes from the base class and is passed to the generator of each row.
    /// </summary>
    public class AssignedPropertiesUplcIBItemEditor : AssignedPropertiesBaseItemEditor
    {

        /// <summary>
        /// The backing field holds the factory, not the row; the Channel getter triggers the build
        /// once, and later reads return the same view model.
        /// </summary>
        private Lazy<ApplicationModel.IViewModel> m_Channel;
        public ApplicationModel.IViewModel Channel { get => m_Channel.Value; }

        private Lazy<ApplicationModel.IViewModel> m_Register;
        public ApplicationModel.IViewModel Register { get => m_Register.Value; }

        private Lazy<ApplicationModel.IViewModel> m_Offset;
        public ApplicationModel.IViewModel Offset { get => m_Offset.Value; }

        private Lazy<ApplicationModel.IViewModel> m_ByteCount;
        public ApplicationModel.IViewModel ByteCount { get => m_ByteCount.Value; }

        private Lazy<ApplicationModel.IViewModel> m_ShiftValue;
        public ApplicationModel.IViewModel ShiftValue { get => m_ShiftValue.Value; }


        /// <summary>
        /// The constructor only stores the five factories; Targets is read inside each factory, so
        /// each row takes the Targets value current at its first access, not at construction.
        /// </summary>
        public AssignedPropertiesUplcIBItemEditor()
        {
            m_Channel = new Lazy<ApplicationModel.IViewModel>(() =>
              {
                  var targets = Targets;

                  string keyPath = "value";

                  // Channel is read and written as an int, while the other four rows use byte; the
                  // grid rules below are typed int to match.
                  Func<PrototypeAssignableProperty, int> valueRetrieveMethod = delegate (PrototypeAssignableProperty x)
                  {
                      // The as cast gives null when the assigned parameters are of another type,
                      // and that null is passed to Channel.Get unchanged.
                      var parameters = PrototypeAssignableProperty.AssignedParameters.Get(x) as UplcIBAssignablePropertyParameters;
                      return UplcIBAssignablePropertyParameters.Channel.Get(parameters);
                  };


                  // The delegate writes through SetChanel, not by setting the parameter directly;
                  // defaultValue: 1 here and for Register, 0 for the other fields.
                  return ApplicationModel.View.SimplePropertyGrid.SimplePropertyGrid.GenerateSingle((object)null, targets, keyPath, valueRetrieveMethod, delegate (PrototypeAssignableProperty x, int v) { x.SetChanel(v); },

                      defaultValue: 1,
                      syncFlags: PropertyFlags.EditInBrowser | PropertyFlags.IncludeErrors | PropertyFlags.SuppressTrivialValues,
                      rules: new ApplicationModel.View.SimplePropertyGrid.SimplePropertyGridRules[]
                      {
                          new CommonWrappingRules<object>(),
                          new ApplicationModel.View.SimplePropertyGrid.SimplePropertyGridRules<int>(){
                              View = new ApplicationModel.View.SimplePropertyGrid.EditablePropertyViewWrapper<int>(
                                  new ApplicationModel.View.SimplePropertyGrid.SimplePropertyView<int>(){

                                  })
                          }

                      });
              });

            // Built the same way as Channel, but typed byte and with a range check added to the
            // grid rules.
            m_Register = new Lazy<ApplicationModel.IViewModel>(() =>
           {
               var targets = Targets;

               string keyPath = "value";

               // The register value comes from the parameters object, while edits go through
               // SetRegister on the property itself.
               Func<PrototypeAssignableProperty, byte> valueRetrieveMethod = delegate (PrototypeAssignableProperty x)
               {
                   var parameters = PrototypeAssignableProperty.AssignedParameters.Get(x) as UplcIBAssignablePropertyParameters;
                   return UplcIBAssignablePropertyParameters.Register.Get(parameters);
               };


               // The default of 1 is the lowest value the Validation delegate below accepts, so
               // the default value passes its own check.
               return ApplicationModel.View.SimplePropertyGrid.SimplePropertyGrid.GenerateSingle((object)null, targets, keyPath, valueRetrieveMethod, delegate (PrototypeAssignableProperty x,byte v) { x.SetRegister(v); },
               
                   defaultValue: (byte)1,
                   syncFlags: PropertyFlags.EditInBrowser | PropertyFlags.IncludeErrors | PropertyFlags.SuppressTrivialValues,
                   rules: new ApplicationModel.View.SimplePropertyGrid.SimplePropertyGridRules[]
                   {
                       new CommonWrappingRules<object>(),
                       new ApplicationModel.View.SimplePropertyGrid.SimplePropertyGridRules<byte>(){
                           View =  new ApplicationModel.View.SimplePropertyGrid.EditablePropertyViewWrapper<byte>(
				               new ApplicationModel.View.SimplePropertyGrid.SimplePropertyView<byte>()
				               {
					               
				               }
			                ),
                            Validation = delegate (object x, byte v)
                            {
                                // Both ends are inclusive: 1 and 63 pass, while 0 and 64 fail. A
                                // failure returns an Exception object as the validation result
                                // instead of throwing it.
                                if (v < 1 || v > 63)
                                {
                                    return new Exception(GT._("Register number is out of range 1..63"));
                                }
                                // Null is the result for every value in range.
                                return null;
                            }

                       }

                   });
           });

            // Offset, ByteCount and ShiftValue share one pattern: byte values, a default of 0 and
            // no Validation delegate of their own, so these rules add no range check.
            m_Offset = new Lazy<ApplicationModel.IViewModel>(() =>
            {
                var targets = Targets;

                string keyPath = "value";

                Func<PrototypeAssignableProperty, byte> valueRetrieveMethod = delegate (PrototypeAssignableProperty x)
                {
                    var parameters = PrototypeAssignableProperty.AssignedParameters.Get(x) as UplcIBAssignablePropertyParameters;
                    return UplcIBAssignablePropertyParameters.Offset.Get(parameters);
                };


                // Reads go through the Offset parameter and writes through SetOffset.
                return ApplicationModel.View.SimplePropertyGrid.SimplePropertyGrid.GenerateSingle((object)null, targets, keyPath, valueRetrieveMethod, delegate (PrototypeAssignableProperty x, byte v) { x.SetOffset(v); },
                    
                    defaultValue: (byte)0,
                    syncFlags: PropertyFlags.EditInBrowser | PropertyFlags.IncludeErrors | PropertyFlags.SuppressTrivialValues,
                    rules: new ApplicationModel.View.SimplePropertyGrid.SimplePropertyGridRules[]
                    {
                       new CommonWrappingRules<object>(),
                       new ApplicationModel.View.SimplePropertyGrid.SimplePropertyGridRules<byte>(){
                           View =  new ApplicationModel.View.SimplePropertyGrid.EditablePropertyViewWrapper<byte>(
				               new ApplicationModel.View.SimplePropertyGrid.SimplePropertyView<byte>()
				               {
					               
				               }
			                )
                       }

                    });
            });

            // Same pattern as Offset; only the parameter that is read and the setter that is
            // called differ.
            m_ByteCount = new Lazy<ApplicationModel.IViewModel>(() =>
            {
                var targets = Targets;

                string keyPath = "value";

                Func<PrototypeAssignableProperty, byte> valueRetrieveMethod = delegate (PrototypeAssignableProperty x)
                {
                    var parameters = PrototypeAssignableProperty.AssignedParameters.Get(x) as UplcIBAssignablePropertyParameters;
                    return UplcIBAssignablePropertyParameters.ByteCount.Get(parameters);
                };


                // Edits are written through SetByteCount, which pairs with the ByteCount parameter
                // read above.
                return ApplicationModel.View.SimplePropertyGrid.SimplePropertyGrid.GenerateSingle((object)null, targets, keyPath, valueRetrieveMethod, delegate (PrototypeAssignableProperty x, byte v) { x.SetByteCount(v); },
                    
                    defaultValue: (byte)0,
                    syncFlags: PropertyFlags.EditInBrowser | PropertyFlags.IncludeErrors | PropertyFlags.SuppressTrivialValues,
                    rules: new ApplicationModel.View.SimplePropertyGrid.SimplePropertyGridRules[]
                    {
                       new CommonWrappingRules<object>(),
                       new ApplicationModel.View.SimplePropertyGrid.SimplePropertyGridRules<byte>(){
                           View =  new ApplicationModel.View.SimplePropertyGrid.EditablePropertyViewWrapper<byte>(
				               new ApplicationModel.View.SimplePropertyGrid.SimplePropertyView<byte>()
				               {
					               
				               }
			                )
                    }

                    });
            });

            // The property is named ShiftValue and reads the ShiftValue parameter, but writes go
            // through SetShift.
            m_ShiftValue = new Lazy<ApplicationModel.IViewModel>(() =>
            {
                var targets = Targets;

                string keyPath = "value";

                Func<PrototypeAssignableProperty, byte> valueRetrieveMethod = delegate (PrototypeAssignableProperty x)
                {
                    var parameters = PrototypeAssignableProperty.AssignedParameters.Get(x) as UplcIBAssignablePropertyParameters;
                    return UplcIBAssignablePropertyParameters.ShiftValue.Get(parameters);
                };


                // Like Offset and ByteCount, this row defaults to 0 and has no Validation
                // delegate.
                return ApplicationModel.View.SimplePropertyGrid.SimplePropertyGrid.GenerateSingle((object)null, targets, keyPath, valueRetrieveMethod, delegate (PrototypeAssignableProperty x, byte v) { x.SetShift(v); },
                    
                    defaultValue: (byte)0,
                    syncFlags: PropertyFlags.EditInBrowser | PropertyFlags.IncludeErrors | PropertyFlags.SuppressTrivialValues,
                    rules: new ApplicationModel.View.SimplePropertyGrid.SimplePropertyGridRules[]
                    {
                       new CommonWrappingRules<object>(),
                       new ApplicationModel.View.SimplePropertyGrid.SimplePropertyGridRules<byte>(){
                           View =  new ApplicationModel.View.SimplePropertyGrid.EditablePropertyViewWrapper<byte>(
				               new ApplicationModel.View.SimplePropertyGrid.SimplePropertyView<byte>()
				               {
					               
				               }
			                )
                    }

                    });
            });

        }

        /// <summary>
        /// Returns the type that every read delegate casts AssignedParameters to; with any other
        /// type stored there, those casts would give null.
        /// </summary>
        public override Parameters CreateNewParameters()
        {
            return new UplcIBAssignablePropertyParameters();
        }

    }
}
