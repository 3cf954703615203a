/*
 * Provides the shared state and persistence for value-initializing actions. That state is the name
 * of the target value property, whether the value arrives as an interactive parameter, and the
 * fixed value used otherwise. Derived classes such as the TimeSpan variant read these fields when
 * they execute. This base only stores, exposes and serializes them, and reports itself as a
 * non-server property.
 */
using System;
using RALROVO.SCADA.Shared.Data;
using RALROVO.SCADA.Shared.Events;
using RALROVO.Core.Validation;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.Core.Utility;
using RALROVO.Core.Access.Authentication;

namespace RALROVO.SCADA.Data.BasicDPProperties.ActionProperties
{
	/// <summary>
	/// Datovy bod - základní akciní vlastnost - co se stane pri zpracovani "inicializoval" z planovaciho systemu
	/// </summary>
	public abstract class ValueInitActionPropertyBase<T> : DPActionProperty
	{
		private const string NsBasicProps = "http://dev.jalmedor.eu/scada/basic-props";

		protected string m_TargetPropertyName;

		/// <summary>
		/// Priznak pro načtení parametru z pracovní stanice(true) nebo pro načtení parametru z planovacího systému (false)
		/// </summary>
		protected bool m_InteractiveValueInput;

		/// <summary>
		/// Hodnota, která se vyplní v případě načtení parametru z planovacího systému
		/// </summary>
		protected T m_NonInteractiveValue;


		public T NonInteractiveValue
		{
			get { return m_NonInteractiveValue; }
			set	{ m_NonInteractiveValue = value; }
		}

 		public bool InteractiveValueInput
 		{
			get { return m_InteractiveValueInput; }
			set { m_InteractiveValueInput = value; }
		}

		public string TargetPropertyName
		{
			get { return m_TargetPropertyName; }
			set { m_TargetPropertyName = value; }
		}


		#region Constructor

		/// <summary>
		/// Targets the property named Output. m_InteractiveValueInput stays false and
		/// m_NonInteractiveValue stays default(T) until they are set or read.
		/// </summary>
		public ValueInitActionPropertyBase(string name, DataPoint parentDataPoint)
			: base(name, parentDataPoint)
		{
			m_TargetPropertyName = @"Output";
		}

		public ValueInitActionPropertyBase(string name, string targetPropertyName, bool interactiveValueInput, T nonInteractiveValue, DataPoint parentDataPoint)
			: base(name, parentDataPoint)
		{
			m_TargetPropertyName = targetPropertyName;
			m_InteractiveValueInput = interactiveValueInput;
			this.m_NonInteractiveValue = nonInteractiveValue;
		}

		#endregion

		public override bool IsServerProperty
		{
			get { return false; }
		}

 		#region Serializable Members

		/// <summary>
		/// The defaults here differ from the short constructor: a missing interactive element reads
		/// as true, a missing value as default(T), and a missing target as Output. Elements are
		/// read after the base content and in the same order WriteContent writes them.
		/// </summary>
		protected override void ReadContent_AlreadyLockedBySyncLockForDPPropertyAccess(IReader reader)
		{
			base.ReadContent_AlreadyLockedBySyncLockForDPPropertyAccess(reader);

			this.m_InteractiveValueInput = reader.ReadValueAsElement(NsBasicProps, "interactive", true); 
   			this.m_NonInteractiveValue = reader.ReadValueAsElement(NsBasicProps, "nonInteractiveValue", default(T));
			this.m_TargetPropertyName = reader.ReadValueAsElement(NsBasicProps, "target", "Output").InternSafe();
		}

		protected override void WriteContent_AlreadyLockedBySyncLockForDPPropertyAccess(IWriter writer)
		{
			base.WriteContent_AlreadyLockedBySyncLockForDPPropertyAccess(writer);

			writer.WriteValueAsElement(NsBasicProps, "interactive", m_InteractiveValueInput);
 			writer.WriteValueAsElement(NsBasicProps, "nonInteractiveValue", m_NonInteractiveValue);
			writer.WriteValueAsElement(NsBasicProps, "target", m_TargetPropertyName);
		}
		#endregion
	}
}
