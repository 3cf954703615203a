using System;
using System.Linq;
using System.Reflection;

namespace RALROVO.DataModel.PropertyGridViews
{
    /// <summary>What a property grid shows of a property: its name, tooltip, group and hints.</summary>
    public class PropertyViewInfo
    {
        public string Name { get; set; }
        public string ToolTip { get; set; }
        public string Group { get; set; }
        public string InvalidTypeHint { get; set; }
        public string ValidationHint { get; set; }

        internal void Set(string key, string value)
        {
            PropertyInfo pi = typeof(PropertyViewInfo).GetProperty(key);
            if (pi == null) throw new ArgumentException("Unknown property view info: " + key, "key");
            pi.SetValue(this, value, null);
        }
    }

    /// <summary>
    /// One item of a property's view info: the key (Name, ToolTip, Group, InvalidTypeHint,
    /// ValidationHint) and its text, read from the static property of that name in Resources
    /// when Resources is given, else the text itself.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = true, Inherited = true)]
    public class PropertyViewInfoAttribute : Attribute
    {
        public PropertyViewInfoAttribute(string key, string value)
        {
            Key = key;
            Value = value;
        }

        public string Key { get; private set; }
        public string Value { get; private set; }
        public Type Resources { get; set; }

        public string GetText()
        {
            if (Resources == null) return Value;
            PropertyInfo pi = Resources.GetProperty(Value, BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
            return pi != null ? Convert.ToString(pi.GetValue(null, null)) : Value;
        }

        /// <summary>The view info of the property; its name defaults to the property's name.</summary>
        public static PropertyViewInfo GetPropertyViewInfoFor(PropertyInfo pi)
        {
            if (pi == null) return null;
            var info = new PropertyViewInfo { Name = pi.Name };
            foreach (var a in pi.GetCustomAttributes(typeof(PropertyViewInfoAttribute), true).Cast<PropertyViewInfoAttribute>())
                info.Set(a.Key, a.GetText());
            return info;
        }
    }
}
