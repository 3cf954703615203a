/*
 * Holds one database device's settings: the server address, the user name and password, which data
 * to request, and a time shift for requests. It also holds an optional list of conditions that can
 * mark a matched value as a communication error. ReadFrom and WriteTo store these under short
 * attribute names and then call the base class. The driver builds one client from Url and the
 * credentials, and it calls IsCommError for every element it finds a value for.
 */
using System;
using System.Collections.Generic;

using RALROVO.Core.Persistence;
using RALROVO.Core.Persistence.Serialization;

using RALROVO.Db.Server.Shared;
using RALROVO.JalmeDor.RT2Com.Shared;
using RALROVO.SCADA.Shared.Data;


namespace RALROVO.JalmeDor.RT2Com.Drivers.BasicPack.CymerexDb
{
	[SerializationGuid("C0162E58-42EA-44A9-9DA0-9A4559943872")]
	public class CymerexDbDevice : Device<CymerexDbReadGroup, CymerexDbReadElement, CymerexDbWriteElement>
	{
		#region Configuration properties

		public string Url { get; set; }
		public string UserName { get; set; }
		public string Password { get; set; }
		/// <summary>
		/// The driver passes this to GetParticularDataAsync with every request. ReadFrom uses the
		/// same default, so a missing attribute gives OutsideValues.
		/// </summary>
		public ParticularDataSpecification DataSpecification { get; set; } = ParticularDataSpecification.OutsideValues;

		/// <summary>
		/// The driver adds this to DateTime.UtcNow to get the request time. For example, a shift of
		/// -01:00 asks for data as of one hour before now.
		/// </summary>
		public TimeSpan DateTimeShift { get; set; } = TimeSpan.Zero;
		#endregion

		/// <summary>
		/// Stays null until SetCommErrorCondition or ReadFrom sets it. While it is null,
		/// IsCommError returns false, so no matched value is flagged.
		/// </summary>
		ConditionList m_ComErrorConditions;

		public CymerexDbDevice()
		{
		}
		/// <summary>
		/// Replaces any list set earlier or read from configuration.
		/// </summary>
		public void SetCommErrorCondition(ConditionOperation operation, IEnumerable<Condition> conditions)
		{
			m_ComErrorConditions = new ConditionList(operation, conditions);
		}

		/// <summary>
		/// The driver calls this after a value was matched to an element. contextData carries the
		/// time of the read cycle and the matched ValueItem, and the conditions are evaluated
		/// against them.
		/// </summary>
		internal bool IsCommError(ValueAndTimeEvalContextData contextData)
		{
			if (m_ComErrorConditions != null)
			{
				return m_ComErrorConditions.ConditionsHold(new ConditionList.EvaluationContext() { Data = contextData });
			}
			return false;
		}

		/// <summary>
		/// The device's own attributes are read before base.ReadFrom, in the same order WriteTo
		/// writes them.
		/// </summary>
		public override void ReadFrom(IReader reader)
		{
			this.Url = reader.ReadValueAsAttribute<string>("http://dev.vendor.example/rt2com", "url", string.Empty);
			this.UserName = reader.ReadValueAsAttribute<string>("http://dev.vendor.example/rt2com", "u", string.Empty);
			this.Password = reader.ReadValueAsAttribute<string>("http://dev.vendor.example/rt2com", "p", string.Empty);
			this.DataSpecification = reader.ReadValueAsAttribute<ParticularDataSpecification>("http://dev.vendor.example/rt2com", "ds", ParticularDataSpecification.OutsideValues);
			this.DateTimeShift = reader.ReadValueAsAttribute<TimeSpan>("http://dev.vendor.example/rt2com", "ts", TimeSpan.Zero);

			m_ComErrorConditions = reader.ReadObject<ConditionList>("http://dev.vendor.example/rt2com", "commErrorConditions");

			base.ReadFrom(reader);
		}

		/// <summary>
		/// Null strings are not written, so after the next ReadFrom they come back as empty
		/// strings.
		/// </summary>
		public override void WriteTo(IWriter writer)
		{
			if (this.Url != null)
			{
				writer.WriteValueAsAttribute<string>("http://dev.vendor.example/rt2com", "url", this.Url, string.Empty);
			}
			if (this.UserName != null)
			{
				writer.WriteValueAsAttribute<string>("http://dev.vendor.example/rt2com", "u", this.UserName, string.Empty);
			}
			if (this.Password != null)
			{
				writer.WriteValueAsAttribute<string>("http://dev.vendor.example/rt2com", "p", this.Password, string.Empty);
			}
			writer.WriteValueAsAttribute<ParticularDataSpecification>("http://dev.vendor.example/rt2com", "ds", this.DataSpecification, ParticularDataSpecification.OutsideValues);
			writer.WriteValueAsAttribute<TimeSpan>("http://dev.vendor.example/rt2com", "ts", this.DateTimeShift, TimeSpan.Zero);
			if (m_ComErrorConditions != null)
			{
				writer.WriteObject("http://dev.vendor.example/rt2com", "commErrorConditions", m_ComErrorConditions);
			}

			base.WriteTo(writer);
		}
	}
}
