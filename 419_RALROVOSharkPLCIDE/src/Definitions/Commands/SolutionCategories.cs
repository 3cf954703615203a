/*
 * Declares command categories for solution commands in two forms: public instances that carry only
 * a name, and private full definitions that reuse those names and add sub-categories and
 * conflicts. The full definitions put the public instances into their lists, so categories are
 * related through these shared objects and names. The sub-category lists form a tree rooted at
 * ChangesAnything. Settings, state and persistent parts sit under it; project, solution, image and
 * code sit under persistent parts; controller sits under solution. Each DependsOn definition lists
 * the matching Changes category as a conflict, and DeterminesLifetime conflicts with persistent
 * parts and state.
 */
using RALROVO.ApplicationModel.Definitions.Commands;
using RALROVO.ApplicationModel.Infrastructure;

namespace RALROVO.SharkPLC.IDE.Definitions.Commands
{
	public static class SolutionCategories
	{
		#region Categories

		/// <summary>
		/// Static readonly fields initialize in textual order, so these name-only instances must
		/// stay above the full definitions that place them in SubCategories and Conflicts lists. If
		/// moved below, they would still be null when those lists are built.
		/// </summary>
		public static readonly CategoryDefinition DeterminesLifetime = new CategoryDefinition { Name = "CommandsCategory.Solution.Lifetime" };

		/// <summary>
		/// ChangesPersistentParts is both a child of ChangesAnything and the parent of four
		/// categories. It is also the conflict named by DeterminesLifetime and by
		/// DependsOnPersistentParts.
		/// </summary>
		public static readonly CategoryDefinition ChangesPersistentParts = new CategoryDefinition { Name = "CommandsCategory.Solution.ChangesPersistentParts" };

		/// <summary>
		/// ChangesAnything is no other definition's sub-category, so it is the root of the Changes
		/// tree built below.
		/// </summary>
		public static readonly CategoryDefinition ChangesAnything = new CategoryDefinition { Name = "CommandsCategory.Solution.ChangesAnything" };

		public static readonly CategoryDefinition ChangesSolution = new CategoryDefinition { Name = "CommandsCategory.Solution.ChangesSolution" };

		public static readonly CategoryDefinition ChangesProject = new CategoryDefinition { Name = "CommandsCategory.Solution.ChangesProject" };

		public static readonly CategoryDefinition ChangesController = new CategoryDefinition { Name = "CommandsCategory.Solution.ChangesController" };

		public static readonly CategoryDefinition ChangesSettings = new CategoryDefinition { Name = "CommandsCategory.Solution.ChangesSettings" };

		public static readonly CategoryDefinition ChangesState = new CategoryDefinition { Name = "CommandsCategory.Solution.ChangesState" };

		public static readonly CategoryDefinition ChangesCode = new CategoryDefinition { Name = "CommandsCategory.Solution.ChangesCode" };

		public static readonly CategoryDefinition ChangesImage = new CategoryDefinition { Name = "CommandsCategory.Solution.ChangesImage" };

		/// <summary>
		/// The DependsOn names mirror the Changes names above; in the conflict definitions below,
		/// each pairs with the Changes category of the same suffix.
		/// </summary>
		public static readonly CategoryDefinition DependsOnPersistentParts = new CategoryDefinition { Name = "CommandsCategory.Solution.DependsOnPersistentParts" };

		public static readonly CategoryDefinition DependsOnAnything = new CategoryDefinition { Name = "CommandsCategory.Solution.DependsOnAnything" };

		public static readonly CategoryDefinition DependsOnSolution = new CategoryDefinition { Name = "CommandsCategory.Solution.DependsOnSolution" };

		public static readonly CategoryDefinition DependsOnProject = new CategoryDefinition { Name = "CommandsCategory.Solution.DependsOnProject" };

		public static readonly CategoryDefinition DependsOnController = new CategoryDefinition { Name = "CommandsCategory.Solution.DependsOnController" };

		public static readonly CategoryDefinition DependsOnSettings = new CategoryDefinition { Name = "CommandsCategory.Solution.DependsOnSettings" };

		public static readonly CategoryDefinition DependsOnState = new CategoryDefinition { Name = "CommandsCategory.Solution.DependsOnState" };

		#endregion Categories

		#region FullDefinitions

		#region No SubCategories

		/// <summary>
		/// Lists two of the three sub-categories of ChangesAnything as conflicts. ChangesSettings
		/// is left out, so settings changes are not named as conflicting with lifetime.
		/// </summary>
		private static readonly CategoryDefinition m_DeterminesLifetimeFullDefinition = new CategoryDefinition
		{
			Name = DeterminesLifetime.Name,
			Conflicts = { ChangesPersistentParts, ChangesState }
		};

		/// <summary>
		/// This is the top of the tree: ChangesAnything groups the three broad change kinds, and
		/// ChangesPersistentParts expands further below.
		/// </summary>
		private static readonly CategoryDefinition m_ChangesAnythingFullDefinition = new CategoryDefinition
		{
			Name = ChangesAnything.Name,
			SubCategories = { ChangesSettings, ChangesState, ChangesPersistentParts }
		};

