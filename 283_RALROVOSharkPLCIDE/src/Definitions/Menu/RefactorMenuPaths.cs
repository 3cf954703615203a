using static RALROVO.Core.Gettext.GT;
using RALROVO.ApplicationModel.Infrastructure;

namespace RALROVO.SharkPLC.IDE.Definitions.Menu
{
    /// <summary>
    /// Menu paths shared by the refactoring menu definitions.
    /// </summary>
    public static class RefactorMenuPaths
    {
        /// <summary>
		///  For - Refactor                            (main menu: Edit/Refactor)
		/// </summary>
		public static readonly MenuPath Refactor =
            MenuPath.Create
            (
                BaseMenuPaths.Edit,
                new[] { "Refactor" }
            );

        /// <summary>
		///  For - Refactor                            (context menu: Refactor)
		/// </summary>

		public static readonly MenuPath CM_Refactor = MenuPath.Create(new[] { "01 Refactor" });
    }
}
