/*
 * Defines a data-point action that carries a user script's source text and persists it, plus the
 * description that creates instances from a name and a parent data point. Its default execution
 * returns Nothing and requests no parameter. ScriptSource exposes the stored text read-only, and
 * ReadContent and WriteContent round-trip it alongside the base content.
 */
using System;
using RALROVO.SCADA.Shared.Data;
using RALROVO.Core.Validation;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.Core.Access.Authentication;
using RALROVO.SCADA.Shared.Events;
using RALROVO.SCADA.Shared.Plugins.DPProperties;


namespace RALROVO.SCADA.Data.BasicDPProperties.ActionProperties
{
	/// <summary>
	/// Datovy bod - akcni vlastnost - spusteni uzivatelskeho skriptu
	/// </summary>
	[SerializationGuid("CDF110AA-A02E-46CB-AE7C-ACDAA0109395")]
	public class UserScriptActionProperty : DPActionProperty
	{
		private const string NsBasicProps = "http://dev.jalmedor.eu/scada/basic-props";

  		/// <summary>
  		/// Stays null when built by the two constructors without a script, until ReadContent fills
  		/// it.
  		/// </summary>
  		private string m_ScriptSource;

  		public string ScriptSource { get { return m_ScriptSource; } }
  	

		public UserScriptActionProperty(DataPoint parentDataPoint)
			: this("???", parentDataPoint)
		{
		}

		public UserScriptActionProperty(string name, DataPoint parentDataPoint)
			: base(name, parentDataPoint)
		{
		}

		public UserScriptActionProperty(string name, string scriptSource, DataPoint parentDataPoint)
			: base(name, parentDataPoint)
		{
			m_ScriptSource = scriptSource;
		}

		public override bool IsServerProperty
		{
			get { return false; }
		}

		public override ActionParameterSerializationWrapper CreateActionParameterWrapper()
		{
			return null;
		}

		/// <summary>
		/// Returns ExecuteActionResult.Nothing without touching the script or writing a log entry.
		/// </summary>
		public override ExecuteActionResult ExecuteActionInDefaultManner(ActionParameterSerializationWrapper parameter, Core.Access.Authentication.PrincipalBase principal, IEventSystemRegister eventSystems)
		{
			return ExecuteActionResult.Nothing;
		}

		#region DPActionProperty Members

		public override string DefaultName
		{
			get { return @"userScriptAction"; }
		}
		#endregion

		#region Serializable Members

		/// <summary>
		/// The base content is read first and the script element after it, matching the order
		/// WriteContent uses. A missing scriptSource element reads as an empty string.
		/// </summary>
		protected override void ReadContent_AlreadyLockedBySyncLockForDPPropertyAccess(IReader reader)
		{
			base.ReadContent_AlreadyLockedBySyncLockForDPPropertyAccess(reader);

			m_ScriptSource = reader.ReadValueAsElement<string>(NsBasicProps, "scriptSource", ""); 
		}

		protected override void WriteContent_AlreadyLockedBySyncLockForDPPropertyAccess(IWriter writer)
		{
			base.WriteContent_AlreadyLockedBySyncLockForDPPropertyAccess(writer);

			writer.WriteValueAsElement(NsBasicProps, "scriptSource", m_ScriptSource);
		}
 		#endregion
	}


	/// <summary>
	/// Popis akcni property "uzivatelsky skript"
	/// </summary>
	public class UserScriptActionPropertyDescription : DPPropertyDescription
	{
		#region Constructor
		
		public UserScriptActionPropertyDescription() : base("User script") { }
		
		#endregion
		#region DPPropertyDescription Implementation
		
		public override bool IsActionProperty { get { return true; } }

		public override DPProperty CreateInstance(params object[] creationParameters) 
		{
			// Uses the two-argument constructor, so a newly created instance has no script source.
			return new UserScriptActionProperty((string)creationParameters[0], (DataPoint)creationParameters[1]);
		}
		
		#endregion
	}

}
