/*
 * Extends the new-solution command so that a "History" item is added to each newly created
 * solution, and registers the history views and light/dark themes when the module starts. The
 * compound command runs its parts in list order, interleaving named rendezvous points, actions and
 * RC.When waits. As a result, the history addition runs after the solution has been created and
 * before CreateSolutionFinished is reached.
 */
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.View;
using RALROVO.SharkPLC.IDE.Definitions.Commands;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.SharkPLC.IDE.Infrastructure;
using System;
using System.ComponentModel.Composition;
using System.Windows.Input;

using static RALROVO.Core.Extensions.DefferedExtensions;
using static RALROVO.Core.Gettext.GT;

namespace RALROVO.SharkPLC.IDE.Definitions
{
	static class SolutionCommandImplLifetimeHistory
	{
		/// <summary>
		/// These named rendezvous points mark the history step and its end within the new-solution
		/// sequence.
		/// </summary>
		public static readonly RC.Rendezvous HistoryEngineSolutionAdditions = RC.Get("HistoryEngineSolutionAdditions");
		public static readonly RC.Rendezvous HistoryEngineSolutionAdditionsFinished = RC.Get("HistoryEngineSolutionAdditionsFinished");

        #region CommandImplementations

        [CommandImplementation]
        static ICommand m_NewSolutionCommandImplementation = CommandFactory.CreateCompound(Commands.SolutionCommands.NewSolution,
            new CommandPartColl<object>
            {
                //create solution
                RC.When(NewSolutionCommandContract.CreateSolution),

                HistoryEngineSolutionAdditions,
                new Action<object>(x =>
                    {
                        // If the command has been cancelled, no history item is added.
                        if (CommandContext.Current.CancelationSource.IsCancellationRequested)
                            return;

                        // This reads the document produced by the earlier CreateSolution step,
                        // which is why this action must come after it.
                        var sol = NewSolutionCommandContract.GetResult<SolutionDocument>("SolutionDocument");
                        // Creates an item from the "history" prototype, named with the translated
                        // "History", and adds it as a child of the solution.
                        sol.Children.Add(FactoryPrototype.Create("history",
                            ItemProperties.NameProperty, _("History"))
                            .Instantiate<RALROVO.ApplicationModel.Infrastructure.Document.Item>());
                    }),
                RC.When(HistoryEngineSolutionAdditions),

                HistoryEngineSolutionAdditionsFinished,
                new Action<object>(x => { }),
                RC.When(HistoryEngineSolutionAdditionsFinished),

                NewSolutionCommandContract.CreateSolutionFinished,
                new Action<object>(x => { }),
            }, x => true);
		#endregion CommandImplementations
	}

	/// <summary>
	/// Exports the two theme resources for composition and registers the history views in
	/// Initialize.
	/// </summary>
	internal class Module : IModule
	{
		[Export]
		Infrastructure.Theme lightTheme = new Infrastructure.Theme(
			new Uri("Resources/LocalTemplates/Themes/Light.xaml", UriKind.Relative), "Light", null);
		[Export]
		Infrastructure.Theme darkTheme = new Infrastructure.Theme(
			new Uri("Resources/LocalTemplates/Themes/Dark.xaml", UriKind.Relative), "Dark", null);

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		public void Initialize()
		{
			// Fills the XML serializer's identification table for abstract types before the views
			// are registered.
			RALROVO.Core.Persistence.Xml.RalrovoXmlSerializer.PopulateAbstractObjectIdentificationTable();

			// HistoryLogDocument instances are opened in HistoryEditorView under the "editor" key.
			ViewsManager.RegisterView<Definitions.HistoryModel.HistoryLogDocument, Views.HistoryEditorView>("editor", null, false);

			// Generic items of the "historylog" kind are shown in the solution tree with
			// SolutionHistoryLogView as their default view.
			ViewsManager.RegisterView<RALROVO.ApplicationModel.Infrastructure.Document.Item, Views.SolutionTree.SolutionHistoryLogView>("default", "historylog", false);
		}
	}
}
