/*
 * Supplies the property-grid editing rules for the parameters of enum, struct, bit-flag, transform
 * and linear-transform type contexts. The nested generator gets one property definition at a time
 * and checks it against a fixed sequence of known definitions. It returns a typed rules object for
 * the first match; that object holds a getter, a setter, a writability check, and where needed a
 * visibility check, a change trigger, validation and a list of choices. Every rule set built here
 * decides whether the property can be edited through the same CreateWritability check. The
 * generator instance sits in a static field whose attributes tie it to TypeParametersContext.
 */
using System;
using System.ComponentModel;
using System.Linq;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.View.SimplePropertyGrid;
using RALROVO.Core.Extensions;
using RALROVO.Core.Gettext;
using RALROVO.SharkPLC.ImageParser.TypeModel;
using RALROVO.SharkPLC.IDE.Definitions.CommunicationModel;
using RALROVO.SharkPLC.IDE.Definitions.HmiUserDatasetModel;

namespace RALROVO.SharkPLC.IDE.Definitions.HmiUserDatasetModel
{
    internal static class TypeParametersContextPropertyGridRules
    {
        #region Rules Generator

        /// <summary>
        /// Builds the rules that the grid asks for, one property at a time.
        /// </summary>
        sealed class TypeParametersContextRulesGenerator : SimplePropertyGridRulesGenerator
        {
            /// <summary>
            /// Checks the blocks in order and returns at the first whose definition equals prop.
            /// Each block sits in its own braces so that each can declare its own local p. The
            /// rules' value type is chosen per property (string, bool, int, TransformKind or
            /// double) rather than taken from T.
            /// </summary>
            protected override SimplePropertyGridRules GenerateRulesFor<T>(PropertyDefinitionBase<T> prop, object
 targetSource, object target)
            {
                {
                    // The enum's underlying type is edited as a plain type name string, read from
                    // the stored type reference's Name.
                    var p = EnumContext.UnderlyingTypeProperty;
                    if (prop.Equals(p))
                    {
                        return new SimplePropertyGridRules<string>
                        {
                            Getter = (x => p.Get(x).Name),
                            Setter = ((x, value) =>
                                      {
                                          // A name that does not match a native type does not
                                          // throw: it becomes TypeNode.UnresolvedInstance. Any
                                          // text entered is therefore stored, wrapped in a
                                          // TypeReference, as an unresolved type.
                                          var node = NativeTypeNode.GetNativeTypeFromName(value, out var native)
                                                         ?
                                                         native
                                                         : (TypeNode)TypeNode.UnresolvedInstance;

                                          var typeRef = new TypeReference(node);

                                          p.Set(x, typeRef);
                                      }),
                            WriteabilityPredicate = CreateWritability,
                            View = new EditablePropertyViewWrapper<string>(
                                                                           new EnumeratedPropertyViewWrapper<string>(
                                                                                                                     new SimplePropertyView<string>(target, prop))
                                                                          ),
                            OptionGenerator = ((x) =>
                                               NativeTypeNode.NativeTypes.
                                                              Select(node => node.NativeType)
                                                             .OfType<INumericType>()
                                                             .Where(type => type.IsInteger && !type.IsSigned && !(type is BoolType))
                                                             .Select((node => node.NameIdentifier.Value)).ToArray())
                        };
                    }
                }
                {
                    // A plain true/false switch that decides whether the struct's FixedSize row is
                    // shown.
                    var p = StructContext.IsFixedSizeProperty;
                    if (prop.Equals(p))
                    {
                        return new SimplePropertyGridRules<bool>
                        {
                            Getter = (x => p.Get(x)),
                            Setter = ((x, value) => p.Set(x, value)),
                            WriteabilityPredicate = CreateWritability,
                            View = new EditablePropertyViewWrapper<bool>(
                                                                         new SimplePropertyView<bool>(target, prop))
                        };
                    }
                }
                {
                    // The size row shows only when IsFixedSize is both defined for the target and
                    // true. Sensitivity subscribes to "IsFixedSize" change notifications so the
                    // grid re-runs the check when the switch flips. Targets that do not implement
                    // INotifyPropertyChanged get no subscription, because of the null-conditional
                    // call. Validation rejects zero and negatives: 0 or -4 return an exception, 1
                    // returns null and is accepted.
                    var p = StructContext.FixedSizeProperty;
                    if (prop.Equals(p))
                    {
                        return new SimplePropertyGridRules<int>
                        {
                            VisibilityPredicate = (x => StructContext.IsFixedSizeProperty.IsDefinedFor(x)
                                                        && StructContext.IsFixedSizeProperty.Get(x)),
                            WriteabilityPredicate = CreateWritability,
                            Sensitivity = (x, action) => (x as INotifyPropertyChanged)?.AddPropertyChangedHandler(
                                                                                                                  (_) => { action(); }
                                                                                                                , "IsFixedSize"),
                            Getter = (x => p.Get(x)),
                            Setter = ((x, value) => p.Set(x, value)),
                            Validation = ((x, value) => value <= 0 ? new Exception(GT._("Value must be a positive integer")) : null),
                            View = new EditablePropertyViewWrapper<int>
                                   (new SimplePropertyView<int>(target, prop))
                        };
                    }
                }
                {
                    // Same switch as the struct one, but it reads and writes the bit-flags
                    // definition.
                    var p = BitFlagsContext.IsFixedSizeProperty;
                    if (prop.Equals(p))
                    {
                        return new SimplePropertyGridRules<bool>
                        {
                            Getter = (x => p.Get(x)),
                            Setter = ((x, value) => p.Set(x, value)),
                            WriteabilityPredicate = CreateWritability,
                            View = new EditablePropertyViewWrapper<bool>(
                                                                         new SimplePropertyView<bool>(target, prop))
                        };
                    }
                }
                {
                    // Mirrors the struct size rules: it shows only while the bit-flags IsFixedSize
                    // is defined and true, and it accepts only values of 1 or more. Its
                    // Sensitivity also listens for the change name "IsFixedSize".
                    var p = BitFlagsContext.FixedSizeProperty;
                    if (prop.Equals(p))
                    {
                        return new SimplePropertyGridRules<int>
                        {
                            VisibilityPredicate = (x => BitFlagsContext.IsFixedSizeProperty.IsDefinedFor(x)
                                                        && BitFlagsContext.IsFixedSizeProperty.Get(x)),
                            WriteabilityPredicate = CreateWritability,
                            Sensitivity = (x, action) => (x as INotifyPropertyChanged)?.AddPropertyChangedHandler(
                                                                                                                  (_) => { action(); }
                                                                                                                , "IsFixedSize"),
                            Getter = (x => p.Get(x)),
                            Setter = ((x, value) => p.Set(x, value)),
                            Validation = ((x, value) => value <= 0 ? new Exception(GT._("Value must be a positive integer")) : null),
                            View = new EditablePropertyViewWrapper<int>
                                   (new SimplePropertyView<int>(target, prop))
                        };
                    }
                }
                {
                    // The getter and setter are the property's own Get and Set methods, passed as
                    // method groups. The choice list holds every declared TransformKind value, in
                    // the order Enum.GetValues returns them.
                    var p = TransformContext.TransformKindProperty;
                    if (prop.Equals(p))
                    {
                        return new SimplePropertyGridRules<TransformKind>
                        {
                            Getter = (TransformContext.TransformKindProperty.Get),
                            Setter = (TransformContext.TransformKindProperty.Set),
                            WriteabilityPredicate = CreateWritability,
                            OptionGenerator = (a => Enum.GetValues(typeof(TransformKind)).OfType<TransformKind>()),
                            View = new EditablePropertyViewWrapper<TransformKind>(
                                                                                  new EnumeratedPropertyViewWrapper<
                                                                                      TransformKind>(
                                                                                                     new
                                                                                                         SimplePropertyView
                                                                                                      <TransformKind>
                                                                                                      (target, prop)))
                        };
                    }
                }
                {
                    // Uses the same name-to-type setter as the enum rule, but its choice list has
                    // no integer or sign filter. Every numeric native type is offered, not just
                    // unsigned integers.
                    var p = TransformContext.UnderlyingTypeProperty;
                    if (prop.Equals(p))
                    {
                        return new SimplePropertyGridRules<string>
                        {
                            Getter = (x => p.Get(x).Name),
                            Setter = ((x, value) =>
                                      {
                                          var node = NativeTypeNode.GetNativeTypeFromName(value, out var native)
                                                         ?
                                                         native
                                                         : (TypeNode)TypeNode.UnresolvedInstance;

                                          var typeRef = new TypeReference(node);

                                          p.Set(x, typeRef);
                                      }),
                            WriteabilityPredicate = CreateWritability,
                            View = new EditablePropertyViewWrapper<string>(
                                                                           new EnumeratedPropertyViewWrapper<string>(
                                                                                                                     new SimplePropertyView<string>(target, prop))
                                                                          ),
                            OptionGenerator = ((x) =>
                                               NativeTypeNode.NativeTypes.
                                                              Select(node => node.NativeType)
                                                             .OfType<INumericType>()
                                                             .Select((node => node.NameIdentifier.Value)).ToArray())
                        };
                    }
                }
                {
                    // Gain K must not be zero, since y = K·x + offset would then map every input
                    // to one constant and could not be inverted. For example, 0 returns the
                    // formatted exception, while -2.5 or 0.5 pass.
                    var p = LinearTransformContext.GainProperty;
                    if (prop.Equals(p))
                    {
                        return new SimplePropertyGridRules<double>()
                        {
                            Getter = (LinearTransformContext.GainProperty.Get),
                            Setter = (LinearTransformContext.GainProperty.Set),
                            WriteabilityPredicate = CreateWritability,
                            View = new EditablePropertyViewWrapper<double>(
                                                                           new SimplePropertyView<double>(target, prop)),
                            Validation = ((x, value) => value == 0
                                                            ? new Exception(SH.Format(GT._("Provided value '{0}' of K causes a transformation to constant and cannot be inverted."), value))
                                                            : null)
                        };
                    }
                }
                {
                    // Offset has no validation, so any double, including zero and negatives, is
                    // accepted.
                    var p = LinearTransformContext.OffsetProperty;
                    if (prop.Equals(p))
                    {
                        return new SimplePropertyGridRules<double>()
                        {
                            Getter = (LinearTransformContext.OffsetProperty.Get),
                            Setter = (LinearTransformContext.OffsetProperty.Set),
                            WriteabilityPredicate = CreateWritability,
                            View = new EditablePropertyViewWrapper<double>(
                                                                           new SimplePropertyView<double>(target, prop))
                        };
                    }
                }

                // A property that matches no block gets the base class's empty rules for its own
                // T.
                return SimplePropertyGridRulesGenerator.EmptyRules<T>();
            }

            /// <summary>
            /// Serves as the writability check for every rule set above. It returns true only when
            /// the target is a TypeParametersContext whose IsEditable is true. A null target or one
            /// of another type turns tp into null; tp?.IsEditable then gives null, which is not
            /// equal to true, so the result is false.
            /// </summary>
            static bool CreateWritability(object target)
            {
                var tp = target as TypeParametersContext;
                return tp?.IsEditable == true;
            }
        }
        #endregion

        #region Rule Providers

        /// <summary>
        /// The composition attributes register this single generator instance for
        /// TypeParametersContext. The instance is created once, when the static class is
        /// initialised.
        /// </summary>
        [ItemDefinition, Definition(typeof(TypeParametersContext))]
        static readonly SimplePropertyGridPart s_PropertyRulesGenerator = new TypeParametersContextRulesGenerator();
        #endregion
    }
}
