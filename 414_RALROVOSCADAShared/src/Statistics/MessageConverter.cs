/*
 * Converts a client statistics request into server messages, one per distinct set of contexts,
 * each created by the statistics service. Context sets are compared without regard to order, using
 * their string forms. Records with no contexts share one message that carries no context data. The
 * static licence check field is created when the class is first initialised.
 */
using RALROVO.Core.License;
using RALROVO.SCADA.Shared.RemoteAccess;
using RALROVO.StatServer.Shared;
using System.Collections.Generic;
using System.Linq;

namespace RALROVO.SCADA.Shared.Statistics
{
    public static class MessageConverter
    {
        private static AutoLicenceCheck m_LicenceCheck = new AutoLicenceCheck();

        public static Message[] TransformClientMessageToServerMessage(SetStatisticRecordsRequest clientMessage, IStatisticsService statisticsService)
        {
            if (clientMessage == null || statisticsService == null)
            {
                // A null request or a null service gives an empty array rather than null.
                return new Message[0];
            }
            var messages = new Dictionary<StatisticContext[], Message>();
            // One shared one-slot array stands for "no contexts". It becomes the dictionary key
            // for every record without contexts, so all of them fall into one message.
            var noContexts = new StatisticContext[1];
            if (clientMessage.Data != null && clientMessage.Data.Length > 0)
            {
                const StatisticContext[] noContextsKey = null;
                foreach (var data in clientMessage.Data)
                {
                    bool found = false;
                    StatisticContext[] foundKey = noContextsKey;

                    var contexts = data.Context;
                    if (contexts == null || contexts.Length == 0)
                    {
                        contexts = noContexts;
                    }
                    // The dictionary compares array keys by reference, so equal sets are found by
                    // this manual scan. Example: contexts [A,B] and [B,A] sort to the same
                    // sequence and share one message.
                    foreach (var key in messages.Keys)
                    {
                        if (key.OrderBy(x => x.ToString()).SequenceEqual(contexts.OrderBy(x => x.ToString())))
                        {
                            found = true;
                            foundKey = key;
                            break;
                        }
                    }
                    if (!found)
                    {
                        messages.Add(contexts, statisticsService.CreateNewMessage(false));
                        foundKey = contexts;
                        // The shared no-context message is given no context data.
                        if (contexts != noContexts)
                        {
                            messages[foundKey].ContextData.AddRange(contexts.Select(ctx => new ContextData(ctx.Key, ctx.Value, ctx.IsKey)));
                        }
                    }
                    // Each record becomes one MessageData in its group's message, in input order.
                    messages[foundKey].MessageData.Add(new MessageData(data.Id, data.Value, data.Weight, data.Operation, null));
                }
            }
            return messages.Values.ToArray();
        }
    }
}
