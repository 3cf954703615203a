namespace RALROVO.ApplicationModel.View.SimplePropertyGrid
{
    /// <summary>
    /// The property grid's helpers for its targets.
    /// </summary>
    public partial class SimplePropertyGrid
    {
        /// <summary>The targets a (possibly compound) target stands for.</summary>
        public static object[] UnwrapTarget(object target)
        {
            var compound = target as CompoundTarget;
            if (compound != null)
                return compound.Targets ?? new object[0];
            return new[] { target };
        }
    }
}
