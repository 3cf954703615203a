/*
 * View model for editing a condition tree rooted at one AndConditionModel, with copy, paste,
 * delete, cut and add as nested command classes. Copy serialises the selected nodes to XML under a
 * custom clipboard format, and paste parses that data back and offers each object to the selected
 * node. Cut runs copy and then delete through the routed commands. Add appends a new condition of
 * the kind named by the command parameter to each selected node that can take one.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.DataModel;
using RALROVO.DataModel.PropertyGridViews;
using RALROVO.DataModel.UndoRedo;




namespace RALROVO.AlarmServer.Messaging.DataModel 
{
  public class ConditionTreeView : ViewModelBase
  {
    private IList m_Items;

    #region Public properties

    public CommandModel Copy { get; set; }
    public CommandModel Paste { get; set; }
    public CommandModel Delete { get; set; }
    public CommandModel Cut { get; set; }
    public CommandModel Add { get; set; }

    #endregion


    public IList Items
    {
      get { return m_Items; }
      private set
      {
        m_Items = value;
      }
    }

    public ConditionTreeView(AndConditionModel model)
    {
      Copy = new CopyCommand(this);
      Paste = new PasteCommand(this);
      Delete = new DeleteCommand(this);
      Cut = new CutCommand(this);
      Add = new AddItemCommand(this);

      Commands = new[] {Copy, Paste, Delete, Cut, Add};

      // Items is a one-element list holding the root node.
      Items = new List<AndConditionModel>();
      Items.Add(model);
    }


    class CopyCommand : CommandModel
    {
      public CopyCommand(IViewModel mdl) : base(mdl)
      {
      }

      public override RoutedCommand Command
      {
        get { return ApplicationCommands.Copy; }
      }


      public override void OnCanExecute(object sender, CanExecuteRoutedEventArgs e, ICommandable target)
      {

        ViewModelBase model = target as ViewModelBase;

        if (model.SelectedItems == null)
        {
          e.CanExecute = false;
          return;
        }

        // Enabled when at least one selected item implements ICopyPaste and allows copying.
        e.CanExecute = model.SelectedItems.OfType<ICopyPaste>().Any(obj => obj.CanCopy());
      }


      public override void OnExecute(object sender, ExecutedRoutedEventArgs e, ICommandable target)
      {
        // The clipboard is cleared before the selection check, so copying with no selection still
        // empties it.
        Clipboard.Clear();

        var model = target as ViewModelBase;

        if (model.SelectedItems == null)
        {
          return;
        }

        // Items that cannot be copied are dropped. Because Copy returns the node itself, ToXml
        // serialises the live nodes.
        var items = model.SelectedItems.OfType<ICopyPaste>().Where(o => o.CanCopy()).Select(o => o.Copy());

        Clipboard.SetData("MESSAGING_CLIENT_COPY_DATA", CopyHelper.ToXml(items));
      }
    }


    class PasteCommand : CommandModel
    {
      public PasteCommand(IViewModel mdl) : base(mdl)
      {
      }

      public override RoutedCommand Command
      {
        get { return ApplicationCommands.Paste; }
      }


      public override void OnCanExecute(object sender, CanExecuteRoutedEventArgs e, ICommandable target)
      {
        // Paste targets only the single SelectedItem, even when several items are selected.
        ICopyPaste item = (target as ViewModelBase).SelectedItem as ICopyPaste;

        e.CanExecute = false;

        if (item != null && Clipboard.GetData("MESSAGING_CLIENT_COPY_DATA") != null)
        {
          // The clipboard XML is parsed on every CanExecute query; one acceptable object is enough
          // to enable the command.
          var copied = CopyHelper.FromXml((string)Clipboard.GetData("MESSAGING_CLIENT_COPY_DATA"));

          foreach (var o in copied)
          {
            if (item.CanPaste(o))
            {
              e.CanExecute = true;
              return;
            }
          }
        }
      }


      public override void OnExecute(object sender, ExecutedRoutedEventArgs e, ICommandable target)
      {
        ICopyPaste item = (target as ViewModelBase).SelectedItem as ICopyPaste;

        if (item != null && Clipboard.GetData("MESSAGING_CLIENT_COPY_DATA") != null)
        {
          var copied = CopyHelper.FromXml((string)Clipboard.GetData("MESSAGING_CLIENT_COPY_DATA"));
          // Each object the target accepts is pasted and the rest are skipped. For example, two
          // copied conditions on a selected And node become two new successors.
          foreach (var o in copied)
          {
            if (item.CanPaste(o))
            {
              item.Paste(o);
            }
          }
        }
      }
    }


    class DeleteCommand : CommandModel
    {
      public DeleteCommand(IViewModel mdl) : base(mdl)
      {
      }

      public override RoutedCommand Command
      {
        get { return ApplicationCommands.Delete; }
      }


      public override void OnCanExecute(object sender, CanExecuteRoutedEventArgs e, ICommandable target)
      {
        var view = target as ConditionTreeView;

        e.CanExecute = false;

        if (view.SelectedItems.OfType<IDeletable>().Any(x => x.CanDelete()))
        {
          e.CanExecute = true;
        }
      }


      public override void OnExecute(object sender, ExecutedRoutedEventArgs e, ICommandable target)
      {
        var view = target as ConditionTreeView;

        // ToArray takes a snapshot of the deletable items before the first Delete runs, so the
        // loop does not enumerate the live selection.
        foreach (var deletable in view.SelectedItems.OfType<IDeletable>().ToArray())
        {
          if (deletable.CanDelete())
          {
            deletable.Delete();
          }
        }
      }
    }


    class CutCommand : CommandModel
    {
      public CutCommand(IViewModel mdl) : base(mdl)
      {
      }

      public override RoutedCommand Command
      {
        get { return ApplicationCommands.Cut; }
      }


      public override void OnCanExecute(object sender, CanExecuteRoutedEventArgs e, ICommandable target)
      {
        var view = target as ConditionTreeView;

        e.CanExecute = false;

        // Cut is enabled only when both copy and delete can execute for the same sender.
        e.CanExecute = view.Copy.Command.CanExecute(null, (IInputElement)sender) &&
          view.Delete.Command.CanExecute(null, (IInputElement)sender);
      }


      public override void OnExecute(object sender, ExecutedRoutedEventArgs e, ICommandable target)
      {
        var view = target as ConditionTreeView;

        // Copy must run first, so the nodes are serialised while they are still attached, before
        // delete detaches them.
        view.Copy.Command.Execute(null, (IInputElement)sender);
        view.Delete.Command.Execute(null, (IInputElement)sender);
      }
    }


    class AddItemCommand : CommandModel
    {
      public AddItemCommand(IViewModel mdl) : base(mdl)
      {
      }

      public override RoutedCommand Command
      {
        get { return Messaging.DataModel.Commands.AddItem; }
      }


      public override void OnCanExecute(object sender, CanExecuteRoutedEventArgs e, ICommandable target)
      {
        var view = target as ConditionTreeView;

        e.CanExecute = false;

        // And and Or nodes always accept a new term, but a Not node only while it has no
        // successor, so this command gives a Not at most one term.
        if (view.SelectedItems.OfType<ConditionModel>().Any(targetModel =>
          targetModel is AndConditionModel ||
          targetModel is OrConditionModel ||
          (targetModel is NotConditionModel && targetModel.SuccessorsCount == 0)))
        {
          e.CanExecute = true;
        }
      }


      public override void OnExecute(object sender, ExecutedRoutedEventArgs e, ICommandable target)
      {
        var view = target as ConditionTreeView;

        foreach (var obj in view.SelectedItems)
        {
          if (obj is AndConditionModel || obj is OrConditionModel || (obj is NotConditionModel && ((ConditionModel)obj).SuccessorsCount == 0))
          {
            // The parameter is matched against fixed keys, and any other value adds nothing. For
            // example, "or" on a selected And node appends a new OrConditionModel as its
            // successor.
            if (((string)e.Parameter) == "and")
              (obj as ConditionModel).AddCondition(new AndConditionModel());
            else if (((string)e.Parameter) == "or")
              (obj as ConditionModel).AddCondition(new OrConditionModel());
            else if (((string)e.Parameter) == "not")
              (obj as ConditionModel).AddCondition(new NotConditionModel());
            else if (((string)e.Parameter) == "not_empty")
              (obj as ConditionModel).AddCondition(new SourceNotEmptyConditionModel());
            else if (((string)e.Parameter) == "simple_date_time")
              (obj as ConditionModel).AddCondition(new SimpleDateTimeConditionModel());
            else if (((string)e.Parameter) == "time_elapsed")
              (obj as ConditionModel).AddCondition(new TimeElapsedConditionModel());
            else if (((string)e.Parameter) == "true")
              (obj as ConditionModel).AddCondition(new TrueConditionModel());
          }
        }
      }
    }

  }
}
