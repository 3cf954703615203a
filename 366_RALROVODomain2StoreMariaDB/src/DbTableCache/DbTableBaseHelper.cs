/*
 * Turns caller-supplied text maps into in-memory filter and sort functions over cached table rows,
 * reading row fields by reflection. FieldOfFilterKey maps a filter key to a field kind and a field
 * name. CreatePredicateFromFilter takes such a mapper, parses each filter value once according to
 * that kind, builds one closure per entry, and combines the closures into a single row test.
 * CreateOrderBy resolves each sort key to a public field and returns a function that chains
 * OrderBy/ThenBy over those fields. Unusable entries are logged through the given logger and
 * skipped rather than thrown.
 */
using RALROVO.Domain2.Shared.Exception;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;

namespace RALROVO.Domain2.Store.MariaDB.DbTableCache
{
	internal static class DbTableBaseHelper
	{
		internal enum DataOperationType
		{
			Update,
			Insert,
			Delete
		}

		/// <summary>
		/// Selects how a filter value is parsed and compared: text as a wildcard pattern; numbers,
		/// enums and dates with an optional leading operator; bools as 0/1/true/false.
		/// </summary>
		public enum PredicateSupportedType
		{
			_string,
			_dateTime,
			_number,
			_bool,
			_enum,
		}

