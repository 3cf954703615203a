/*
 * Fills alarm-point placeholders of the form {AP.xxxx} in notification message text, checks the
 * parameters of {AP.TreePath...} placeholders in templates, and writes an audit record after a
 * message is sent. BeforeLoopStart computes the tree-path prefix shared by the points in a loop
 * and stores it in the one instance field. Each call that resolves an item reads that field for
 * CommonPrefix and PathRest, and AfterLoopFinish clears it, so the three calls must come in that
 * order. Resolving an item looks up the alarm point by id under the context's upgradable lock.
 * TreePath then goes through parameter handling, while every other property is replaced directly,
 * and both paths share FormatResolvedDataItem.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Group = System.Text.RegularExpressions.Group;
using System.Threading.Tasks;
using RALROVO.NotificationLibrary.Alarm.Data;
using RALROVO.NotificationLibrary.Base.Action;
using RALROVO.NotificationLibrary.Shared.Action;
using RALROVO.NotificationLibrary.Shared.Condition;
using RALROVO.NotificationLibrary.Shared.Data;
using RALROVO.NotificationLibrary.Shared.Event;
using static RALROVO.NotificationLibrary.Base.Action.ActionMessageResolverBase;


namespace RALROVO.NotificationLibrary.Alarm.Action
{
  public class AlarmPointActionMessageResolver : IActionMessageResolver
  {
    /// <summary>
    /// Path segments common to every alarm point in the current loop. It is null outside a loop and
    /// empty when the points share no leading segment.
    /// </summary>
    private List<string> m_CommonPrefixOfLoopAps;

    public AlarmPointActionMessageResolver()
    {
      m_CommonPrefixOfLoopAps = null;
    }

    #region IActionMessageResolver members

    public string GetConditionEvalCtxDataKey()
    {
      return "alarmPoints";
    }

    /// <summary>
    /// Recomputes the prefix on every call, starting from an empty list. If itemsInLoop is null or
    /// empty, the prefix stays empty and the returned placeholder resolves to an empty string.
    /// </summary>
    public Dictionary<string, string> BeforeLoopStart(ConditionEvalCtx evalCtxData, IEnumerable<string> itemsInLoop)
    {
      m_CommonPrefixOfLoopAps = new List<string>();
      if ((itemsInLoop != null) && (itemsInLoop.Count() > 0))
      {
        Result result = evalCtxData.EnumerateContextDataInUpgradableLock<AlarmPoints>("alarmPoints",
          (evalCtxDataLock, data) =>
          {
            // Keeps only the alarm points whose id is one of the loop items. A null data object
            // leaves the sequence null, which the next check turns into an exception.
            IEnumerable<AlarmPoint>? alarmPointsInLoop = data?.GetDataItemsAllTypedInUpgradableLock(evalCtxDataLock).Where(x => itemsInLoop.Contains(x.GetId()));
            if (alarmPointsInLoop == null)
            {
              throw new Exception($"data not found, data is null ... Key={"alarmPoints"};FirstId={itemsInLoop.First()}");
            }
            IEnumerable<IEnumerable<string>> aps = alarmPointsInLoop.Select(x => x.TreePathParsed);
            // Prefix comparison can run no further than the shortest path.
            int minApCount = aps.Select(x => x.Count()).Min();

            // Walks the segment positions while every path has the same value there. For example,
            // A/B/C and A/B/D/E give a minimum length of 3; positions 0 and 1 match and position 2
            // has two distinct values, so the prefix is [A, B].
            for (int i = 0; i < minApCount; i++)
            {
              IEnumerable<string> aps_ofIndex = aps.Select(x => x.ElementAt(i)).Distinct();
              if (aps_ofIndex.Count() != 1)
              { break; }
              m_CommonPrefixOfLoopAps.Add(aps_ofIndex.First());
            }
          });

        // Any non-Ok result from the locked enumeration is raised as an exception instead of being
        // returned.
        if (result.ResultCodeType != ResultCodeType.Ok)
        {
          throw new Exception($"AlarmPointActionMessageResolver.ResolveEvalCtxDataItem - ERROR result EnumerateContextDataInUpgradableLock: {result}");
        }
      }

      // assign {AP.TreePath@CommonPrefix} to resolve
      Dictionary<string, string> addBeforeLoopToResolve = new Dictionary<string, string>(1);
      // Joins the prefix with '/', so [A, B] becomes "A/B", and hands it to the caller as a
      // ready-made replacement.
      addBeforeLoopToResolve.Add(
        "{AP.TreePath@CommonPrefix}",
        string.Join(Path.AltDirectorySeparatorChar.ToString(), m_CommonPrefixOfLoopAps));

      return addBeforeLoopToResolve;
    }

    public void AfterLoopFinish()
    {
      m_CommonPrefixOfLoopAps = null; // not needed more
    }

    /// <summary>
    /// Leaves the message unchanged when no alarm point has the requested id. The lambda captures
    /// messageToResolve, so the value it rewrites inside the lock is the one returned below.
    /// </summary>
    public string ResolveEvalCtxDataItem(string messageToResolve, ConditionEvalCtx evalCtxData, string itemIdToResolve)
    {
      Result result = evalCtxData.EnumerateContextDataInUpgradableLock<AlarmPoints>("alarmPoints",
          (evalCtxDataLock, data) =>
          {
            AlarmPoint? alarmPoint = data?.GetDataItemsAllTypedInUpgradableLock(evalCtxDataLock).FirstOrDefault(x => x.GetId() == itemIdToResolve);
            if (alarmPoint != null)
            {
              messageToResolve = ResolveEvalCtxDataItem(messageToResolve, alarmPoint);
            }
          });

      if (result.ResultCodeType != ResultCodeType.Ok)
      {
        throw new Exception($"AlarmPointActionMessageResolver.ResolveEvalCtxDataItem - ERROR result EnumerateContextDataInUpgradableLock: {result} for point {itemIdToResolve}");
      }
      return messageToResolve;
    }

    /// <summary>
    /// A null message counts as valid. Otherwise the base validation runs first, and every TreePath
    /// problem found afterwards is added to the same error list and forces false.
    /// </summary>
    public bool ValidateMessageToResolve(string messageToResolveToValidate, out string errorText)
    {
      errorText = string.Empty;
      if (messageToResolveToValidate == null)
      {
        return true;
      }

      List<ResolverParsedData>? resolversToEvaluate;
      bool result = ActionMessageResolverBase.ValidateMessageToResolve(messageToResolveToValidate, out errorText, out resolversToEvaluate);
      List<string> errorTexts = new List<string>();

      if (!string.IsNullOrEmpty(errorText))
      {
        errorTexts.Add(errorText);
      }

      // pokus o TreePath
      Regex regexAP = new(@"{AP.TreePath(.*?)}");
      MatchCollection matchesAP = regexAP.Matches(messageToResolveToValidate);

      foreach (Match match in matchesAP)
      {
        if (match.Groups != null && match.Groups.Count > 1)
        {
          Group wholeGroupTreePath = match.Groups[0];
          Group? groupTreePathParams = (match.Groups.Count > 1) ? match.Groups[1] : null;

          if (groupTreePathParams != null && !string.IsNullOrEmpty(groupTreePathParams.Value))
          {
            // Placeholders without parameter text skip every check below.
            Dictionary<string, string> parsedParams = ParseParams(groupTreePathParams.Value);

            // Accepts only these five parameter names; any other name fails validation but the
            // remaining checks still run.
            if (parsedParams.Any(x => !(new string[] { "Part", "CommonPrefix", "PathRest", "Reverse", "TakeCount" }.Contains(x.Key))))
            {
              result = false;
              errorTexts.Add("AP.TreePath contains unsupported params");
            }

            string paramValue;
            // Part must be First, Last, or a non-negative integer such as 0 or 3; a value like
            // "-1" or "x" is rejected.
            if (TryGetParamValue(parsedParams, "Part", out paramValue) && !string.IsNullOrEmpty(paramValue))
            {
              if (!((paramValue == "First") || (paramValue == "Last")))
              {
                int partNumber;
                if (!int.TryParse(paramValue, out partNumber) || (partNumber < 0))
                {
                  result = false;
                  errorTexts.Add("AP.TreePath param 'Part' has unsupported value");
                }
              }
            }
            // CommonPrefix is a flag with no value. It is rejected when the placeholder starts
            // strictly inside a loop span found by the base validation, because the prefix belongs
            // to the whole loop.
            if (TryGetParamValue(parsedParams, "CommonPrefix", out paramValue))
            {
              if (!string.IsNullOrEmpty(paramValue))
              {
                result = false;
                errorTexts.Add("AP.TreePath param 'CommonPrefix' has unsupported value");
              }
              if (resolversToEvaluate != null)
              {
                if (resolversToEvaluate.Any(l => (match.Index > l.WholeGroupIndex) && (match.Index < (l.WholeGroupIndex + l.WholeGroup.Length))))
                {
                  result = false;
                  errorTexts.Add("AP.TreePath param 'CommonPrefix' is inside of loop");
                }
              }
            }
            // PathRest is the reverse case: it must lie strictly inside a loop span, since it is
            // computed relative to the loop's common prefix.
            if (TryGetParamValue(parsedParams, "PathRest", out paramValue))
            {
              if (!string.IsNullOrEmpty(paramValue))
              {
                result = false;
                errorTexts.Add("AP.TreePath param 'PathRest' has unsupported value");
              }
              if (resolversToEvaluate != null)
              {
                if (!resolversToEvaluate.Any(l => (match.Index > l.WholeGroupIndex) && (match.Index < (l.WholeGroupIndex + l.WholeGroup.Length))))
                {
                  result = false;
                  errorTexts.Add("AP.TreePath param 'PathRest' is outside of loop");
                }
              }
            }
            // Reverse and TakeCount are also value-less flags.
            if (TryGetParamValue(parsedParams, "Reverse", out paramValue) && !string.IsNullOrEmpty(paramValue))
            {
              result = false;
              errorTexts.Add("AP.TreePath param 'Reverse' has unsupported value");
            }
            if (TryGetParamValue(parsedParams, "TakeCount", out paramValue) && !string.IsNullOrEmpty(paramValue))
            {
              result = false;
              errorTexts.Add("AP.TreePath param 'TakeCount' has unsupported value");
            }
          }
        }
      }

      // Several errors are joined into one text, e.g. "AP.TreePath contains unsupported params;
      // AP.TreePath param 'Reverse' has unsupported value".
      errorText = string.Join("; ", errorTexts);
      return result;
    }

    public async Task WriteAuditWhenMessageSent(Type controllerType, string messageType, Result sendMessageResult, string recipients, string message, ConditionEvalCtx conditionEvalContext, GraphStateCtx graphStateCtx, IAudit auditInstance, LibraryCoreAuditCategory auditCategory)
    {
      string msg = "{0}";
      // Double quotes in the message become two single quotes, and the text is passed as the
      // argument of the "{0}" format.
      object[] params_ = new object[] {message.Replace("\"", "''") };
      List<KeyValuePair<LibraryCoreAuditDeailItemKey, string>> detailItems = new();

      detailItems.Add(new KeyValuePair<LibraryCoreAuditDeailItemKey, string>(LibraryCoreAuditDeailItemKey.controllerType, controllerType.Name));
      detailItems.Add(new KeyValuePair<LibraryCoreAuditDeailItemKey, string>(LibraryCoreAuditDeailItemKey.messageType, messageType));
      detailItems.Add(new KeyValuePair<LibraryCoreAuditDeailItemKey, string>(LibraryCoreAuditDeailItemKey.resultCode, sendMessageResult.ResultCode.ToString()));
      detailItems.Add(new KeyValuePair<LibraryCoreAuditDeailItemKey, string>(LibraryCoreAuditDeailItemKey.resultMessage, sendMessageResult.ResultMessage));
      detailItems.Add(new KeyValuePair<LibraryCoreAuditDeailItemKey, string>(LibraryCoreAuditDeailItemKey.recipients, recipients));
      detailItems.Add(new KeyValuePair<LibraryCoreAuditDeailItemKey, string>(LibraryCoreAuditDeailItemKey.groupId, graphStateCtx.GroupId.ToString()));
      detailItems.Add(new KeyValuePair<LibraryCoreAuditDeailItemKey, string>(LibraryCoreAuditDeailItemKey.graphId, graphStateCtx.GraphId.ToString()));
      // Point details are added only when the graph state has a last item. They cover the actual,
      // added, last-operation, old and removed alarm points under the "alarmPoints" key.
      GraphStateCtxItem? stateCtxItem = graphStateCtx.GetLastGraphStateCtxItem();
      if (stateCtxItem != null)
      {
        detailItems.Add(new KeyValuePair<LibraryCoreAuditDeailItemKey, string>(LibraryCoreAuditDeailItemKey.incidentsSourceActual, SerializeCtxDataItemsForAudit(stateCtxItem.GetCtxDataItems_Actual(conditionEvalContext, GetConditionEvalCtxDataKey()))));
        detailItems.Add(new KeyValuePair<LibraryCoreAuditDeailItemKey, string>(LibraryCoreAuditDeailItemKey.incidentsSourceAdded, SerializeCtxDataItemsForAudit(stateCtxItem.GetCtxDataItems_Added(conditionEvalContext, GetConditionEvalCtxDataKey()))));
        detailItems.Add(new KeyValuePair<LibraryCoreAuditDeailItemKey, string>(LibraryCoreAuditDeailItemKey.incidentsSourceLastoper, SerializeCtxDataItemsForAudit(stateCtxItem.GetCtxDataItems_LastOper(conditionEvalContext, GetConditionEvalCtxDataKey()))));
        detailItems.Add(new KeyValuePair<LibraryCoreAuditDeailItemKey, string>(LibraryCoreAuditDeailItemKey.incidentsSourceOld, SerializeCtxDataItemsForAudit(stateCtxItem.GetCtxDataItems_Old(conditionEvalContext, GetConditionEvalCtxDataKey()))));
        detailItems.Add(new KeyValuePair<LibraryCoreAuditDeailItemKey, string>(LibraryCoreAuditDeailItemKey.incidentsSourceRemoved, SerializeCtxDataItemsForAudit(stateCtxItem.GetCtxDataItems_Removed(conditionEvalContext, GetConditionEvalCtxDataKey()))));
      }

      await auditInstance.WriteAuditAsync(new AuditRecord(auditCategory, detailItems, msg, params_));
    }
    #endregion


    #region privates
    /// <summary>
    /// Returns an empty string for null or empty input. Otherwise each item becomes a brace-wrapped
    /// record, separated by commas, such as {IncidentId:"7", ...},{...}. Items that are not
    /// AlarmPoint records only give their type name and id.
    /// </summary>
    private string SerializeCtxDataItemsForAudit(IEnumerable<IConditionEvalCtxDataItem> items)
    {
      if ((items == null) || (items.Count() == 0)) { return string.Empty; }
      StringBuilder sb = new StringBuilder();
      foreach (IConditionEvalCtxDataItem item in items)
      {
        if (sb.Length != 0)
        { sb.Append(",{"); }
        else
        { sb.Append("{"); }
        if (item is Data.AlarmPoint ap)
        {
          sb.Append($"IncidentId:\"{ap.IncidentId}\", ProjId:\"{ap.ProjectId}\", ProjName:\"{ap.ProjectName}\", dpId:\"{ap.PointId}\", dpName:\"{ap.PointName}\"");
        }
        else
        {
          sb.Append($"PointType:Unknown(\"{item.GetType().Name}\"), PointId:\"{item.GetId()}\"");
        }
        sb.Append("}");
      }
      return sb.ToString();
    }

    private string ResolveEvalCtxDataItem(string messageToResolve, AlarmPoint alarmPointToResolve)
    {
      // Applies each property of the point in turn, so every recognised placeholder kind in the
      // message is replaced by the time the loop ends.
      foreach (ResolverDataItem resolverDataItem in alarmPointToResolve.GetResolverData().GetItems())
      {
        switch (resolverDataItem.PropertyName)
        {
          case nameof(AlarmPoint.TreePath):
            messageToResolve = ResolveEvalCtxDataItem_WithParam(messageToResolve, alarmPointToResolve, resolverDataItem,
              (parsedParams) =>
              {
                string? alarmPointPath = alarmPointToResolve.TreePath;
                IEnumerable<string>? alarmPointPathParsed = alarmPointToResolve.TreePathParsed;
                // When TreePath is empty, the project group name and the full point tree take its
                // place for both the text and the segments.
                if (string.IsNullOrEmpty(alarmPointPath))
                {
                  // use alternative values
                  alarmPointPath = alarmPointToResolve.ProjectGroupName;
                  alarmPointPathParsed = alarmPointToResolve.PointFullTreeParsed;
                }
                if (string.IsNullOrEmpty(alarmPointPath))
                { return string.Empty; }
                int aptCount = alarmPointPathParsed.Count();
                bool pathRestResolved = false;
                string strValue;

                // Parameters are tried in a fixed order: Part, then CommonPrefix, then PathRest.
                // With none of them, the whole path text is returned. If Part is given but there
                // are no segments, the later branches are tried instead.
                if (TryGetParamValue(parsedParams, "Part", out strValue) && (alarmPointPathParsed != null) && (aptCount > 0))
                {
                  string flagValue;
                  // Only the presence of these flags matters; their values are ignored.
                  bool reverse = TryGetParamValue(parsedParams, "Reverse", out flagValue);
                  bool isTakeCount = TryGetParamValue(parsedParams, "TakeCount", out flagValue);

                  // change direction
                  if (reverse && strValue == "First")
                  { strValue = "Last"; }
                  else if (reverse && strValue == "Last")
                  { strValue = "First"; }

                  // Example with segments [A, B, C, D]: First gives A and Last gives D, and with
                  // Reverse they swap. Part=1 gives B, or C with Reverse. Part=2 with TakeCount
                  // gives "A/B", or "C/D" with Reverse.
                  switch (strValue)
                  {
                    case "First":
                      return alarmPointPathParsed.First();
                    case "Last":
                      return alarmPointPathParsed.Last();
                    default:
                      int partNumber;
                      if (!int.TryParse(strValue, out partNumber))
                      { return string.Empty; }
                      // Numbers past the end resolve to an empty string instead of an index error;
                      // Part=4 on four segments returns "".
                      if (partNumber >= aptCount)
                      { return string.Empty; } //requested index greater then we have
                      // TakeCount turns the number into a count of segments joined with '/', so
                      // Part=0 with TakeCount yields an empty string.
                      if (isTakeCount)
                      {
                        if (reverse)
                        { return string.Join(Path.AltDirectorySeparatorChar.ToString(), alarmPointPathParsed.Skip(aptCount - partNumber)); }
                        else
                        { return string.Join(Path.AltDirectorySeparatorChar.ToString(), alarmPointPathParsed.Take(partNumber)); }
                      }
                      else
                      {
                        if (reverse)
                        { return alarmPointPathParsed.ElementAt(aptCount - 1 - partNumber); }
                        else
                        { return alarmPointPathParsed.ElementAt(partNumber); }
                      }
                  }
                }
                else if (TryGetParamValue(parsedParams, "CommonPrefix", out strValue) && (m_CommonPrefixOfLoopAps != null))
                {
                  pathRestResolved = true;
                  // Works only between BeforeLoopStart and AfterLoopFinish. Outside that window
                  // the field is null, and the code falls through to the later branches.
                  return string.Join(Path.AltDirectorySeparatorChar.ToString(), m_CommonPrefixOfLoopAps);
                }
                else if (TryGetParamValue(parsedParams, "PathRest", out strValue) && (!pathRestResolved))
                {
                  // Without a non-empty loop prefix there is nothing to remove, so PathRest
                  // resolves to an empty string.
                  if ((m_CommonPrefixOfLoopAps == null) || (m_CommonPrefixOfLoopAps.Count == 0))
                  { return string.Empty; }

                  // Removes the prefix text only where the path starts with it, and the leading '/'
                  // remains, e.g. "A/B/C" minus "A/B" gives "/C".
                  string prefixText = string.Join(Path.AltDirectorySeparatorChar.ToString(), m_CommonPrefixOfLoopAps);
                  // An ordinal comparison against the joined prefix text; a path that does not
                  // start with the prefix is returned whole.
                  return alarmPointPath.StartsWith(prefixText, StringComparison.Ordinal) ? alarmPointPath.Substring(prefixText.Length) : alarmPointPath;
                }

                return alarmPointPath;
              });
            break;
          default:
            messageToResolve = ResolveEvalCtxDataItem_Simple(messageToResolve, alarmPointToResolve, resolverDataItem);
            break;
        }
      }

      return messageToResolve;
    }

    /// <summary>
    /// Replaces every exact "{Name}" occurrence, where Name is the property name with its prefix. A
    /// null formatted value becomes an empty string.
    /// </summary>
    private string ResolveEvalCtxDataItem_Simple(string messageToResolve, AlarmPoint alarmPointToResolve, ResolverDataItem resolverDataItem)
    {
      // at first - Replace simple patern {AP.xxxx}
      Regex reAlarmPointPropertySimpleName = new Regex(string.Format("{{{0}}}", resolverDataItem.PropertyNameWithPrefix));

      // Format resolved item 
      string? strReplaceValue = FormatResolvedDataItem(resolverDataItem, alarmPointToResolve.GetProjectTimeZone());

      // resolve
      return reAlarmPointPropertySimpleName.Replace(messageToResolve, strReplaceValue ?? string.Empty);
    }

    /// <summary>
    /// Handles placeholders that may carry parameters. Each match either falls back to plain
    /// replacement when it has no parameter text, or passes the parsed parameters to the callback.
    /// The callback's result is formatted by its runtime type and replaces every copy of that exact
    /// match text.
    /// </summary>
    private string ResolveEvalCtxDataItem_WithParam(string messageToResolve, AlarmPoint alarmPointToResolve, ResolverDataItem resolverDataItem, Func<Dictionary<string, string>, object> resolveWithParams)
    {
      // at first - Check for whole version of recource with parameters
      Regex wholeResourceRegex = new Regex(string.Format("{{{0}(.*?)}}", resolverDataItem.PropertyNameWithPrefix));
      var wholeResourceMatchies = wholeResourceRegex.Matches(messageToResolve);
      if (wholeResourceMatchies.Count > 0)
      {
        foreach (Match match in wholeResourceMatchies)
        {
          if (match.Groups != null && match.Groups.Count > 0)
          {
            Group wholeGroup = match.Groups[0];
            Group? groupWithParams = (match.Groups.Count > 1) ? match.Groups[1] : null;

            // no parameters => normal replace
            if ((groupWithParams == null) || string.IsNullOrEmpty(groupWithParams.Value))
            {
              // Plain replacement rewrites all parameterless copies at once, so later
              // parameterless matches find nothing left to change.
              messageToResolve = ResolveEvalCtxDataItem_Simple(messageToResolve, alarmPointToResolve, resolverDataItem);
            }
            else
            {
              Dictionary<string, string> parsedParams = ParseParams(groupWithParams.Value);
              object resolvedParamObject = resolveWithParams.Invoke(parsedParams);
              string? strReplacement = FormatResolvedDataItem(resolvedParamObject, resolvedParamObject.GetType(), alarmPointToResolve.GetProjectTimeZone());
              // Replaces by the literal matched text, so repeated identical placeholders are all
              // resolved in one pass.
              messageToResolve = messageToResolve.Replace(wholeGroup.Value, strReplacement);
            }
          }
        }
      }
      return messageToResolve;
    }

    /// <summary>
    /// Formats the item's own value using its declared property type.
    /// </summary>
    private string? FormatResolvedDataItem(ResolverDataItem resolverDataItem, TimeZoneInfo? timeZoneInfo)
    {
      return FormatResolvedDataItem(resolverDataItem.PropertyValue, resolverDataItem.PropertyType, timeZoneInfo);
    }
    /// <summary>
    /// Returns null for a null value. DateTime values are treated as UTC and shown in the project
    /// time zone, or the local zone if none is given. AlarmState values become flag names, and any
    /// other value uses ToString.
    /// </summary>
    private string? FormatResolvedDataItem(object? resolverDataItemValue, Type resolverDataItemType, TimeZoneInfo? timeZoneInfo)
    {
      string? strReplaceValue = null;
      if (resolverDataItemValue != null)
      {
        if ((resolverDataItemType == typeof(DateTime)) || (resolverDataItemType == typeof(DateTime?)))
        {
          DateTime timeToResolve = (DateTime)resolverDataItemValue;
          // For example, 2024-03-01 12:00 UTC in a UTC+1 zone becomes "01.03.2024 13:00:00".
          strReplaceValue = TimeZoneInfo.ConvertTimeFromUtc(timeToResolve, timeZoneInfo ?? TimeZoneInfo.Local).ToString("dd.MM.yyyy HH:mm:ss");
        }
        else if (resolverDataItemType == typeof(AlarmState))
        {
          strReplaceValue = "";
          // Concatenates the name of each set flag in declaration order. Unknown is zero, so
          // HasFlag always matches it and its name always comes first.
          foreach (object state in Enum.GetValues(typeof(AlarmState)))
          {
            if (((AlarmState)resolverDataItemValue).HasFlag((AlarmState)state))
            { strReplaceValue += state.ToString(); }
          }
          // Drops the leading "Unknown" unless it is the whole text. Active|Acknowledged gives
          // "UnknownActiveAcknowledged", then "ActiveAcknowledged", while a value of 0 stays
          // "Unknown".
          if (strReplaceValue != AlarmState.Unknown.ToString())
          { strReplaceValue = strReplaceValue.Replace(AlarmState.Unknown.ToString(), string.Empty); }
        }
        else
        {
          strReplaceValue = resolverDataItemValue.ToString();
        }
      }

      return strReplaceValue;
    }
    #endregion
  }

}
