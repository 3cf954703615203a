/*
 * Picks the generator that computes hardware channel ids for a channel from the exported
 * IHwChannelIdGenerator implementations, falling back to a generator that matches nothing and
 * yields id 0.
 */
using System.ComponentModel.Composition;
using System.Linq;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;

namespace RALROVO.SharkPLC.IDE.Definitions.SolutionModel
{
	[InheritedExport]
	public abstract class IHwChannelIdGenerator
	{
		public abstract bool Match (Item channel);
		public abstract uint ChannelId (Item channelOrDevice);
		/// <summary>
		/// Of the generators matching a channel, the one of highest priority wins (424's
		/// SSCP-over-TCP generator, 10, before the plain TCP one); equal priorities keep export order.
		/// </summary>
		public virtual int Priority => 0;
	}

	[Export]
	public class HwChannelIdGenerators
	{
		public static HwChannelIdGenerators Current
		{
			get { return m_Current [0]; }
		}

		public IHwChannelIdGenerator Get (Item channel)
		{
			// Generators are sorted by priority first and then asked to match. If none matches,
			// the shared unknown generator is returned, so callers never get null.
			var generator = m_Generators.OrderByDescending (x => x.Priority).Where (x => x.Match (channel)).FirstOrDefault ();
			if (generator == null)
				generator = m_Unknown;
			return generator;
		}

		[ImportMany]
		private IHwChannelIdGenerator[] m_Generators;

		/// <summary>
		/// Resolved once from the container when the class is first used. Current returns the first
		/// exported instance.
		/// </summary>
		static HwChannelIdGenerators[] m_Current = GlobalContext.Container.GetExportedValues<HwChannelIdGenerators> ().ToArray ();
		static IHwChannelIdGenerator m_Unknown = new UnknownChannelIdGenerator ();
	}

	internal class UnknownChannelIdGenerator : IHwChannelIdGenerator
	{
		public override bool Match (Item channel)
		{
			return false;
		}

		public override uint ChannelId (Item device)
		{
			return 0;
		}
	}
}
