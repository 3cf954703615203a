using System;
using System.Collections.Generic;
using System.Linq;

namespace RALROVO.Service.Shared.Rest.V3
{
	/// <summary>
	/// Translates client-visible property names into internal property names across filters, select
	/// and order, building new request objects instead of changing the input.
	/// </summary>
	public class ForwardingTranslations
	{
		// convert the 'visible response properties' to actual 'available properties'
		// e.g. 'line' translates to '_segments.line'

		private Dictionary<string, string> m_ResponsePropertiesTranslation;

		/// <summary>
		/// The map must not be null. A null value marks a "virtual" property, which has no direct
		/// internal name and only matters for select.
		/// </summary>
		public ForwardingTranslations(Dictionary<string, string> responsePropertiesTranslation)
		{
			m_ResponsePropertiesTranslation = responsePropertiesTranslation;
		}

		/// <summary>
		/// Unknown names pass through unchanged, so order accepts properties the map does not know.
		/// </summary>
		private string TranslateResponseProperty(string property)
		{
			if (!m_ResponsePropertiesTranslation.TryGetValue(property, out var translated))
				return property; // no translation found; return original property
			return translated;
		}

		/// <summary>
		/// Filters are strict: a property that is missing or virtual is reported to the client as
		/// not filterable, instead of passing through.
		/// </summary>
		private string TranslateResponsePropertyForFilter(string property)
		{
			m_ResponsePropertiesTranslation.TryGetValue(property, out var translated);
			if (translated == null)
				throw ApiExceptionV3.CreateInputErrorException($"Property '{{0}}' is not filterable.", property);
			return translated;
		}

		/// <summary>
		/// Returns null for a null specification. Limits, mode and the other scalar settings are
		/// copied as they are; only property names are translated.
		/// </summary>
		public RequestDataSpecification TranslateRequestDataSpecification(
			RequestDataSpecification dataSpecification,
			Func<RequestConditionV3, RequestConditionV3> interceptTranslatedFilterCondition)
		{
			RequestDataSpecification translated = null;
			if (dataSpecification != null)
			{
				translated = new RequestDataSpecification();
				translated.DataVersion = dataSpecification.DataVersion;
				translated.Language = dataSpecification.Language;
				translated.Limits = dataSpecification.Limits;
				translated.Mode = dataSpecification.Mode;
				translated.AdministrationMode = dataSpecification.AdministrationMode;
				// The interceptor runs only on leaf conditions, after translation, so it sees
				// internal property names.
				translated.Filters = TranslateFilters(dataSpecification.Filters, interceptTranslatedFilterCondition);
				translated.Select = TranslateSelect(dataSpecification.Select);
				translated.Order = TranslateOrder(dataSpecification.Order);
			}
			return translated;
		}

		private RequestFilters TranslateFilters
			(RequestFilters filters,
			Func<RequestConditionV3, RequestConditionV3> interceptTranslatedCondition)
		{
			RequestFilters translated = null;
			if (filters != null)
			{
				translated = new RequestFilters();
				foreach (var filterScope in filters)
				{
					RequestFilterScopeV3 translatedFilterScope = null;
					// Null scopes stay as null entries, so the positions of the translated scopes
					// match the input.
					if (filterScope != null)
					{
						translatedFilterScope = new RequestFilterScopeV3();
						translatedFilterScope.Scope = filterScope.Scope;
						translatedFilterScope.Options = TranslateOptions(filterScope.Options);
						translatedFilterScope.Condition = TranslateFilterCondition(filterScope?.Condition, interceptTranslatedCondition);
					}
					translated.Add(translatedFilterScope);
				}
			}
			return translated;
		}

		private Dictionary<string, string> TranslateOptions(Dictionary<string, string> options)
		{ 
			// The copy compares keys case-insensitively whatever comparer the input used. If two
			// keys differ only in case, the constructor throws.
			if (options != null)
				return new Dictionary<string, string>(options, StringComparer.OrdinalIgnoreCase);
			return null;   
		}

