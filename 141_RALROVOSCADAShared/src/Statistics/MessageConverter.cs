/*
 * Turns a client statistics request into server messages, one per distinct record context, where
 * contexts match as sets regardless of order. Each record is added as MessageData to its group's
 * message, and a new group's context entries become its ContextData once. Records with a null or
 * empty context share one default group whose message gets no ContextData, and with no records no
 * message is made.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RALROVO.SCADA.Shared.RemoteAccess;
using RALROVO.StatServer.Shared;

namespace RALROVO.SCADA.Shared.Statistics
{
	public static class MessageConverter
	{
		public static Message[] TransformClientMessageToServerMessage(SetStatisticRecordsRequest clientMessage, string serverId, string dataSource)
		{
			// Keyed by array reference, so groups are found by the manual scan below rather than
			// by the dictionary's own equality.
			Dictionary<StatisticContext[], Message> messagesByContext = new Dictionary<StatisticContext[], Message>();
			StatisticContext[] defaultContext = new StatisticContext[1];
			if (clientMessage.Data != null && clientMessage.Data.Length != 0)
			{
				StatisticRecord[] data = clientMessage.Data;
				foreach (StatisticRecord statisticRecord in data)
				{
					bool found = false;
					StatisticContext[] groupKey = null;
					StatisticContext[] context = statisticRecord.Context;
					if (context == null || context.Length == 0)
					{
						context = defaultContext;
					}
					foreach (StatisticContext[] key in messagesByContext.Keys)
					{
						// Both sides are sorted by ToString before SequenceEqual, so [A,B] and
						// [B,A] land in one group, whose ContextData keeps the first record's
						// order.
						IOrderedEnumerable<StatisticContext> sortedKey = from x in key
							orderby x.ToString()
							select x;
						IOrderedEnumerable<StatisticContext> sortedContext = from x in context
							orderby x.ToString()
							select x;
						if (sortedKey.SequenceEqual(sortedContext))
						{
							found = true;
							groupKey = key;
							break;
						}
					}
					if (!found)
					{
						messagesByContext.Add(context, new Message(serverId, dataSource));
						groupKey = context;
						if (context != defaultContext)
						{
							messagesByContext[groupKey].ContextData.AddRange(context.Select((StatisticContext ctx) => new ContextData(ctx.Key, ctx.Value, ctx.IsKey)));
						}
					}
					messagesByContext[groupKey].MessageData.Add(new MessageData(statisticRecord.Id, statisticRecord.Value, statisticRecord.Weight, statisticRecord.Operation));
				}
			}
			return dictionary.Values.ToArray();
		}
	}
}
