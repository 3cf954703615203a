/*
 * Models one terminal found on the bus. It holds the detected type, diagnostics, versions, input
 * and output data areas, and the type assigned in the project. FillCompatiblePrototypes asks the
 * prototype factory for KBUS device prototypes whose parameters match the detected type. It caches
 * the list until the next fill. SelectedPrototype lazily defaults to the last prototype in that
 * list.
 */
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Client.Kbus;
using RALROVO.SharkPLC.IDE.Definitions.Hw;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using System.Collections.Generic;
using System.Linq;

namespace RALROVO.SharkPLC.IDE.Views.Dialog
{
	public class KbusTerminalDataArea
	{
		public ushort Offset { get; set; }

		public ushort Size { get; set; }

		public KbusTerminalDataArea()
		{
			// Both values start at zero until filled from detection data.
			Offset = 0;
			Size = 0;
		}
	}

	public class KbusTerminals
	{
		private IEnumerable<Item> m_CompatiblePrototypes;

		private Item m_SelectedPrototype;

		public bool Import { get; set; }

		public uint Position { get; set; }

		public KbusType Type { get; } = new KbusType();

		public KbusDiagnostics Diagnostics { get; set; }

		public byte ChannelCount { get; set; } = 0;

		public byte Datatype { get; set; } = 0;

		public ushort SwVersion { get; set; }

		public ushort HwVersion { get; set; }

		public KbusTerminalDataArea Inputs { get; } = new KbusTerminalDataArea();

		public KbusTerminalDataArea Outputs { get; } = new KbusTerminalDataArea();

		public KbusType TypeAssignedInProject { get; set; } = new KbusType();

		public IEnumerable<Item> CompatiblePrototypes => m_CompatiblePrototypes;

		public Item SelectedPrototype
		{
			get
			{
				if (m_SelectedPrototype == null)
				{
					// The getter stores the last compatible prototype as the selection, so reading
					// it can change state.
					m_SelectedPrototype = CompatiblePrototypes.LastOrDefault();
				}

				return m_SelectedPrototype;
			}
			set
			{
				m_SelectedPrototype = value;
			}
		}

		/// <summary>
		/// A terminal with no project type counts as incorrectly assigned, and so does one whose
		/// project type differs from the detected type by exact comparison (type, variant and series).
		/// </summary>
		public bool IncorrectAssignment => TypeAssignedInProject == null || !TypeAssignedInProject.Compare(Type, KbusTerminalCompare.TypeVariantSeries);

		public void FillCompatiblePrototypes(bool useOnlyReleaseStatus)
		{
			// With TypeId 0 the list is left as it was, which is null if it was never filled.
			if (Type.TypeId != 0)
			{
				m_CompatiblePrototypes = DevicePrototypeFactory.Current.GetDevicesWithVersion(KbusProtocol.Key, delegate (Item prototype)
				{
					if (DeviceProperties.DeviceParameters.Get(prototype) is KbusDeviceParameters kbusDeviceParameters)
					{
						KbusSeries series = KbusDeviceParameters.DeviceSeriesProperty.Get(kbusDeviceParameters);
						// Type id and variant must match. The series must match too, unless either
						// side is UnknownOrDontCare (KS0000), which acts as a wildcard.
						bool compatible = KbusDeviceParameters.DeviceTypeIdProperty.Get(kbusDeviceParameters) == Type.TypeId && KbusDeviceParameters.DeviceVariant2Property.Get(kbusDeviceParameters) == Type.Variant && (series == Type.Series || series == KbusSeries.UnknownOrDontCare || Type.Series == KbusSeries.UnknownOrDontCare);
						// For variant 9 only, the prototype's DeviceVariantProperty must also
						// equal the detected VariantExtended.
						if (compatible && Type.Variant == 9)
						{
							compatible = compatible && KbusDeviceParameters.DeviceVariantProperty.Get(kbusDeviceParameters) == Type.VariantExtended;
						}

						return compatible;
					}

					// Prototypes without KbusDeviceParameters never count as compatible.
					return false;
				}, uint.MaxValue, useOnlyReleaseStatus);
			}
		}
	}
}
