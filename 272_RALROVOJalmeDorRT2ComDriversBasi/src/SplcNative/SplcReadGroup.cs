/*
 * Declares the abstract base for Splc read groups and its two kinds. A value group prepares its
 * request telegram once during Init. A diagnostics group adds no state, and the driver fills its
 * elements from its own fields.
 */
using System;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.JalmeDor.RT2Com.Shared;
using System.Collections.Generic;


namespace RALROVO.JalmeDor.RT2Com.Drivers.BasicPack.SplcNative
{
	public abstract class SplcReadGroup : ReadGroup<SplcReadElement>
	{
	#region Constructors
	public SplcReadGroup()
	{
	}
	public SplcReadGroup (TimeSpan updatePeriod)
	: base (updatePeriod)
	{
	}
	#endregion
	}


	[SerializationGuidAttribute("D404265E-8776-49E6-8A4A-05C2FE32EB54")]
	public class SplcValueReadGroup : SplcReadGroup
	{
	#region Attributes
	/// <summary>
	/// Maps each address Id to all of the group's elements that use that Id, in element order.
	/// </summary>
	internal System.Collections.Generic.Dictionary<Guid, SplcReadElement[]> m_GuidToReadElementMapping; // only for Group
	private byte[] m_PrecalculatedTelegram;
	#endregion

	internal byte[] PrecalculatedTelegram
	{
		get{ return m_PrecalculatedTelegram;}
	}

	#region Constructor
	public SplcValueReadGroup()
	{
	}

	public SplcValueReadGroup(TimeSpan updatePeriod)
	:base(updatePeriod)
	{
	}
	#endregion

	/// <summary>
	/// Each element's Id is added to the request list in element order, duplicates included. A
	/// repeated Id grows its mapped array by one: three elements with Id A give an array of length
	/// 3, with the elements in order.
	/// </summary>
	public override void Init<DT>(AsyncDriverBase baseDriver, DT parentDevice)
	{
		base.Init(baseDriver, parentDevice);

		m_GuidToReadElementMapping = new Dictionary<Guid,SplcReadElement[]> (m_ReadElements.Length);
		List<Guid> list = new List<Guid>(50);

		foreach (SplcReadElement elem in m_ReadElements)
		{
			list.Add(elem.Addr.Id);
			SplcReadElement[] multipleElementsForOneGuid;
			if (m_GuidToReadElementMapping.TryGetValue(elem.Addr.Id, out multipleElementsForOneGuid) == false)
			{
				multipleElementsForOneGuid = new SplcReadElement[1];
			}
			else
			{
				Array.Resize<SplcReadElement>(ref multipleElementsForOneGuid, multipleElementsForOneGuid.Length+1);
			}
			multipleElementsForOneGuid[multipleElementsForOneGuid.Length-1] = elem;
			m_GuidToReadElementMapping[elem.Addr.Id] = multipleElementsForOneGuid;
		}

		// The telegram is built once from the collected Ids and reused by every later read of this
		// group.
		m_PrecalculatedTelegram = Splc.Parser.CreateRequestDataRequest_CalledJustOnceDuringInitialization_AllocatesMemory(list);
	}
	}


	[SerializationGuidAttribute("8055D7E2-9798-4D8C-BD47-9D35AB67005F")]
	public class SplcDiagnosticsReadGroup : SplcReadGroup
	{
	#region Constructor
	public SplcDiagnosticsReadGroup()
	{
	}
	public SplcDiagnosticsReadGroup(TimeSpan updatePeriod)
	:base(updatePeriod)
	{
	}
	#endregion
	}
}
