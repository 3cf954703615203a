using System;
using System.Linq;
using RALROVO.DataModel;
using R2 = RALROVO.AlarmServer.Messaging.Definition.RuntimeV2;

namespace RALROVO.AlarmServer.Messaging.DataModel.Imports
{
    /// <summary>
    /// The conditions and the binding triggers of the export: each condition model becomes the
    /// definition's Boolean variable (under the model's internal id, once however often the
    /// condition is visited); a binding's reaction is triggered by the alarm points of the
    /// binding's tree path that pass the reaction's state, SMS and block filters.
    /// </summary>
    public partial class Export
    {
        private Export(ConfigurationDocument doc)
            : base(true)
        {
            m_Document = doc;
            m_Definition = new R2.RuntimeDefinition();
            m_TrueConstant = new R2.Constant { Id = GetRandId(), Value = "true" };
            m_Definition.Definitions.Add(m_TrueConstant);
        }

        public void OnVisited(TrueConditionModel item)
        {
            m_Metadata[item] = m_TrueConstant;
        }

        public void OnVisited(AndConditionModel item)
        {
            AddExpression(item, R2.ElementaryExpressionKind.And);
        }

        public void OnVisited(OrConditionModel item)
        {
            AddExpression(item, R2.ElementaryExpressionKind.Or);
        }

        public void OnVisited(NotConditionModel item)
        {
            AddExpression(item, R2.ElementaryExpressionKind.Not);
        }

        public void OnVisited(SimpleDateTimeConditionModel item)
        {
            if (m_Metadata.ContainsKey(item))
                return;
            var cond = new R2.SimpleDateTimeCondition
            {
                Id = item.InternalId.ToString(),
                FromTime = item.FromTime,
                ToTime = item.ToTime,
                DayOfWeek = item.DayOfWeek
            };
            m_Definition.Definitions.Add(cond);
            m_Metadata[item] = cond;
        }

        /// <summary>True while points of the tree path pass the state filter.</summary>
        public void OnVisited(SourceNotEmptyConditionModel item)
        {
            if (m_Metadata.ContainsKey(item))
                return;
            var source = new R2.TreePathApCollection { Id = GetRandId(), TreeId = item.TreeId, Path = item.Path };
            m_Definition.Definitions.Add(source);
            var filtered = AddFilter(new R2.SimpleStateApFilter { Id = GetRandId(), ActiveBits = item.ActiveBits, NonActiveBits = item.NonActiveBits }, source);
            var cond = new R2.CollectionNotEmptyCondition { Id = item.InternalId.ToString() };
            cond.ChildrenRef.Add(filtered.Id);
            m_Definition.Definitions.Add(cond);
            m_Metadata[item] = cond;
        }

        private void AddExpression(ConditionModel item, R2.ElementaryExpressionKind kind)
        {
            if (m_Metadata.ContainsKey(item))
                return;
            var expr = new R2.ElementaryExpression { Id = item.InternalId.ToString(), Kind = kind };
            foreach (NodeDataModel term in item.Successors)
                expr.ChildrenRef.Add(m_Metadata[term].Id);
            m_Definition.Definitions.Add(expr);
            m_Metadata[item] = expr;
        }

        private R2.Variable AddFilter(R2.CollectionFilter filter, R2.Variable input)
        {
            filter.ChildrenRef.Add(input.Id);
            m_Definition.Definitions.Add(filter);
            return filter;
        }

        /// <summary>
        /// The trigger of a bound reaction: Item1 tells that the filtered points changed, Item2 that
        /// there are any (the binding lists Item2 first: the loader reads its first trigger as the
        /// on/off state and its second as the change).
        /// </summary>
        private Tuple<R2.Variable, R2.Variable> GenerateTrigger(SequentialReactionModel reaction, R2.TreePathApCollection apGroup)
        {
            R2.Variable points = AddFilter(new R2.SimpleStateApFilter { Id = GetRandId(), ActiveBits = reaction.ActiveBits, NonActiveBits = reaction.NonActiveBits }, apGroup);
            if (reaction.SmsMetadataFilter == true)
                points = AddFilter(new R2.SmsEnabledFilter { Id = GetRandId() }, points);
            else if (reaction.SmsMetadataFilter == false)
                points = AddFilter(new R2.SmsNonEnabledFilter { Id = GetRandId() }, points);
            if (reaction.BlockMetadataFilter)
                points = AddFilter(new R2.BlockFilter { Id = GetRandId() }, points);

            var changed = new R2.CollectionChangedCondition { Id = GetRandId() };
            changed.ChildrenRef.Add(points.Id);
            m_Definition.Definitions.Add(changed);
            var notEmpty = new R2.CollectionNotEmptyCondition { Id = GetRandId() };
            notEmpty.ChildrenRef.Add(points.Id);
            m_Definition.Definitions.Add(notEmpty);
            return Tuple.Create<R2.Variable, R2.Variable>(changed, notEmpty);
        }
    }
}
