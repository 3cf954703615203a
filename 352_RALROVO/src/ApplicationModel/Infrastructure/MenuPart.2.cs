namespace RALROVO.ApplicationModel.Infrastructure
{
    public partial class MenuPart
    {
        /// <summary>
        /// Takes over the command, parameter and metadata of another part for the same path;
        /// returns false (nothing taken) for a part of another path.
        /// </summary>
        public bool Update(MenuPart source)
        {
            if (source == null || !Equals(source.Path, Path))
                return false;
            Command = source.Command;
            Parameter = source.Parameter;
            IsDynamic = source.IsDynamic;
            foreach (var kvp in source.Metadata)
                Metadata[kvp.Key] = kvp.Value;
            return true;
        }
    }
}
