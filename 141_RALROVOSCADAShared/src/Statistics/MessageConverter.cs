using System;
using System.Collections.Generic;
using System.Linq;
using RALROVO.SCADA.Shared.RemoteAccess;
using RALROVO.StatServer.Shared;

namespace RALROVO.SCADA.Shared.Statistics
{
	public static class MessageConverter
	{
		/// <summary>
		/// Groups records by their set of contexts, ignoring order, and gives each group one
		/// message.
		/// </summary>
		public static Message[] TransformClientMessageToServerMessage(SetStatisticRecordsRequest clientMessage, string serverId, string dataSource)
		{
			// Array keys compare by reference, which is why keys are matched by the loop below and
			// not by lookup.
			Dictionary<StatisticContext[], Message> dictionary = new Dictionary<StatisticContext[], Message>();
			// Single null element that stands for records without context; such messages get no
			// ContextData.
			StatisticContext[] defaultContext = new StatisticContext[1];
			if (clientMessage.Data != null && clientMessage.Data.Length != 0)
			{
				StatisticRecord[] data = clientMessage.Data;
				foreach (StatisticRecord statisticRecord in data)
				{
					bool flag = false;
					StatisticContext[] array = null;
					StatisticContext[] array2 = statisticRecord.Context;
					if (array2 == null || array2.Length == 0)
					{
						array2 = defaultContext;
					}
					// Each record scans all keys, so cost grows with records times distinct
					// context sets.
					foreach (StatisticContext[] key in dictionary.Keys)
					{
						// Sorting both sides by ToString makes [a, b] and [b, a] the same group.
						IOrderedEnumerable<StatisticContext> orderedEnumerable = from x in key
							orderby x.ToString()
							select x;
						IOrderedEnumerable<StatisticContext> orderedEnumerable2 = from x in array2
							orderby x.ToString()
							select x;
						if (orderedEnumerable.SequenceEqual(orderedEnumerable2))
						{
							flag = true;
							array = key;
							break;
						}
					}
					if (!flag)
					{
						dictionary.Add(array2, new Message(serverId, dataSource));
						array = array2;
						if (array2 != defaultContext)
						{
							dictionary[array].ContextData.AddRange(array2.Select((StatisticContext ctx) => new ContextData(ctx.Key, ctx.Value, ctx.IsKey)));
						}
					}
					dictionary[array].MessageData.Add(new MessageData(statisticRecord.Id, statisticRecord.Value, statisticRecord.Weight, statisticRecord.Operation));
				}
			}
			// The order of the returned messages is not guaranteed; an empty or null Data gives an
			// empty array.
			return dictionary.Values.ToArray();
		}
	}
}
