/*
 * Describes a single outgoing message reaction: its channel kind, enable condition, message
 * template and recipients. On the first state-2 pass after state 1 or 3, Action rebuilds
 * Recipients from the orchestrator's domain users and groups listed in GroupOrUserIds.
 * GetRecipient then streams the explicit To address, wrapped as a user entry for channels that use
 * it, followed by those recipients. The static ReactCounter is shared by every instance and is
 * incremented by ReactionComplexInst to build unique part ids.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using RALROVO.JalmeDor.Domain.Shared.RemoteAccess;

namespace RALROVO.AlarmServer.Messaging.EngineV2.EvaluationParts
{
    public class ReactionSend : CompositionPart
    {
        public enum SendKind {Sms, Mail, Skype, Twitter, TelrirelWs}
        public SendKind Kind {get; set;}

        /// <summary>
        /// Static, so one counter serves all instances; each id built from it uses the value from
        /// before the increment.
        /// </summary>
        public static long ReactCounter;
        public List<Guid> GroupOrUserIds = new List<Guid>();
        public string EnableCondition {get; set;}

        public bool DefaultMessageTemplate = true;
        public string MessageTemplate = String.Empty;

        public List<UserInfo> Recipients = new List<UserInfo>();
        public string To;

        public string PreferredChannel;

        /// <summary>
        /// Armed in states 1 and 3 and cleared on the first state-2 pass, so recipients are
        /// resolved once per entry into state 2.
        /// </summary>
        private bool m_JustStart = true;

        public ReactionSend(string id) : base(id)
        {
        }

        public ReactionSend()
        {
        }

        /// <summary>
        /// An iterator: nothing runs, including the unknown-kind exception, until the result is
        /// enumerated.
        /// </summary>
        public IEnumerable<UserInfo> GetRecipient()
        {
            switch (Kind)
            {
                case SendKind.Sms:
                    // A null or empty To is not yielded.
                    if (!string.IsNullOrEmpty(To))
                    {
                        // The single To value fills both phone fields.
                        yield return new UserInfo { TelephoneNumber1 = To, TelephoneNumber2 = To };
                    }
                    foreach (var recp in Recipients)
                    {
                        yield return recp;
                    }
                    break;

                case SendKind.Mail:
                    if (!string.IsNullOrEmpty(To))
                    {
                        yield return new UserInfo { Email1 = To, Email2 = To };
                    }
                    foreach (var recp in Recipients)
                    {
                        yield return recp;
                    }
                    break;

                case SendKind.Skype:
                    if (!string.IsNullOrEmpty(To))
                    {
                        yield return new UserInfo { Skype = To };
                    }
                    foreach (var recp in Recipients)
                    {
                        yield return recp;
                    }
                    break;

                // Twitter and TelrirelWs ignore To and yield only the resolved recipients.
                case SendKind.Twitter:
                    
                    foreach (var recp in Recipients)
                    {
                        yield return recp;
                    }
                    break;

                case SendKind.TelrirelWs:
                    
                    foreach (var recp in Recipients)
                    {
                        yield return recp;
                    }
                    break;
                default:
                    throw new ArgumentException("Unknown reaction kind send");
            }
        }

        public override int Action(int i)      
        {
            switch (ParentEvaluation.CurrentState)
            {
                case 1:
                    m_JustStart = true;
                    break;
                case 2:
                    if (m_JustStart)
                    {
                        m_JustStart = false;
                        // Cleared before the lookup so that recipients from an earlier resolution
                        // do not pile up.
                        Recipients.Clear();
                        var engine = ParentEvaluation.GetEnginePartByName<EngineOrchestrator>("orchestrator");
                        if (GroupOrUserIds.Count > 0)
                        {
                            foreach (var grOrUsrId in GroupOrUserIds)
                            {
                                // Each id is tried as a user first, and as a group only if no user
                                // matches. Ids matching neither are skipped. Nothing is
                                // deduplicated, so a user listed directly and also through a group
                                // appears twice.
                                var userInfo = engine.DomainUsers.Find(x => x.Id == grOrUsrId);
                                if (userInfo != null)
                                {
                                    Recipients.Add(userInfo);
                                }
                                else
                                {
                                    var groupInfo = engine.DomainGroups.Find(x => x.Id == grOrUsrId);
                                    if (groupInfo != null)
                                    {
                                        Recipients.AddRange(groupInfo.Members);
                                    }
                                }

                            }
                        }
                    }
                    break;
                case 3:
                    m_JustStart = true;
                    break;
            }
            return base.Action(i);
        }
    }
}
