/*
 * Holds script text for a data point. It creates the ScriptCode and Output string properties, both
 * empty, and does no processing on the server. Initialize caches the two properties and checks
 * that they can be read as strings. LocalRun only returns a result with no communication error,
 * and ClientScriptDescription creates instances under the name "Client script".
 */
using RALROVO.Core.Persistence.Serialization;
using RALROVO.Core.Threading;
using RALROVO.Core.UI;
using RALROVO.Core.Xml;
using RALROVO.SCADA.Data.BasicDPProperties.ValueProperties;
using RALROVO.SCADA.Shared;
using RALROVO.SCADA.Shared.Data;
using RALROVO.SCADA.Shared.Design;
using RALROVO.SCADA.Shared.Hierarchy;
using RALROVO.SCADA.Shared.Plugins;
using RALROVO.SCADA.Shared.Plugins.DataPoints;
using RALROVO.SCADA.Shared.Plugins.Development;
using RALROVO.SCADA.Shared.Runtime;

namespace RALROVO.SCADA.Data.BasicDPCores
{
	[SerializationGuid("25ED141E-9979-46C9-841F-2AE9683402FB")]
	public class ClientScript : DPCore
	{
		public const string CodePropertyName = "ScriptCode";

		private DPValueProperty m_Code;
		private DPValueProperty m_Output;

		public ClientScript(DataPoint parentDataPoint)
			: base(parentDataPoint)
		{}

		public override void CreateDefaultProperties(PropertyTypeSelector propertySelection)
		{
			if ((propertySelection & PropertyTypeSelector.ValueProperties) == PropertyTypeSelector.ValueProperties)
			{
				m_ParentDataPoint.AddValueProperty(new StringValueProperty(CodePropertyName, string.Empty, m_ParentDataPoint));
				m_ParentDataPoint.AddValueProperty(new StringValueProperty("Output", string.Empty, m_ParentDataPoint));
			}
		}

		/// <summary>
		/// Succeeds when either property is missing; when both exist, both must be readable as
		/// string.
		/// </summary>
		public override bool Initialize(RunCommand runCommand, IServerEnvironment serverEnvironment)
		{
			m_Code = m_ParentDataPoint.GetValueProperty(CodePropertyName);
			m_Output = m_ParentDataPoint.GetValueProperty("Output");
			return (m_Code == null || m_Output == null) || (m_Code.CanGetType(typeof(string)) && m_Output.CanGetType(typeof(string)));
		}

		/// <summary>
		/// Nothing is read or written here, so Output keeps whatever value it already holds.
		/// </summary>
		public override LocalRunResult LocalRun(ILocalRunServices localRunServices)
		{
			LocalRunResult result = new LocalRunResult();
			result.CommErrorOnOutputProperty = false;
			return result;
		}

		public override string DefaultName
		{
			get { return "clientScript"; }
		}
	}

	public class ClientScriptDescription : DPCoreDescription
	{
		public ClientScriptDescription()
			: base("Client script")
		{ }

		public override DPCore CreateInstance(params object[] creationParameters)
		{
			return new ClientScript(creationParameters[0] as DataPoint);
		}
	}
}
