namespace RALROVO.ApplicationModel.View.SimplePropertyGrid
{
    public partial class SimplePropertyGrid
    {
        /// <summary>
        /// (written from 419's solution handlers, the only callers): whether the grid opens its
        /// categories on its own. The IDE sets it from the loaded solution's settings and resets it when the
        /// solution closes; the grid that reads it never came (README).
        /// </summary>
        public static bool CategoryAutoExpansion { get; private set; }

        public static void SetCategoryAutoExpansion(bool autoExpansion)
        {
            CategoryAutoExpansion = autoExpansion;
        }

        /// <summary>
        /// Drops what the grid holds for the solution that closed: the solution's category
        /// auto-expansion falls back to its default (off, as the solution setting's default).
        /// </summary>
        public static void Cleanup()
        {
            CategoryAutoExpansion = false;
        }
    }
}
