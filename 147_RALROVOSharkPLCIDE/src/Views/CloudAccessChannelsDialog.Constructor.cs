namespace RALROVO.SharkPLC.IDE.Views
{
  using System.Collections.Generic;
  using System.ComponentModel;
  using System.Linq;

  using RALROVO.Core.Collections;
  using RALROVO.Core.Extensions;
  using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;

  public partial class CloudAccessChannelsDialog
  {
    /// <summary>
    /// (this half of the dialog never came; written from its members): one view a channel given, in their
    /// order (OrderIndex 0, 1, …); a channel added or removed, or a field of one changed, rebuilds the result
    /// (UpdateResult); the list's commands as InitializeCommands gives them.
    /// </summary>
    private CloudAccessChannelsDialog(IEnumerable<CloudAccessChannelParameters> channels)
    {
      Channels = new ObservableCollectionImpl<CloudAccessChannelView>();
      foreach (var channel in (channels ?? Enumerable.Empty<CloudAccessChannelParameters>()).Select((channel, index) => new CloudAccessChannelView(channel) { OrderIndex = index }))
      {
        channel.PropertyChanged += OnChannelPropertyChanged;
        Channels.Add(channel);
      }
      m_Subscription = Channels.AddCollectionChangedHandler(
        added => { added.PropertyChanged += OnChannelPropertyChanged; UpdateResult(); },
        removed => { removed.PropertyChanged -= OnChannelPropertyChanged; UpdateResult(); },
        UpdateResult);
      InitializeCommands();
      UpdateResult();
    }

    private void OnChannelPropertyChanged(object sender, PropertyChangedEventArgs e) => UpdateResult();
  }
}
