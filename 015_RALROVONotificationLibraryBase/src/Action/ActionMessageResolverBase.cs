/*
 * Expands notification message templates. ResolveBaseString expands {STARTLOOP...[body]ENDLOOP}
 * blocks once per context data item of the graph's last state. It then passes the result to Clip,
 * which substitutes loop output, group and graph properties, evaluation-context values and
 * acknowledgement codes, and shortens {STARTCLIP...[body]ENDCLIP} blocks, dropping trailing loop
 * items while an oversized clip contains loop output. ResolveDs2String replaces {DS.Group...} and
 * {DS.User...} placeholders with values looked up through a Domain2Client. ParseDynamicInput and
 * ParseParams provide the marker and parameter parsing for all of these, and
 * ValidateMessageToResolve reuses that parsing to report template errors without resolving
 * anything. One static logger, set through SetLogger, is shared by every method, and logging is
 * skipped while it is unset.
 */
#region Using Directives

using RALROVO.Domain2.ServerAccess;
using RALROVO.Domain2.Shared.DataModel;
using RALROVO.Domain2.Shared.RemoteData;
using RALROVO.NotificationLibrary.Base.Action.Data;
using RALROVO.NotificationLibrary.Shared.Action.Acknowledge;
using RALROVO.NotificationLibrary.Shared.Condition;
using RALROVO.NotificationLibrary.Shared.Data;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

#endregion

namespace RALROVO.NotificationLibrary.Base.Action
{
    public static class ActionMessageResolverBase
    {
        /// <summary>
        /// Shared by all static methods. Every log call uses ?. so nothing is logged until
        /// SetLogger has run, and a later call replaces the logger for every caller.
        /// </summary>
        private static ILogger m_Logger;

        /// <summary>
        /// Creates the shared logger with this class's type as the category.
        /// </summary>
        public static void SetLogger(ILoggerFactory loggerFactory)
        {
            m_Logger = loggerFactory.CreateLogger(typeof(ActionMessageResolverBase));
        }

        #region -- Resolving ActionMessage base --

