namespace RALROVO.ApplicationModel.Infrastructure
{
    /// <summary>
    /// A named command category (what a command changes); passed to the commands' can-execute
    /// and guard handlers.
    /// </summary>
    public class CategoryDefinition
    {
        public string Name { get; set; }

        public override string ToString()
        {
            return Name;
        }
    }
}