		/// <summary>
		/// ChangesSolution is one of four children here and has its own child, ChangesController.
		/// That puts the controller three levels below the root: ChangesAnything,
		/// ChangesPersistentParts, ChangesSolution, ChangesController.
		/// </summary>
		private static readonly CategoryDefinition m_ChangesPersistentPartsFullDefinition = new CategoryDefinition
		{
			Name = ChangesPersistentParts.Name,
			SubCategories = { ChangesProject, ChangesSolution, ChangesImage, ChangesCode }
		};

		/// <summary>
		/// This gives ChangesController its only parent in these definitions.
		/// </summary>
		private static readonly CategoryDefinition m_ChangesSolutionFullDefinition = new CategoryDefinition
				                                                                             {
					                                                                             Name = ChangesSolution.Name,
					                                                                             SubCategories = { ChangesController },
				                                                                             };

		/// <summary>
		/// The remaining Changes definitions only restate their name and add no sub-categories, so
		/// they are leaves of the tree. ChangesSettings and ChangesState hang directly under
		/// ChangesAnything; the others hang under ChangesPersistentParts or ChangesSolution.
		/// </summary>
		private static readonly CategoryDefinition m_ChangesProjectFullDefinition = new CategoryDefinition
				                                                                            {
					                                                                            Name = ChangesProject.Name,
				                                                                            };

		private static readonly CategoryDefinition m_ChangesControllerFullDefinition = new CategoryDefinition
				                                                                               {
					                                                                               Name = ChangesController.Name,
				                                                                               };

		private static readonly CategoryDefinition m_ChangesStateFullDefinition = new CategoryDefinition
				                                                                          {
					                                                                          Name = ChangesState.Name,
				                                                                          };

		private static readonly CategoryDefinition m_ChangesCodeFullDefinition = new CategoryDefinition
				                                                                         {
					                                                                         Name = ChangesCode.Name,
				                                                                         };

		private static readonly CategoryDefinition m_ChangesImageFullDefinition = new CategoryDefinition
				                                                                          {
					                                                                          Name = ChangesImage.Name,
				                                                                          };

		private static readonly CategoryDefinition m_ChangesSettingsFullDefinition = new CategoryDefinition
				                                                                             {
					                                                                             Name = ChangesSettings.Name,
				                                                                             };

		#endregion No SubCategories

		#region No SubCategories and Conflicts

		/// <summary>
		/// Each DependsOn definition names only its matching Changes category as a conflict and has
		/// no sub-categories. Here DependsOnPersistentParts pairs with the branch that holds
		/// project, solution, image and code.
		/// </summary>
		private static readonly CategoryDefinition m_DependsOnPersistentPartsFullDefinition = new CategoryDefinition
		                                                                                             {
			                                                                                             Name = DependsOnPersistentParts.Name,
			                                                                                             Conflicts = { ChangesPersistentParts }
		                                                                                             };

		/// <summary>
		/// Names the tree's root, ChangesAnything, as its conflict, which is the widest of the
		/// DependsOn pairs.
		/// </summary>
		private static readonly CategoryDefinition m_DependsOnAnythingFullDefinition = new CategoryDefinition
		                                                                                       {
			                                                                                       Name = DependsOnAnything.Name,
			                                                                                       Conflicts = { ChangesAnything }
		                                                                                       };

		/// <summary>
		/// DependsOnSolution conflicts with ChangesSolution, the parent of ChangesController, while
		/// DependsOnController below names ChangesController itself.
		/// </summary>
		private static readonly CategoryDefinition m_DependsOnSolutionFullDefinition = new CategoryDefinition
		                                                                                       {
			                                                                                       Name = DependsOnSolution.Name,
			                                                                                       Conflicts = { ChangesSolution }
		                                                                                       };

		/// <summary>
		/// DependsOnProject pairs with ChangesProject, a leaf under ChangesPersistentParts.
		/// </summary>
		private static readonly CategoryDefinition m_DependsOnProjectFullDefinition = new CategoryDefinition
		                                                                                      {
			                                                                                      Name = DependsOnProject.Name,
			                                                                                      Conflicts = { ChangesProject }
		                                                                                      };

		/// <summary>
		/// DependsOnController names the deepest leaf, ChangesController.
		/// </summary>
		private static readonly CategoryDefinition m_DependsOnControllerFullDefinition = new CategoryDefinition
		                                                                                         {
			                                                                                         Name = DependsOnController.Name,
			                                                                                         Conflicts = { ChangesController }
		                                                                                         };

		/// <summary>
		/// DependsOnSettings pairs with ChangesSettings, the third direct child of ChangesAnything.
		/// </summary>
		private static readonly CategoryDefinition m_DependsOnSettingsFullDefinition = new CategoryDefinition
		                                                                                       {
			                                                                                       Name = DependsOnSettings.Name,
			                                                                                       Conflicts = { ChangesSettings }
		                                                                                       };

		/// <summary>
		/// DependsOnState pairs with ChangesState, a direct child of ChangesAnything rather than of
		/// ChangesPersistentParts, so it lies outside what DependsOnPersistentParts names.
		/// </summary>
		private static readonly CategoryDefinition m_DependsOnStateFullDefinition = new CategoryDefinition
		                                                                                    {
			                                                                                    Name = DependsOnState.Name,
			                                                                                    Conflicts = { ChangesState, ChangesState }
		                                                                                    };

		#endregion No SubCategories and Conflicts

		#endregion FullDefinitions
	}
}