        /// <summary>
        /// Returns the template with loops, clips and placeholders resolved. Loops are expanded
        /// here into per-item strings kept in lstOfResolvedLoops. Inserting those strings,
        /// resolving the simple placeholders and shortening clips are left to Clip, which receives
        /// resolveTextsOutsideOfLoops to call on each of its attempts.
        /// </summary>
        public static async Task<string> ResolveBaseString(string messageToResolveOriginal, ConditionEvalCtx conditionEvalContext,
            GraphStateCtx graphStateCtx, IAckCodeManager ackCodeManager, bool canBeEmpty)
        {
            // canBeEmpty only governs a null or empty template: true logs a warning and returns an
            // empty string, false logs an error and throws.
            if (String.IsNullOrEmpty(messageToResolveOriginal))
            {
                string errorText = $"ActionMessageResolverBase: Message to resolve is empty, groupId={graphStateCtx.GroupId}, graphId={graphStateCtx.GraphId}";
                if (canBeEmpty)
                {
                    m_Logger?.LogWarning(errorText);
                    return string.Empty;
                }
                else
                {
                    m_Logger?.LogError(errorText);
                    throw new Exception(errorText);
                }
            }

            //Loops
            Dictionary<string, List<string>> lstOfResolvedLoops = new Dictionary<string, List<string>>();
            // The three dictionaries are keyed by a loop's whole text, markers included. Every key
            // added to lstOfResolvedLoops also gets a skipped count and a delimiter before the
            // next loop is processed, and Clip relies on this when it indexes the delimiters.
            Dictionary<string, int> lstOfResolvedLoops_SkippedCount = new Dictionary<string, int>();
            Dictionary<string, string> lstOfResolvedLoops_Delimiters = new Dictionary<string, string>();

            // With no last state every data set below is null, so loops add no items, the
            // evaluation-context step is skipped and {ACK.CodePoint} is left unresolved.
            GraphStateCtxItem lastGraphState = graphStateCtx.GetLastGraphStateCtxItem();
            if (lastGraphState == null)
            {
                m_Logger?.LogWarning($"ResolveBaseString: lastGraphState is NULL, no points are available for resolving; groupId={graphStateCtx.GroupId}, graphId={graphStateCtx.GraphId}");
            }

            #region -- base resolverFunc --

            // Resolves everything that is not loop-specific, in a fixed order: group properties,
            // graph properties, the evaluation-context values of the last actual data item, then
            // acknowledgement codes. Clip calls it after inserting loop text, so any placeholder
            // still left in expanded loop items is also handled here, with the last actual item as
            // the point.
            Func<string, Task<string>> resolveTextsOutsideOfLoops = async (string messageToResolve) =>
            {
                //Группа и Объект
                IEnumerable<ResolverDataItem> groupResolverDataItems = graphStateCtx.GroupResolverData?.GetItems();
                // Both resolver data sets are formatted with UTC, so DateTime values are printed
                // without a time zone shift. A null data set leaves the text unchanged.
                messageToResolve = Resolve(messageToResolve, groupResolverDataItems, TimeZoneInfo.Utc);
                IEnumerable<ResolverDataItem> graphResolverDataItems = graphStateCtx.GraphResolverData?.GetItems();
                messageToResolve = Resolve(messageToResolve, graphResolverDataItems, TimeZoneInfo.Utc);

                //Параметры
                var etValues = lastGraphState?.GetCtxDataItems_Actual(graphStateCtx.ActionMessageResolver.GetConditionEvalCtxDataKey()).ToArray();
                // Only the last item of the actual data set feeds these placeholders. An empty set
                // leaves them as written.
                if (etValues != null && etValues.Length > 0)
                {
                    messageToResolve = graphStateCtx.ActionMessageResolver.ResolveEvalCtxDataItem(messageToResolve, conditionEvalContext, etValues.Last());
                }

                //AcknowledgeMessage
                messageToResolve = await ResolveAckCodes(messageToResolve, ackCodeManager, graphStateCtx.GroupId,
                    etValues != null && etValues.Length > 0 ? etValues.Last() : null, graphStateCtx.ActionMessageResolver.GetConditionEvalCtxDataKey());

                return messageToResolve;
            };

            #endregion

            //Prepair loops
            List<ResolverParsedData> lstOfLoops = ParseDynamicInput(messageToResolveOriginal, "STARTLOOP", "ENDLOOP");
            // ParseDynamicInput also returns entries without a body (no '[' before the end
            // marker); those are skipped below.
            if (lstOfLoops.Count > 0)
            {
                Dictionary<string, string> resolvedLoopsData = null;
                // End position of the latest loop with a body. It is used after the loop to
                // resolve the tail of the message that follows it.
                int lastLoopEndIndex = 0;

                foreach (ResolverParsedData loop in lstOfLoops)
                {
                    string strDelimiter = "";
                    string strDataType = "Actual";
                    int resolveLimit = int.MaxValue;
                    int skippedCount = 0;

                    if (String.IsNullOrEmpty(loop.BodyGroup) || String.IsNullOrEmpty(loop.WholeGroup))
                    {
                        continue;
                    }

                    lastLoopEndIndex = loop.WholeGroupIndex + loop.WholeGroup.Length;

                    // Identical loop texts are expanded only once. Clip's Replace then writes the
                    // same output over every copy.
                    if (lstOfResolvedLoops.ContainsKey(loop.WholeGroup))
                    {
                        continue;
                    }

                    // The entry is added before the parameters are read, so a loop with no data
                    // still ends up as an empty list and is replaced by an empty string in Clip.
                    lstOfResolvedLoops.Add(loop.WholeGroup, new List<string>());

                    //params   
                    string strParamDelimiterValue = null;
                    // Delimiter text may spell a backslash followed by n, r, t or v; these become
                    // the control characters. Without this parameter, items are joined with no
                    // separator.
                    if (TryGetParamValue(loop.ParamsParsed, "Delimiter", out strParamDelimiterValue))
                    {
                        strDelimiter = CheckAndFixSysEscSeq(strParamDelimiterValue);
                    }
                    string strParamDataTypeValue = null;
                    if (TryGetParamValue(loop.ParamsParsed, "DataType", out strParamDataTypeValue))
                    {
                        strDataType = strParamDataTypeValue;
                    }

                    string[] ctxDataItems = null;
                    // The data set name is matched case-insensitively, and an unknown name falls
                    // back to the actual set with a warning. Every case reads the same
                    // evaluation-context key.
                    switch (strDataType.ToLower())
                    {
                        case "actual":
                            ctxDataItems = lastGraphState?.GetCtxDataItems_Actual(graphStateCtx.ActionMessageResolver.GetConditionEvalCtxDataKey()).ToArray();
                            break;
                        case "old":
                            ctxDataItems = lastGraphState?.GetCtxDataItems_Old(graphStateCtx.ActionMessageResolver.GetConditionEvalCtxDataKey()).ToArray();
                            break;
                        case "added":
                            ctxDataItems = lastGraphState?.GetCtxDataItems_Added(graphStateCtx.ActionMessageResolver.GetConditionEvalCtxDataKey()).ToArray();
                            break;
                        case "removed":
                            ctxDataItems = lastGraphState?.GetCtxDataItems_Removed(graphStateCtx.ActionMessageResolver.GetConditionEvalCtxDataKey()).ToArray();
                            break;
                        case "lastoper":
                            ctxDataItems = lastGraphState?.GetCtxDataItems_LastOper(graphStateCtx.ActionMessageResolver.GetConditionEvalCtxDataKey()).ToArray();
                            break;
                        default:
                            m_Logger?.LogWarning($"Not supported parametr of loop: {strDataType}, actual data set selected");
                            ctxDataItems = lastGraphState?.GetCtxDataItems_Actual(graphStateCtx.ActionMessageResolver.GetConditionEvalCtxDataKey()).ToArray();
                            break;
                    }

                    string strParamLimitValue = null;
                    // Limit must parse as a non-negative integer; otherwise the default of
                    // int.MaxValue stays and every item is expanded. Limit=0 expands none and
                    // counts all items as skipped.
                    if (TryGetParamValue(loop.ParamsParsed, "Limit", out strParamLimitValue))
                    {
                        int intValue = 0;
                        if (int.TryParse(strParamLimitValue, out intValue) && intValue >= 0)
                        {
                            resolveLimit = intValue;
                        }
                        else
                        {
                            m_Logger?.LogWarning($"Not supported parametr of limit: {strParamLimitValue}, default limit is set");
                        }
                    }

                    // A loop with no items records zero skipped items, and neither BeforeLoopStart
                    // nor AfterLoopFinish is called for it.
                    if (ctxDataItems != null && ctxDataItems.Length > 0)
                    {
                        // BeforeLoopStart returns replacements for this loop's items. The
                        // dictionary is kept after the loop so the tail step can reuse the last
                        // one.
                        resolvedLoopsData = graphStateCtx.ActionMessageResolver.BeforeLoopStart(conditionEvalContext, ctxDataItems);

                        // The replacements are applied to the template text from its start to the
                        // end of this loop. loop.BodyGroup was captured at parse time, so the
                        // per-item bodies below are not affected.
                        messageToResolveOriginal = ResolveAllUpToIndex(messageToResolveOriginal, resolvedLoopsData, loop.WholeGroupIndex + loop.WholeGroup.Length);

                        for (int i = 0; i < ctxDataItems.Length; i++)
                        {
                            // Items past the limit are only counted, and the count later fills
                            // {LOOP.SkippedCount}. Example: 5 items with Limit=3 expand items 0 to
                            // 2 and give skippedCount=2.
                            if (i >= resolveLimit)
                            {
                                skippedCount++;
                                continue;
                            }

                            string resolvedPoint = ctxDataItems[i];
                            // Each item expands the raw body: acknowledgement codes for this point
                            // first, then the resolver's evaluation-context values for it, then
                            // the 1-based {LOOP.Index}, so item 0 prints 1.
                            string messageToResolve = await ResolveAckCodes(loop.BodyGroup, ackCodeManager, graphStateCtx.GroupId,
                                resolvedPoint, graphStateCtx.ActionMessageResolver.GetConditionEvalCtxDataKey());
                            messageToResolve = graphStateCtx.ActionMessageResolver.ResolveEvalCtxDataItem(messageToResolve, conditionEvalContext, resolvedPoint);
                            messageToResolve = messageToResolve.Replace("{LOOP.Index}", (i + 1).ToString());
                            // Clips inside the body are shortened per item here, so the inserted
                            // item text carries no clip markers.
                            lstOfResolvedLoops[loop.WholeGroup].Add(ClipSimpleText(messageToResolve));

                            resolvedPoint = null;
                        }

                        // Called once per loop that had items, after its last item, pairing with
                        // the BeforeLoopStart call above.
                        graphStateCtx.ActionMessageResolver.AfterLoopFinish();
                    }
                    else
                    {
                        m_Logger?.LogWarning($"Graph have not data in context {graphStateCtx.ActionMessageResolver.GetConditionEvalCtxDataKey()}, data set: {strDataType}");
                    }

                    lstOfResolvedLoops_SkippedCount[loop.WholeGroup] = skippedCount;
                    lstOfResolvedLoops_Delimiters[loop.WholeGroup] = strDelimiter;

                    ctxDataItems = null;
                    strDelimiter = null;
                    strDataType = null;
                }

                // The replacements of the last loop that had items are applied from the end of the
                // last parsed loop to the end of the string. When no loop had items,
                // resolvedLoopsData is null and nothing changes.
                messageToResolveOriginal = ResolveAllUpToIndex(messageToResolveOriginal, resolvedLoopsData, lastLoopEndIndex, int.MaxValue);

                resolvedLoopsData = null;
            }

            // Clip inserts the loop output and resolves the rest. It may also remove items from
            // the lists in lstOfResolvedLoops when clips are too long.
            return await Clip(messageToResolveOriginal, lstOfResolvedLoops, lstOfResolvedLoops_SkippedCount, lstOfResolvedLoops_Delimiters, resolveTextsOutsideOfLoops);
        }

