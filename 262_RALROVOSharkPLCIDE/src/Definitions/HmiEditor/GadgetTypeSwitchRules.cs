/*
 * Decides whether HMI gadgets may switch between analog and digital kinds by checking the IEC type
 * of the variable each gadget is linked to. Both rule classes unwrap the property-grid target,
 * reject anything that is not a LinkedGadgetBase, accept gadgets that have no link, and test a
 * linked variable's base type against a fixed set. The analog set adds REAL and LREAL to the
 * integer set. GadgetTypeSwitchRules publishes one rule instance per gadget group as MEF exports.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Runtime.CompilerServices;
using RALROVO.ApplicationModel.View.SimplePropertyGrid;
using RALROVO.SharkPLC.Compiler.STLib;
using RALROVO.SharkPLC.IDE.Definitions.Hmi.Base;

namespace RALROVO.SharkPLC.IDE.Definitions.HmiEditor
{
	public class AnalogTextGadgetTypeSwitchRules : IHmiGadgetTypeSwitchRules
	{
		/// <summary>
		/// A lazy concatenation of the 13 integer types (BOOL included) and the 2 real types, so
		/// each Contains call walks up to 15 entries.
		/// </summary>
		public static readonly IEnumerable<Type> AnalogGadgetTypes;
		static AnalogTextGadgetTypeSwitchRules()
		{
			AnalogGadgetTypes = Helpers.IntegerTypes.Concat(Helpers.RealTypes);
		}

		#region Implementation of IHmiGadgetTypeSwitchRules

		public bool IsTargetValid(object target)
		{
			// UnwrapTarget may yield several selected objects, and every one of them must pass; an
			// empty sequence passes because All returns true for it.
			return SimplePropertyGrid.UnwrapTarget(target).All(t => _IsTargetValid(t));
		}

		private bool _IsTargetValid(object target)
        {
            if (target == null)
                return false;
            var linkedGadget = target as LinkedGadgetBase;
            if (linkedGadget != null)
            {
                var link = linkedGadget.Link;
                // A gadget with no link passes. Otherwise the link's target is reduced to its base
                // elementary type, so a link to an INT or a REAL variable passes here.
                return (link == null || IsLinkedVariableValid(Helpers.GetVariableType(link.TargetObject)));
            }
            return false;
        }
		public bool IsLinkedVariableValid(Type type)
		{
			return AnalogGadgetTypes.Contains(type);
		}

		#endregion
	}

	public class DigitalTextGadgetTypeSwitchRules : IHmiGadgetTypeSwitchRules
	{
		public static readonly IEnumerable<Type> DigitalGadgetTypes;

		static DigitalTextGadgetTypeSwitchRules()
		{
			// Integer types only, so a REAL or LREAL link fails these rules but passes the analog
			// ones, while BOOL and INT pass both.
			DigitalGadgetTypes = Helpers.IntegerTypes;
		}

		#region Implementation of IHmiGadgetTypeSwitchRules

		public bool IsTargetValid(object target)
		{
			return SimplePropertyGrid.UnwrapTarget(target).All(t => _IsTargetValid(t));
		}

		private bool _IsTargetValid(object target)
        {
            if (target == null)
                return false;
            var linkedGadget = target as LinkedGadgetBase;
            if (linkedGadget != null)
            {
                var link = linkedGadget.Link;
                return (link == null || IsLinkedVariableValid(Helpers.GetVariableType(link.TargetObject)));
            }
            return false;
        }

		public bool IsLinkedVariableValid(Type type)
		{
			return DigitalGadgetTypes.Contains(type);
		}

		#endregion
	}

	public static class GadgetTypeSwitchRules
	{
		/// <summary>
		/// Each field is a separate instance exported as IHmiGadgetTypeSwitchRules and tagged with
		/// the gadget types it applies to; alarm status and the three TPG gadgets reuse the analog
		/// rule class.
		/// </summary>
		[Export(typeof(IHmiGadgetTypeSwitchRules))]
		[HmiPropertyDefaultValueGeneratorExport(typeof(AnalogIndicatorGadget), 100)]
		[HmiPropertyDefaultValueGeneratorExport(typeof(AnalogSetterGadget), 100)]
		public static IHmiGadgetTypeSwitchRules AnalogGadgetRules = new AnalogTextGadgetTypeSwitchRules();

		[Export(typeof(IHmiGadgetTypeSwitchRules))]
		[HmiPropertyDefaultValueGeneratorExport(typeof(DigitalIndicatorGadget), 100)]
		[HmiPropertyDefaultValueGeneratorExport(typeof(DigitalSetterGadget), 100)]
		public static IHmiGadgetTypeSwitchRules DigitalGadgetRules = new DigitalTextGadgetTypeSwitchRules();

		[Export(typeof(IHmiGadgetTypeSwitchRules))]
		[HmiPropertyDefaultValueGeneratorExport(typeof(AlarmStatusGadget), 100)]
		public static IHmiGadgetTypeSwitchRules AlarmStatusGadgetRules = new AnalogTextGadgetTypeSwitchRules();

		[Export(typeof(IHmiGadgetTypeSwitchRules))]
		[HmiPropertyDefaultValueGeneratorExport(typeof(IntTPGGadget), 100)]
		public static IHmiGadgetTypeSwitchRules IntTPGGadgetRules = new AnalogTextGadgetTypeSwitchRules();

		/// <summary>
		/// Note: this entry is tied to BoolTPGGadget and uses the analog
		/// rules.
		/// </summary>
		[Export(typeof(IHmiGadgetTypeSwitchRules))]
		[HmiPropertyDefaultValueGeneratorExport(typeof(BoolTPGGadget), 100)]
		public static IHmiGadgetTypeSwitchRules BoolTPGGadgetRules = new AnalogTextGadgetTypeSwitchRules();

		[Export(typeof(IHmiGadgetTypeSwitchRules))]
		[HmiPropertyDefaultValueGeneratorExport(typeof(RealTPGGadget), 100)]
		public static IHmiGadgetTypeSwitchRules RealTPGGadgetRules = new AnalogTextGadgetTypeSwitchRules();
	}
}
