/*
 * Template context for one send reaction, carrying the source collection, filtered collection and
 * reaction; a child context without its own values reads them from its parent. The full
 * constructor fills the actual, added and removed alarm point lists from the filtered collection.
 */
using System.Linq;
using RALROVO.AlarmServer.Messaging.EngineV2.EvaluationParts;
using RALROVO.AlarmServer.Messaging.MessageTemplate;
using RALROVO.AlarmServer.Shared.Definition;

namespace RALROVO.AlarmServer.Messaging.EngineV2.MessageProcessing
{
  public class EngineTemplateContext : MessageTemplateContext
  {
    private CollectionTreePathAp m_SourceCollection;
    public CollectionTreePathAp SourceCollection
    {
      get { return m_SourceCollection ?? ((EngineTemplateContext)ParentContext).SourceCollection; }
      protected set { m_SourceCollection = value; }
    }

    private CollectionFilter m_FilteredCollection;
    public CollectionFilter FilteredCollection
    {
      get { return m_FilteredCollection ?? ((EngineTemplateContext)ParentContext).FilteredCollection; }
      protected set { m_FilteredCollection = value; }
    }

    private ReactionSend m_Reaction;
    public ReactionSend Reaction
    {
      get { return m_Reaction ?? ((EngineTemplateContext)ParentContext).Reaction; }
      protected set { m_Reaction = value; }
    }

    public EngineTemplateContext()
    {
    }
    public EngineTemplateContext(CollectionTreePathAp source, CollectionFilter filteredCollection, ReactionSend reaction)
    {
      SourceCollection = source;
      FilteredCollection = filteredCollection;
      Reaction = reaction;
      // Cast fails when enumerated on an element that is not an AlarmPoint, whereas Added and
      // Removed use OfType and skip such elements.
      Actual = FilteredCollection.ElementsValue.Value.Cast<AlarmPoint>();
      Added = FilteredCollection.ElementsValueAdded.Value.OfType<AlarmPoint>();
      Removed = FilteredCollection.ElementsValueRemoved.Value.OfType<AlarmPoint>();
    }
    public override string GetPointPath(AlarmPoint ap)
    {
      // Checks the field, not the property, so a child without a source delegates to its parent's
      // path lookup and a root without one gives an empty string.
      if (m_SourceCollection == null)
      {
        if (ParentContext == null)
          return string.Empty;
        return ParentContext.GetPointPath(ap);
      }
      return SourceCollection.GetPointPath(ap);
    }
  }
}