        /// <summary>
        /// Builds the final message in rounds, each starting again from the template text: a round
        /// fills {LOOP.SkippedCount}, inserts the joined loop items, runs
        /// resolveTextsOutsideOfLoops and unwraps clips that fit. If a clip is still longer than
        /// its MaxLength and contains a loop's joined text, that loop loses its last item, its
        /// skipped count grows by one, and another round runs. It stops when no clip is oversized,
        /// when a round leaves the length unchanged, or when no loop has two or more items. The
        /// last two cases cut the remaining clips to MaxLength.
        /// </summary>
        private static async Task<string> Clip(string messageToResolveOriginal,
            Dictionary<string, List<string>> lstOfResolvedLoops, Dictionary<string, int> lstOfResolvedLoops_SkippedCount,
            Dictionary<string, string> lstOfResolvedLoops_Delimiters, Func<string, Task<string>> resolveTextsOutsideOfLoops)
        {
            // Positions of every {LOOP.SkippedCount} in the template. Each gets one slot in
            // skippedCountPlacements holding its count and the loop key it belongs to, or null.
            List<int> sequesedLoops = AllIndexesOf(messageToResolveOriginal, "{LOOP.SkippedCount}");
            List<Tuple<int, string>> skippedCountPlacements = new List<Tuple<int, string>>(sequesedLoops.Select(x => (Tuple<int, string>)null));
            for (int i = 0; i < sequesedLoops.Count; i++)
            {
                int skippedCountIndex = sequesedLoops[i];

                if (lstOfResolvedLoops != null && lstOfResolvedLoops.Count > 0)
                {
                    bool found = false;
                    // A placeholder is tied to a loop whose text is found before it. When several
                    // loops qualify, the last one enumerated wins.
                    foreach (var resolvedLoop in lstOfResolvedLoops) //try to find previous loop (search by index)
                    {
                        if (messageToResolveOriginal.IndexOf(resolvedLoop.Key) < skippedCountIndex)
                        {
                            if (lstOfResolvedLoops_SkippedCount.ContainsKey(resolvedLoop.Key))
                            {
                                found = true;
                                skippedCountPlacements[i] = new Tuple<int, string>(lstOfResolvedLoops_SkippedCount[resolvedLoop.Key], resolvedLoop.Key);
                            }
                        }
                    }
                    //give it to the first loop
                    if (!found)
                    {
                        // When no loop precedes the placeholder, the first recorded loop is used,
                        // or a count of 0 with no key when none were recorded. With no loops at
                        // all the slot stays null and prints as 0.
                        if (lstOfResolvedLoops_SkippedCount == null || lstOfResolvedLoops_SkippedCount.Count == 0)
                        {
                            skippedCountPlacements[i] = new Tuple<int, string>(0, null); //default value
                        }
                        else
                        {
                            var first = lstOfResolvedLoops_SkippedCount.First();
                            skippedCountPlacements[i] = new Tuple<int, string>(first.Value, first.Key);
                        }
                    }
                }
            }

            string lastResolvedMessage = string.Empty;
            while (true)
            {
                // Each round starts again from the template, so the counts and shortened item
                // lists from the previous round are applied fresh.
                string messageToResolve = messageToResolveOriginal;
                foreach (Tuple<int, string> skippedCountPlacement in skippedCountPlacements)
                {
                    // Each Replace with count 1 fills the first placeholder still present, so slot
                    // i lands on the i-th placeholder in the template.
                    messageToResolve = new Regex("{LOOP.SkippedCount}").Replace(messageToResolve, (skippedCountPlacement?.Item1 ?? 0).ToString(), 1);
                }

                //Loops (only resolved)
                Dictionary<string, string> lstOfResolvedLoops_Replacement = new Dictionary<string, string>();
                // lstOfResolvedLoops_Replacement keeps each loop's joined text so the reduction
                // step can test whether an oversized clip contains it. Example: items 'a', 'b',
                // 'c' with delimiter ', ' become 'a, b, c'.
                foreach (var resolvedLoop in lstOfResolvedLoops)
                {
                    string loopData = string.Join(lstOfResolvedLoops_Delimiters[resolvedLoop.Key], resolvedLoop.Value);
                    lstOfResolvedLoops_Replacement[resolvedLoop.Key] = loopData;
                    messageToResolve = messageToResolve.Replace(resolvedLoop.Key, loopData);
                }

                //Clip etc resolve
                messageToResolve = await resolveTextsOutsideOfLoops(messageToResolve);

                //Clip simple text
                var lstOfClips = ParseClip(messageToResolve);
                // Clips are split into two kinds. Those whose body already fits MaxLength lose
                // their markers now, and oversized ones are kept for reduction.
                var lstOfClips_NotSimple = new List<Tuple<ResolverParsedData, string, int>>();
                foreach (var clip in lstOfClips)
                {
                    if (clip.Item1.BodyGroup.Length > clip.Item3)
                    {
                        lstOfClips_NotSimple.Add(clip);
                    }
                    else
                    {
                        messageToResolve = messageToResolve.Replace(clip.Item1.WholeGroup, ClipSimpleText(clip));
                    }
                }

                bool retrunFinalTemplate = false;

                if (lstOfClips_NotSimple.Count == 0)
                {
                    //all clips are resolved
                    return messageToResolve;
                }

                // A round whose result is as long as the previous round's means the last reduction
                // freed nothing, so further rounds would not progress. lastResolvedMessage starts
                // empty, so the first round passes this check unless the message is empty.
                if (messageToResolve.Length == lastResolvedMessage.Length)
                {
                    retrunFinalTemplate = true;
                }
                else if ((lstOfResolvedLoops.Count == 0 ||
                        (lstOfResolvedLoops.Count > 0 && lstOfResolvedLoops.All(x => x.Value.Count() < 2))))
                {
                    // When no loop can lose another item, shortening cannot continue.
                    retrunFinalTemplate = true;
                }

                // Giving up: every remaining clip, oversized ones included, is cut to its
                // MaxLength with its Replacement text.
                if (retrunFinalTemplate)
                {
                    //clear rest of placeholders and return as is
                    foreach (var clip in ParseClip(messageToResolve))
                    {
                        messageToResolve = messageToResolve.Replace(clip.Item1.WholeGroup, ClipSimpleText(clip));
                    }
                    return messageToResolve;
                }

                //----- reduce big Clip
                lastResolvedMessage = messageToResolve;

                // For each oversized clip, loops are tried from the last enumerated back to the
                // first. The first loop whose joined text lies inside the clip body and still has
                // two or more items loses its last item, so at most one item is removed per clip
                // per round. Example: a clip with MaxLength=10 around 'a, b, c, d' drops 'd' in
                // this round, and the next round retests 'a, b, c'.
                foreach (var clip in lstOfClips_NotSimple)
                {
                    for (int i = lstOfResolvedLoops.Count - 1; i >= 0; i--)
                    {
                        var resolvedLoop = lstOfResolvedLoops.ElementAt(i);
                        if (lstOfResolvedLoops_Replacement.ContainsKey(resolvedLoop.Key) && clip.Item1.BodyGroup.Contains(lstOfResolvedLoops_Replacement[resolvedLoop.Key]))
                        {
                            if (resolvedLoop.Value.Count > 1)
                            {
                                //reduce last
                                resolvedLoop.Value.RemoveAt(resolvedLoop.Value.Count - 1);
                                //move skipped counter
                                Tuple<int, string> skippedCountPlacement = skippedCountPlacements.FirstOrDefault(x => x.Item2 == resolvedLoop.Key);
                                // A loop whose count no placeholder shows still loses the item;
                                // only the counter update is skipped.
                                if (skippedCountPlacement == null)
                                {
                                    break;
                                }
                                // Tuples are immutable, so a new one with the count raised by one
                                // replaces the first slot tied to this loop. Other placeholders of
                                // the same loop keep their old count.
                                skippedCountPlacements[skippedCountPlacements.IndexOf(skippedCountPlacement)] = new Tuple<int, string>(skippedCountPlacement.Item1 + 1, skippedCountPlacement.Item2);
                                break;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Unwraps or shortens every clip found in a text. Repeated identical clips are computed
        /// once, and Replace handles all their copies. Text without clips comes back unchanged.
        /// </summary>
        private static string ClipSimpleText(string messageToResolve)
        {
            Dictionary<string, string> replacementData = new Dictionary<string, string>();
            foreach (var clip in ParseClip(messageToResolve))
            {
                var parsedClip = clip.Item1;
                if (!replacementData.ContainsKey(parsedClip.WholeGroup))
                {
                    replacementData[parsedClip.WholeGroup] = ClipSimpleText(clip);
                }
            }

            foreach (var replacement in replacementData)
            {
                messageToResolve = messageToResolve.Replace(replacement.Key, replacement.Value);
            }

            return messageToResolve;
        }

        /// <summary>
        /// Item1 is the parsed clip, Item2 its replacement text and Item3 its MaxLength. A body
        /// that fits is returned as is, which removes the clip markers when the caller replaces the
        /// whole group with it.
        /// </summary>
        private static string ClipSimpleText(Tuple<ResolverParsedData, string, int> parsedClip)
        {
            string replacement = parsedClip.Item2;
            int maxLength = parsedClip.Item3;
            string bodyMessage = parsedClip.Item1.BodyGroup;
            if (bodyMessage.Length > maxLength)
            {
                // The result is maxLength long, including the replacement, unless the replacement
                // alone is longer. Example: a 30-character body, MaxLength=10 and "..." give the
                // first 7 characters plus "...". A replacement longer than maxLength is returned
                // on its own.
                bodyMessage = bodyMessage.Substring(0, Math.Max(0, maxLength - replacement.Length)) + replacement;
            }

            return bodyMessage;
        }

        /// <summary>
        /// Returns one (clip, replacement, maxLength) tuple per clip with a non-empty body. Clips
        /// without a body are left out, so their markers stay in the text.
        /// </summary>
        private static List<Tuple<ResolverParsedData, string, int>> ParseClip(string messageToResolve)
        {
            List<Tuple<ResolverParsedData, string, int>> lstReplacedClips = new List<Tuple<ResolverParsedData, string, int>>();

            List<ResolverParsedData> lstClip = ParseDynamicInput(messageToResolve, "STARTCLIP", "ENDCLIP");
            if (lstClip.Count > 0)
            {
                foreach (ResolverParsedData clip in lstClip)
                {
                    string replacementValue = String.Empty;
                    // With these defaults (no replacement text and no length limit), a clip
                    // without parameters is simply unwrapped.
                    int maxLength = Int32.MaxValue;

                    if (!String.IsNullOrEmpty(clip.BodyGroup) && !String.IsNullOrEmpty(clip.WholeGroup))
                    {
                        string strParamReplacementValue = null;
                        if (TryGetParamValue(clip.ParamsParsed, "Replacement", out strParamReplacementValue))
                        {
                            replacementValue = strParamReplacementValue;
                        }

                        //Clip MaxLength param
                        string strParamMaxLengthValue = null;
                        // An invalid or negative MaxLength is logged and ignored rather than
                        // failing the message.
                        if (TryGetParamValue(clip.ParamsParsed, "MaxLength", out strParamMaxLengthValue))
                        {
                            int intValue = 0;
                            if (int.TryParse(strParamMaxLengthValue, out intValue) && intValue >= 0)
                            {
                                maxLength = intValue;
                            }
                            else
                            {
                                m_Logger?.LogWarning($"Not supported parametr of maxLength: {strParamMaxLengthValue}, default maxLength is set");
                            }
                        }

                        lstReplacedClips.Add(new Tuple<ResolverParsedData, string, int>(clip, replacementValue, maxLength));
                    }
                }
            }

            return lstReplacedClips;
        }

        #endregion

        #region -- Resolving concrete templates --

        /// <summary>
        /// Replaces {name} for each resolver item in all occurrences. DateTime values are converted
        /// from UTC to timeZoneInfo (local time when it is null) and formatted as dd.MM.yyyy
        /// HH:mm:ss. Other values use ToString, and a null value writes the text 'null'.
        /// </summary>
        private static string Resolve(string messageToResolve, IEnumerable<ResolverDataItem> resolverItems, TimeZoneInfo timeZoneInfo)
        {
            if (resolverItems != null)
            {
                foreach (var item in resolverItems)
                {
                    // The doubled braces in the interpolation give literal braces, so the pattern
                    // is the name wrapped in { and }. Because the name is used as a
                    // regular-expression pattern, metacharacters in it keep their regex meaning.
                    Regex replacer = new Regex($"{{{item.PropertyNameWithPrefix}}}");
                    string propertyValueToResolve = null;
                    if (item.PropertyValue != null)
                    {
                        if (item.PropertyType == typeof(DateTime) || item.PropertyType == typeof(DateTime?))
                        {
                            propertyValueToResolve = TimeZoneInfo.ConvertTimeFromUtc((DateTime)item.PropertyValue, timeZoneInfo ?? TimeZoneInfo.Local).ToString("dd.MM.yyyy HH:mm:ss");
                        }
                        else
                        {
                            propertyValueToResolve = item.PropertyValue.ToString();
                        }
                    }
                    messageToResolve = replacer.Replace(messageToResolve, propertyValueToResolve ?? "null");
                }
            }

            return messageToResolve;
        }

        /// <summary>
        /// Replaces {ACK.CodeGroup} with the group's code and {ACK.CodePoint} with the code for
        /// pointId, asking ackCodeManager once for each placeholder kind that appears. With a null
        /// pointId the point placeholder stays in the text, so a later call that has a point can
        /// still fill it.
        /// </summary>
        private static async Task<string> ResolveAckCodes(string messageToResolve, IAckCodeManager ackCodeManager, Guid groupId, string pointId, string conditionEvalCtxDataKey)
        {
            string groupPlaceholder = "{ACK.CodeGroup}";
            if (messageToResolve.Contains(groupPlaceholder))
            {
                AckMessageCode groupAckMessageCode = await ackCodeManager.GetAckMessageCode(groupId, null, conditionEvalCtxDataKey);
                messageToResolve = messageToResolve.Replace(groupPlaceholder, groupAckMessageCode.Code);
            }

            string pointPlaceholder = "{ACK.CodePoint}";
            if (messageToResolve.Contains(pointPlaceholder) && pointId != null)
            {
                AckMessageCode pointAckMessageCode = await ackCodeManager.GetAckMessageCode(groupId, pointId, conditionEvalCtxDataKey);
                messageToResolve = messageToResolve.Replace(pointPlaceholder, pointAckMessageCode.Code);
            }

            return messageToResolve;
        }

        /// <summary>
        /// Turns a backslash followed by n, r, t or v in parameter text into newline, carriage
        /// return, tab or vertical tab.
        /// </summary>
        private static string CheckAndFixSysEscSeq(string inputString)
        {
            return inputString.Replace("\\n", "\n").Replace("\\r", "\r").Replace("\\t", "\t").Replace("\\v", "\v");
        }

        #endregion

        #region -- Resolving Domain2 --

        /// <summary>
        /// Resolves DS2 placeholders with UserInfoBase data. A user is looked up by Id or by fully
        /// qualified name and must come back as exactly one match with Result 0. A group expands to
        /// the selector's value for each member, joined with delimiter. A failed lookup logs and
        /// returns null, which removes the placeholder.
        /// </summary>
        public static async Task<string> ResolveDs2String(Domain2Client domain2Client, AuthRequest domain2Credentials, string inputString, string delimiter, Func<UserInfoBase, string> propertyToResolveSelector)
        {
            return await ResolveDs2String_INTERNAL(inputString, async (userGuid, userFullName) =>
            {
                string strToResolve = null;
                GetUserBaseInfoRequest getUserBaseInfoRequest = new GetUserBaseInfoRequest()
                {
                    AppId = domain2Credentials.AppId,
                    Guid = userGuid != Guid.Empty ? userGuid : (Guid?)null,
                    Filter = String.IsNullOrEmpty(userFullName) ? null : new List<KeyValuePair<string, object>>()
                    {
                        new KeyValuePair<string, object>("UserInfoBaseData.FullyQualifiedName", userFullName),
                    },
                };
                // Every request carries the raw auth info of the given credentials.
                getUserBaseInfoRequest.SetAuthInfoRaw(domain2Credentials.GetAuthInfoRaw());
                GetUserBaseInfoResponse getUserBaseInfoResponse = await domain2Client.GetUserBaseInfoAsync(getUserBaseInfoRequest);

                UserInfoBase[] userInfos = getUserBaseInfoResponse?.GetUserInfo(null);
                if (getUserBaseInfoResponse.GlobalResult?.Result == 0 && userInfos != null && userInfos.Length == 1)
                {
                    strToResolve = propertyToResolveSelector(userInfos[0]);
                }
                else
                {
                    m_Logger?.LogError($"DS2 user resolving error (UserInfoBase): Result={getUserBaseInfoResponse.GlobalResult?.Result.ToString() ?? "null"}; ResultStr={getUserBaseInfoResponse.GlobalResult?.ResultStr ?? "null"}; UsersCount={(userInfos == null ? "null" : userInfos.Length.ToString())}; Source={(userGuid == Guid.Empty ? userFullName : userGuid.ToString())}; ResolveTemplates:{inputString}");
                }

                return strToResolve;
            }, async (groupGuid, groupFullName) =>
            {
                string strToResolve = null;
                IEnumerable<UserInfoBase> groupUsersFlatList = await GetGroupUsersFlatList(domain2Client, domain2Credentials, groupGuid, groupFullName);
                if (groupUsersFlatList != null && groupUsersFlatList.Count() > 0)
                {
                    strToResolve = String.Join(delimiter, groupUsersFlatList.Select(u => propertyToResolveSelector(u)));
                }
                else
                {
                    m_Logger?.LogError($"DS2 user resolving error (UserInfoBase) - group has not users: Source={(groupGuid == Guid.Empty ? groupFullName : groupGuid.ToString())}; ResolveTemplates:{inputString}");
                }

                return strToResolve;
            });
        }

        /// <summary>
        /// Works like the UserInfoBase overload but uses UserInfoFull. Each group member triggers
        /// its own GetUserFullInfo request, members whose full info is not found are logged and
        /// left out of the joined list, and userInfoFullParams sets whether device and metadata
        /// info are included.
        /// </summary>
        public static async Task<string> ResolveDs2String(Domain2Client domain2Client, AuthRequest domain2Credentials, string inputString, string delimiter, UserInfoFullForResolvingRequestParams userInfoFullParams, Func<UserInfoFull, string> propertyToResolveSelector)
        {
            return await ResolveDs2String_INTERNAL(inputString, async (userGuid, userFullName) =>
            {
                string strToResolve = null;

                UserInfoFull userInfoFull = await GetUserInfoFull(domain2Client, domain2Credentials, userGuid, userFullName, userInfoFullParams);

                if (userInfoFull != null)
                {
                    strToResolve = propertyToResolveSelector(userInfoFull);
                }
                else
                {
                    m_Logger?.LogError($"DS2 user resolving error (UserInfoFull) - user not found: Source={(userGuid == Guid.Empty ? userFullName : userGuid.ToString())}; ResolveTemplates:{inputString}");
                }

                return strToResolve;
            }, async (groupGuid, groupFullName) =>
            {
                string strToResolve = null;
                IEnumerable<UserInfoBase> groupUsersFlatList = await GetGroupUsersFlatList(domain2Client, domain2Credentials, groupGuid, groupFullName);
                if (groupUsersFlatList != null && groupUsersFlatList.Count() > 0)
                {
                    List<UserInfoFull> usersFull = new List<UserInfoFull>();

                    foreach (UserInfoBase userInfoBase in groupUsersFlatList)
                    {
                        // Each member is fetched by Guid alone, with a null name.
                        UserInfoFull userInfoFull = await GetUserInfoFull(domain2Client, domain2Credentials, userInfoBase.Guid.Value, null, userInfoFullParams);
                        if (userInfoFull != null)
                        {
                            usersFull.Add(userInfoFull);
                        }
                        else
                        {
                            m_Logger?.LogError($"DS2 user resolving error (UserInfoFull) - UserFullInfo not found for user: Source={(!userInfoBase.Guid.HasValue ? "NULL" : userInfoBase.Guid.ToString())}; ResolveTemplates:{inputString}");
                        }
                    }

                    strToResolve = String.Join(delimiter, usersFull.Select(uf => propertyToResolveSelector(uf)));
                }
                else
                {
                    m_Logger?.LogError($"DS2 user resolving error (UserInfoFull) - group has not users: Source={(groupGuid == Guid.Empty ? groupFullName : groupGuid.ToString())}; ResolveTemplates:{inputString}");
                }

                return strToResolve;
            });
        }

        /// <summary>
        /// Group placeholders are resolved before user placeholders. Then runs of ';' are
        /// collapsed, since removed placeholders can leave adjacent separators. Example: 'a;;;b'
        /// becomes 'a;;b' on the first pass, because Replace works on non-overlapping pairs, and
        /// 'a;b' on the second; the loop stops on the next pass when nothing changes.
        /// </summary>
        private static async Task<string> ResolveDs2String_INTERNAL(string inputString, Func<Guid, string, Task<string>> userToStringToResolve, Func<Guid, string, Task<string>> groupToStringToResolve)
        {
            Regex regex = new Regex("{DS.Group(.*?)}");
            inputString = await ResolveDs2String_INTERNAL(inputString, regex, groupToStringToResolve);

            regex = new Regex("{DS.User(.*?)}");
            inputString = await ResolveDs2String_INTERNAL(inputString, regex, userToStringToResolve);

            string lastReplacedString = string.Empty;
            string search2 = new string(new char[] { ';', ';' });
            while (lastReplacedString != inputString)
            {
                lastReplacedString = inputString;
                inputString = inputString.Replace(search2, ";");
            }

            return inputString;
        }

        /// <summary>
        /// Handles each match of one placeholder kind. Matches with an unparsable Id, an empty Name
        /// or neither parameter are logged and left in the text. A null or empty resolver result
        /// removes the placeholder; otherwise the value is written in. Replace changes every copy
        /// of the same placeholder text, so a later identical match finds nothing to replace but is
        /// still looked up.
        /// </summary>
        private static async Task<string> ResolveDs2String_INTERNAL(string inputString, Regex regex, Func<Guid, string, Task<string>> objectToStringToResolve)
        {
            List<Tuple<Group, bool, Guid, bool, string>> parsedResults = ParseDs2String(inputString, regex);
            foreach (var parsedResult in parsedResults)
            {
                if (parsedResult.Item2 && parsedResult.Item3 == Guid.Empty)
                {
                    m_Logger?.LogError($"Id {parsedResult.Item1.Value} can not be parsed to Guid in inputString={inputString}");
                    continue;
                }
                if (parsedResult.Item4 && String.IsNullOrEmpty(parsedResult.Item5))
                {
                    m_Logger?.LogError($"Fullname {parsedResult.Item1.Value} is empty in inputString={inputString}");
                    continue;
                }
                if (!parsedResult.Item2 && !parsedResult.Item4)
                {
                    m_Logger?.LogError($"Param Name or ID not found in inputString={inputString}");
                    continue;
                }

                string strToResolve = await objectToStringToResolve(parsedResult.Item3, parsedResult.Item5);
                if (String.IsNullOrEmpty(strToResolve))
                {
                    m_Logger?.LogError($"Object data to resolve not found: {inputString}; objectId={(parsedResult.Item3 == Guid.Empty ? parsedResult.Item5 : parsedResult.Item3.ToString())}; ResolveTemplates:{inputString}");
                    inputString = inputString.Replace(parsedResult.Item1.Value, string.Empty);
                }
                else
                {
                    inputString = inputString.Replace(parsedResult.Item1.Value, strToResolve);
                }
            }

            return inputString;
        }

        /// <summary>
        /// Looks up the group by Guid when it is not empty and by fully qualified name when one is
        /// given. The group is accepted only if the call succeeds with exactly one group that
        /// carries domain info, and its members are then requested with that group's domain and
        /// Guid. Returns null when the group is not found or the member call reports a non-zero
        /// result.
        /// </summary>
        private static async Task<IEnumerable<UserInfoBase>> GetGroupUsersFlatList(Domain2Client domain2Client, AuthRequest domain2Credentials, Guid groupGuid, string groupFullName)
        {
            UserInfoBase[] groupUsers_Flat = null;

            GetGroupInfoRequest getGroupInfoRequest = new GetGroupInfoRequest()
            {
                AppId = domain2Credentials.AppId,
                Guid = groupGuid != Guid.Empty ? groupGuid : (Guid?)null,
                Filter = String.IsNullOrEmpty(groupFullName) ? null : new List<KeyValuePair<string, object>>()
                {
                    new KeyValuePair<string, object>("GroupDetail.FullyQualifiedName", groupFullName),
                },
                IncludingDomainInfo = true,
            };
            getGroupInfoRequest.SetAuthInfoRaw(domain2Credentials.GetAuthInfoRaw());
            GetGroupInfoResponse getGroupInfoResponse = await domain2Client.GetGroupInfoAsync(getGroupInfoRequest);

            GroupInfo[] groupInfos = getGroupInfoResponse?.GetGroupInfo(null);
            GroupInfo groupInfo = null;
            if (getGroupInfoResponse.GlobalResult?.Result == 0 && groupInfos != null && groupInfos.Length == 1)
            {
                if (groupInfos[0].DomainInfoRole?.DomainInfo != null)
                {
                    groupInfo = groupInfos[0];
                }
            }

            if (groupInfo == null)
            {
                m_Logger?.LogError($"GroupInfo not found: Result={getGroupInfoResponse.GlobalResult?.Result.ToString() ?? "null"}; ResultStr={getGroupInfoResponse.GlobalResult?.ResultStr ?? "null"}; GroupsCount={(groupInfos == null ? "null" : groupInfos.Length.ToString())}; Source={(groupGuid == Guid.Empty ? groupFullName : groupGuid.ToString())}");
            }
            else
            {
                GetGroupUsersAndGroupsRequest getGroupUsersAndGroupsRequest = new GetGroupUsersAndGroupsRequest()
                {
                    AppId = domain2Credentials.AppId,
                    Domain = groupInfo.DomainInfoRole.DomainInfo.Guid.Value,
                    Guid = groupInfo.Guid.Value,
                    ResultType = 1,
                };
                getGroupUsersAndGroupsRequest.SetAuthInfoRaw(domain2Credentials.GetAuthInfoRaw());
                GetGroupUsersAndGroupsResponse getGroupUsersAndGroupsResponse = await domain2Client.GetGroupUsersAndGroupsAsync(getGroupUsersAndGroupsRequest);

                groupUsers_Flat = getGroupUsersAndGroupsResponse?.GetUsers(null);

                // A non-zero result discards any users the response carried.
                if (getGroupUsersAndGroupsResponse.GlobalResult?.Result != 0)
                {
                    m_Logger?.LogError($"GetGroupUsersAndGroups return error: Result={getGroupUsersAndGroupsResponse.GlobalResult?.Result.ToString() ?? "null"}; ResultStr={getGroupUsersAndGroupsResponse.GlobalResult?.ResultStr ?? "null"}; Source={(groupGuid == Guid.Empty ? groupFullName : groupGuid.ToString())}");
                    groupUsers_Flat = null;
                }
            }

            return groupUsers_Flat;
        }

        /// <summary>
        /// Fetches one user's full info by Guid and/or fully qualified name. It is returned only
        /// when the call succeeds with exactly one match; otherwise the method logs and returns
        /// null. A null userInfoFullParams sends both include flags as null.
        /// </summary>
        private static async Task<UserInfoFull> GetUserInfoFull(Domain2Client domain2Client, AuthRequest domain2Credentials, Guid userGuid, string userFullName, UserInfoFullForResolvingRequestParams userInfoFullParams)
        {
            GetUserFullInfoRequest getUserFullInfoRequest = new GetUserFullInfoRequest()
            {
                AppId = domain2Credentials.AppId,
                Guid = userGuid != Guid.Empty ? userGuid : (Guid?)null,
                Filter = String.IsNullOrEmpty(userFullName) ? null : new List<KeyValuePair<string, object>>()
                {
                    new KeyValuePair<string, object>("UserInfoBaseData.FullyQualifiedName", userFullName),
                },
                IncludingDeviceInfo = userInfoFullParams?.IncludingDeviceInfo,
                IncludingMetadataInfo = userInfoFullParams?.IncludingMetadataInfo,
            };
            getUserFullInfoRequest.SetAuthInfoRaw(domain2Credentials.GetAuthInfoRaw());
            GetUserFullInfoResponse getUserFullInfoResponse = await domain2Client.GetUserFullInfoAsync(getUserFullInfoRequest);

            UserInfoFull[] userInfoFulls = getUserFullInfoResponse?.GetUserInfoFull(null);

            if (getUserFullInfoResponse.GlobalResult?.Result == 0 && userInfoFulls != null && userInfoFulls.Length == 1)
            {
                return userInfoFulls[0];
            }
            else
            {
                m_Logger?.LogError($"UserInfoFull not found: Result={(getUserFullInfoResponse.GlobalResult == null ? "null" : getUserFullInfoResponse.GlobalResult.Result.ToString())}; ResultStr={(getUserFullInfoResponse.GlobalResult == null ? "null" : getUserFullInfoResponse.GlobalResult.ResultStr)}; UsersCount={(userInfoFulls == null ? "null" : userInfoFulls.Length.ToString())}; Source={(userGuid == Guid.Empty ? userFullName : userGuid.ToString())}");
            }

            return null;
        }

        private static List<Tuple<Group, bool, Guid, bool, string>> ParseDs2String(string inputString, Regex regex)
        {
            List<Tuple<Group, bool, Guid, bool, string>> lstReplacedClips = new List<Tuple<Group, bool, Guid, bool, string>>();

            MatchCollection mc = regex.Matches(inputString);
            foreach (Match m in mc)
            {
                bool isIdGroup = false;
                Guid id = Guid.Empty;
                bool isNameGroup = false;
                string name = string.Empty;

                if (m.Groups != null && m.Groups.Count > 1)
                {
                    Group wholeGroup = m.Groups[0];

                    Dictionary<string, string> parsedParams = ParseParams(m.Groups[1].Value);

                    string itemValue;
                    if (TryGetParamValue(parsedParams, "Id", out itemValue))
                    {
                        isIdGroup = true;
                        Guid.TryParse(itemValue, out id);
                    }
                    else if (TryGetParamValue(parsedParams, "Name", out itemValue))
                    {
                        isNameGroup = true;
                        name = itemValue;
                    }

                    lstReplacedClips.Add(new Tuple<Group, bool, Guid, bool, string>(wholeGroup, isIdGroup, id, isNameGroup, name));
                }
            }

            return lstReplacedClips;
        }

        #endregion

        #region -- Parsing  --

        public static Dictionary<string, string> ParseParams(string paramsPartOfMessage)
        {
            Dictionary<string, string> paramsParsedDirty = new Dictionary<string, string>();

            Regex regexFull = new Regex("@(.*?)=#(.*?)#");
            MatchCollection mcFull = regexFull.Matches(paramsPartOfMessage);
            if (mcFull.Count > 0)
            {
                foreach (Match m in mcFull)
                {
                    if (m.Groups != null && m.Groups.Count > 1)
                    {
                        Group wholeGroup = m.Groups[0];
                        Group paramValue = m.Groups[1];
                        Group paramTemplateId = m.Groups.Count > 2 ? m.Groups[2] : null;

                        paramsParsedDirty.Add(paramValue.Value, paramTemplateId?.Value);

                        paramsPartOfMessage = paramsPartOfMessage.Replace(wholeGroup.Value, string.Empty);
                    }
                }
            }

            // A flag here is '@' followed by letters and digits; a lone '@' gives an empty name.
            Regex regexOnlyValue = new Regex("[\b@][a-zA-Z0-9]*");
            mcFull = regexOnlyValue.Matches(paramsPartOfMessage);
            if (mcFull.Count > 0)
            {
                foreach (Match m in mcFull)
                {
                    if (m.Groups != null && m.Groups.Count > 0)
                    {
                        var matchValue = m.Groups[0].Value;
                        var paramName = matchValue.Replace("@", "");
                        paramsParsedDirty.Add(paramName, null);

                        paramsPartOfMessage = paramsPartOfMessage.Replace(matchValue, string.Empty);
                    }
                }
            }

            return paramsParsedDirty;
        }

        /// <summary>
        /// Returns true whenever the name is present. A flag stored with a null value comes back as
        /// an empty string, so callers tell absent from present-but-empty only by the return value.
        /// </summary>
        public static bool TryGetParamValue(Dictionary<string, string> parsedParams, string paramName, out string paramValue)
        {
            paramValue = null;

            if (parsedParams.ContainsKey(paramName))
            {
                paramValue = parsedParams[paramName] ?? String.Empty;
                return true;
            }

            return false;
        }

        public static List<int> AllIndexesOf(string inputString, string searchString)
        {
            return AllIndexesOf(inputString, searchString, Int32.MaxValue);
        }

        /// <summary>
        /// Returns the start of each non-overlapping occurrence, searching on from the end of the
        /// previous one. It stops at the first occurrence past upToIndex; one exactly at upToIndex
        /// is kept. Example: 'aaaa' and 'aa' give 0 and 2.
        /// </summary>
        public static List<int> AllIndexesOf(string inputString, string searchString, int upToIndex)
        {
            List<int> allIndexesOf = new List<int>();
            int searchIndex = 0;
            while (true)
            {
                searchIndex = inputString.IndexOf(searchString, searchIndex);
                if (searchIndex == -1 || searchIndex > upToIndex)
                {
                    break;
                }

                allIndexesOf.Add(searchIndex);
                searchIndex += searchString.Length;
            }

            return allIndexesOf;
        }

        /// <summary>
        /// Replaces only the first occurrence; text without it is returned unchanged.
        /// </summary>
        public static string ReplaceFirst(string text, string search, string replace)
        {
            int pos = text.IndexOf(search);
            if (pos < 0)
            {
                return text;
            }
            return text.Substring(0, pos) + replace + text.Substring(pos + search.Length);
        }

        public static string ResolveAllUpToIndex(string inputString, Dictionary<string, string> stringsToResolve, int maxIndex)
        {
            return ResolveAllUpToIndex(inputString, stringsToResolve, 0, maxIndex);
        }

        /// <summary>
        /// Keys are applied one after another, so text written by one value can be matched by a
        /// later key. maxIndex is checked against positions in the string as it changes, not in the
        /// string passed in.
        /// </summary>
        public static string ResolveAllUpToIndex(string inputString, Dictionary<string, string> stringsToResolve, int startIndex, int maxIndex)
        {
            if (stringsToResolve != null && stringsToResolve.Count > 0)
            {
                foreach (var stringToResolve in stringsToResolve)
                {
                    int lastFirstIndex = inputString.IndexOf(stringToResolve.Key, startIndex);
                    // The loop stops when the key is no longer found, or when it
                    // first shows up at or after maxIndex. ReplaceFirst always replaces the first
                    // match in the whole string, even one before startIndex. Example:
                    // startIndex=10 with a match at 3 and at 12 replaces the one at 3.
                    while (lastFirstIndex >= 0 && lastFirstIndex < maxIndex)
                    {
                        inputString = ReplaceFirst(inputString, stringToResolve.Key, stringToResolve.Value);
                        lastFirstIndex = inputString.IndexOf(stringToResolve.Key, startIndex);
                    }
                }
            }

            return inputString;
        }

        /// <summary>
        /// One parsed marker block from ParseDynamicInput. Start and End hold the normalized
        /// markers, such as '{STARTLOOP' and ']ENDLOOP}'. WholeGroup runs from the start marker
        /// through the end marker, ParamsGroup lies between the start marker and the first '[', and
        /// BodyGroup lies between that '[' and the end marker. ParamsGroup and BodyGroup stay null
        /// when no '[' comes before the end marker.
        /// </summary>
        public class ResolverParsedData
        {
            public string Start;
            public string End;

            public string WholeGroup;
            public int WholeGroupIndex;
            public string ParamsGroup;
            public int ParamsGroupIndex;
            public Dictionary<string, string> ParamsParsed;
            public string BodyGroup;
            public int BodyGroupIndex;

            /// <summary>
            /// ParamsParsed starts empty, so a block without parameters can be queried without a
            /// null check.
            /// </summary>
            public ResolverParsedData()
            {
                ParamsParsed = new Dictionary<string, string>();
            }
        }

        public static List<ResolverParsedData> ParseDynamicInput(string inputString, string startString, string endString)
        {
            List<ResolverParsedData> lstReplacedClips = new List<ResolverParsedData>();

            // The GUID text stands in for an escaped "\[" while scanning, so an escaped bracket is
            // not taken as the split between params and body; it is put back as "\[" in the whole,
            // params and body groups. Every index is taken from the substituted text, so it can
            // differ from the caller's string when "\[" occurs before it.
            string specialEscapeSequenceForReplace = new Guid("{D5013BEB-E165-44FF-84D6-1CB2B38D2B0E}").ToString();
            inputString = inputString.Replace("\\[", specialEscapeSequenceForReplace);

            // Markers are normalized: 'STARTLOOP' becomes '{STARTLOOP' and 'ENDLOOP' becomes
            // ']ENDLOOP}'. The ']' is always added, so the body ends right before the end keyword.
            if (!startString.StartsWith("{"))
            {
                startString = "{" + startString;
            }

            if (!endString.EndsWith("}"))
            {
                endString = endString + "}";
            }

            endString = "]" + endString;  //not an option!!!

            List<int> startLoopIndexes = AllIndexesOf(inputString, startString);
            foreach (int startLoopIndex in startLoopIndexes)
            {
                ResolverParsedData repalcedData = new ResolverParsedData();
                repalcedData.Start = startString;
                repalcedData.End = endString;

                // Two starts before a single end both pair with that end, which gives overlapping
                // entries. ValidateMessageToResolve detects this by comparing marker counts and
                // spans.
                int endLoopIndex = inputString.IndexOf(endString, startLoopIndex);
                if (endLoopIndex > 0)
                {
                    repalcedData.WholeGroup = inputString.Substring(startLoopIndex, endLoopIndex + endString.Length - startLoopIndex).Replace(specialEscapeSequenceForReplace, "\\[");
                    repalcedData.WholeGroupIndex = startLoopIndex;

                    // The first '[' after the start splits params from body; an escaped '\[' was
                    // substituted above and does not count. When no '[' comes before the end
                    // marker, only WholeGroup is set.
                    int splitIndex = inputString.IndexOf("[", startLoopIndex);
                    if (splitIndex > 0 && splitIndex < endLoopIndex)
                    {
                        int paramIndex = startLoopIndex + startString.Length;
                        if (paramIndex == splitIndex)
                        {
                            repalcedData.ParamsGroup = String.Empty;
                        }
                        else
                        {
                            repalcedData.ParamsGroup = inputString.Substring(paramIndex, splitIndex - paramIndex).Replace(specialEscapeSequenceForReplace, "\\[");
                            repalcedData.ParamsParsed = ParseParams(repalcedData.ParamsGroup);
                        }
                        repalcedData.ParamsGroupIndex = paramIndex;
                        splitIndex++;

                        // splitIndex now points just past the '[', and the body ends before the
                        // ']' of the end marker.
                        repalcedData.BodyGroup = inputString.Substring(splitIndex, endLoopIndex - splitIndex).Replace(specialEscapeSequenceForReplace, "\\[");
                        repalcedData.BodyGroupIndex = splitIndex;
                    }

                    lstReplacedClips.Add(repalcedData);
                }
            }

            return lstReplacedClips;
        }

        /// <summary>
        /// Checks a template without resolving it. It returns false when any rule fails and joins
        /// all error texts with '; '. A null template is valid, and loops is then left null;
        /// otherwise loops receives every parsed loop, bodyless ones included. The two local
        /// functions write to the captured success and errorTexts.
        /// </summary>
        public static bool ValidateMessageToResolve(string messageToResolveToValidate, out string errorText, out List<ResolverParsedData> loops)
        {
            bool success = true;
            List<string> errorTexts = new List<string>();
            string messageToResolveToValidateForSearches = new Guid("{5F8F87AF-0912-4FF1-A7B6-5DA1AB908443}").ToString();

            loops = null; //out parameter
            errorText = string.Empty;

            if (messageToResolveToValidate == null)
            {
                return success;
            }

            //Checking centains
            Action<string> funcNoSutchThigsInsideClipOrLoop = (string inputString) =>
            {
                //clip!!! cheking
                var clips = ParseDynamicInput(inputString, "STARTCLIP", "ENDCLIP");
                // Checks the clips in one text: start markers, end markers and parsed clips must
                // have equal counts, only Replacement and MaxLength are allowed as parameters,
                // MaxLength must be a non-negative integer, and no clip may start inside another
                // clip. It runs on each loop body and on the message with loops cut out.
                var clipStartIndexes = ActionMessageResolverBase.AllIndexesOf(inputString, "{STARTCLIP");
                var clipEndIndexes = ActionMessageResolverBase.AllIndexesOf(inputString, "]ENDCLIP}");
                if (clipStartIndexes.Count != clipEndIndexes.Count || clips.Count != clipStartIndexes.Count)
                {
                    success = false;
                    errorTexts.Add("Clip validating error");
                }
                foreach (var clip in clips)
                {
                    if (clip.ParamsParsed.Any(x => !(new string[] { "Replacement", "MaxLength" }).Contains(x.Key)))
                    {
                        success = false;
                        errorTexts.Add($"Clip contains unsupported params");
                    }

                    string tempString = null;
                    if (TryGetParamValue(clip.ParamsParsed, "MaxLength", out tempString))
                    {
                        int intValue = 0;
                        if (!int.TryParse(tempString, out intValue) || intValue < 0)
                        {
                            success = false;
                            errorTexts.Add($"Clip param 'MaxLength' has unsupported value");
                        }
                    }

                    if (clips.Any(y => y.WholeGroupIndex > clip.WholeGroupIndex && y.WholeGroupIndex < (clip.WholeGroupIndex + clip.WholeGroup.Length)))
                    {
                        success = false;
                        errorTexts.Add($"Clip contains another clip");
                    }
                }

                return;
            };

            // Applies the same three rejection rules as the DS2 resolver, so a placeholder that
            // passes here is not skipped during resolution for bad parameters. It is run on the
            // whole template, loops included.
            Action<string, Regex> funcDS2Validation = (string inputString, Regex regex) =>
            {
                List<Tuple<Group, bool, Guid, bool, string>> parsedResults = ParseDs2String(inputString, regex);
                foreach (var parsedResult in parsedResults)
                {
                    if (parsedResult.Item2 && parsedResult.Item3 == Guid.Empty)
                    {
                        success = false;
                        errorTexts.Add("DS2 Guid not parsed: " + parsedResult.Item1.Value);
                        continue;
                    }
                    if (parsedResult.Item4 && String.IsNullOrEmpty(parsedResult.Item5))
                    {
                        success = false;
                        errorTexts.Add("DS2 FullName not found: " + parsedResult.Item1.Value);
                        continue;
                    }
                    if (!parsedResult.Item2 && !parsedResult.Item4)
                    {
                        success = false;
                        errorTexts.Add("DS2 Id or FullName not found: " + inputString);
                        continue;
                    }
                }
            };

            // Copy of the template in which each loop's whole text is replaced by a fixed GUID
            // string, so clips outside loops are checked without seeing loop bodies.
            string messageToResolveWithoutlLoops = messageToResolveToValidate;

            //Loops
            var loopsData = ParseDynamicInput(messageToResolveToValidate, "STARTLOOP", "ENDLOOP");
            loops = loopsData; //out parameter
            // Marker counts catch unbalanced and overlapping loops, since ParseDynamicInput pairs
            // several starts with one end and drops starts that have no end.
            var loopStartIndexes = ActionMessageResolverBase.AllIndexesOf(messageToResolveToValidate, "{STARTLOOP");
            var loopEndIndexes = ActionMessageResolverBase.AllIndexesOf(messageToResolveToValidate, "]ENDLOOP}");
            if (loopStartIndexes.Count != loopEndIndexes.Count || loopsData.Count != loopStartIndexes.Count)
            {
                success = false;
                errorTexts.Add("Loop validating error");
            }
            foreach (var loopData in loopsData)
            {
                // A loop without a body gets no further checks and stays in the text used for the
                // outer clip check.
                if (loopData.BodyGroup == null)
                {
                    success = false;
                    errorTexts.Add($"Loop body not found");
                    continue;
                }

                if (loopData.ParamsParsed.Any(x => !(new string[] { "Delimiter", "DataType", "Limit" }).Contains(x.Key)))
                {
                    success = false;
                    errorTexts.Add($"Loop contains unsupported params");
                }

                string tempString = null;
                if (TryGetParamValue(loopData.ParamsParsed, "DataType", out tempString))
                {
                    // DataType is compared case-sensitively here, while ResolveBaseString
                    // lowercases it before matching.
                    if (!(new string[] { "Actual", "Old", "Added", "Removed", "LastOper" }).Contains(tempString))
                    {
                        success = false;
                        errorTexts.Add($"Loop param 'DataType' has unsupported value");
                    }
                }

                tempString = null;
                if (TryGetParamValue(loopData.ParamsParsed, "Limit", out tempString))
                {
                    int intValue = 0;
                    if (!int.TryParse(tempString, out intValue) || intValue < 0)
                    {
                        success = false;
                        errorTexts.Add($"Loop param 'Limit' has unsupported value");
                    }
                }

                // {LOOP.SkippedCount} is filled only outside loop bodies, by Clip.
                if (loopData.BodyGroup.Contains("{LOOP.SkippedCount}"))
                {
                    success = false;
                    errorTexts.Add($"Loop body contains {{LOOP.SkippedCount}}");
                }

                // Nesting here means any other loop starting inside this loop's whole text.
                if (loops.Any(y => y.WholeGroupIndex > loopData.WholeGroupIndex && y.WholeGroupIndex < (loopData.WholeGroupIndex + loopData.WholeGroup.Length)))
                {
                    success = false;
                    errorTexts.Add($"Loop contains another loop");
                }

                funcNoSutchThigsInsideClipOrLoop(loopData.BodyGroup);

                //cut all loops
                messageToResolveWithoutlLoops = messageToResolveWithoutlLoops.Replace(loopData.WholeGroup, messageToResolveToValidateForSearches);
            }

            //{LOOP.Index}
            var loopItemIndexes = ActionMessageResolverBase.AllIndexesOf(messageToResolveToValidate, "{LOOP.Index}");
            foreach (var loopItemIndex in loopItemIndexes)
            {
                // Every {LOOP.Index} must lie within some loop body; the first one outside adds
                // one error and ends this check. Positions here come from the template as passed,
                // while BodyGroupIndex comes from ParseDynamicInput's substituted text.
                if (!loopsData.Any(l => l.BodyGroup != null && l.BodyGroupIndex <= loopItemIndex && (l.BodyGroupIndex + l.BodyGroup.Length) > loopItemIndex))
                {
                    success = false;
                    errorTexts.Add($"{{LOOP.Index}} is outside of loop");
                    break;
                }
            }

            //Checking centains
            funcNoSutchThigsInsideClipOrLoop(messageToResolveWithoutlLoops);

            //DS2 CHECKING
            funcDS2Validation(messageToResolveToValidate, new Regex("{DS.Group(.*?)}"));
            funcDS2Validation(messageToResolveToValidate, new Regex("{DS.User(.*?)}"));

            errorText = string.Join("; ", errorTexts);

            return success;
        }

        #endregion
    }
}
