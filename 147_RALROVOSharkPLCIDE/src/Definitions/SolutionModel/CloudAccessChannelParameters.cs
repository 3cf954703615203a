/*
 * Declares one cloud-access channel as a Parameters object whose values are held by static
 * property definitions rather than fields, each written with Set on a given instance. All eight
 * definitions are built by DefineSimple from a key string, a constant, a lambda value and the same
 * flags. The full constructor fills every value except Timeout, and it always enables the channel.
 */
using System;

using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure.Document;

namespace RALROVO.SharkPLC.IDE.Definitions.SolutionModel
{
	public class CloudAccessChannelParameters : Parameters
	{
		public CloudAccessChannelParameters()
		{
		}

		public CloudAccessChannelParameters(
			string channelId, string name, string user, string password, string address, short port)
			: this()
		{
			// Every channel built this way starts enabled; no argument controls Enable or Timeout.
			Enable.Set(this, true);
			Name.Set(this, name);
			ChannelId.Set(this, channelId);
			User.Set(this, user);
			Password.Set(this, password);
			// Port is declared ushort but taken here as short, so its bits are reinterpreted as
			// ushort before being set through the typed definition.
			Address.Set(this, address);
			// Example: port -1 becomes 65535 and 8080 stays 8080. Since a short tops out at 32767,
			// a port above that must be passed as its negative bit pattern, e.g. -25536 for 40000.
			Port.Set(this, unchecked((ushort)port));
		}

		/// <summary>
		/// Enable pairs the constant false with a lambda returning true.
		/// </summary>
		[ItemDefinition]
		[Definition(typeof(CloudAccessChannelParameters))]
		public static readonly PropertyDefinitionBase<bool> Enable =
			PropertyDefinitions.DefineSimple<bool>(
				"CloudAccessChannelParameters.Enable",
				false,
				_ => true,
				PropertyFlags.NoCopy | PropertyFlags.Required | PropertyFlags.Validatable | PropertyFlags.PublicRead | PropertyFlags.PublicWrite);

		/// <summary>
		/// Each string definition here and below pairs a null constant with a lambda returning an
		/// empty string.
		/// </summary>
		[ItemDefinition]
		[Definition(typeof(CloudAccessChannelParameters))]
		public static readonly PropertyDefinitionBase<string> Name =
			PropertyDefinitions.DefineSimple<string>(
				"CloudAccessChannelParameters.Name",
				null,
				_ => string.Empty,
				PropertyFlags.NoCopy | PropertyFlags.Required | PropertyFlags.Validatable | PropertyFlags.PublicRead | PropertyFlags.PublicWrite);

		[ItemDefinition]
		[Definition(typeof(CloudAccessChannelParameters))]
		public static readonly PropertyDefinitionBase<string> ChannelId =
			PropertyDefinitions.DefineSimple<string>(
				"CloudAccessChannelParameters.ChannelId",
				null,
				_ => string.Empty,
				PropertyFlags.NoCopy | PropertyFlags.Required | PropertyFlags.Validatable | PropertyFlags.PublicRead | PropertyFlags.PublicWrite);

		[ItemDefinition]
		[Definition(typeof(CloudAccessChannelParameters))]
		public static readonly PropertyDefinitionBase<string> User =
			PropertyDefinitions.DefineSimple<string>(
				"CloudAccessChannelParameters.User",
				null,
				_ => string.Empty,
				PropertyFlags.NoCopy | PropertyFlags.Required | PropertyFlags.Validatable | PropertyFlags.PublicRead | PropertyFlags.PublicWrite);

		[ItemDefinition]
		[Definition(typeof(CloudAccessChannelParameters))]
		public static readonly PropertyDefinitionBase<string> Password =
			PropertyDefinitions.DefineSimple<string>(
				"CloudAccessChannelParameters.Password",
				null,
				_ => string.Empty,
				PropertyFlags.NoCopy | PropertyFlags.Required | PropertyFlags.Validatable | PropertyFlags.PublicRead | PropertyFlags.PublicWrite);

		[ItemDefinition]
		[Definition(typeof(CloudAccessChannelParameters))]
		public static readonly PropertyDefinitionBase<string> Address =
			PropertyDefinitions.DefineSimple<string>(
				"CloudAccessChannelParameters.Address",
				null,
				_ => string.Empty,
				PropertyFlags.NoCopy | PropertyFlags.Required | PropertyFlags.Validatable | PropertyFlags.PublicRead | PropertyFlags.PublicWrite);

		/// <summary>
		/// Port pairs the constant 0 with a lambda returning 80.
		/// </summary>
		[ItemDefinition]
		[Definition(typeof(CloudAccessChannelParameters))]
		public static readonly PropertyDefinitionBase<ushort> Port =
			PropertyDefinitions.DefineSimple<ushort>(
				"CloudAccessChannelParameters.Port",
				0,
				_ => 80,
				PropertyFlags.NoCopy | PropertyFlags.Required | PropertyFlags.Validatable | PropertyFlags.PublicRead | PropertyFlags.PublicWrite);

		/// <summary>
		/// Timeout pairs a zero TimeSpan with a lambda giving 30 seconds; the constructor never
		/// sets it.
		/// </summary>
		[ItemDefinition]
		[Definition(typeof(CloudAccessChannelParameters))]
		public static readonly PropertyDefinitionBase<TimeSpan> Timeout =
			PropertyDefinitions.DefineSimple<TimeSpan>(
				"CloudAccessChannelParameters.Timeout",
				default(TimeSpan),
				_ => TimeSpan.FromSeconds(30),
				PropertyFlags.NoCopy | PropertyFlags.Required | PropertyFlags.Validatable | PropertyFlags.PublicRead | PropertyFlags.PublicWrite);
	}
}
