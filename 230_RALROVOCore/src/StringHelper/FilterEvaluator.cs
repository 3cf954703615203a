/*
 * Parses a filter string into lowercase terms, splitting on the literal words AND and OR, then
 * tests text against those terms. CreateParts tags the first term after each AND with AND and the
 * other terms with OR. CheckText uses those tags to rebuild the groups while it scans the parts.
 */
using System;
using System.Collections.Generic;

namespace RALROVO.Core.StringHelper
{
	struct FilterPart
	{

		public FilterOperation Operation;

		public string FilterText;

		public override string ToString()
		{
			return String.Format("{0}: {1}", Operation, FilterText);
		}
	}

	public class FilterEvaluator
	{
		private FilterPart[] m_Parts;

		public FilterEvaluator(string filterDefinition)
		{
			m_Parts = CreateParts(filterDefinition);
		}

		private FilterPart[] CreateParts(string filterDefinition)
		{
			if (filterDefinition == null)
				throw new ArgumentNullException(nameof(filterDefinition));

			// A blank definition yields null parts, which CheckText treats as matching any
			// non-null text.
			if(String.IsNullOrWhiteSpace(filterDefinition))
				return null;

			var ret = new List<FilterPart>(4);
			// The very first term gets OR, so it is ORed into a group result that starts out
			// false.
			var operation = FilterOperation.OR;

			string[] andParts = filterDefinition.Split(new string[] { "AND" }, StringSplitOptions.None);
			foreach (var andPart in andParts)
			{
				var parts = andPart.Split(new string[] { "OR" }, StringSplitOptions.RemoveEmptyEntries);

				for (int i = 0; i < parts.Length; ++i)
				{
					if(!String.IsNullOrWhiteSpace(parts[i].ToLower().Trim()))
						ret.Add(new FilterPart { Operation = operation, FilterText = parts[i].ToLower().Trim() });
					operation = FilterOperation.OR;

				}
				operation = FilterOperation.AND;
			}

			return ret.ToArray();

		}

		public bool CheckText(String textToCompare)
		{
			if (textToCompare == null)
				return false;

			if (m_Parts == null)
				return true;

			bool result = true;
			bool groupResult = false;
			// Matching is a lowercase substring test. Terms of each AND group are ORed, then the
			// groups are ANDed, so "a OR b AND c" means ((a OR b) AND c).
			textToCompare = textToCompare.ToLower();

			
			for (int i = 0; i < m_Parts.Length; ++i)
			{
				var contains = textToCompare.Contains(m_Parts[i].FilterText);
				if (m_Parts[i].Operation ==FilterOperation.AND)
				{
					result &= groupResult;
					groupResult = contains;
				}
				else if (m_Parts[i].Operation == FilterOperation.OR)
					groupResult |= contains;
				else
				throw new ArgumentException("Invalid operation");
			}
			// The last group is only folded in here. If no terms were stored, for example when the
			// definition is just "AND", groupResult stays false and every text fails.
			return result & groupResult;
		}
	}
}
