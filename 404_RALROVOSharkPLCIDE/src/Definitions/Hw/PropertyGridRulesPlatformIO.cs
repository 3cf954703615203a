/*
 * Adapts PlatformIO property grids through four generators that subclass
 * SimplePropertyGridRulesGenerator. Each override of GenerateRulesFor checks the property
 * definition it is given against known parameters and returns tailored rules, or EmptyRules<T>()
 * for anything else. The mask and one-wire generators let unsigned integers be edited as
 * hexadecimal text. The metadata filter hides properties whose ValidForProtocols list lacks the
 * protocol of the enclosing channel, and the generic generator adds visibility, range validation
 * and change-driven refresh for group parameters. Private static fields tie one instance of each
 * generator to the item kinds named in their Definition attributes.
 */
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.View.SimplePropertyGrid;
using RALROVO.Core;
using RALROVO.Core.Extensions;
using RALROVO.Core.Gettext;
using RALROVO.Core.Utility;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.ApplicationModel.Infrastructure.Document;
using System;
using System.Linq;
using System.ComponentModel.Composition;
using System.ComponentModel;
using System.Windows;
using RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Client.PlatformIO;

namespace RALROVO.SharkPLC.IDE.Definitions.Hw
{
    static class PropertyGridRulesPlatformIO
    {
        #region Property Grid Rules Generation

		/// <summary>
		/// Lets the AND and OR masks of a data point be shown and typed as hexadecimal strings
		/// instead of numbers.
		/// </summary>
		public class MasksRulesGenerator : SimplePropertyGridRulesGenerator
		{
			protected override SimplePropertyGridRules GenerateRulesFor<T>(PropertyDefinitionBase<T> prop, object targetSource, object target)
			{
				if (prop.Equals(PlatformIODataPointParameters.AndMaskProperty) ||
				    prop.Equals(PlatformIODataPointParameters.OrMaskProperty))
				{
					return new SimplePropertyGridRules<string>
					{
						Setter = (x, val) =>
						{
							// Any failed parse stores 0 rather than keeping the old value, so "FF"
							// sets 255, but "100000000" overflows UInt32 and sets 0.
							UInt32 uintValue = 0;
							try
							{
								uintValue = Convert.ToUInt32(val, 16);
							}
							catch (Exception)
							{
							}
							prop.Set(x, uintValue);
						},
						Getter = x =>
						{
							// The cast through object is needed because T is generic, and unboxing
							// throws if the property is not UInt32; the output has no prefix or
							// padding, so 255 shows as "FF".
							UInt32 temp = (UInt32)(object)prop.Get(x);
							return String.Format("{0:X}", temp);
						},
						View = new EditablePropertyViewWrapper<string>(new SimplePropertyView<string>(target, prop)),
					VisibilityPredicate = x =>
						{
							// Visibility depends on the group type of targetSource, not on x, so
							// masks show only when that group type is ReadOnly.
							return DataPointProperties.GroupTypeProperty.Get(targetSource) == GroupTypeEnum.ReadOnly;
						}
					};
				}
				return EmptyRules<T>();
			}
		}
		public class MetadataFilterGenerator : SimplePropertyGridRulesGenerator
		{
			protected override SimplePropertyGridRules GenerateRulesFor<T>(PropertyDefinitionBase<T> prop, object targetSource, object target)
			{
				// Stays null unless targetSource is an Item that has a "channel" ancestor, and in
				// that case no filtering happens.
				Protocol definingProtocol = null;

				if (targetSource != null)
				{
					if (targetSource is Item)
					{
						Item parentChannel = (targetSource as Item).ParentsFirstOrDefault("channel");

						if (parentChannel != null)
						{
							definingProtocol = ChannelProperties.LinkProtocol.Get(parentChannel);
						}
					}
				}

				if (prop != null)
				{
					// A property without ValidForProtocols metadata returns null here and falls
					// through to empty rules, so it is never hidden.
					Protocol[] protocols = PlatformIOMetadataProperties.ValidForProtocols.Get(prop);
					if (protocols != null)
					{
						if (definingProtocol != null)
						{
							// The result is computed once, when the rules are generated, and the
							// predicate only returns that captured bool, so a later change of the
							// channel protocol has no effect until the rules are built again.
							bool definedForProtocol =
								protocols.
									Where(x => x == definingProtocol).
									Any();
							return new SimplePropertyGridRules<T>
							{
								VisibilityPredicate = x => definedForProtocol,
							};
						}
					}
				}
				return EmptyRules<T>();
			}
		}

