using System;
using System.ComponentModel;
using RALROVO.Core.Gettext;

namespace RALROVO.Core.Extensions
{
    public static class LocalizationExtensions
    {
        /// <summary>
        /// The text shown for an enum value: its [Description] (else its name), translated.
        /// </summary>
        public static string GetLocalized(this Enum value)
        {
            var field = value.GetType().GetField(value.ToString());
            var description = field == null ? null : (DescriptionAttribute)Attribute.GetCustomAttribute(field, typeof(DescriptionAttribute));
            return GT._(description != null ? description.Description : value.ToString());
        }

        /// <summary>
        /// The same for a value of any type (a grid cell's value: 424): an enum value as above, else
        /// its text.
        /// </summary>
        public static string GetLocalized(this object value)
        {
            return value is Enum e ? e.GetLocalized() : value?.ToString();
        }
    }
}
