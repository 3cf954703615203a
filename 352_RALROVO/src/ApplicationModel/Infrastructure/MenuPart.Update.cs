using System.Linq;

namespace RALROVO.ApplicationModel.Infrastructure
{
    public partial class MenuPart
    {
        /// <summary>
        /// Takes the shown state of a part made anew for the same path (a dynamic menu
        /// regenerated): command, parameter, metadata and visibility; true when anything changed.
        /// </summary>
        public bool Update( MenuPart source )
        {
            if (source == null || source == this)
                return false;

            bool changed = false;
            if (Command != source.Command)
            {
                Command = source.Command;
                changed = true;
            }
            if (!object.Equals( Parameter, source.Parameter ))
            {
                Parameter = source.Parameter;
                changed = true;
            }
            foreach (var kvp in source.Metadata.ToArray())
            {
                object value;
                if (!Metadata.TryGetValue( kvp.Key, out value ) || !object.Equals( value, kvp.Value ))
                {
                    Metadata[kvp.Key] = kvp.Value;
                    changed = true;
                }
            }
            VisibilityByPredicates = source.VisibilityByPredicates;
            Visibility = source.Visibility;
            return changed;
        }
    }
}