 		/// <summary>
 		/// Recurses through logic conditions and keeps their child order and null children. Any
 		/// condition subtype not handled below raises an exception, so a new subtype needs its own
 		/// branch here.
 		/// </summary>
 		private RequestConditionV3 TranslateFilterCondition(
			RequestConditionV3 condition,
			Func<RequestConditionV3, RequestConditionV3> interceptTranslatedCondition)
		{
			if (condition != null)
			{
				var translatedOptions = TranslateOptions(condition.Options);
				if (condition is RequestConditionLogicV3 conditionLogic)
				{
					var translatedConditionLogic = new RequestConditionLogicV3();
					translatedConditionLogic.Options = translatedOptions;
					translatedConditionLogic.Operator = conditionLogic.Operator;
					translatedConditionLogic.Conditions = null;
					if (conditionLogic.Conditions != null)
					{
						translatedConditionLogic.Conditions = new List<RequestConditionV3>();
						foreach (var item in conditionLogic.Conditions)
							translatedConditionLogic.Conditions.Add(TranslateFilterCondition(item, interceptTranslatedCondition));
					}
					return translatedConditionLogic;
				}
				else if (condition is RequestConditionScalarWithScalarV3 conditionScalarWithScalar)
				{
					var translatedConditionScalarWithScalar = new RequestConditionScalarWithScalarV3();
					translatedConditionScalarWithScalar.Options = translatedOptions;
					translatedConditionScalarWithScalar.Operator = conditionScalarWithScalar.Operator;
					translatedConditionScalarWithScalar.Property = TranslateResponsePropertyForFilter(conditionScalarWithScalar.Property);
					// Values are copied by reference, not cloned.
					translatedConditionScalarWithScalar.Value = conditionScalarWithScalar.Value;
					translatedConditionScalarWithScalar.Key = conditionScalarWithScalar.Key;
					if (interceptTranslatedCondition != null)
						return interceptTranslatedCondition(translatedConditionScalarWithScalar);
					return translatedConditionScalarWithScalar;
				}
				else if (condition is RequestConditionScalarWithScalarsV3 conditionScalarWithScalars)
				{
					var translatedConditionScalarWithScalars = new RequestConditionScalarWithScalarsV3();
					translatedConditionScalarWithScalars.Options = translatedOptions;
					translatedConditionScalarWithScalars.Operator = conditionScalarWithScalars.Operator;
					translatedConditionScalarWithScalars.Property = TranslateResponsePropertyForFilter(conditionScalarWithScalars.Property);
					translatedConditionScalarWithScalars.Values = conditionScalarWithScalars.Values;
					if (interceptTranslatedCondition != null)
						return interceptTranslatedCondition(translatedConditionScalarWithScalars);
					return translatedConditionScalarWithScalars;

				}
				else if (condition is RequestConditionScalarsWithScalarsV3 conditionScalarsWithScalars)
				{
					var translatedConditionScalarsWithScalars = new RequestConditionScalarsWithScalarsV3();
					translatedConditionScalarsWithScalars.Options = translatedOptions;
					translatedConditionScalarsWithScalars.Operator = conditionScalarsWithScalars.Operator;
					translatedConditionScalarsWithScalars.Property = TranslateResponsePropertyForFilter(conditionScalarsWithScalars.Property);
					translatedConditionScalarsWithScalars.Values = conditionScalarsWithScalars.Values;
					if (interceptTranslatedCondition != null)
						return interceptTranslatedCondition(translatedConditionScalarsWithScalars);
					return translatedConditionScalarsWithScalars;

				}
				else if (condition is RequestConditionScalarWithImplicitV3 conditionScalarWithImplicit)
				{
					var translatedConditionScalarWithImplicit = new RequestConditionScalarWithImplicitV3();
					translatedConditionScalarWithImplicit.Options = translatedOptions;
					translatedConditionScalarWithImplicit.Operator = conditionScalarWithImplicit.Operator;
					translatedConditionScalarWithImplicit.Property = TranslateResponsePropertyForFilter(conditionScalarWithImplicit.Property);
					if (interceptTranslatedCondition != null)
						return interceptTranslatedCondition(translatedConditionScalarWithImplicit);
					return translatedConditionScalarWithImplicit;

				}
				else
					throw new Exception("Unknown RequestCondition type '" + condition.GetType().Name + "'.");
			}
			return null;
		}

