/*
 * Attribute placed on a property to describe it as a folder-selection element, fixing ElementType
 * to FolderSelect and storing the given name, hint and priority.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace WpfSetup.Model
{
    /// <summary>
    /// Contains User interface attributes.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property, AllowMultiple=false)]
    public class FolderSelectSettings : Settings
    {
        public FolderSelectSettings(string name, string hint, int priority)
        {
            Name = name;
            Hint = hint;
            Priority = priority;
            ElementType = ElementType.FolderSelect;
        }
    }
}
