/*
 * Attribute placed on a property to describe it as a password-box element, fixing ElementType to
 * PasswordBox and storing the given name, hint and priority.
 */
using System;

namespace WpfSetup.Model
{
    /// <summary>
    /// Contains User interface attributes.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = false)]
    public class PasswordBoxSettings : Settings
    {
        public PasswordBoxSettings(string name, string hint, int priority)
        {
            Name = name;
            Hint = hint;
            Priority = priority;
            ElementType = ElementType.PasswordBox;
        }
    }
}