		/// <summary>
		/// Builds one predicate that is the AND of a sub-filter for each usable filter entry.
		/// Entries with an empty value, an unknown key or a missing field are skipped; if none
		/// remain, the result matches no row at all.
		/// </summary>
		/// <summary>
		/// The view field a caller's filter key names. Callers name keys as "Part.Key" (338's
		/// "UserInfoBaseData.Login", 366's own "DomainInfoRole.Role", the engine's "GroupDetail.Name"); a view
		/// row holds the key as a field. The part after the last dot is the field when T has it, compared by
		/// the field's kind (an enum by name or number, a number, a date, a flag, else as text); else null.
		/// </summary>
		public static Tuple<PredicateSupportedType, string> FieldOfFilterKey<T>(string key) where T : DbTableRowBase
		{
			// A null or empty key yields null, which CreatePredicateFromFilter treats as an entry
			// to skip; this method's signature matches that method's getTypeAndPropertyName
			// parameter.
			if (string.IsNullOrEmpty(key))
				return null;
			// With no dot, LastIndexOf gives -1 and the whole key is kept: "Name" stays "Name",
			// and "GroupDetail.Name" becomes "Name".
			var name = key.Substring(key.LastIndexOf('.') + 1);
			// Type.GetField(string) finds only public fields, so a property or a non-public member
			// of that name gives null.
			var field = typeof(T).GetField(name);
			if (field == null)
				return null;
			// Nullable fields are classified by their underlying type, so int? counts as a number
			// and DateTime? as a date.
			var type = Nullable.GetUnderlyingType(field.FieldType) ?? field.FieldType;
			// Only the four integer types listed count as numbers; short, byte, decimal, double
			// and similar types fall through to text matching.
			var kind = type.IsEnum ? PredicateSupportedType._enum
				: type == typeof(DateTime) ? PredicateSupportedType._dateTime
				: type == typeof(bool) ? PredicateSupportedType._bool
				: (type == typeof(int) || type == typeof(uint) || type == typeof(long) || type == typeof(ulong)) ? PredicateSupportedType._number
				: PredicateSupportedType._string;
			return new Tuple<PredicateSupportedType, string>(kind, name);
		}
		/// <summary>
		/// Each value is parsed from its text once, here; the returned closures only read the row's
		/// field by reflection and compare. Non-text kinds accept a leading operator (=, !=, &lt;,
		/// &gt;, &lt;=, &gt;=) followed by a space, such as "&gt; 10"; without an operator the
		/// comparison is equality. Any other operator text that passes the prefix check also ends
		/// in the equality case inside the closures.
		/// </summary>
		public static Predicate<T> CreatePredicateFromFilter<T>(Dictionary<string, string> filter,

			Func<string, Tuple<PredicateSupportedType, string>> getTypeAndPropertyName, ILogger logger) where T : DbTableRowBase
		{
			var type = typeof(T);

			var predicates = new List<Predicate<T>>();

			// Marker strings hold the place of escaped "/_" and "/%" while the value is
			// regex-escaped, so those two end up as literal characters instead of wildcards.
			string tr_UnderScore = "A79B67E5D592433B8A88467B0580510Bg1";
			string tr_Percent = "A79B67E5D592433B8A88467B0580510Bg2";

			foreach (var filterItem in filter)
			{
				if (string.IsNullOrEmpty(filterItem.Value))
					continue;

				var typeAndName = getTypeAndPropertyName(filterItem.Key);
				if (typeAndName == null)
					continue;

				PredicateSupportedType t = typeAndName.Item1;

				// The field is looked up again on T, so a mapper that returns a name T lacks gets
				// the entry logged and dropped.
				FieldInfo field = type.GetField(typeAndName.Item2);
				if (field == null)
				{
					logger.LogWarning($"Property in filter not found. Type: {type.Name}, Name: {typeAndName.Item2}");
					continue;
				}

				switch (t)
				{
					case PredicateSupportedType._string:
						// Trace for "a/_b%": the marker replaces "/_", Regex.Escape runs, '_'
						// becomes '.', the marker turns back into '_', and '%' becomes ".*",
						// giving "^a_b.*$". The markers are restored only after the wildcard
						// swaps, so the literal '_' and '%' are not turned into wildcards.
						string escapedValue = Regex.Escape(filterItem.Value.Replace("/_", tr_UnderScore).Replace("/%", tr_Percent));
						// The ^ and $ anchors require the whole field text to match, not just a
						// substring.
						string pattern = string.Format("^{0}$", escapedValue.Replace('_', '.').Replace(tr_UnderScore, "_").Replace("%", ".*").Replace(tr_Percent, "%"));
						// Case is ignored, and the regex is built once and shared by every row the
						// predicate tests.
						Regex regex = new Regex(pattern, RegexOptions.IgnoreCase);
						// A null field never matches; any other value is compared through its
						// ToString().
						predicates.Add(new Predicate<T>((x) => { var y = field.GetValue(x); return y != null && regex.IsMatch(y.ToString()); }));
						break;
					case PredicateSupportedType._number:
						// An operator with no space anywhere in the value, such as ">10", drops
						// the whole entry with a warning.
						if ((filterItem.Value.StartsWith("=") || filterItem.Value.StartsWith(">") || filterItem.Value.StartsWith("<") || filterItem.Value.StartsWith("!=")) && filterItem.Value.IndexOf(' ') < 0)
						{
							logger.LogWarning($"Operator in filter must be followed by a space. Value: {filterItem.Value}, Name: {typeAndName.Item2}");
							continue;
						}
						// The operator is the text before the first space, so "<= 5" gives "<="
						// and "!= 5" gives "!="; without an operator it is "=".
						string operationNum = filterItem.Value.StartsWith("=") || filterItem.Value.StartsWith(">") || filterItem.Value.StartsWith("<") || filterItem.Value.StartsWith("!=") ? filterItem.Value.Substring(0, filterItem.Value.IndexOf(' ')) : "=";
						// The operand is the text after the first space. With no space, IndexOf is
						// -1 and the whole value is kept, so "42" is read as 42.
						string value2Num = filterItem.Value.Substring(filterItem.Value.IndexOf(' ') + 1);

						long value2Long = 0;
						// The operand is tried as a long first and as a ulong only if that fails,
						// so values above long.MaxValue still parse for unsigned fields.
						bool value2IsLong = long.TryParse(value2Num, out value2Long);
						ulong value2Ulong = 0;
						if (!value2IsLong && !ulong.TryParse(value2Num, out value2Ulong))
						{
							logger.LogWarning($"Value in filter can not be parsed to long or ulong. Value: {value2Num}, Name: {typeAndName.Item2}");
						}
						else if (value2IsLong)
						{
							value2Ulong = (ulong)value2Long;
						}

						predicates.Add(new Predicate<T>((x) => {
							var y = field.GetValue(x);
							if (y != null)
							{
								long lx = 0;
								// int and long fields compare as long, and uint and ulong fields
								// as ulong; any other field type logs a warning for each row
								// tested and does not match.
								if (y is int || y is int? || y is long || y is long?)
								{
									lx = Convert.ToInt64(y);
									switch (operationNum)
									{
										case "<": return lx < value2Long;
										case ">": return lx > value2Long;
										case "<=": return lx <= value2Long;
										case ">=": return lx >= value2Long;
										case "!=": return lx != value2Long;
										case "=":
										default: return lx == value2Long;
									}
								}
								else
								{
									ulong ux = 0;
									if (y is uint || y is uint? || y is ulong || y is ulong?)
									{
										ux = Convert.ToUInt64(y);
										switch (operationNum)
										{
											case "<": return ux < value2Ulong;
											case ">": return ux > value2Ulong;
											case "<=": return ux <= value2Ulong;
											case ">=": return ux >= value2Ulong;
											case "!=": return ux != value2Ulong;
											case "=":
											default: return ux == value2Ulong;
										}
									}
									else
									{
										logger.LogWarning($"Value in filter is not in supported number type. Value: {y}, Name: {typeAndName.Item2}, Type: {y.GetType()}");
									}
								}
							}

							return false;
						}));
						break;

					case PredicateSupportedType._enum:
						if ((filterItem.Value.StartsWith("=") || filterItem.Value.StartsWith(">") || filterItem.Value.StartsWith("<") || filterItem.Value.StartsWith("!=")) && filterItem.Value.IndexOf(' ') < 0)
						{
							logger.LogWarning($"Operator in filter must be followed by a space. Value: {filterItem.Value}, Name: {typeAndName.Item2}");
							continue;
						}
						string operationEnum = filterItem.Value.StartsWith("=") || filterItem.Value.StartsWith(">") || filterItem.Value.StartsWith("<") || filterItem.Value.StartsWith("!=") ? filterItem.Value.Substring(0, filterItem.Value.IndexOf(' ')) : "=";
						string value2Enum = filterItem.Value.Substring(filterItem.Value.IndexOf(' ') + 1);
						bool okQ = false;

						long value2EnumLong = 0;
						bool isValue2EnumLong = false;

						ulong value2EnumUlong = 0;
						bool isValue2EnumULong = false;

						Type fieldType = field.FieldType;
						if (fieldType.IsEnum)
						{
							try
							{
								// Enum.Parse accepts a member name or a numeric string; an unknown
								// name throws and lands in the catch below, which drops the entry.
								object objValue = Enum.Parse(fieldType, value2Enum);
								Type underlyingType = Enum.GetUnderlyingType(objValue.GetType());
								// Only enums backed by int, long, uint or ulong build a predicate;
								// any other backing type leaves okQ false, and the entry is logged
								// and dropped.
								if (underlyingType == typeof(int) || underlyingType == typeof(long))
								{
									isValue2EnumLong = true;
									value2EnumLong = Convert.ToInt64(objValue);
									okQ = true;
									value2EnumUlong = (ulong)value2EnumLong;

								}
								else if (underlyingType == typeof(uint) || underlyingType == typeof(ulong))
								{
									isValue2EnumULong = true;
									value2EnumUlong = Convert.ToUInt64(objValue);
									okQ = true;
								}
							}
							catch
							{
								logger.LogWarning($"Value in filter can not be parsed to Enum (Exception). Value: {value2Enum}, Name: {typeAndName.Item2}, Type: {fieldType}");
							}

							if (okQ==true)
							{
								predicates.Add(new Predicate<T>((x) => {
									var y = field.GetValue(x);
									if (y != null)
									{
										long lx = 0;
										ulong ux = 0;
										// Row values are compared by their numeric value, so "< 3"
										// tests members by number, not by name.
										if (isValue2EnumLong)
										{
											lx = Convert.ToInt64(y);
											switch (operationEnum)
											{
												case "<": return lx < value2EnumLong;
												case ">": return lx > value2EnumLong;
												case "<=": return lx <= value2EnumLong;
												case ">=": return lx >= value2EnumLong;
												case "!=": return lx != value2EnumLong;
												case "=":
												default: return lx == value2EnumLong;
											}
										}
										else if (isValue2EnumULong)
										{
											ux = Convert.ToUInt64(y);
											switch (operationEnum)
											{
												case "<": return ux < value2EnumUlong;
												case ">": return ux > value2EnumUlong;
												case "<=": return ux <= value2EnumUlong;
												case ">=": return ux >= value2EnumUlong;
												case "!=": return ux != value2EnumUlong;
												case "=":
												default: return ux == value2EnumUlong;
											}
										}
										else
										{
											logger.LogWarning($"Value in filter is not in supported number type. Value: {y}, Name: {typeAndName.Item2}, Type: {y.GetType()}");
										}
									}

									return false;
								}));
							}
							else
							{
								logger.LogWarning($"Value in filter can not be parsed to Enum (valueFound). Value: {value2Enum}, Name: {typeAndName.Item2}, Type: {fieldType}");
							}
						}
						else
						{
							logger.LogWarning($"Value in filter can not be parsed to Enum because field is not enum. Value: {value2Enum}, Name: {typeAndName.Item2}, Type: {fieldType}");
						}
						break;

					case PredicateSupportedType._dateTime:
						if ((filterItem.Value.StartsWith("=") || filterItem.Value.StartsWith(">") || filterItem.Value.StartsWith("<") || filterItem.Value.StartsWith("!=")) && filterItem.Value.IndexOf(' ') < 0)
						{
							logger.LogWarning($"Operator in filter must be followed by a space. Value: {filterItem.Value}, Name: {typeAndName.Item2}");
							continue;
						}
						string operationDt = filterItem.Value.StartsWith("=") || filterItem.Value.StartsWith(">") || filterItem.Value.StartsWith("<") || filterItem.Value.StartsWith("!=") ? filterItem.Value.Substring(0, filterItem.Value.IndexOf(' ')) : "=";
						string value2Dt = filterItem.Value.StartsWith("=") || filterItem.Value.StartsWith(">") || filterItem.Value.StartsWith("<") || filterItem.Value.StartsWith("!=") ? filterItem.Value.Substring(filterItem.Value.IndexOf(' ') + 1) : filterItem.Value;
						DateTime value2Dt2 = new DateTime();
						// Without DateTimeStyles, text ending in 'Z' is converted to local time,
						// and the comparisons below use ticks only, ignoring Kind.
						if (!DateTime.TryParse(value2Dt, out value2Dt2))
						{
							logger.LogWarning($"Value in filter can not be parsed to DateTime, supported format is by ISO 8601 (such as 2018-08-18T07:22:16.0000000Z). Value: {value2Dt}, Name: {typeAndName.Item2}");
						}

						predicates.Add(new Predicate<T>((x) => {
							var y = field.GetValue(x);
							if (y != null)
							{
								if (y is DateTime || y is DateTime?)
								{
									var v = (DateTime)y;
									switch (operationDt)
									{
										case "<": return v < value2Dt2;
										case ">": return v > value2Dt2;
										case "<=": return v <= value2Dt2;
										case ">=": return v >= value2Dt2;
										case "!=": return v != value2Dt2;
										case "=":
										default: return v == value2Dt2;
									}
								}
								else
								{
									logger.LogWarning($"Value in filter is not in supported DateTime type. Value: {y}, Name: {typeAndName.Item2}, Type: {y.GetType()}");
								}
							}

							return false;
						}));
						break;

					case PredicateSupportedType._bool:
						bool valueBool = false;
						// Only "0", "1", and "false"/"true" in any case are recognised.
						if (filterItem.Value.Equals("0") || filterItem.Value.Equals("false", StringComparison.InvariantCultureIgnoreCase))
						{
							valueBool = false;
						}
						else if (filterItem.Value.Equals("1") || filterItem.Value.Equals("true", StringComparison.InvariantCultureIgnoreCase))
						{
							valueBool = true;
						}
						else
						{
							logger.LogWarning($"Value in filter can not be parsed to bool, supported format is 0, false, 1 or true. Value: {filterItem.Value}");
						}

						predicates.Add(new Predicate<T>((x) => {
							var y = field.GetValue(x);
							if (y != null)
							{
								if (y is bool || y is bool?)
								{
									return ((bool)y == valueBool);
								}
								else
								{
									logger.LogWarning($"Value in filter is not in supported bool type. Value: {y}, Name: {typeAndName.Item2}, Type: {y.GetType()}");
								}
							}

							return false;
						}));
						break;
				}
			}

			// The list is read on every call, and TrueForAll stops at the first sub-filter that
			// fails, so the entries act as an AND.
			return new Predicate<T>((x) => { return predicates.Count > 0 && predicates.TrueForAll((y) => { return y(x); }); });
		}

