/*
 * Parses and formats the scalar, date, time-span and enum values of a string-keyed data model,
 * turns loosely typed objects into lists of string-keyed pairs, and handles domain-qualified names
 * and filter patterns. Dates and time spans go through XmlConvert both ways, with dates in UTC, so
 * the text these methods write is the text they read. Domain-qualified names use '\' as delimiter
 * and '/' as escape character. The same '/' escapes '_' and '%' in filter values. The private
 * escape strings below are shared by the name methods and the filter methods.
 */
using RALROVO.Domain2.Shared.Exception;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

namespace RALROVO.Domain2.Shared.DataModel
{
  public static class DataModelHelpers
  {
    public static bool TryParseGuid(string value, out Guid property) => Guid.TryParse(value, out property);
    public static bool TryParseBool(string value, out bool property) => bool.TryParse(value, out property);
    public static bool TryParseInt(string value, out int property) => int.TryParse(value, out property);
    public static bool TryParseUint(string value, out uint property) => uint.TryParse(value, out property);
    /// <summary>
    /// XmlConvert throws on bad input instead of returning false, so the catch turns any failure
    /// into false with DateTime.MinValue.
    /// </summary>
    public static bool TryParseDateTime(string value, out DateTime property)
    {
      try
      {
        property = System.Xml.XmlConvert.ToDateTime(value, XmlDateTimeSerializationMode.Utc);
        return true;
      }
      catch
      {
        property = DateTime.MinValue;
        return false;
      }
    }
    /// <summary>
    /// Same pattern as TryParseDateTime, with TimeSpan.MinValue on failure.
    /// </summary>
    public static bool TryParseTimeSpan(string value, out TimeSpan property)
    {
      try
      {
        property = System.Xml.XmlConvert.ToTimeSpan(value);
        return true;
      }
      catch
      {
        property = TimeSpan.MinValue;
        return false;
      }
    }
    /// <summary>
    /// The generic constraints cannot require an enum, so the check runs at run time; a non-enum
    /// struct such as int throws a DomainException instead of returning false.
    /// </summary>
    public static bool TryParseEnum<TEnum>(string value, out TEnum property)
      where TEnum : struct, IComparable, IConvertible, IFormattable
    {
      if (typeof(TEnum).IsEnum)
        return Extensions.DataModelExtensions.TryParseToEnumIfDefined<TEnum>(value, out property);
      throw new DomainException(DomainExceptionType.UNKNOWN_ERROR, "Internal server error: TEnum type must be Enum");
    }
    public static bool TryParseListKeyValuePairs(object value, out List<KeyValuePair<string, object>> result)
    {
      result = ConvertToListOfKeyValuePairs(value);
      return result != null;
    }
    public static bool TryParseArrayOfListKeyValuePairs(object value, out List<KeyValuePair<string, object>>[] result)
    {
      result = ConvertToArrayOfListOfKeyValuePairs(value);
      return result != null;
    }
    /// <summary>
    /// A value already of the exact list type is returned as the same instance. Any other sequence
    /// is filtered to KeyValuePair&lt;string, object&gt; items, and null is returned if something
    /// was dropped: three items with one string give 2 != 3, so null. Any other value also gives
    /// null.
    /// </summary>
    public static List<KeyValuePair<string, object>> ConvertToListOfKeyValuePairs(this object value)
    {
      List<KeyValuePair<string, object>> result = value as List<KeyValuePair<string, object>>;
      if (result == null)
      {
        var listOfObject = value as IEnumerable<object>;
        if (listOfObject != null)
        {
          result = listOfObject.OfType<KeyValuePair<string, object>>().ToList();
          if (listOfObject.Count() != result.Count)
            return null;
        }
      }
      return result;
    }
    /// <summary>
    /// Each element of an object array is converted on its own, so a bad element becomes a null
    /// entry in the array rather than a null result; TryParseArrayOfListKeyValuePairs still returns
    /// true then.
    /// </summary>
    public static List<KeyValuePair<string, object>>[] ConvertToArrayOfListOfKeyValuePairs(object value)
    {
      List<KeyValuePair<string, object>>[] result = value as List<KeyValuePair<string, object>>[];
      if (result == null)
      {
        object[] arrayOfObject = value as object[];
        if (arrayOfObject != null)
          result = arrayOfObject.Select(x => ConvertToListOfKeyValuePairs(x)).ToArray();
      }
      return result;
    }
    public static string DateTimeFormat(this DateTime value, bool timeToo)
    {
      // Writes the UTC XML Schema form that TryParseDateTime reads back.
      return System.Xml.XmlConvert.ToString(value, XmlDateTimeSerializationMode.Utc);
    }
    public static string TimeSpanFormat(this TimeSpan value)
    {
      return System.Xml.XmlConvert.ToString(value);
    }
    /// <summary>
    /// True for any type whose variables can hold null: reference types and Nullable&lt;T&gt;.
    /// </summary>
    public static bool IsNullable(Type t)
    {
      if (!t.IsValueType)
        return true; // ref-type
      if (Nullable.GetUnderlyingType(t) != null)
        return true; // Nullable<T>
      return false; // value-type
    }
    public static bool IsNullableEnum(Type t)
    {
      Type u = Nullable.GetUnderlyingType(t);
      return (u != null) && u.IsEnum;
    }

