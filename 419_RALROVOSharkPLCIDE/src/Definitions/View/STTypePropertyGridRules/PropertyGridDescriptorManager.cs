using System;
using System.Linq;
using System.ComponentModel.Composition;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;

namespace RALROVO.SharkPLC.IDE.Definitions.View.STTypePropertyGridRules
{
	/// <summary>
	/// Manages the available property grid descriptors of types
	/// </summary>
	[Export]
	public class PropertyGridDescriptorManager
	{
		/// <summary>
		/// Available PropertyGridDescriptor list
		/// </summary>
		[ImportMany]
		private ITypePropertyGridDescriptor[] m_Descriptors;
		/// <summary>
		/// Singleton property
		/// </summary>
		public static PropertyGridDescriptorManager Current
		{
			// Returns the first manager the container exported; the static array is filled once
			// when the class is first used, so the container must be ready by then.
			get { return m_DefinedManagers[0]; }
		}

		//----------------
		/// <summary>
		/// Get PropertyGridDescriptor for type if exists, otherwise return the default PropertyGridDescriptor
		/// </summary>
		/// <param name="t"></param>
		/// <returns></returns>
		public ITypePropertyGridDescriptor GetDescriptor(RALROVO.SharkPLC.Compiler.STLib.Type t)
		{
			// The first descriptor whose Match accepts the type wins, so order matters; a
			// DefaultTypeDescriptor must be among them or First throws.
			return m_Descriptors.FirstOrDefault(x => {return x.Match(t);}) ??
				m_Descriptors.OfType<DefaultTypeDescriptor>().First();
		}
		/// <summary>
		/// Unlike GetDescriptor, gives null when no descriptor matches.
		/// </summary>
		public ITypePropertyGridDescriptor TryGetDescriptor(RALROVO.SharkPLC.Compiler.STLib.Type t)
		{
			return m_Descriptors.FirstOrDefault(x => { return x.Match(t); }); 
		}
		//----------------
		/// <summary>
		/// List definedmanagers
		/// </summary>
		private static PropertyGridDescriptorManager[] m_DefinedManagers = GlobalContext.Container.GetExportedValues<PropertyGridDescriptorManager>().ToArray();
	}
}