		public enum OrderBySupportedType
		{
			asc,
			desc,
		}

		/// <summary>
		/// Sort keys are applied in the dictionary's enumeration order: the first is the primary
		/// key and each later one a tie-breaker. A value other than asc or desc, in any case, drops
		/// that key with a warning. Returns null when no key survives, so callers must check before
		/// applying it.
		/// </summary>
		public static Func<IEnumerable<T>, IEnumerable<T>> CreateOrderBy<T>(Dictionary<string, string> orderBy, Func<string, string> getdPropertyName, ILogger logger) where T : DbTableRowBase
		{
			var type = typeof(T);

			var orderByConverted = new List<Tuple<FieldInfo, OrderBySupportedType>>();
			foreach (var orderByItem in orderBy)
			{
				if (string.IsNullOrEmpty(orderByItem.Value))
					continue;

				// Unlike the filter mapper, this mapper returns only a field name; a null or empty
				// name skips the key.
				string propertyName = getdPropertyName(orderByItem.Key);
				if (string.IsNullOrEmpty(propertyName))
					continue;

				OrderBySupportedType? typeOrder = null;

				if (orderByItem.Value.Equals("asc", StringComparison.InvariantCultureIgnoreCase))
				{
					typeOrder = OrderBySupportedType.asc;
				}
				else if (orderByItem.Value.Equals("desc", StringComparison.InvariantCultureIgnoreCase))
				{
					typeOrder = OrderBySupportedType.desc;
				}
				else
				{
					logger.LogWarning($"OrderBy value is not supported. Type: {type.Name}, Name: {propertyName}, Value: {orderByItem.Value}");
					continue;
				}

				if (typeOrder == null)
					continue;

				FieldInfo field = type.GetField(propertyName);
				if (field == null)
				{
					logger.LogWarning($"Property in orderBy not found. Type: {type.Name}, Name: {propertyName}");
				}
				else
				{
					orderByConverted.Add(new Tuple<FieldInfo, OrderBySupportedType>(field, typeOrder.Value));
				}
			}

			if (orderByConverted==null || orderByConverted.Count==0)
			{
				return null;
			}

			return new Func<IEnumerable<T>, IEnumerable<T>>((data) =>
			{
				IOrderedEnumerable<T> resultOrderBy = null;
				for (int i=0; i< orderByConverted.Count;i++)
				{
					// orderItem is declared inside the loop, so each key selector captures its own
					// entry; OrderBy is deferred and runs the selectors after this loop has ended.
					var orderItem = orderByConverted[i];

					if (orderItem.Item2 == OrderBySupportedType.asc)
					{
						if (i == 0)
						{
							// Keys are boxed field values compared by the default comparer, so the
							// field types must be comparable; null keys sort first in ascending
							// order.
							resultOrderBy = data.OrderBy(x => orderItem.Item1.GetValue(x));
						}
						else
						{
							resultOrderBy = resultOrderBy.ThenBy(x => orderItem.Item1.GetValue(x));
						}
					}
					else if(orderItem.Item2 == OrderBySupportedType.desc)
					{
						if (i == 0)
						{
							resultOrderBy = data.OrderByDescending(x => orderItem.Item1.GetValue(x));
						}
						else
						{
							resultOrderBy = resultOrderBy.ThenByDescending(x => orderItem.Item1.GetValue(x));
						}
					}
				}

				// The returned ordering is lazy: the reflection reads and the sort happen when the
				// caller enumerates it.
				return resultOrderBy;
			});

		}
	}
}