		private RequestSelect TranslateSelect(RequestSelect select)
		{
			RequestSelect translated = null;
			if (select != null)
			{
				translated = new RequestSelect();
				translated.InitialPropertySet = select.InitialPropertySet;
				translated.IncludeProperties = TranslateResponsePropertyList(select.IncludeProperties);
				translated.ExcludeProperties = TranslateResponsePropertyList(select.ExcludeProperties);
			}
			return translated;
		}

		/// <summary>
		/// Names the map does not know are dropped, unlike order. An exact match with an internal
		/// name is added directly. A virtual match is expanded into its direct children, e.g.
		/// 'lines' selects 'lines.line' but not 'lines.a.b'. Returns null for a null list, and the
		/// output order is not guaranteed.
		/// </summary>
		private List<string> TranslateResponsePropertyList(List<string> propertyList)
		{
			// to avoid duplicates, HashSet is used, even though the final translated list will be a List

			HashSet<string> translatedPropertyList = null;

			// to handle translation from specific to general properties, a second list is needed for unmatched specific properties
			// e.g. '_segments.surfaces.surface' is mapped to 'surface', but 'surface' comes after '_segments.surfaces.surface' in alphabetic order

			List<string> specificPropertyList = null;

			if (propertyList != null)
			{
				translatedPropertyList = new HashSet<string>();
				specificPropertyList = new List<string>();
				for (int i = 0; i < propertyList.Count; i++)
				{
					if (m_ResponsePropertiesTranslation.TryGetValue(propertyList[i], out string translated))
					{
						// exact match found
						if (translated != null)
						{
							// available property found; translate it
							translatedPropertyList.Add(TranslateResponseProperty(propertyList[i]));
						}
						else
						{
							// "virtual" property found; add it to list that contains virtual properties for further handling
							specificPropertyList.Add(propertyList[i]);
						}
					}
				}
				// Longer names go first, so a more specific virtual property claims its children
				// before a shorter one.
				if (specificPropertyList?.Count > 0)
				{
					// order specific property by length in descending order to further handle translation from specific to general properties
					// e.g. match '_segments.surfaces.surface' before 'surface'
					foreach (var specificProperty in specificPropertyList.OrderByDescending(o => o.Length))
					{
						// for select properties, choose the most specific property in case of a match
						// e.g. assume the original select-parameter is 'lines.line-1', 'lines.textstamp.freetext' which is matched by '_TrxContent.lines.textstamp.freetext'
						// this match does not go further to '_TrxContent.lines.textstamp'
						// however, the original property 'Transaction.lines.textstamp.freetext' needs to be matched by another property in schema '_TrxContent.textstamp.freetext', 
						// since Textstamps are not always derived from Lines, e.g. the 'Transaction.lines.textstamp.freetext' "virtual property" is matched by '_TrxContent.textstamp.freetext'
						// thus if the specific property is 'lines.textstamp.freetext', it is matched by '_TrxContent.textstamp.freetext'

						foreach (var availableItem in m_ResponsePropertiesTranslation.Where(
							o => o.Value != null // skip "virtual" properties
							&& !translatedPropertyList.Contains(o.Key) // skip available properties that are already matched
							&& o.Key.Length > specificProperty.Length // all available properties that contain the specific property
							&& o.Key.StartsWith(specificProperty + ".") // don't use complicated regular expressions for e.g. the '..' (wildcard) syntax
							&& o.Key.IndexOf('.', specificProperty.Length + 1) == -1)) // the first dot after specific property should not be followed by any more dots
							translatedPropertyList.Add(availableItem.Value); // then translate and add it
					}
				}
			}
			// Converts to a list at the end so that duplicates collapse, e.g. two names that both
			// map to 'surface' give one entry.
			return translatedPropertyList?.ToList();
		}

		private RequestOrder TranslateOrder(RequestOrder order)
		{
			RequestOrder translated = null;
			if (order != null)
			{
				translated = new RequestOrder();
				foreach (var item in order)
				{
					// Null order entries are kept as null, so the sort priority of each position
					// is preserved.
					RequestOrderPropertyV3 translatedItem = null;
					if (item != null)
					{
						translatedItem = new RequestOrderPropertyV3();
						translatedItem.Property = TranslateResponseProperty(item.Property);
						translatedItem.Direction = item.Direction;
						translatedItem.IgnoreCase = item.IgnoreCase;
					}
					translated.Add(translatedItem);
				}
			}
			return translated;
		}
	}
}
