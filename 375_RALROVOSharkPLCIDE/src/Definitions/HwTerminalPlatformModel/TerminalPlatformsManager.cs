/*
 * A MEF-exported manager that collects terminal platforms, terminal parameter prototypes and
 * assigned-device parameter prototypes from the global container. GetTerminalPlatform matches a
 * terminal's configured DeviceId to a platform. The two GetCreate methods use that platform's ids
 * to pick a parameter prototype and return what its Create produces. Every miss falls back to a
 * Dummy instance, so those two methods never return null.
 */
using System.ComponentModel.Composition;
using System.Linq;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;

namespace RALROVO.SharkPLC.IDE.Definitions.HwTerminalPlatformModel
{
	[Export]
	public class TerminalPlatformsManager
	{
		/// <summary>
		/// Filled once by the static initializer, when the type is first used. Current reads index
		/// 0, so it throws if the container exports no instance.
		/// </summary>
		private static TerminalPlatformsManager[] m_DefinedTerminalPlatformManagers =
			GlobalContext.Container.GetExportedValues<TerminalPlatformsManager>().ToArray();
		public static TerminalPlatformsManager Current => m_DefinedTerminalPlatformManagers[0]; // punto de acceso unico para los devices que van instanciando al resto

		[ImportMany]
		private ITerminalPlatform[] m_TerminalPlatforms;

		public ITerminalPlatform[] TerminalPlatforms => m_TerminalPlatforms;

		[ImportMany]
		private TerminalParameters[] m_TerminalParameters;
		public TerminalParameters[] TerminalParameters => m_TerminalParameters;

		[ImportMany]
		private TerminalAssignedDeviceParameters[] m_TerminalAssignedDeviceParameters;
		public TerminalAssignedDeviceParameters[] TerminalAssignedDeviceParameters => m_TerminalAssignedDeviceParameters;

		/// <summary>
		/// Composing against the container fills the three ImportMany arrays.
		/// </summary>
		protected TerminalPlatformsManager()
		{
			AttributedModelServices.ComposeParts(GlobalContext.Container, this);
		}

		public ITerminalPlatform GetTerminalPlatform(Item terminal)
		{
			// Returns null when no platforms were imported or the terminal is null. Otherwise it
			// returns the first platform whose DeviceId equals the terminal's configured DeviceId.
			if (m_TerminalPlatforms == null)
				return null;
			if (terminal == null)
				return null;
			return m_TerminalPlatforms.Where(terminalPlatform => terminalPlatform.DeviceId == TerminalProperties_Configuration.DeviceId.Get(terminal)).FirstOrDefault();
		}

		// no debería fallar nunca; si no se identifica la plataforma, al menos devolverá un Dummy...
		// por tanto el resultado esperado es NO-NULL; otra cosa es que los parámetros exportados
		//   no tengan informados los datos necesarios para que este método devuelva algo significativo
		public TerminalParameters GetCreateTerminalParameters(Item terminal)
		{
			if ((TerminalParameters == null) || (TerminalParameters.Length == 0))
				return new DummyTerminalParameters();
			ITerminalPlatform platform = GetTerminalPlatform(terminal);
			if (platform == null)
				return new DummyTerminalParameters();
			// The prototype is matched by TypeId against the platform's ParametersId, and the
			// first match wins.
			TerminalParameters modelParameters = TerminalParameters.Where((TerminalParameters p) => (p.TypeId == platform.ParametersId)).FirstOrDefault();
			if (modelParameters == null)
				return new DummyTerminalParameters();
			return modelParameters.Create();
		}

		public TerminalAssignedDeviceParameters GetCreateTerminalAssignedDeviceParameters(Item terminal, Item terminalAssignedDevice)
		{
			if ((TerminalAssignedDeviceParameters == null) || (TerminalAssignedDeviceParameters.Length == 0))
				return new DummyTerminalAssignedDeviceParameters();
			ITerminalPlatform platform = GetTerminalPlatform(terminal);
			if (platform == null)
				return new DummyTerminalAssignedDeviceParameters();
			// Same lookup as above, but keyed on the platform's AssignedDeviceParametersId.
			TerminalAssignedDeviceParameters modelParameters = TerminalAssignedDeviceParameters.Where((TerminalAssignedDeviceParameters p) => (p.TypeId == platform.AssignedDeviceParametersId)).FirstOrDefault();
			if (modelParameters == null)
				return new DummyTerminalAssignedDeviceParameters();
			return modelParameters.Create();
		}
	}
}
