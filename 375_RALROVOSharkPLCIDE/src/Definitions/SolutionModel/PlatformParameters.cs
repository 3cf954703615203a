/*
 * Holds platform settings as two property definitions. Endianness is exposed as a typed property
 * and defaults to little-endian; the multithreaded flag defaults to false.
 */
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Platforms;

namespace RALROVO.SharkPLC.IDE.Definitions.SolutionModel
{
	public sealed class PlatformParameters : Parameters
	{
		#region Properties

		public Endianness Endianness
		{
			get { return EndiannessProperty.Get(this); }
			set { EndiannessProperty.Set(this, value); }
		}

		#endregion  // Properties

		public PlatformParameters()
		{

		}

		[ItemDefinition]
		[Definition(typeof(PlatformParameters))]
		public readonly static PropertyDefinitionBase<Endianness> EndiannessProperty =
			PropertyDefinitions.DefineSimple<Endianness>("Platform.endianness", Endianness.LittleEndian);

		/// <summary>
		/// No typed wrapper exists for this flag, so it is read and written only through
		/// MultithreadedProperty's Get and Set.
		/// </summary>
		[ItemDefinition]
		[Definition(typeof(PlatformParameters))]
		public readonly static PropertyDefinitionBase<bool> MultithreadedProperty =
		   PropertyDefinitions.DefineSimple<bool>("Platform.multithreaded", false);
	}
}
