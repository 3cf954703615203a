namespace RALROVO.ApplicationModel.Infrastructure
{
    /// <summary>
    /// A named menu class put among the current contexts (e.g. by a view), so menu parts can show
    /// for it (IsMenuClass.OfName, Class); equal when the names are.
    /// </summary>
    public class MenuClassContext
    {
        public MenuClassContext( string context )
        {
            Context = context;
        }

        public string Context { get; private set; }

        public override bool Equals( object obj )
        {
            var other = obj as MenuClassContext;
            return other != null && other.Context == Context;
        }

        public override int GetHashCode()
        {
            return Context == null ? 0 : Context.GetHashCode();
        }

        public override string ToString()
        {
            return Context;
        }
    }
}
