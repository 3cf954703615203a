/*
 * Builds outgoing messages from a template context. The context's actual alarm points run through
 * a chain of cloned point filters, and each resulting group becomes one MessageDefinition whose
 * text comes from a template parser using the tokens registered in the static constructor. Parsers
 * are cached per template text, and nothing is filtered or rendered until the returned sequence is
 * enumerated.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RALROVO.AlarmServer.Messaging.MessageTemplate;
using RALROVO.AlarmServer.Shared;
using RALROVO.AlarmServer.Shared.Definition;
using RALROVO.Core.Configuration;
using RALROVO.Core.Extensions;

namespace RALROVO.AlarmServer.Messaging.EngineV2.MessageProcessing
{
  using EngineV2.EvaluationParts;
  using Filters;
  using Definition;

  internal static class MessageConstructor
  {
    private static readonly string DEFAULT_MAIL_SUBJECT = "Alarm";

    /// <summary>
    /// Replaced in the static constructor by the populated dictionary before any member can use it.
    /// </summary>
    private static MessageTemplateParser<EngineTemplateContext>.TokenDictionary m_TokenDictionary =
      new MessageTemplateParser<EngineTemplateContext>.TokenDictionary();
    /// <summary>
    /// Template filters that are only cloned, per message, by CreateFilterChain.
    /// </summary>
    private static List<MessageApFilter> m_ApFilters = new List<MessageApFilter>();
    /// <summary>
    /// Parsers are cached by template text, so the same template is parsed once; the dictionary is
    /// static and every access to it is locked, so concurrent first use of a new template is safe.
    /// </summary>
    private static readonly Dictionary<string, MessageTemplateParser<EngineTemplateContext>> m_Builders =
      new Dictionary<string, MessageTemplateParser<EngineTemplateContext>>();
    public static IEnumerable<string> ReplacementTokens
    {
      get
      {
        return m_TokenDictionary.ReplacementTokens;
      }
    }

    static MessageConstructor()
    {
      MessageTemplateParser<EngineTemplateContext>.TokenDictionary tokenDictionary = new MessageTemplateParser<EngineTemplateContext>.TokenDictionary();
      // Tokens mapped to a type are handled by that parser class; tokens mapped to a lambda get
      // the context and the current alarm point group z and return the replacement text.
      tokenDictionary.Add("ap", typeof(ApMessageTemplateParser<EngineTemplateContext>));
      tokenDictionary.Add("clip", typeof(ClipMessageTemplateParser<EngineTemplateContext>));
      tokenDictionary.Add("comm", typeof(ExtractCommonMessageTemplateParser<EngineTemplateContext>));
      tokenDictionary.Add("meta", typeof(MetaMessageTemplateParser<EngineTemplateContext>));
      tokenDictionary.Add("limit", typeof(LimitApMessageTemplateParser<EngineTemplateContext>));

      tokenDictionary.Add("filter.count", (context, z) => context.FilteredCollection.ElementsValue.Value.OfType<AlarmPoint>().Count().ToString());
      tokenDictionary.Add("source.count", (context, z) => context.SourceCollection.ElementsValue.Value.OfType<AlarmPoint>().Count().ToString());
      // The source ack id carries an "s" prefix while ap.ackid has none; the ap.* lambdas use only
      // the first point of the group z.
      tokenDictionary.Add("source.ackid", (context, z) => "s" + context.SourceCollection.SourceAccess.GetIdFor(context.SourceCollection));
      tokenDictionary.Add("source.path", (context, z) => context.SourceCollection.Path);
      tokenDictionary.Add("ap.id", (context, z) => z.First().Id);
      tokenDictionary.Add("ap.ackid", (context, z) => context.SourceCollection.SourceAccess.GetIdFor(z.First()).ToString());
      tokenDictionary.Add("ap.spath", (context, z) => z.First().Path);
      tokenDictionary.Add("ap.path", (context, z) => context.SourceCollection.GetPointPath(z.First()));
      tokenDictionary.Add("ap.genericstate", (context, z) => z.First().CurrentRecord.GenericState.ToLocalizedString(null, null));
      // Reads the record's change time ticks as UTC and converts them to local time, so 12:00 in
      // the record prints as 14:00 on a machine at UTC+2, formatted with the current culture.
      tokenDictionary.Add("ap.timestamp", (context, z) => { AlarmRecord record = z.First().CurrentRecord; return new DateTime(record.ClientChangeTime.Ticks, DateTimeKind.Utc).ToLocalTime().ToString(); });
      tokenDictionary.Add("ap.log", (context, z) => z.First().CurrentRecord.LogLine);
      tokenDictionary.Add("ap.meta", typeof(MetadataTemplateParser<EngineTemplateContext>));
      tokenDictionary.Add("ap.metamatch", typeof(MetadataMatchTemplateParser<EngineTemplateContext>));
      tokenDictionary.Add("ap.pathpart", typeof(PathPartTemplateParser<EngineTemplateContext>));
      tokenDictionary.Add("ap.pathpartrev", typeof(PathPartRevTemplateParser<EngineTemplateContext>));
      tokenDictionary.Add("ap.pathmember", typeof(PathMemberTemplateParser<EngineTemplateContext>));
      tokenDictionary.Add("ap.pathmemberrev", typeof(PathMemberRevTemplateParser<EngineTemplateContext>));
      // Emit literal braces, which otherwise delimit tokens in the template text.
      tokenDictionary.Add("curlybrace.open", (context, z) => "{");
      tokenDictionary.Add("curlybrace.close", (context, z) => "}");

      m_TokenDictionary = tokenDictionary;
      m_ApFilters.Add(new SmsFilter());
    }

    private static List<MessageApFilter> CreateFilterChain(EngineTemplateContext context)
    {
      List<MessageApFilter> result = new List<MessageApFilter>(); ;
      foreach (MessageApFilter messageApFilter in m_ApFilters)
      {
        // Each chain gets its own clones bound to this context, so the static template filters
        // never receive a context or input.
        MessageApFilter messageApFilterClone = (MessageApFilter)messageApFilter.Clone();
        messageApFilterClone.Context = context;
        result.Add(messageApFilterClone);
      }
      return result;
    }

    private static MessageTemplateParser<EngineTemplateContext> CreateBuilder(ReactionSend reaction)
    {
      MessageTemplateParser<EngineTemplateContext> bldr;
      lock (m_Builders)
      {
      // Reactions using the default template share one parser keyed by the default template text;
      // a custom template with identical text shares that entry.
      if (reaction.DefaultMessageTemplate)
      {

        if (!m_Builders.TryGetValue(MessageTemplate.DefaultTemplate, out bldr))
        {
          bldr = new MessageTemplateParser<EngineTemplateContext>(m_TokenDictionary, MessageTemplate.DefaultTemplate);
          m_Builders[MessageTemplate.DefaultTemplate] = bldr;
        }
      }
      else
      {
        if (!m_Builders.TryGetValue(reaction.MessageTemplate, out bldr))
        {
          bldr = new MessageTemplateParser<EngineTemplateContext>(m_TokenDictionary, reaction.MessageTemplate);
          m_Builders[reaction.MessageTemplate] = bldr;
        }
      }
      }
      return bldr;
    }

    public static IEnumerable<MessageDefinition> CreateMessage(EngineTemplateContext context)
    {
      IEnumerable<IEnumerable<AlarmPoint>> filteredAps = FilterAps(context);
      foreach (IEnumerable<AlarmPoint> aps in filteredAps)
      {
        MessageDefinition result = new MessageDefinition();
        // The subject comes from the DefaultMailSubject setting; only when that yields "Alarm" is
        // the lowercase key defaultMailSubject read, again with "Alarm" as fallback.
        string subj = AppSettingsGetter.GetString("DefaultMailSubject", DEFAULT_MAIL_SUBJECT);
        result.Subject = subj == DEFAULT_MAIL_SUBJECT ? AppSettingsGetter.GetString("defaultMailSubject", DEFAULT_MAIL_SUBJECT) : subj;

        // Renders against a child context whose actual points are just this group, while source,
        // filter and reaction come from the parent.
        result.Text = CreateBuilder(context.Reaction).ToString(context.CreateChild<EngineTemplateContext>(actual: aps));
        // With no key given, these are stored under typeof(ReactionSend) and typeof(AlarmPoint[]).
        result.SetMetadata(metadata: context.Reaction);
        result.SetMetadata(metadata: aps.ToArray());
        yield return result;
      }
    }

    private static IEnumerable<IEnumerable<AlarmPoint>> FilterAps(EngineTemplateContext context)
    {
      // The first filter reads a one-element list holding context.Actual and each later filter
      // reads the previous Output, so the last Output is the whole lazy chain; with no filters
      // that single group is returned as is.
      var filters = CreateFilterChain(context);
      var sourceAps = new List<IEnumerable<AlarmPoint>>();
      sourceAps.Add(context.Actual);
      if (filters.Count > 0)
      {
        filters[0].Input = sourceAps;
        for (int i = 1; i < filters.Count; i++)
        {
          filters[i].Input = filters[i - 1].Output;
        }
        return filters[filters.Count - 1].Output;
      }
      return sourceAps;
    }
  }
}
