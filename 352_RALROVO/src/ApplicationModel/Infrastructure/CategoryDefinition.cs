namespace RALROVO.ApplicationModel.Infrastructure
{
    /// <summary>
    /// A named command category (what a command changes); passed to the commands' can-execute
    /// and guard handlers.
    /// </summary>
    public class CategoryDefinition
    {
        public string Name { get; set; }

        /// <summary>Categories a command of this one cannot run beside (419's full definitions).</summary>
        public System.Collections.Generic.List<CategoryDefinition> Conflicts { get; } = new System.Collections.Generic.List<CategoryDefinition>();

        /// <summary>Categories this one covers (changing anything covers settings, state and parts…).</summary>
        public System.Collections.Generic.List<CategoryDefinition> SubCategories { get; } = new System.Collections.Generic.List<CategoryDefinition>();

        public override string ToString()
        {
            return Name;
        }
    }
}
