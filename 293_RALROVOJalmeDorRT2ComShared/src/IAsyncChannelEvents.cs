using System.Threading.Tasks;
using RALROVO.Core.License;
using RALROVO.Core.NT;
using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.JalmeDor.RT2Com.Shared
{
  /// <summary>
  /// Interface for driver communication channel events.
  /// </summary>
  public interface IAsyncChannelEvents
  {
    /// <summary>
    /// Called when the channel is activated.
    /// </summary>
    Task OnConnect();

    /// <summary>
    /// Called when the channel is deactivated.
    /// </summary>
    void OnDisconnect();
  }

}
