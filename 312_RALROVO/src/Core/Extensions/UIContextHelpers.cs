/*
 * Runs an action on the UI thread. When the caller is already on the WPF dispatcher thread, the
 * action runs directly; otherwise it is handed to GlobalContext.UIContext.
 */
using RALROVO.ApplicationModel.Infrastructure;
using System.Threading;
using System.Windows;

namespace RALROVO.Core.Extensions
{
  public static class UIContextHelpers
  {
    public static void InvokeOrSend(System.Action action)
    {
      // Comparing against the dispatcher's thread skips marshalling when no thread switch is
      // needed.
      if (Application.Current.Dispatcher.Thread == Thread.CurrentThread)
      {
        action();
      }
      else
      {
        GlobalContext.UIContext.Send(_ => action(), null);
      }
    }

    public static void InvokeOrSendInContext(System.Action action)
    {
      if (Application.Current.Dispatcher.Thread == Thread.CurrentThread)
      {
        action();
      }
      else
      {
        GlobalContext.UIContext.SendInContext(_ => action(), null);
      }
    }

    /// <summary>
    /// The Post pair mirrors the Send pair and differs only in which UIContext method it calls.
    /// </summary>
    public static void InvokeOrPost(System.Action action)
    {
      if (Application.Current.Dispatcher.Thread == Thread.CurrentThread)
      {
        action();
      }
      else
      {
        GlobalContext.UIContext.Post(_ => action(), null);
      }
    }

    public static void InvokeOrPostInContext(System.Action action)
    {
      if (Application.Current.Dispatcher.Thread == Thread.CurrentThread)
      {
        action();
      }
      else
      {
        GlobalContext.UIContext.PostInContext(_ => action(), null);
      }
    }
  }
}
