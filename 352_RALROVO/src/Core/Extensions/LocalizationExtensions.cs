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
    }
}
