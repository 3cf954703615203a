/*
 * Static routed UI commands shared by the messaging data-model views; the condition tree's add
 * command routes through AddItem. Most are created when the type initialises, with text from
 * resources, while Refresh is built lazily on first access and bound to Ctrl+R.
 */
using System.Windows.Input;
using RALROVO.AlarmServer.Messaging.DataModel.Resources;

namespace RALROVO.AlarmServer.Messaging.DataModel
{
  public static class Commands
  {
    public static readonly RoutedUICommand AddItem = new RoutedUICommand("", "AddItem", typeof(Commands));

    private static object m_SyncRoot = new object();

    private static volatile RoutedUICommand m_Refresh = null;
    public static RoutedUICommand Refresh
    {
      get
      {
        // The null check sits inside the lock, so concurrent first reads build only one Refresh
        // command; every later read still takes the lock.
        lock (m_SyncRoot)
        {
          if (m_Refresh == null)
          {
            InputGestureCollection inputs = new InputGestureCollection();
            inputs.Add(new KeyGesture(Key.R, ModifierKeys.Control));

            m_Refresh = new RoutedUICommand(Resources.Commands.Refresh, "Refresh", typeof(Commands), inputs);
          }
        }

        return m_Refresh;
      }
    }

    public static readonly RoutedUICommand GenerateDefault = new RoutedUICommand(Resources.Commands.GenerateDefault, "GenerateDefault", typeof(Commands));

    public static readonly RoutedUICommand InsertTemplate = new RoutedUICommand(Resources.Commands.InsertTemplate, "InsertTemplate", typeof(Commands));

    public static readonly RoutedUICommand CleanChildren = new RoutedUICommand(Resources.Commands.CleanChildren, "CleanChildren", typeof(Commands));

  }
}
