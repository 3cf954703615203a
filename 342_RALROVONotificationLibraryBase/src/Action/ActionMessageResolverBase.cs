/*
 * Expands message templates into final text by replacing placeholders with values from a graph
 * state context, custom values, acknowledge codes and directory users or groups. ResolveBaseString
 * first substitutes custom values. It then expands each {STARTLOOP ...[body]ENDLOOP} block once
 * per data item and hands the result to Clip. Clip merges the loop output back into the text,
 * resolves everything outside the loops through the ResolveMessageString callback, and cuts
 * {STARTCLIP ...[body]ENDCLIP} blocks, dropping loop items and retrying while a clip is still too
 * long. ParseDynamicInput, ParseParams and TryGetParamValue are the shared parsers;
 * ValidateMessageToResolve checks a template with the same parsers, and the ResolveDs2String
 * overloads fill {DS.Group ...} and {DS.User ...} from a Domain2Client.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Group = System.Text.RegularExpressions.Group;
using System.Threading.Tasks;
using RALROVO.Domain2.Shared.DataModel;
using RALROVO.Domain2.ServerAccess;
using RALROVO.Domain2.Shared.RemoteData;
using RALROVO.NotificationLibrary.Base.Action.Data;
using RALROVO.NotificationLibrary.Shared.Action.Acknowledge;
using RALROVO.NotificationLibrary.Shared.Condition;
using RALROVO.NotificationLibrary.Shared.Data;
using Microsoft.Extensions.Logging;

namespace RALROVO.NotificationLibrary.Base.Action
{
    /// <summary>
    /// Stateless apart from the one logger field, which is shared by every caller in the process.
    /// </summary>
    public static class ActionMessageResolverBase
    {
        /// <summary>
        /// Null until SetLogger runs; every log call goes through ?. so logging is silently skipped
        /// before that.
        /// </summary>
        private static ILogger m_Logger;

        /// <summary>
        /// Replaces the shared logger for all later calls from any thread or caller.
        /// </summary>
        public static void SetLogger(ILoggerFactory loggerFactory)
        {
            m_Logger = loggerFactory.CreateLogger(typeof(ActionMessageResolverBase));
        }

        /// <summary>
        /// Returns the resolved text. canBeEmpty only decides what happens to a null or empty
        /// template. isMessagePreview is passed unchanged to the ack code manager. An empty string
        /// also comes back when the template has loops but none of them found data.
        /// </summary>
        public static async Task<string> ResolveBaseString(
            string messageToResolveOriginal,
            ConditionEvalCtx conditionEvalContext,
            GraphStateCtx graphStateCtx,
            IAckCodeManager ackCodeManager,
            bool canBeEmpty,
            bool isMessagePreview = false)
        {
            #region init + some basic logging

            // graphStateCtx is read to build the message, so it must not be null even for an empty
            // template. With canBeEmpty the result is a warning and an empty string; otherwise the
            // error is logged and a plain Exception is thrown.
            if (string.IsNullOrEmpty(messageToResolveOriginal))
            {
                string errorMsg = $"ActionMessageResolverBase: Message to resolve is empty, groupId={graphStateCtx.GroupId}, graphId={graphStateCtx.GraphId}";

                if (canBeEmpty)
                {
                    m_Logger?.LogWarning(errorMsg);

                    return string.Empty;
                }

                m_Logger?.LogError(errorMsg);

                throw new Exception(errorMsg);
            }

            // All three maps are keyed by the whole loop text, markers included. Two loops with
            // identical text share one entry and are resolved only once, and Clip later replaces
            // both with the same output.
            Dictionary<string, List<string>> lstOfResolvedLoops = new Dictionary<string, List<string>>();
            Dictionary<string, int> lstOfResolvedLoops_SkippedCount = new Dictionary<string, int>();
            Dictionary<string, string> lstOfResolvedLoops_Delimiters = new Dictionary<string, string>();

            // This last item is the only source of point data. A null item is allowed, but then
            // loops find no data and point placeholders outside loops stay unresolved.
            GraphStateCtxItem lastGraphState = graphStateCtx.GetLastGraphStateCtxItem();

            if (lastGraphState == null)
            {
                m_Logger?.LogWarning($"ResolveBaseString: lastGraphState is NULL, no points are available for resolving; groupId={graphStateCtx.GroupId}, graphId={graphStateCtx.GraphId}");
            }

            #endregion init + some basic logging

            // Passed to Clip as the resolver for text outside loops and called there once per
            // round. It works in a fixed order: group data, graph data, the last actual item, then
            // ack codes.
            async Task<string> ResolveMessageString(string messageToResolve)
            {
                #region resolve standard

                // With TimeZoneInfo.Utc, DateTime values are written in UTC and are not shifted to
                // local time.
                messageToResolve = Resolve(
                    messageToResolve,
                    graphStateCtx.GroupResolverData?.GetItems(),
                    TimeZoneInfo.Utc);

                messageToResolve = Resolve(
                    messageToResolve,
                    graphStateCtx.GraphResolverData?.GetItems(),
                    TimeZoneInfo.Utc);

                // Outside loops only the last item of the actual data set fills point
                // placeholders; earlier items are ignored here.
                var curVals = lastGraphState?.GetCtxDataItems_Actual(graphStateCtx.ActionMessageResolver.GetConditionEvalCtxDataKey())
                    .ToArray();
                if (curVals != null && curVals.Length > 0)
                {
                    messageToResolve = graphStateCtx.ActionMessageResolver.ResolveEvalCtxDataItem(messageToResolve, conditionEvalContext, curVals.Last());
                }

                #endregion resolve standard

                #region resolve acknowledge codes

                // The point code uses the same last actual item as its point id. Without any item
                // null is passed, so {ACK.CodePoint} is left in the text.
                messageToResolve = await ResolveAckCodes(
                    messageToResolve,
                    ackCodeManager,
                    graphStateCtx.GroupId,
                    curVals != null && curVals.Length > 0 ? curVals.Last() : null,
                    graphStateCtx.ActionMessageResolver.GetConditionEvalCtxDataKey(),
                    isMessagePreview);

                #endregion resolve acknowledge codes

                return messageToResolve;
            }

            #region Resolving LOOPS

            // Custom values are substituted before loops are parsed. Loop bodies and params can
            // therefore contain custom values, and the loop keys match the text Clip will see.
            messageToResolveOriginal = ResolveCustomValueString(messageToResolveOriginal, graphStateCtx);
            // Working copy whose length changes as ResolveAllUpToIndex substitutes. Loop indexes
            // still refer to messageToResolveOriginal, so every bound subtracts (original length -
            // working length) to shift them onto the copy.
            string dynamicParsedMessageToResolve_new = messageToResolveOriginal;

            // One entry per {STARTLOOP that has a matching ]ENDLOOP} after it; see
            // ParseDynamicInput for how params and body are split.
            var allInputDynamic = ParseDynamicInput(messageToResolveOriginal, "STARTLOOP", "ENDLOOP");

            if (allInputDynamic.Count > 0)
            {
                // Set once any loop has at least one data item; stays false if every loop is
                // empty, malformed or a duplicate.
                bool inputStringIsChanged = false;

                // Replacement map returned by BeforeLoopStart for the most recent loop that had
                // data. It is reused after the loop pass to resolve the text behind the last loop.
                Dictionary<string, string> stringsToResolveFASTER = null;

                // End position, in the original text, of the last well-formed loop seen. The final
                // ResolveAllUpToIndex pass starts from here.
                var lStringsToResolveFASTER_Last = 0;

                foreach (ResolverParsedData loop in allInputDynamic)
                {
                    string dataType = "Actual";
                    string delimiter = "";
                    int iLimit = int.MaxValue;

                    int skippedCounter = 0;

                    // A loop with no "[" before its end marker, or with an empty body, is skipped
                    // entirely: it gets no map entries, so Clip leaves its text in the message.
                    if (!string.IsNullOrEmpty(loop.BodyGroup) && !string.IsNullOrEmpty(loop.WholeGroup))
                    {
                        // Updated even for a duplicate loop text, so it tracks the last
                        // well-formed loop by position.
                        lStringsToResolveFASTER_Last = loop.WholeGroupIndex + loop.WholeGroup.Length;

                        // A repeated loop text is not resolved again; its first result is reused
                        // in Clip.
                        if (!lstOfResolvedLoops.ContainsKey(loop.WholeGroup))
                        {
                            lstOfResolvedLoops.Add(loop.WholeGroup, new List<string>());

                            string delimiterToUse = null;

                            if (TryGetParamValue(loop.ParamsParsed, "Delimiter", out delimiterToUse))
                            {
                                // Turns typed escapes into control characters, so @Delimiter=#\n#
                                // joins items with a real newline.
                                delimiter = CheckAndFixSysEscSeq(delimiterToUse);
                            }

                            string dataTypeToUse = null;

                            if (TryGetParamValue(loop.ParamsParsed, "DataType", out dataTypeToUse))
                            {
                                dataType = dataTypeToUse;
                            }

                            string[] loopResolver = null;

                            // Matching is case-insensitive here, so "ADDED" selects the added set;
                            // ValidateMessageToResolve, however, only accepts the exact names.
                            switch (dataType.ToLower())
                            {
                                case "actual":
                                    loopResolver = lastGraphState?.GetCtxDataItems_Actual(graphStateCtx.ActionMessageResolver.GetConditionEvalCtxDataKey()).ToArray();
                                    break;

                                case "old":
                                    loopResolver = lastGraphState?.GetCtxDataItems_Old(graphStateCtx.ActionMessageResolver.GetConditionEvalCtxDataKey()).ToArray();
                                    break;

                                case "added":
                                    loopResolver = lastGraphState?.GetCtxDataItems_Added(graphStateCtx.ActionMessageResolver.GetConditionEvalCtxDataKey()).ToArray();
                                    break;

                                case "removed":
                                    loopResolver = lastGraphState?.GetCtxDataItems_Removed(graphStateCtx.ActionMessageResolver.GetConditionEvalCtxDataKey()).ToArray();
                                    break;

                                case "lastoper":
                                    loopResolver = lastGraphState?.GetCtxDataItems_LastOper(graphStateCtx.ActionMessageResolver.GetConditionEvalCtxDataKey()).ToArray();
                                    break;

                                default:
                                    // Any other name falls back to the actual data set instead of
                                    // failing.
                                    m_Logger?.LogWarning($"Not supported parametr of loop: {dataType}, actual data set selected");

                                    loopResolver = lastGraphState?.GetCtxDataItems_Actual(graphStateCtx.ActionMessageResolver.GetConditionEvalCtxDataKey()).ToArray();
                                    break;
                            }

                            string limitToUse = null;
                            // Limit must be a non-negative integer; 0 skips every item. A
                            // non-numeric or negative value keeps int.MaxValue, meaning no limit.
                            if (TryGetParamValue(loop.ParamsParsed, "Limit", out limitToUse))
                            {
                                if (int.TryParse(limitToUse, out var lLimit)
                                    && lLimit >= 0)
                                {
                                    iLimit = lLimit;
                                }
                                else
                                {
                                    m_Logger?.LogWarning($"Not supported parametr of limit: {limitToUse}, default limit is set");
                                }
                            }

                            // An empty data set leaves an empty item list for this loop. Clip then
                            // joins nothing and the loop text becomes an empty string.
                            // BeforeLoopStart and AfterLoopFinish are not called in that case.
                            if (loopResolver != null && loopResolver.Length > 0)
                            {
                                inputStringIsChanged = true;

                                // The returned map is applied to the working copy from the start
                                // up to this loop's end. For example, with an original of 100
                                // characters, a loop ending at 60 and a working copy of 95
                                // characters, the bound is 60 - 5 = 55.
                                stringsToResolveFASTER = graphStateCtx.ActionMessageResolver.BeforeLoopStart(conditionEvalContext, loopResolver);

                                dynamicParsedMessageToResolve_new = ResolveAllUpToIndex(dynamicParsedMessageToResolve_new, stringsToResolveFASTER, loop.WholeGroupIndex + loop.WholeGroup.Length - (messageToResolveOriginal.Length - dynamicParsedMessageToResolve_new.Length));

                                // Every item is visited, but items at or past iLimit are only
                                // counted. With 5 items and Limit 3, items 1-3 are resolved and
                                // skippedCounter ends at 2.
                                for (int i = 0; i < loopResolver.Length; i++)
                                {
                                    if (i >= iLimit)
                                    {
                                        skippedCounter++;
                                        continue;
                                    }

                                    string itemToResolve = loopResolver[i];

                                    string stringResolved = loop.BodyGroup;
                                    // The item itself is passed as the point id, so
                                    // {ACK.CodePoint} inside a body gets a code per item.
                                    stringResolved = await ResolveAckCodes(stringResolved, ackCodeManager, graphStateCtx.GroupId, itemToResolve, graphStateCtx.ActionMessageResolver.GetConditionEvalCtxDataKey(), isMessagePreview); // ack codes should resolve first as they can have item placeholders

                                    stringResolved = graphStateCtx.ActionMessageResolver.ResolveEvalCtxDataItem(stringResolved, conditionEvalContext, itemToResolve);
                                    // Index is 1-based: the third item writes "3". It is replaced
                                    // after the item data, so item values cannot inject their own
                                    // {LOOP.Index}.
                                    stringResolved = stringResolved.Replace(@"{LOOP.Index}", (i + 1).ToString());

                                    // Clips inside a body are cut per item on that item's text
                                    // alone, before Clip does its own pass on the merged message.
                                    lstOfResolvedLoops[loop.WholeGroup].Add(ClipSimpleText(stringResolved));
                                }

                                // Paired with BeforeLoopStart and only reached when that call was
                                // made.
                                graphStateCtx.ActionMessageResolver.AfterLoopFinish();
                            }
                            else
                            {
                                m_Logger?.LogWarning($"Graph have not data in context {graphStateCtx.ActionMessageResolver.GetConditionEvalCtxDataKey()}, data set: {dataType}, groupId={graphStateCtx.GroupId}, graphId={graphStateCtx.GraphId}");
                            }

                            // Recorded for every newly seen loop, including empty ones, which get
                            // a count of 0. Clip relies on both maps having the same keys as
                            // lstOfResolvedLoops.
                            lstOfResolvedLoops_SkippedCount[loop.WholeGroup] = skippedCounter;
                            lstOfResolvedLoops_Delimiters[loop.WholeGroup] = delimiter;
                        }
                    }
                }

                #region Resolve one more time for std messages if there was at least one loop

                // When no loop had data, the whole template is dropped, text outside the loops
                // included. The empty string is returned even when canBeEmpty is false.
                if (!inputStringIsChanged)
                {
                    m_Logger?.LogWarning($"Graph have not ANY data in context {graphStateCtx.ActionMessageResolver.GetConditionEvalCtxDataKey()}, resolving algorithm is going to return empty string, Exception could be thrown, groupId={graphStateCtx.GroupId}, graphId={graphStateCtx.GraphId}");
                    return string.Empty;
                }
                else
                {
                    // Covers the tail from the last loop's end to the end of the string with the
                    // last map. The long cast inside ResolveAllUpToIndex keeps int.MaxValue plus
                    // any growth from overflowing.
                    dynamicParsedMessageToResolve_new = ResolveAllUpToIndex(dynamicParsedMessageToResolve_new, stringsToResolveFASTER, lStringsToResolveFASTER_Last - (messageToResolveOriginal.Length - dynamicParsedMessageToResolve_new.Length), int.MaxValue);
                    stringsToResolveFASTER = null;
                }

                #endregion
            }

            #endregion Resolving LOOPS

            #region merge loops and other text

            // Loops merge with rest text
            return await Clip(dynamicParsedMessageToResolve_new, lstOfResolvedLoops, lstOfResolvedLoops_SkippedCount, lstOfResolvedLoops_Delimiters, ResolveMessageString);

            #endregion merge loops and other text
        }
       
        /// <summary>
        /// Loops until no clip is too long. Each round rebuilds the text from the template, merges
        /// loop output, resolves the rest through the callback and parses clips. If a clip body is
        /// still longer than its MaxLength, one item is dropped from a loop inside that clip and
        /// its SkippedCount is raised, then the round repeats. The loop stops at a final round that
        /// cuts the remaining clips by text.
        /// </summary>
        private static async Task<string> Clip(string messageToResolveOriginal, Dictionary<string, List<string>> lstOfResolvedLoops, Dictionary<string, int> lstOfResolvedLoops_SkippedCount, Dictionary<string, string> lstOfResolvedLoops_Delimiters, Func<string, Task<string>> resolveTextsOutsideOfLoops)
        {
            // Each "{LOOP.SkippedCount}" outside the loops is tied to a loop. The tie goes to the
            // last loop, in dictionary order, whose text first appears before the placeholder. If
            // no loop appears earlier, it goes to the first loop. When there are no loops at all,
            // the list keeps null entries, which are written as 0.
            List<int> skippedCount_AllPositions = AllIndexesOf(messageToResolveOriginal, "{LOOP.SkippedCount}");
            // One slot per placeholder position, filled below; slots stay null when there are no
            // loops.
            List<Tuple<int, string>> skippedCountPlacements = new List<Tuple<int, string>>(skippedCount_AllPositions.Select(x => (Tuple<int, string>)null));
            for (int i = 0; i < skippedCount_AllPositions.Count; i++)
            {
                int skippedCountPosition = skippedCount_AllPositions[i];
                if (lstOfResolvedLoops != null && lstOfResolvedLoops.Count > 0)
                {
                    bool WasPresetnedBefore = false;
                    foreach (var loopResolved in lstOfResolvedLoops)
                    {
                        // IndexOf returns -1 for a loop key not found in the text, and -1 is below
                        // any placeholder position, so such a loop also counts as appearing
                        // earlier.
                        if (messageToResolveOriginal.IndexOf(loopResolved.Key) < skippedCountPosition
                            && lstOfResolvedLoops_SkippedCount.ContainsKey(loopResolved.Key))
                        {
                            WasPresetnedBefore = true;
                            skippedCountPlacements[i] = new Tuple<int, string>(lstOfResolvedLoops_SkippedCount[loopResolved.Key], loopResolved.Key);
                        }
                    }

                    if (!WasPresetnedBefore)
                    {
                        // In ResolveBaseString both maps are filled together, so this empty branch
                        // only applies to other callers.
                        if (lstOfResolvedLoops_SkippedCount == null || lstOfResolvedLoops_SkippedCount.Count == 0)
                        {
                            skippedCountPlacements[i] = new Tuple<int, string>(0, null);
                        }
                        else
                        {
                            var firstLoopSkippedCount = lstOfResolvedLoops_SkippedCount.First();
                            skippedCountPlacements[i] = new Tuple<int, string>(firstLoopSkippedCount.Value, firstLoopSkippedCount.Key);
                        }
                    }
                }
            }

            // Compared only by length with the next round's result, to detect a round that made no
            // progress. It starts empty, so the first round matches only an empty message.
            string lastResolvedMessage = string.Empty;
            while (true)
            {
                // Each round starts again from the template, so items removed from the loop lists
                // in the previous round take effect here.
                string messageToResolveIter = messageToResolveOriginal;

                // SkippedCount
                foreach (var item in skippedCountPlacements)
                {
                    // Replaces only the first remaining placeholder each time, so the Nth list
                    // entry fills the Nth placeholder from the left. A null entry writes 0.
                    Regex regex = new Regex("{LOOP.SkippedCount}");
                    messageToResolveIter = regex.Replace(messageToResolveIter, (item?.Item1 ?? 0).ToString(), 1);
                }

                Dictionary<string, string> lstOfResolvedLoops_Replacement = new Dictionary<string, string>();
                // merge loop results
                foreach (var loopResolved in lstOfResolvedLoops)
                {
                    // Items are joined with the loop's delimiter: "a", "b" with ", " gives "a, b".
                    // The joined text is kept so a too-long clip can later be matched to the loop
                    // output it contains.
                    string place_string = string.Join(lstOfResolvedLoops_Delimiters[loopResolved.Key], loopResolved.Value);
                    lstOfResolvedLoops_Replacement[loopResolved.Key] = place_string;
                    messageToResolveIter = messageToResolveIter.Replace(loopResolved.Key, place_string);
                }

                // resolve all messages outside of loops
                string fullyResolvedMessage = await resolveTextsOutsideOfLoops.Invoke(messageToResolveIter);
                messageToResolveIter = fullyResolvedMessage;

                // try to clip fully resolved message if needed
                List<Tuple<ResolverParsedData, string, int>> parsedClips_ToResolveLaterDirectly = new List<Tuple<ResolverParsedData, string, int>>();
                // Clips are parsed only after every substitution, so MaxLength is checked against
                // the final text length.
                var parseClipResult = ParseClip(messageToResolveIter);

                foreach (Tuple<ResolverParsedData, string, int> parseResClip in parseClipResult)
                {
                    // A clip with a too-long body is deferred, so that dropping loop items can be
                    // tried before cutting the text mid-word.
                    if (parseResClip.Item1.BodyGroup.Length > parseResClip.Item3)
                    {
                        // we need to resolve this clip later in loops to resolve {LOOP.Index} if it is needed
                        parsedClips_ToResolveLaterDirectly.Add(parseResClip);
                    }
                    else
                    {
                        // all good, we have final clip size, no need to resolve it later in loops, just clip it
                        messageToResolveIter = ClipSimpleText(parseResClip, messageToResolveIter);
                    }
                }

                bool lastStepIsReached = false;
                string lastStepMessage = null;

                // No clip is too long, so the message is finished and returned without cutting
                // anything.
                if (parsedClips_ToResolveLaterDirectly.Count == 0)
                {
                    // that is not a problem, message is ready and does not contains clips
                    return messageToResolveIter;
                }

                // An unchanged length means the last dropped item did not shorten the output, so
                // further rounds would not help.
                if (messageToResolveIter.Length == lastResolvedMessage.Length)
                {
                    lastStepIsReached = true;
                    lastStepMessage = lastResolvedMessage;
                }
                else if (lstOfResolvedLoops.Count == 0
                         || (lstOfResolvedLoops.Count > 0 && lstOfResolvedLoops.All(x => x.Value.Count() < 2)))
                {
                    // Without loops, or when every loop is down to fewer than two items, there is
                    // nothing left to drop; each loop keeps at least one item.
                    lastStepIsReached = true;
                    lastStepMessage = messageToResolveIter;
                }

                if (lastStepIsReached)
                {
                    // Final cut by text: each too-long body is trimmed and given its Replacement
                    // text, as in ClipSimpleText.
                    var thirdParsedClips = ParseClip(messageToResolveIter);
                    foreach (var parsedClip in thirdParsedClips)
                    {
                        messageToResolveIter = ClipSimpleText(parsedClip, messageToResolveIter);
                    }

                    return messageToResolveIter;
                }

                // Kept for the length comparison in the next round.
                lastResolvedMessage = messageToResolveIter;

                // resolve clips sizes until they are more or equal to results produced the next time
                foreach (Tuple<ResolverParsedData, string, int> Parsed_ToResolveLaterDirectly in parsedClips_ToResolveLaterDirectly)
                {
                    // Loops are tried from last to first in dictionary order, and the first one
                    // whose merged output is inside this clip and has two or more items loses its
                    // last item. For example, with MaxLength 20 and loop output "alpha, beta,
                    // gamma" inside the clip, "gamma" is dropped and the next round rebuilds the
                    // text.
                    for (int iLoop = lstOfResolvedLoops.Count - 1; iLoop >= 0; iLoop--)
                    {
                        KeyValuePair<string, List<string>> resolvedLoop = lstOfResolvedLoops.ElementAt(iLoop);

                        // Matching uses the joined output from this round. If the callback changed
                        // that text afterwards, the match fails and no item is dropped for this
                        // clip.
                        if (lstOfResolvedLoops_Replacement.ContainsKey(resolvedLoop.Key)
                            && Parsed_ToResolveLaterDirectly.Item1.BodyGroup.Contains(lstOfResolvedLoops_Replacement[resolvedLoop.Key])
                            && resolvedLoop.Value.Count > 1)
                        {
                            resolvedLoop.Value.RemoveAt(resolvedLoop.Value.Count - 1);

                            // Only the first placeholder tied to this loop has its count raised;
                            // other placeholders tied to it keep their value.
                            var curSkippedCountPlacement = skippedCountPlacements.FirstOrDefault(x => x.Item2 == resolvedLoop.Key);
                            if (curSkippedCountPlacement == null)
                            {
                                break; // should not be, but just in case
                            }

                            skippedCountPlacements[skippedCountPlacements.IndexOf(curSkippedCountPlacement)] = new Tuple<int, string>(curSkippedCountPlacement.Item1 + 1, curSkippedCountPlacement.Item2);

                            // At most one item is removed per too-long clip per round, so long
                            // lists shrink one item at a time.
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Cuts every clip in a piece of text with no loop handling; used for each loop item's own
        /// text.
        /// </summary>
        private static string ClipSimpleText(string messageToResolve)
        {
            var parsedClips = ParseClip(messageToResolve);
            foreach (var parsedClip in parsedClips)
            {
                messageToResolve = ClipSimpleText(parsedClip, messageToResolve);
            }

            return messageToResolve;
        }

        /// <summary>
        /// Cuts one clip. parsedClip holds the parsed block, the Replacement text (empty when not
        /// given) and MaxLength (int.MaxValue when not given).
        /// </summary>
        private static string ClipSimpleText(
            Tuple<ResolverParsedData, string, int> parsedClip,
            string messageToResolve)
        {
            string replacement = parsedClip.Item2;
            int clipMaxLengthLimit = parsedClip.Item3;
            string bodyGroup = parsedClip.Item1.BodyGroup;

            // A body within the limit is kept whole and only the clip markers and params are
            // removed.
            if (bodyGroup.Length > clipMaxLengthLimit)
            {
                // Keeps MaxLength characters in total, replacement included. For example,
                // MaxLength 10 with "..." keeps 7 characters and then "...". A replacement longer
                // than MaxLength is kept on its own.
                bodyGroup = bodyGroup.Substring(0, Math.Max(0, clipMaxLengthLimit - replacement.Length)) + replacement;
            }

            // string.Replace swaps every occurrence of this exact clip text, so identical clips
            // are all handled by one call.
            return messageToResolve.Replace(parsedClip.Item1.WholeGroup, bodyGroup);
        }

        /// <summary>
        /// Returns one tuple per clip with a non-empty body. Clips with an empty or missing body
        /// are left in the text untouched.
        /// </summary>
        private static List<Tuple<ResolverParsedData, string, int>> ParseClip(string messageToResolve)
        {
            List<Tuple<ResolverParsedData, string, int>> ret =
                new List<Tuple<ResolverParsedData, string, int>>();

            List<ResolverParsedData> allInputDynamicForClips =
                ParseDynamicInput(messageToResolve, "STARTCLIP", "ENDCLIP");

            if (allInputDynamicForClips.Count > 0)
            {
                foreach (var parsedData in allInputDynamicForClips)
                {
                    // Holds the Replacement param, which is empty unless given.
                    string maxLength = string.Empty;

                    int lMaxCount = int.MaxValue;

                    if (!string.IsNullOrEmpty(parsedData.BodyGroup)
                        && !string.IsNullOrEmpty(parsedData.WholeGroup))
                    {
                        string replacementValue = null;
                        // A bare @Replacement flag counts as present and yields an empty string.
                        if (TryGetParamValue(
                                parsedData.ParamsParsed,
                                "Replacement",
                                out replacementValue))
                        {
                            maxLength = replacementValue;
                        }

                        string maxCount = null;
                        if (TryGetParamValue(
                                parsedData.ParamsParsed,
                                "MaxLength",
                                out maxCount))
                        {
                            // A non-numeric or negative MaxLength logs a warning and keeps
                            // int.MaxValue, so the clip only removes its markers.
                            if (Int32.TryParse(maxCount, out int maxCountOut)
                                && maxCountOut >= 0)
                            {
                                lMaxCount = maxCountOut;
                            }
                            else
                            {
                                m_Logger?.LogWarning(
                                    $"Not supported parametr of maxLength: {maxCount}, default maxLength is set");
                            }
                        }

                        ret.Add(new Tuple<ResolverParsedData, string, int>(parsedData, maxLength, lMaxCount));
                    }
                }
            }

            return ret;
        }


        /// <summary>
        /// Replaces {PropertyNameWithPrefix} for each item in the order given. The name goes into
        /// the regex pattern unescaped, so characters such as "." act as regex syntax. A null item
        /// list leaves the text unchanged.
        /// </summary>
        private static string Resolve(string messageToResolve, IEnumerable<ResolverDataItem> resolverItems, TimeZoneInfo timeZoneInfo)
        {
            if (resolverItems != null)
            {
                foreach (ResolverDataItem resolverItem in resolverItems)
                {
                    Regex regex = new Regex($"{{{resolverItem.PropertyNameWithPrefix}}}");

                    string valueToWrite = null;

                    if (resolverItem.PropertyValue != null)
                    {
                        // Dates become "dd.MM.yyyy HH:mm:ss" after conversion from UTC into the
                        // given zone, or into the local zone when none is given.
                        if (resolverItem.PropertyType == typeof(DateTime) 
                            || resolverItem.PropertyType == typeof(DateTime?))
                        {
                            // The boxed value must be a DateTime; a non-null DateTime? boxes as
                            // DateTime, so both declared types cast.
                            var date = (DateTime)resolverItem.PropertyValue;

                            // ConvertTimeFromUtc throws for a value whose Kind is Local.
                            valueToWrite = TimeZoneInfo.ConvertTimeFromUtc(date, timeZoneInfo ?? TimeZoneInfo.Local).ToString("dd.MM.yyyy HH:mm:ss");
                        }
                        else
                        {
                            valueToWrite = resolverItem.PropertyValue.ToString();
                        }
                    }

                    // A null value is written as the literal text "null".
                    messageToResolve = regex.Replace(messageToResolve,
                        valueToWrite ?? "null");
                }
            }

            return messageToResolve;
        }

        /// <summary>
        /// Fetches a code only when its placeholder is present, so ackCodeManager may be null for
        /// text without ack placeholders. Each Replace fills every occurrence with the same code.
        /// </summary>
        private static async Task<string> ResolveAckCodes(
            string messageToResolve,
            IAckCodeManager ackCodeManager,
            Guid groupId,
            string pointId,
            string conditionEvalCtxDataKey,
            bool isMessagePreview)
        {
            // for Group
            string groupPlaceholder = "{ACK.CodeGroup}";
            if (messageToResolve.Contains(groupPlaceholder))
            {
                // A null point id requests the group-level code.
                AckMessageCode groupCode = await ackCodeManager.GetAckMessageCode(groupId, null, conditionEvalCtxDataKey, isMessagePreview);
                messageToResolve = messageToResolve.Replace(groupPlaceholder, groupCode.Code);
            }

            // for Condition
            string pointPlaceholder = "{ACK.CodePoint}";
            // Without a point id the point placeholder is left as is.
            if (messageToResolve.Contains(pointPlaceholder) && pointId != null)
            {
                AckMessageCode pointCode = await ackCodeManager.GetAckMessageCode(groupId, pointId, conditionEvalCtxDataKey, isMessagePreview);
                messageToResolve = messageToResolve.Replace(pointPlaceholder, pointCode.Code);
            }

            return messageToResolve;
        }

        /// <summary>
        /// Turns the two-character sequences \n, \r, \t and \v into control characters; any other
        /// backslash is kept literally.
        /// </summary>
        private static string CheckAndFixSysEscSeq(string inputString)
        {
            return inputString.Replace("\\n", "\n").Replace("\\r", "\r").Replace("\\t", "\t").Replace("\\v", "\v");
        }

        public static string ResolveCustomValueString(string inputString, GraphStateCtx graphStateCtx)
        {
            // The lazy match ends at the first "}", so a param value cannot contain "}".
            Regex regex = new Regex("{CustomValue(.*?)}");
            var parsedByRegex = ParseStringWithGuidOrNameParam(inputString, regex);

            foreach (var parsedItem in parsedByRegex)
            {
                if (parsedItem.Item2 && parsedItem.Item3 == Guid.Empty)
                {
                    m_Logger?.LogError($"Id {parsedItem.Item1.Value} can not be parsed to Guid in inputString={inputString}");
                }
                else if (parsedItem.Item4 && string.IsNullOrEmpty(parsedItem.Item5))
                {
                    m_Logger?.LogError($"Name {parsedItem.Item1.Value} is empty in inputString={inputString}");
                }
                else if (!parsedItem.Item2 && !parsedItem.Item4)
                {
                    m_Logger?.LogError($"Param Name or ID not found in inputString={inputString}");
                }
                else
                {
                    // One of the two keys is empty: the name when looked up by Id, Guid.Empty when
                    // looked up by Name.
                    object foundCustomValueValue = graphStateCtx.GraphStateCtxCustomValues.GetCurrentValueValue(parsedItem.Item5, parsedItem.Item3, false);

                    string valueToWriteInInputString = null;
                    if (foundCustomValueValue == null)
                    {
                        m_Logger?.LogError($"CustomValue not found for inputString={inputString}");
                    }
                    else
                    {
                        valueToWriteInInputString = foundCustomValueValue.ToString();
                    }

                    if (string.IsNullOrEmpty(valueToWriteInInputString))
                    {
                        m_Logger?.LogError($"CustomValue value to resolve is empty: {inputString}; objectId={(parsedItem.Item3 == Guid.Empty ? parsedItem.Item5 : parsedItem.Item3.ToString())}; ResolveTemplates:{inputString}");
                        // Replace removes every identical placeholder at once; later matches for
                        // the same text find nothing left to replace.
                        inputString = inputString.Replace(parsedItem.Item1.Value, string.Empty);
                    }
                    else
                    {
                        inputString = inputString.Replace(parsedItem.Item1.Value, valueToWriteInInputString);
                    }
                }
            }

            return inputString;
        }

        /// <summary>
        /// Fills user placeholders with the selector applied to one user's base info, and group
        /// placeholders with the selector applied to each member, joined by delimiter.
        /// </summary>
        public static async Task<string> ResolveDs2String(
            Domain2Client domain2Client,
            AuthRequest domain2Credentials,
            string inputString,
            string delimiter,
            Func<UserInfoBase, string> propertyToResolveSelector)
        {
            async Task<string> ResolveUsers(Guid userGuid, string userFullName)
            {
                string strToResolve = null;

                // Looks up by Guid when one was given; otherwise it filters by escaped fully
                // qualified name.
                GetUserBaseInfoRequest usersRequest = new GetUserBaseInfoRequest
                {
                    AppId = domain2Credentials.AppId,

                    Guid = userGuid == Guid.Empty ? null : (Guid?)userGuid,
                    Filter = string.IsNullOrEmpty(userFullName) ? null : new List<KeyValuePair<string, object>>(
                        new KeyValuePair<string, object>[] { new KeyValuePair<string, object>($"{nameof(UserInfoBaseData)}.{nameof(UserInfoBaseData.FullyQualifiedName)}", DataModelHelpers.MakeEscapedStringForFilter(userFullName)), })
                };
                // The auth info must come back as a List of pairs for this cast to succeed.
                usersRequest.SetAuthInfoRaw((List<KeyValuePair<string, object>>)domain2Credentials.GetAuthInfoRaw());

                GetUserBaseInfoResponse usersResponse = await domain2Client.GetUserBaseInfoAsync(usersRequest);

                UserInfoBase[] usersFlat = usersResponse?.GetUserInfo(null, null, true);

                // Exactly one matching user is required; zero or several log an error and return
                // null, which removes the placeholder.
                if (usersResponse.GlobalResult != null
                    && usersResponse.GlobalResult.Result == (uint)RALROVO.Domain2.Shared.Exception.DomainExceptionType.OK
                    && usersFlat != null
                    && usersFlat.Length == 1)
                {
                    strToResolve = propertyToResolveSelector(usersFlat[0]);
                }
                else
                {
                    m_Logger?.LogError($"DS2 user resolving error (UserInfoBase): Result={usersResponse?.GlobalResult?.Result.ToString() ?? "null"}; ResultStr={usersResponse?.GlobalResult?.ResultStr ?? "null"}; UsersCount={(usersFlat?.Length.ToString() ?? "null")}; Source={(userGuid == Guid.Empty ? userFullName : userGuid.ToString())}; ResolveTemplates:{inputString}");
                }

                return strToResolve;
            }

            async Task<string> ResolveGroup(Guid groupGuid, string groupFullName)
            {
                var users = await GetGroupUsersFlatList(domain2Client, domain2Credentials, groupGuid, groupFullName);

                string strToResolve = null;

                if (users != null && users.Count() > 0)
                {
                    // Members are written in the order the service returns them.
                    strToResolve = string.Join(delimiter, users.Select(u => propertyToResolveSelector(u)));
                }
                else
                {
                    m_Logger?.LogError($"DS2 user resolving error (UserInfoBase) - group has not users: Source={(groupGuid == Guid.Empty ? groupFullName : groupGuid.ToString())}; ResolveTemplates:{inputString}");
                }

                return strToResolve;
            }

            // Groups are resolved before users; see the internal overload.
            inputString = await ResolveDs2String_INTERNAL(inputString, ResolveUsers, ResolveGroup);

            return inputString;
        }

        /// <summary>
        /// Same as the base-info overload, but each user, and each group member, is looked up with
        /// its own full-info request, one after another.
        /// </summary>
        public static async Task<string> ResolveDs2String(
            Domain2Client domain2Client,
            AuthRequest domain2Credentials,
            string inputString,
            string delimiter,
            UserInfoFullForResolvingRequestParams userInfoFullParams,
            Func<UserInfoFull, string> propertyToResolveSelector)
        {
            async Task<string> ResolveUsers(Guid userGuid, string userFullName)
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
            }

            async Task<string> ResolveGroup(Guid groupGuid, string groupFullName)
            {
                var users = await GetGroupUsersFlatList(domain2Client, domain2Credentials, groupGuid, groupFullName);

                string strToResolve = null;

                if (users != null && users.Count() > 0)
                {
                    List<UserInfoFull> usersFull = new List<UserInfoFull>();

                    foreach (var user in users)
                    {
                        // Each member must carry a Guid here, since its Value is read directly.
                        UserInfoFull userFull = await GetUserInfoFull(domain2Client, domain2Credentials, user.Guid.Value, null, userInfoFullParams);

                        if (userFull != null)
                        {
                            usersFull.Add(userFull);
                        }
                        else
                        {
                            m_Logger?.LogError($"DS2 user resolving error (UserInfoFull) - UserFullInfo not found for user: Source={(!user.Guid.HasValue ? "NULL" : user.Guid.ToString())}; ResolveTemplates:{inputString}");
                        }
                    }

                    // Members whose full info was not found are left out of the list, not written
                    // as empty entries.
                    strToResolve = string.Join(delimiter, usersFull.Select(uf => propertyToResolveSelector(uf)));
                }
                else
                {
                    m_Logger?.LogError($"DS2 user resolving error (UserInfoFull) - group has not users: Source={(groupGuid == Guid.Empty ? groupFullName : groupGuid.ToString())}; ResolveTemplates:{inputString}");
                }

                return strToResolve;
            }

            inputString = await ResolveDs2String_INTERNAL(inputString, ResolveUsers, ResolveGroup);

            return inputString;
        }

        /// <summary>
        /// Resolves groups first, then users, then collapses ";;" to ";" across the whole string,
        /// including text not produced by these placeholders.
        /// </summary>
        private static async Task<string> ResolveDs2String_INTERNAL(string inputString, Func<Guid, string, Task<string>> userToStringToResolve, Func<Guid, string, Task<string>> groupToStringToResolve)
        {
            Regex regexGroup = new Regex("{DS.Group(.*?)}");
            inputString = await ResolveDs2String_INTERNAL(inputString, regexGroup, groupToStringToResolve);

            Regex regexUser = new Regex("{DS.User(.*?)}");
            inputString = await ResolveDs2String_INTERNAL(inputString, regexUser, userToStringToResolve);

            string inputStringStep = string.Empty;
            string doubleDelimiter = new string(new char[2] { ';', ';'});
            // Repeats until nothing changes, because Replace does not rescan its own output:
            // "a;;;;b" becomes "a;;b", then "a;b".
            while (inputStringStep != inputString)
            {
                inputStringStep = inputString;
                inputString = inputString.Replace(doubleDelimiter, ';'.ToString()); // match our standard delimiter
            }

            return inputString;
        }

        /// <summary>
        /// Malformed placeholders are logged and kept; a null or empty resolved value removes the
        /// placeholder, and any other value replaces every identical occurrence.
        /// </summary>
        private static async Task<string> ResolveDs2String_INTERNAL(string inputString, Regex regex, Func<Guid, string, Task<string>> objectToStringToResolve)
        {
            var parsedByRegex = ParseStringWithGuidOrNameParam(inputString, regex);

            foreach (var parsedResult in parsedByRegex)
            {
                if (parsedResult.Item2 && parsedResult.Item3 == Guid.Empty)
                {
                    m_Logger?.LogError($"Id {parsedResult.Item1.Value} can not be parsed to Guid in inputString={inputString}");
                }
                else if (parsedResult.Item4 && string.IsNullOrEmpty(parsedResult.Item5))
                {
                    m_Logger?.LogError($"Fullname {parsedResult.Item1.Value} is empty in inputString={inputString}");
                }
                else if (!parsedResult.Item2 && !parsedResult.Item4)
                {
                    m_Logger?.LogError($"Param Name or ID not found in inputString={inputString}");
                }
                else
                {
                    string valueToWriteInInputString = await objectToStringToResolve(parsedResult.Item3,
                        parsedResult.Item5);

                    if (string.IsNullOrEmpty(valueToWriteInInputString))
                    {
                        m_Logger?.LogError($"Object data to resolve not found: {inputString}; objectId={(parsedResult.Item3 == Guid.Empty ? parsedResult.Item5 : parsedResult.Item3.ToString())}; ResolveTemplates:{inputString}");
                        inputString = inputString.Replace(parsedResult.Item1.Value, string.Empty);
                    }
                    else
                    {
                        inputString = inputString.Replace(parsedResult.Item1.Value, valueToWriteInInputString);
                    }
                }
            }

            return inputString;
        }

        /// <summary>
        /// Makes two service calls: it finds exactly one group with domain info by Guid or escaped
        /// name, then requests that group's users. Null comes back on any failure. An OK response
        /// can still hand back a null user array.
        /// </summary>
        private static async Task<IEnumerable<UserInfoBase>> GetGroupUsersFlatList(Domain2Client domain2Client, AuthRequest domain2Credentials, Guid groupGuid, string groupFullName)
        {
            GetGroupInfoRequest groupsRequest = new GetGroupInfoRequest()
            {
                AppId = domain2Credentials.AppId,

                Guid = groupGuid == Guid.Empty ? null : (Guid?)groupGuid,
                Filter = string.IsNullOrEmpty(groupFullName) ? null : new List<KeyValuePair<string, object>>(
                    new KeyValuePair<string, object>[] { new KeyValuePair<string, object>($"{nameof(GroupDetail)}.{nameof(GroupDetail.FullyQualifiedName)}", DataModelHelpers.MakeEscapedStringForFilter(groupFullName)), }),
                IncludingDomainInfo = true
            };
            groupsRequest.SetAuthInfoRaw((List<KeyValuePair<string, object>>)domain2Credentials.GetAuthInfoRaw());

            GetGroupInfoResponse groupsResponse = await domain2Client.GetGroupInfoAsync(groupsRequest);

            GroupInfo group = null;
            var groups = groupsResponse?.GetGroupInfo(null, null, true);
            // A group without domain info is rejected because the member request needs its domain
            // Guid.
            if (groupsResponse.GlobalResult != null
                && groupsResponse.GlobalResult.Result == (uint)RALROVO.Domain2.Shared.Exception.DomainExceptionType.OK
                && groups != null
                && groups.Length == 1
                && groups[0].DomainInfoRole?.DomainInfo != null)
            {
                group = groups[0];
            }
            else
            {
                m_Logger?.LogError($"GroupInfo not found: Result={groupsResponse?.GlobalResult?.Result.ToString() ?? "null"}; ResultStr={groupsResponse?.GlobalResult?.ResultStr ?? "null"}; GroupsCount={(groups?.Length.ToString() ?? "null")}; Source={(groupGuid == Guid.Empty ? groupFullName : groupGuid.ToString())}");
            }

            if (group != null)
            {
                GetGroupUsersAndGroupsRequest usersRequest = new GetGroupUsersAndGroupsRequest()
                {
                    AppId = domain2Credentials.AppId,

                    Domain = group.DomainInfoRole.DomainInfo.Guid.Value,
                    Guid = group.Guid.Value,

                    ResultType = 1
                };
                usersRequest.SetAuthInfoRaw((List<KeyValuePair<string, object>>)domain2Credentials.GetAuthInfoRaw());

                GetGroupUsersAndGroupsResponse usersResponse = await domain2Client.GetGroupUsersAndGroupsAsync(usersRequest);

                UserInfoBase[] usersFlat = usersResponse?.GetUsers(null, null, true);

                // Only the global result is checked here; the user array is returned as is.
                if (usersResponse.GlobalResult != null && usersResponse.GlobalResult.Result == (uint)RALROVO.Domain2.Shared.Exception.DomainExceptionType.OK)
                {
                    return usersFlat;
                }
                else
                {
                    m_Logger?.LogError($"GetGroupUsersAndGroups return error: Result={(usersResponse?.GlobalResult?.Result.ToString() ?? "null")}; ResultStr={(usersResponse?.GlobalResult?.ResultStr ?? "null")}; Source={(groupGuid == Guid.Empty ? groupFullName : groupGuid.ToString())}");
                }
            }

            return null;
        }

        /// <summary>
        /// Looks up a single user by Guid, or by escaped name when the Guid is empty. Null params
        /// leave the include flags null.
        /// </summary>
        private static async Task<UserInfoFull> GetUserInfoFull(Domain2Client domain2Client, AuthRequest domain2Credentials, Guid userGuid, string userFullName, UserInfoFullForResolvingRequestParams userInfoFullParams)
        {
            GetUserFullInfoRequest userRequest = new GetUserFullInfoRequest
            {
                AppId = domain2Credentials.AppId,

                Guid = userGuid == Guid.Empty ? null : (Guid?)userGuid,
                Filter = string.IsNullOrEmpty(userFullName) ? null : new List<KeyValuePair<string, object>>(
                    new KeyValuePair<string, object>[] { new KeyValuePair<string, object>($"{nameof(UserInfoBaseData)}.{nameof(UserInfoBaseData.FullyQualifiedName)}", DataModelHelpers.MakeEscapedStringForFilter(userFullName)), }),

                IncludingDeviceInfo = userInfoFullParams?.IncludingDeviceInfo,
                IncludingDeviceIdentifier_AYYZF1I5 = userInfoFullParams?.IncludingDeviceInfo,

                IncludingMetadataInfo = userInfoFullParams?.IncludingMetadataInfo
            };
            userRequest.SetAuthInfoRaw((List<KeyValuePair<string, object>>)domain2Credentials.GetAuthInfoRaw());

            GetUserFullInfoResponse userResponse = await domain2Client.GetUserFullInfoAsync(userRequest, null);

            UserInfoFull[] usersFull = userResponse?.GetUserInfoFull(null, null, true);

            // Exactly one matching user is required; otherwise the outcome is logged and null is
            // returned.
            if (userResponse.GlobalResult != null
                && userResponse.GlobalResult.Result == (uint)RALROVO.Domain2.Shared.Exception.DomainExceptionType.OK
                && usersFull != null
                && usersFull.Length == 1)
            {
                return usersFull[0];
            }

            m_Logger?.LogError($"UserInfoFull not found: Result={(userResponse?.GlobalResult == null ? "null" : userResponse.GlobalResult.Result.ToString())}; ResultStr={(userResponse?.GlobalResult == null ? "null" : userResponse.GlobalResult.ResultStr)}; UsersCount={(usersFull == null ? "null" : usersFull.Length.ToString())}; Source={(userGuid == Guid.Empty ? userFullName : userGuid.ToString())}");

            return null;
        }

        private static List<Tuple<System.Text.RegularExpressions.Group, bool, Guid, bool, string>> ParseStringWithGuidOrNameParam(
            string inputString,
            Regex regex)
        {
            List<Tuple<System.Text.RegularExpressions.Group, bool, Guid, bool, string>> retGuidOrName = new List<Tuple<System.Text.RegularExpressions.Group, bool, Guid, bool, string>>();

            MatchCollection matches = regex.Matches(inputString);

            foreach (Match inbuiltResolverDS in matches)
            {
                bool isGuid = false;
                Guid guidValue = Guid.Empty;

                bool isFull = false;
                string nameValue = string.Empty;

                if (inbuiltResolverDS.Groups != null
                    && inbuiltResolverDS.Groups.Count > 1)
                {
                    // Group 0 is the whole placeholder text used for replacement; group 1 is
                    // everything between the tag name and the first "}".
                    Group widholeInbuiltGroup = inbuiltResolverDS.Groups[0];
                    Group fillInFieldsGroup = inbuiltResolverDS.Groups[1];

                    var userFieldsParams = ParseParams(fillInFieldsGroup.Value);

                    if (TryGetParamValue(userFieldsParams, "Id", out var guidReplacementValue))
                    {
                        isGuid = true;
                        Guid.TryParse(guidReplacementValue, out guidValue);
                    }
                    else if (TryGetParamValue(
                        userFieldsParams,
                        "Name",
                        out var nameReplacementValue))
                    {
                        isFull = true;
                        nameValue = nameReplacementValue;
                    }

                    retGuidOrName.Add(new Tuple<Group, bool, Guid, bool, string>(
                        widholeInbuiltGroup,
                        isGuid,
                        guidValue,
                        isFull,
                        nameValue));
                }
            }

            return retGuidOrName;
        }

        public static Dictionary<string, string> ParseParams(string paramsPartOfMessage)
        {
            #region Params - properties

            Dictionary<string, string> retParams = new Dictionary<string, string>();

            // Parse params with value
            Regex regex = new Regex("@(.*?)=#(.*?)#");
            MatchCollection matches = regex.Matches(paramsPartOfMessage);

            if (matches.Count > 0)
            {
                foreach (Match param in matches)
                {
                    if (param.Groups != null && param.Groups.Count > 1)
                    {
                        Group wholeObj = param.Groups[0];

                        Group name = param.Groups[1];
                        Group value = param.Groups.Count > 2 ? param.Groups[2] : null;

                        // Dictionary.Add throws ArgumentException when the same name is given
                        // twice.
                        retParams.Add(name.Value, value?.Value);

                        // Removing the pair keeps the second pass from reading its name again as a
                        // bare flag.
                        paramsPartOfMessage = paramsPartOfMessage.Replace(wholeObj.Value, string.Empty);
                    }
                }
            }

            // Parse params without value
            regex = new Regex(@"[\u0008@][a-zA-Z0-9]*");
            matches = regex.Matches(paramsPartOfMessage);
            if (matches.Count > 0)
            {
                foreach (Match param in matches)
                {
                    if (param.Groups != null && param.Groups.Count > 0)
                    {
                        string name = param.Groups[0].Value;
                        string nameToAdd = name.Replace("@", "");

                        // A bare flag with the same name as a valued param also throws here.
                        retParams.Add(nameToAdd, null);

                        paramsPartOfMessage = paramsPartOfMessage.Replace(name, string.Empty);
                    }
                }
            }

            #endregion Params - properties

            return retParams;
        }

        /// <summary>
        /// Returns true for a present name even without a value, giving an empty string, so a bare
        /// flag reads as "set to empty". parsedParams must not be null.
        /// </summary>
        public static bool TryGetParamValue(
            Dictionary<string, string> parsedParams,
            string paramName,
            out string paramValue)
        {
            paramValue = null;
            if (parsedParams.ContainsKey(paramName))
            {
                paramValue = parsedParams[paramName] ?? string.Empty;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Finds all positions with no upper bound.
        /// </summary>
        public static List<int> AllIndexesOf(string inputString, string searchString)
        {
            return AllIndexesOf(inputString, searchString, Int32.MaxValue);
        }

        /// <summary>
        /// Finds non-overlapping positions, resuming after each match: "aaaa" with "aa" gives 0 and
        /// 2. Positions past upToIndex end the search.
        /// </summary>
        public static List<int> AllIndexesOf(string inputString, string searchString, int upToIndex)
        {
            List<int> indexes = new List<int>();

            int curIndex = 0;
            while (true)
            {
                curIndex = inputString.IndexOf(searchString, curIndex);

                if (curIndex == -1 || curIndex > upToIndex)
                {
                    return indexes;
                }

                indexes.Add(curIndex);
                curIndex = curIndex + searchString.Length;
            }
        }

        /// <summary>
        /// Replaces only the first occurrence; the text is returned unchanged when search is
        /// absent.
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

        /// <summary>
        /// Scans from the start of the string.
        /// </summary>
        public static string ResolveAllUpToIndex(string inputString, Dictionary<string, string> stringsToResolve, int maxIndex)
        {
            return ResolveAllUpToIndex(inputString, stringsToResolve, 0, maxIndex);
        }

        /// <summary>
        /// Applies the keys in dictionary order, so later keys also see text inserted by earlier
        /// ones. Each occurrence from startIndex up to the bound is replaced one at a time.
        /// </summary>
        public static string ResolveAllUpToIndex(string inputString, Dictionary<string, string> stringsToResolve, int startIndex, int maxIndex)
        {
            string retString = inputString;

            if (stringsToResolve != null && stringsToResolve.Count > 0)
            {
                foreach (var stringR in stringsToResolve)
                {
                    int iOf = retString.IndexOf(stringR.Key, startIndex);
                    // The bound moves by the growth of the string so far, so maxIndex keeps
                    // pointing at the same place in the original text.
                    while (iOf >= 0 && iOf < (long)maxIndex - (inputString.Length - retString.Length))
                    {
                        retString = ReplaceFirst(retString, stringR.Key, stringR.Value);
                        iOf = retString.IndexOf(stringR.Key, startIndex);
                    }
                }
            }

            return retString;
        }

        /// <summary>
        /// Finds blocks written as {START params [body]END}. Each start is paired with the next end
        /// marker after it. Index fields are positions in the swapped text, so past an escaped
        /// bracket they differ from positions in the caller's string.
        /// </summary>
        public static List<ResolverParsedData> ParseDynamicInput(string inputString, string startString, string endString)
        {
            List<ResolverParsedData> retData = new List<ResolverParsedData>();

            // Escaped brackets "\[" are swapped for this fixed token, so a literal "[" in the text
            // is not taken as the start of a loop or clip body. Whole group, params and body turn
            // the token back into "\[".
            string inputGuid = Guid.Parse("{D5013BEB-E165-44FF-84D6-1CB2B38D2B0E}").ToString();
            inputString = inputString.Replace("\\[", inputGuid);

            // Markers are normalised: "STARTLOOP" becomes "{STARTLOOP" and "ENDLOOP" becomes
            // "]ENDLOOP}".
            if (!startString.StartsWith("{"))
            {
                startString = "{" + startString;
            }

            if (!endString.EndsWith("}"))
            {
                endString = endString + "}";
            }

            endString = "]" + endString;

            // Every start marker produces its own block, so a nested start shares the outer
            // block's end marker.
            List<int> allInputDynamicIndexes = AllIndexesOf(inputString, startString);
            foreach (var inputStringDynamicIndex in allInputDynamicIndexes)
            {
                var currentParamsAndBody = new ResolverParsedData();
                currentParamsAndBody.Start = startString;
                currentParamsAndBody.End = endString;

                int inputStringDynamicEndIndex = inputString.IndexOf(endString, inputStringDynamicIndex);

                // A start with no end marker after it is dropped.
                if (inputStringDynamicEndIndex > 0)
                {
                    currentParamsAndBody.WholeGroup = inputString.Substring(inputStringDynamicIndex, inputStringDynamicEndIndex + endString.Length - inputStringDynamicIndex).Replace(inputGuid, "\\[");
                    currentParamsAndBody.WholeGroupIndex = inputStringDynamicIndex;

                    // Only an unescaped "[" counts as the split point. If none appears before the
                    // end, params and body stay null and ParamsParsed stays empty, but the block
                    // is still returned.
                    int currentParamsEndStringIndex = inputString.IndexOf("[", inputStringDynamicIndex);

                    // try to parse simple iteration
                    if (currentParamsEndStringIndex > 0
                        && currentParamsEndStringIndex < inputStringDynamicEndIndex)
                    {
                        int currentParamStartIndex = inputStringDynamicIndex + startString.Length;

                        // With no text between marker and "[", ParamsGroup is empty and
                        // ParamsParsed keeps its empty dictionary.
                        if (currentParamStartIndex == currentParamsEndStringIndex)
                        {
                            currentParamsAndBody.ParamsGroup = string.Empty;
                        }
                        else
                        {
                            currentParamsAndBody.ParamsGroup = inputString
                                .Substring(currentParamStartIndex, currentParamsEndStringIndex - currentParamStartIndex)
                                .Replace(inputGuid, "\\[");
                            currentParamsAndBody.ParamsParsed = ParseParams(currentParamsAndBody.ParamsGroup);
                        }

                        currentParamsAndBody.ParamsGroupIndex = currentParamStartIndex;

                        // Steps past the "[" so the body starts right after it.
                        currentParamsEndStringIndex++;

                        currentParamsAndBody.BodyGroup = inputString
                            .Substring(currentParamsEndStringIndex, inputStringDynamicEndIndex - currentParamsEndStringIndex)
                            .Replace(inputGuid, "\\[");
                        currentParamsAndBody.BodyGroupIndex = currentParamsEndStringIndex;
                    }

                    retData.Add(currentParamsAndBody);
                }
            }

            return retData;
        }

        /// <summary>
        /// Collects every problem instead of stopping at the first and returns false if any was
        /// found, with the messages joined into errorText. A null template passes with loops left
        /// null. loops receives the parsed loops even when validation fails.
        /// </summary>
        public static bool ValidateMessageToResolve(string messageToResolveToValidate, out string errorText, out List<ResolverParsedData> loops)
        {
            bool retResult = true;
            List<string> errorTexts = new List<string>();
            string inputGuid = Guid.Parse("{5F8F87AF-0912-4FF1-A7B6-5DA1AB908443}").ToString();
            loops = null;
            errorText = string.Empty;

            if (messageToResolveToValidate == null)
            {
                return retResult;
            }

            // validate clips
            Action<string> ValidateClips = (string inputString) =>
            {
                // Differing counts of start markers, end markers and parsed clips point to an
                // unclosed or stray marker.
                var clips = ParseDynamicInput(inputString, "STARTCLIP", "ENDCLIP");
                var allInputClipStartIndexes = AllIndexesOf(inputString, "{STARTCLIP");
                var allInputClipEndIndexes = AllIndexesOf(inputString, "]ENDCLIP}");
                if (allInputClipStartIndexes.Count != allInputClipEndIndexes.Count
                    || clips.Count != allInputClipStartIndexes.Count)
                {
                    retResult = false;
                    errorTexts.Add($"Clip validating error");
                }

                foreach (var clip in clips)
                {
                    // Param names are compared case-sensitively; only Replacement and MaxLength
                    // are accepted.
                    if (clip.ParamsParsed.Any(x => !(new string[] { "Replacement", "MaxLength" }).Contains(x.Key)))
                    {
                        retResult = false;
                        errorTexts.Add($"Clip contains unsupported params");
                    }

                    string foundValue = null;
                    if (TryGetParamValue(clip.ParamsParsed, "MaxLength", out foundValue))
                    {
                        // Mirrors ParseClip, which ignores a MaxLength that is non-numeric or
                        // negative.
                        if (!Int32.TryParse(foundValue, out int res)
                            || res < 0)
                        {
                            retResult = false;
                            errorTexts.Add($"Clip param 'MaxLength' has unsupported value");
                        }
                    }

                    // Another clip starting inside this clip's whole text counts as nesting.
                    if (clips.Any(c => c.WholeGroupIndex > clip.WholeGroupIndex
                                       && c.WholeGroupIndex < (clip.WholeGroupIndex + clip.WholeGroup.Length)))
                    {
                        retResult = false;
                        errorTexts.Add($"Clip contains another clip");
                    }
                }
            };

            // Mirrors the three error branches of ResolveCustomValueString and the DS resolver, so
            // a template that passes here hits none of those logged errors.
            Action<string, Regex, string> ValidateGuidOrNames = (
                string inputString,
                Regex regex,
                string errorMessagePrefix) =>
            {
                var parsedByRegex = ParseStringWithGuidOrNameParam(inputString, regex);

                foreach (var parsedItem in parsedByRegex)
                {
                    if (parsedItem.Item2 && parsedItem.Item3 == Guid.Empty)
                    {
                        retResult = false;
                        errorTexts.Add($"{errorMessagePrefix} Guid not parsed: {parsedItem.Item1.Value}");
                    }
                    else if (parsedItem.Item4 && string.IsNullOrEmpty(parsedItem.Item5))
                    {
                        retResult = false;
                        errorTexts.Add($"{errorMessagePrefix} Name not found: {parsedItem.Item1.Value}");
                    }
                    else if (!parsedItem.Item2 && !parsedItem.Item4)
                    {
                        retResult = false;
                        errorTexts.Add($"{errorMessagePrefix} Id or FullName not found: {inputString}");
                    }
                }
            };

            #region validate LOOP

            string messageToResolveLoopless = messageToResolveToValidate;

            // Uses the same parser as ResolveBaseString, so what is checked matches what is
            // expanded.
            var allInputDynamic = loops = ParseDynamicInput(messageToResolveToValidate, "STARTLOOP", "ENDLOOP");
            var allInputStartIndexes = AllIndexesOf(messageToResolveToValidate, "{STARTLOOP");
            var allInputEndIndexes = AllIndexesOf(messageToResolveToValidate, "]ENDLOOP}");
            if (allInputStartIndexes.Count != allInputEndIndexes.Count
                || allInputDynamic.Count != allInputStartIndexes.Count)
            {
                retResult = false;
                errorTexts.Add($"Loop validating error");
            }

            foreach (var loop in allInputDynamic)
            {
                // Null when no "[" appears before the end marker.
                if (loop.BodyGroup == null)
                {
                    retResult = false;
                    errorTexts.Add($"Loop body not found");
                    continue;
                }

                // Param names are case-sensitive; only Delimiter, DataType and Limit are accepted.
                if (loop.ParamsParsed.Any(x => !(new string[] { "Delimiter", "DataType", "Limit" }).Contains(x.Key)))
                {
                    retResult = false;
                    errorTexts.Add($"Loop contains unsupported params");
                }

                string foundValue = null;
                if (TryGetParamValue(
                    loop.ParamsParsed,
                    "DataType",
                    out foundValue))
                {
                    // Exact-case match, although ResolveBaseString itself matches data type names
                    // in any case.
                    if (!(new string[] { "Actual", "Old", "Added", "Removed", "LastOper" }).Contains(foundValue))
                    {
                        retResult = false;
                        errorTexts.Add($"Loop param 'DataType' has unsupported value");
                    }
                }

                if (TryGetParamValue(
                    loop.ParamsParsed,
                    "Limit",
                    out foundValue))
                {
                    if (!Int32.TryParse(foundValue, out int res)
                        || res < 0)
                    {
                        retResult = false;
                        errorTexts.Add($"Loop param 'Limit' has unsupported value");
                    }
                }

                // loop cannot has LOOP.SkippedCount in it's body
                if (loop.BodyGroup.Contains("{LOOP.SkippedCount}"))
                {
                    retResult = false;
                    errorTexts.Add($"Loop body contains {{LOOP.SkippedCount}}");
                }

                // loop cannot has another loops in it
                if (allInputDynamic.Any(l => l.WholeGroupIndex > loop.WholeGroupIndex
                                                             && l.WholeGroupIndex < (loop.WholeGroupIndex + loop.WholeGroup.Length)))
                {
                    retResult = false;
                    errorTexts.Add($"Loop contains another loop");
                }

                // Clips inside a body are checked on their own, since they are cut per item.
                ValidateClips(loop.BodyGroup);

                // Blanks every occurrence of this loop's text with the token, so clips inside
                // loops are not counted again below.
                messageToResolveLoopless = messageToResolveLoopless.Replace(loop.WholeGroup, inputGuid);
            }

            #endregion validate LOOP

            #region LOOP.Index could be only used inside the LOOP

            var allInputCurrentLoopResolver_Index =
                AllIndexesOf(messageToResolveToValidate, "{LOOP.Index}");
            foreach (var index in allInputCurrentLoopResolver_Index)
            {
                // Each {LOOP.Index} must fall inside some loop body's range; the first one outside
                // is reported once and checking stops.
                if (!allInputDynamic.Any(l => l.BodyGroup != null && l.BodyGroupIndex <= index
                    && (l.BodyGroupIndex + l.BodyGroup.Length) > index))
                {
                    retResult = false;
                    errorTexts.Add("{LOOP.Index} is outside of loop");

                    break;
                }
            }

            #endregion LOOP.Index could be only used inside the LOOP

            #region validate CLIP

            // Only clips outside loops remain in this text.
            ValidateClips(messageToResolveLoopless);

            #endregion validate CLIP

            #region validate DS2TemplatesGuidOnly, DS2TemplatesNameOnly

            // DS placeholders are checked across the whole template, loop bodies included.
            ValidateGuidOrNames(
                messageToResolveToValidate,
                new Regex("{DS.Group(.*?)}"),
                "DS2");

            ValidateGuidOrNames(
                messageToResolveToValidate,
                new Regex("{DS.User(.*?)}"),
                "DS2");

            #endregion validate DS2TemplatesGuidOnly, DS2TemplatesNameOnly

            #region validate CustomValue

            ValidateGuidOrNames(
                messageToResolveToValidate,
                new Regex("{CustomValue(.*?)}"),
                "CustomValue");

            #endregion validate CustomValue

            // Messages are joined with "; "; the text is empty when all checks passed.
            errorText = string.Join("; ", errorTexts);
            return retResult;
        }

        /// <summary>
        /// One block found by ParseDynamicInput: the start and end markers, the whole block text,
        /// and the params and body with their positions in the parsed text.
        /// </summary>
        public class ResolverParsedData
        {
            public string Start;
            public string End;

            /// <summary>
            /// Whole block text from the start marker through the end marker; ResolveBaseString and
            /// Clip use it as the dictionary key and the replace target.
            /// </summary>
            public string WholeGroup;
            public int WholeGroupIndex;

            /// <summary>
            /// Raw params text between the start marker and "["; null when no "[" was found.
            /// </summary>
            public string ParamsGroup;
            public int ParamsGroupIndex;

            /// <summary>
            /// Never null, because the constructor creates it; it stays empty when there are no
            /// params or no "[".
            /// </summary>
            public Dictionary<string, string> ParamsParsed;

            /// <summary>
            /// Text between "[" and the end marker; null when no "[" was found.
            /// </summary>
            public string BodyGroup;
            public int BodyGroupIndex;

            public ResolverParsedData()
            {
                ParamsParsed = new Dictionary<string, string>();
            }
        }
    }
}
