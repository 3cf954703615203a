/*
 * Holds an editable list of cloud access channel views and exposes commands to add, remove and
 * reorder them. UpdateResult turns the list, sorted by OrderIndex, into the dialog result: it
 * validates each channel, gathers all error texts into ErrorMessage, and sets Result only when
 * every channel is valid. Setting ErrorMessage makes WPF re-evaluate command availability.
 * Disposing releases the subscription, if one is set, and empties the list.
 */
namespace RALROVO.SharkPLC.IDE.Views
{
  using System;
  using System.Collections.Generic;
  using System.Linq;
  using System.Text;
  using System.Windows.Input;
  using CommandManager = System.Windows.Input.CommandManager;

  using RALROVO.ApplicationModel.Definitions.Commands;
  using RALROVO.ApplicationModel.Infrastructure;
  using RALROVO.ApplicationModel.Utility;
  using RALROVO.ApplicationModel.View.Dialog;
  using RALROVO.Core.Collections;
  using RALROVO.Core.Extensions;
  using RALROVO.Core.Gettext;
  using RALROVO.Core.Utility;
  using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;

  public partial class CloudAccessChannelsDialog : DialogLogicBase<IEnumerable<CloudAccessChannelParameters>>
  {
    public ObservableCollectionImpl<CloudAccessChannelView> Channels { get; private set; }

    private CloudAccessChannelView m_SelectedItem;

    public CloudAccessChannelView SelectedItem
    {
      get { return m_SelectedItem; }
      set { DoPropertyChange(ref m_SelectedItem, "SelectedItem", value); }
    }

    private string m_HintMessage;

    public string HintMessage
    {
      get { return m_HintMessage; }
      set { DoPropertyChange(ref m_HintMessage, "HintMessage", value); }
    }

    private string m_ErrorMessage;

    public string ErrorMessage
    {
      get { return m_ErrorMessage; }
      set
      {
        DoPropertyChange(ref m_ErrorMessage, "ErrorMessage", value);
        // Asks WPF to re-run every command's can-execute check, so command states follow the new
        // validation outcome.
        CommandManager.InvalidateRequerySuggested();
      }
    }

    private IDisposable m_Subscription;
    /// <summary>
    /// Set while UpdateResult runs, so a nested call made during that run returns at once instead
    /// of validating again.
    /// </summary>
    private volatile bool m_SkipUpdateResult = false;

    private CloudAccessChannelsDialog() {}

    public static CloudAccessChannelsDialog Create(IEnumerable<CloudAccessChannelParameters> channels)
    {
      var dialog = new CloudAccessChannelsDialog(channels);
      return dialog;
    }

    private void InitializeCommands()
    {
      CommandList.AddRange(new ICommand[]{
        new RoutedCommandModel<object>(DialogCommands.Add,
          x =>
          {
            // The new channel gets one past the highest OrderIndex, or 0 when the list is empty;
            // for example, indices 0, 1 and 4 give 5.
            var max = Channels.OrderBy(x => x.OrderIndex).LastOrDefault();
            var index = (max == null) ? 0 : max.OrderIndex + 1;
            var added = new CloudAccessChannelView(new CloudAccessChannelParameters())
            {
              OrderIndex = index
            };
            Channels.Add(added);
            SelectedItem = added;
          },
          x => true),
        new RoutedCommandModel<object>(DialogCommands.Remove,
          x =>
          {
            // Sorting by OrderIndex makes Last() below the removed channel with the highest index.
            // This command can run only when at least one channel is selected, so the array is not
            // empty.
            var removed = Channels.OrderBy(i => i.OrderIndex).Where(i => i.IsSelected).ToArray();
            Channels.RemoveRange(removed);

            if(Channels.Count() > 0)
            {
              var lastRemovedIndex = removed.Last().OrderIndex;
              // Selects the first remaining channel that came after the removed ones. With indices
              // 0 to 4, removing 1 and 2 selects 3. Removing 4 leaves nothing after it, so the
              // last channel in the collection is selected.
              var newSelection = Channels.Where(i => i.OrderIndex > lastRemovedIndex).OrderBy(i => i.OrderIndex).FirstOrDefault();
              if(newSelection == null)
              {
                newSelection = Channels.Last();
              }

              SelectedItem = newSelection;
            }
          },
          x => Channels.Any(i => i.IsSelected)),
        new RoutedCommandModel<object>(DialogCommands.MoveUp,
          x =>
          {
            // Only SelectedItem is moved, while the can-execute check requires every selected
            // channel to be able to move up.
            SelectedItem.MoveUp(Channels);
          },
          x => Channels.Any(i => i.IsSelected) && Channels.Where(i => i.IsSelected).All(i => i.CanMoveUp(Channels))),
        new RoutedCommandModel<object>(DialogCommands.MoveDown,
          x =>
          {
            SelectedItem.MoveDown(Channels);
          },
          x => Channels.Any(i => i.IsSelected) && Channels.Where(i => i.IsSelected).All(i => i.CanMoveDown(Channels))),
      });
    }

    private void UpdateResult()
    {
      if (IsDisposed || m_SkipUpdateResult)
      {
        return;
      }

      m_SkipUpdateResult = true;

      // HasResult starts true and is cleared by any invalid channel. Result stays null until every
      // channel has passed validation.
      HasResult = true;
      Result = null;

      var channelCount = Channels.Count();

      // The gettext plural overload picks the singular or plural text from channelCount.
      HintMessage = SH.Format(GT._("{0} Cloud Access Channel", "{0} Cloud Access Channels", channelCount), channelCount);

      var errorMessages = new StringBuilder();

      var validatedChannels = Channels.OrderBy(i => i.OrderIndex).ToArray();

      var channels = new List<CloudAccessChannelParameters>();

      foreach (var channel in validatedChannels)
      {
        var errors = channel.Validate();

        if (!errors.Valid)
        {
          foreach (var error in errors.Errors)
          {
            // Puts a line break between error messages, so the text has no leading blank line.
            if (errorMessages.Length > 0)
            {
              errorMessages.AppendLine();
            }

            errorMessages.Append(error);
          }

          HasResult = false;
        }
        else
        {
          channels.Add(channel.GetCloudAccessChannel());
        }
      }

      if (HasResult)
      {
        // The result keeps OrderIndex order, because validatedChannels was sorted before the loop.
        Result = channels.ToArray();
        ErrorMessage = null;
      }
      else
      {
        ErrorMessage = errorMessages.ToString();
      }

      m_SkipUpdateResult = false;
    }

    protected override void OnDisposing()
    {
      if (m_Subscription != null)
      {
        m_Subscription.Dispose();
      }
      // Clears the channels after the subscription is released, and before the base class
      // disposes.
      Channels.Clear();
      base.OnDisposing();
    }
  }
}