		public class GenericRulesGenerator : SimplePropertyGridRulesGenerator
		{
			protected override SimplePropertyGridRules GenerateRulesFor<T>(PropertyDefinitionBase<T> prop, object targetSource, object target)
			{

				if(prop.Equals(PlatformIOGroupParameters.BroadcastMessage)) {
					return new SimplePropertyGridRules<UInt32>
                    {
                    	VisibilityPredicate = x =>
                    	{
                    		return DataPointProperties.GroupTypeProperty.Get(targetSource) == GroupTypeEnum.ReadOnly;
                    	}
                    };
                
				}
				// Length must be 1 or 2; the validator returns an exception instead of throwing it
				// and returns null for a valid value, so 3 is rejected and 2 is accepted.
				if(prop.Equals(PlatformIOGroupParameters.CommandOrRegisterLengthProperty)) {
					return new SimplePropertyGridRules<Byte>
                    {
						View = new EditablePropertyViewWrapper<byte>(new SimplePropertyView<byte>(target, prop)),
						Validation = (x, val) =>
						{
							if (val < 1 || val > 2)
							{
								return new ArgumentException(GT._("Valid range is 1 to 2"));
							}
							return null;
						}
                    };
                
				}
				
				// The CRC algorithm shows only while EnableCrcCheck is true, and Sensitivity
				// subscribes weakly to PropertyChanged for that property's name so that the given
				// action runs when the check is toggled; the cast throws if the wrapped item does
				// not implement INotifyPropertyChanged.
				if (prop.Equals(PlatformIOGroupParameters.UsedCrcAlgorithm))
				{
					return new SimplePropertyGridRules<CrcAlgorithm>
					{
						VisibilityPredicate = x => PlatformIOGroupParameters.EnableCrcCheck.Get(x),
						Sensitivity = (WrappedItem, action) => EventWeakBinding.Create((INotifyPropertyChanged)WrappedItem, x => action(), PlatformIOGroupParameters.EnableCrcCheck.Name),
					};
				}

				// Same visibility and refresh wiring as the CRC algorithm, keyed to
				// EnableCrcCheck.
				if (prop.Equals(PlatformIOGroupParameters.CrcOffset))
				{
					return new SimplePropertyGridRules<UInt32>
					{
						VisibilityPredicate = x => PlatformIOGroupParameters.EnableCrcCheck.Get(x),
						Sensitivity = (WrappedItem, action) => EventWeakBinding.Create((INotifyPropertyChanged)WrappedItem, x => action(), PlatformIOGroupParameters.EnableCrcCheck.Name),
					};
				}
				return EmptyRules<T>();
			}
		}

		/// <summary>
		/// Lets the one-wire address, family code and CRC be edited as hexadecimal, and the
		/// conversion is chosen by the property's actual value type, UInt64 or Byte.
		/// </summary>
		public class HexForOnewireRulesGenerator : SimplePropertyGridRulesGenerator
		{
			protected override SimplePropertyGridRules GenerateRulesFor<T>(PropertyDefinitionBase<T> prop, object targetSource, object target)
			{
				if (prop.Equals(DeviceOneWireLinkParameters.DeviceAddressProperty) || 
                    prop.Equals(DeviceOneWireLinkParameters.FamilyCodeProperty) ||
                    prop.Equals(DeviceOneWireLinkParameters.CrcCodeProperty))
				{
					return new SimplePropertyGridRules<string>
					{
						Setter = (x, val) =>
						{
                            // Unlike the mask setter, a failed parse leaves the value unchanged,
                            // so "1FF" on a Byte property overflows and nothing is written; other
                            // value types are never set.
                            try
                            {
                                if (prop.PropertyValueType == typeof(UInt64)) prop.Set(x, Convert.ToUInt64(val, 16));
                                else if (prop.PropertyValueType == typeof(Byte)) prop.Set(x, Convert.ToByte(val, 16));
                            }
                            catch
                            {
                            }
						},
						Getter = x =>
						{
							// Both branches format uppercase hexadecimal without padding, and any
							// other value type falls through to the fixed text returned at the
							// end.
							if (prop.PropertyValueType == typeof(UInt64))
							{
								UInt64 temp = (UInt64)(object)prop.Get(x);
								return String.Format("{0:X}", temp);
                            }
                            else if (prop.PropertyValueType == typeof(Byte))
                            {
                                Byte temp = (Byte)(object)prop.Get(x);
                                return String.Format("{0:X}", temp);
                            }

                            return "BUG";
						},
						View = new EditablePropertyViewWrapper<string>(new SimplePropertyView<string>(target, prop)),
					};
				}
				return EmptyRules<T>();
			}
		}
		#endregion

		// ------------- datapoint property grids

		[ItemDefinition]
		[Definition("datapoint")]
		private static SimplePropertyGridPart propgenMasks = new MasksRulesGenerator();


		// ------------- device, group, datapoint property grids

		[ItemDefinition]
		[Definition("device")]
		[Definition("group")]
		[Definition("datapoint")]
		private static SimplePropertyGridPart propgen3 = new MetadataFilterGenerator();

		// ------------- group property grids

		[ItemDefinition]
		[Definition("group")]
		private static SimplePropertyGridPart propgenGeneric = new GenericRulesGenerator();

		/// <summary>
		/// The hexadecimal one-wire rules apply only to device grids, while the metadata filter
		/// above is listed for device, group and datapoint alike.
		/// </summary>
		[ItemDefinition]
		[Definition("device")]
		private static SimplePropertyGridPart propgenHexForOnewire = new HexForOnewireRulesGenerator();

	}
}
