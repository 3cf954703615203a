using RALROVO.Db.Server.Infrastructure;
using RALROVO.Db.Server.Infrastructure.Variables;
using RALROVO.Db.Server.Shared;
using System;
using System.Collections.Generic;
namespace RALROVO.Db.Server.Engine.Variables {
	/// <summary>
	/// A non-equality part stores its text lowercased so matching ignores case.
	/// </summary>
	internal struct FilterPart {
		internal FilterOperation Operation;
		internal bool Equality;
		internal string FilterText;

		internal FilterPart(FilterOperation operation, bool equality, string text) {
			this.Operation = operation;
			this.Equality = equality;
			this.FilterText = equality ? text : text.ToLower();
		}

		public override string ToString() {
			return String.Format("{0}: {1}", this.Operation, FilterText);
		}
	}
	internal class VariableFilter {
		public VariableFilter(string filterDefinition, UserCollection users) {
			if (filterDefinition == null) {
				throw new ArgumentNullException("filterDefinition");
			}
			// CreateParts returns null for blank text, which makes the loop below throw, so the
			// definition must not be empty or whitespace.
			var parts = CreateParts(filterDefinition);
			for (int i = 0; i < parts.Count; i++) {
				var text = parts[i].FilterText;
				// Only the first part naming a known user becomes a user id check, and it is
				// removed from the text conditions.
				var user = users.Get(text, false);
				if (user != null) {
					m_CheckUserGuid = true;
					m_UserGuid = user.Id;
					// pritomnost uzivatelskeho guidu v bloku AND je nadbytecna
					// v bloku OR je take nadbytecna, ale da se vetsinou nejak vyresit (ovsem necham to tak, ctenar hledajici nekoho urceho nechce zadny podobne nazvany vsledek)
					parts.RemoveAt(i);
					break;
				}
			}
			m_FilterParts = parts.ToArray();
		}
		private static List<FilterPart> CreateParts(string filterDefinition) {
			if (String.IsNullOrWhiteSpace(filterDefinition)) {
				return null;
			}
			FilterOperation operation = FilterOperation.OR;
			List<FilterPart> parts = new List<FilterPart>(4);
			// Text is split on "AND" and then "OR" with case-sensitive substring matching, so
			// these words inside a value also split it. There is no precedence beyond this and no
			// parentheses.
			var blocksAnd = filterDefinition.Split(new string[] { "AND" }, StringSplitOptions.None);
			foreach (string bAnd in blocksAnd) {
				var blocksOr = bAnd.Split(new string[] { "OR" }, StringSplitOptions.RemoveEmptyEntries);
				foreach (string bOr in blocksOr) {
					string text = bOr.Trim();
					bool equality = false;
					if (text.StartsWith("[") && text.EndsWith("]")) {
						text = text.Trim(m_TrimContentChars);
						equality = true;
					}
					if (!String.IsNullOrWhiteSpace(text)) {
						parts.Add(new FilterPart(operation, equality, text));
					}
					// Only the first part after an AND separator carries AND; the parts that
					// follow in the same block are OR.
					operation = FilterOperation.OR;
				}
				operation = FilterOperation.AND;
			}
			return parts;
		}
		private bool EvaluateCondition(FilterPart part, VariableId id, KeyIdValue[] keys) {
			bool equals = false;
			// A bracketed part also matches the variable id exactly.
			if (part.Equality && id.Value == part.FilterText) {
				// evaluate - variableId uzplna rovnosti
				return true;
			}
			for (int i = 0; i < keys.Length; i++) {
				string searchValue = keys[i].Value ?? "";
				if (part.Equality) {
					// ignore case nelze, podminka ma vyznam jen pro prislusne hodnoty klicu
					equals = searchValue == part.FilterText;
				} else {
					// text filtru je ulozeny lowercase
					equals = searchValue.ToLower().Contains(part.FilterText);
				}
				if (equals) {
					// evaluate
					return true;
				}
			}
			return false;
		}
		internal bool EvaluateVariable(CachedVariable cached) {
			bool lastBlockOrResult = false;
			bool hasOrPart = false;
			if (m_CheckUserGuid) {
				if (cached.UserId != m_UserGuid) {
					return false;
				}
			}
			// Every AND part must hold, and at least one OR part must hold. A filter with only AND
			// parts therefore never matches, because the OR result stays false, unless its user
			// part became the user id check.
			for (int i = 0; i < m_FilterParts.Length; i++) {
				FilterPart filterPart = m_FilterParts[i];
				// jaky je aktualni operand?
				bool evaluation = EvaluateCondition(filterPart, cached.Id, cached.Keys);
				if (filterPart.Operation == FilterOperation.AND) {
					// aktualni blok je AND - rusi (pri false vracim false jako pozadavek na vyhodnoceni objektu)
					if (!evaluation) {
						return false;
					}
				} else if (filterPart.Operation == FilterOperation.OR) {
					lastBlockOrResult |= evaluation;
					hasOrPart = true;
				}
			}
			return lastBlockOrResult || (m_CheckUserGuid && !hasOrPart);
		}

		private static readonly char[] m_TrimContentChars = new char[] { '[', ']' };

		private readonly bool m_CheckUserGuid = false;
		private readonly Guid m_UserGuid = System.Guid.Empty;
		private readonly FilterPart[] m_FilterParts;
	}
}
