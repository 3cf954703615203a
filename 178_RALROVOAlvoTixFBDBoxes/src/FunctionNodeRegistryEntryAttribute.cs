using System;

namespace RALROVO.AlvoTix.FBDBoxes
{
    /// <summary>
    /// Names a box's group, title and description on the box class itself (the catalogue in
    /// LibraryManipulation holds the entries the runtime uses).
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class FunctionNodeRegistryEntryAttribute : Attribute
    {
        public FunctionNodeRegistryEntryAttribute(string group, string name, string description)
        {
            Group = group;
            Name = name;
            Description = description;
        }

        public string Group { get; private set; }
        public string Name { get; private set; }
        public string Description { get; private set; }
    }
}
