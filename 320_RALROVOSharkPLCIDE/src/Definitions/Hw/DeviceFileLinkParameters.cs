/*
 * Link parameters for a device on the file link protocol; equality is by reference, so two
 * distinct instances never compare equal.
 */
using System;
using RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Client;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;

namespace RALROVO.SharkPLC.IDE.Definitions.Hw
{
	public class DeviceFileLinkParameters : DeviceParameters, IEquatable<DeviceFileLinkParameters>
	{
		public override Protocol DefiningProtocol => FileLinkProtocol.Key;

		public bool Equals(DeviceFileLinkParameters obj)
		{
			return ReferenceEquals(obj, this);
		}
	}
}