    /// <summary>
    /// Get values of specified enumeration.
    /// </summary>
    public static IEnumerable<T> EnumGetValues<T>()
    {
      return Enum.GetValues(typeof(T)).Cast<T>();
    }

    /// <summary>
    /// '/' is the escape character and '\' the domain delimiter. The three combined strings are the
    /// escaped forms of '_', '%' and '\'.
    /// </summary>
    private static string ESCAPE_CHAR_ToString = '/'.ToString();
    private static string DELIMITER_DOMAIN_ToString = '\\'.ToString();
    private static string ESCAPE_FILTER_ONE_CHAR = '/' + '_'.ToString();
    private static string ESCAPE_FILTER_MULTI_CHAR = '/' + '%'.ToString();
    private static string ESCAPE_DELIMITER_DOMAIN = '/' + '\\'.ToString();

    /// <summary>
    /// Method parse fullname to domain and login
    /// Used also for parse user group fullname
    /// </summary>
    /// <param name="fullName"></param>
    /// <returns></returns>
    public static Tuple<string, string> GetDomainAndLoginFromFullName(string fullName)
    {
      string domainName = string.Empty;
      string loginName = string.Empty;

      if (!string.IsNullOrEmpty(fullName))
      {
        string[] parts = fullName.Split('\\');

        if (parts.Length > 1)
        {
          bool isLoginOrGroup = false;
          for (int i = 0; i < parts.Length; i++)
          {
            string part = parts[i];
            if (isLoginOrGroup)
            {
              loginName += part;
            }
            else
            {
              if (part.EndsWith(ESCAPE_CHAR_ToString))
              {
                domainName += part + DELIMITER_DOMAIN_ToString;
              }
              else
              {
                domainName += part;
                isLoginOrGroup = true;
              }
            }
          }
        }
      }
      // With no '\', or nothing after the domain (e.g. "dom\"), the whole input becomes the login
      // with an empty domain.
      if (string.IsNullOrEmpty(loginName))
      {
        loginName = fullName;
        domainName = string.Empty;
      }

      return new Tuple<string, string>(domainName, loginName);
    }

    /// <summary>
    /// Used in filter expression.
    /// Must determine if LIKE statement is needed.
    /// Returns true if LIKE will be needed.
    /// </summary>
    /// <param name="value"></param>
    /// <returns></returns>
    public static bool CheckIfStringContainsCharsForFilter(string value)
    {
      if (value == null)
        return false;
      // Escaped pairs are first replaced with a fixed GUID string, which holds neither '_' nor
      // '%'. That way only unescaped wildcards count: "a/_b" gives false, "a_b" gives true.
      var replacement = new Guid("{DBF3523B-5A2F-44C3-B7D4-6EA0CF7D2C5B}").ToString();
      var searchValue = value.Replace(DataModelHelpers.ESCAPE_FILTER_ONE_CHAR, replacement).Replace(DataModelHelpers.ESCAPE_FILTER_MULTI_CHAR, replacement);
      return searchValue.Contains('_') || searchValue.Contains('%');
    }
    /// <summary>
    /// Escape string for filtering purposes
    /// </summary>
    /// <param name="original"></param>
    /// <returns></returns>
    public static string MakeEscapedStringForFilter(string original)
    {
      // Prefixes each '_' and '%' with '/', so CheckIfStringContainsCharsForFilter returns false
      // for the result; a '/' already in the input is not escaped.
      return original.Replace('_'.ToString(), DataModelHelpers.ESCAPE_FILTER_ONE_CHAR).Replace('%'.ToString(), DataModelHelpers.ESCAPE_FILTER_MULTI_CHAR);
    }
    public static string GetFullName(string name, string domainName)
    {
      return domainName.Replace(DELIMITER_DOMAIN_ToString, ESCAPE_DELIMITER_DOMAIN) + DELIMITER_DOMAIN_ToString + name.Replace(DELIMITER_DOMAIN_ToString, ESCAPE_DELIMITER_DOMAIN);
    }

  }
}
