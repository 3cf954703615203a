/*
 * Client driver section for the UPLC internal bus that adds no content of its own. Its constructor
 * passes the base a fixed section identifier, the communication-error variable name and an empty
 * priority-refresh variable name.
 */
using System;

namespace RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Client.UPLCInternalBus
{
		public class UPLCInternalBusSection : ClientDriverSection
		{
				public UPLCInternalBusSection(SharkExecutableImage image, string commErrorVariableFqName, ulong sectionCustomDataLikeVersion) : base(image, commErrorVariableFqName, "", sectionCustomDataLikeVersion, 1145656386u)
				{
				}

				public override DeviceAddress CreateDeviceAddress()
				{
						throw new NotImplementedException();
				}

				public override GroupAddress CreateGroupAddress(VariableGroup group)
				{
						throw new NotImplementedException();
				}

				public override VariableAddress CreateVariableAddress(VariableGroup group)
				{
						throw new NotImplementedException();
				}
		}
}
