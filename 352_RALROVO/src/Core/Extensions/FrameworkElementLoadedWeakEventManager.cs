/*
 * Exposes a FrameworkElement's Loaded event through WPF's weak event pattern. Callers register
 * either a RoutedEventHandler or an IWeakEventListener through the static methods, which all share
 * one manager looked up by type. The base class calls StartListening when a source gets its first
 * entry and StopListening when it loses its last. While subscribed, OnLoaded hands each Loaded
 * event to DeliverEvent.
 */
using System;
using System.Windows;

namespace RALROVO.Core.Extensions
{
  public class FrameworkElementLoadedWeakEventManager : WeakEventManager
  {
    #region Constructors
    /// <summary>
    /// The constructor is private, so an instance is created only through CurrentManager.
    /// </summary>
    private FrameworkElementLoadedWeakEventManager()
    {
    }
    #endregion Constructors


    #region Public Methods
    public static void AddHandler( FrameworkElement source, RoutedEventHandler handler )
    {
      if ( source == null )
      {
        throw new ArgumentNullException( "source" );
      }

      if ( handler == null )
      {
        throw new ArgumentNullException( "handler" );
      }

      // Both handler methods reject null arguments with ArgumentNullException before they touch
      // the manager.
      CurrentManager.ProtectedAddHandler( source, handler );
    }

    public static void RemoveHandler( FrameworkElement source, RoutedEventHandler handler )
    {
      if ( source == null )
      {
        throw new ArgumentNullException( "source" );
      }

      if ( handler == null )
      {
        throw new ArgumentNullException( "handler" );
      }

      CurrentManager.ProtectedRemoveHandler( source, handler );
    }
    #endregion Public Methods


    #region Private Properties
    private static FrameworkElementLoadedWeakEventManager CurrentManager
    {
      get
      {
        Type managerType = typeof( FrameworkElementLoadedWeakEventManager );
        // The lookup key is the manager's own type. The first call finds nothing, then creates and
        // stores the manager that later calls return.
        FrameworkElementLoadedWeakEventManager manager = (FrameworkElementLoadedWeakEventManager)GetCurrentManager( managerType );

        // at first use, create and register a new manager
        if ( manager == null )
        {
          manager = new FrameworkElementLoadedWeakEventManager();
          SetCurrentManager( managerType, manager );
        }

        return manager;
      }
    }
    #endregion Private Properties


    #region Protected Methods
    protected override ListenerList NewListenerList()
    {
      return new ListenerList<RoutedEventArgs>();
    }

    protected override void StartListening( object source )
    {
      ( source as FrameworkElement ).Loaded += new RoutedEventHandler( OnLoaded );
    }

    protected override void StopListening( object source )
    {
      ( source as FrameworkElement ).Loaded -= new RoutedEventHandler( OnLoaded );
    }
    #endregion Protected Methods


    #region Private Methods
    private void OnLoaded( object sender, RoutedEventArgs e )
    {
      DeliverEvent( sender, e );
    }
    #endregion Private Methods


    #region Public Methods
    /// <summary>
    /// A listener added here is notified through its ReceiveWeakEvent method rather than a handler
    /// delegate.
    /// </summary>
    public static void AddListener( FrameworkElement source, IWeakEventListener listener )
    {
      if ( source == null )
      {
        throw new ArgumentNullException( "source" );
      }

      if ( listener == null )
      {
        throw new ArgumentNullException( "listener" );
      }

      CurrentManager.ProtectedAddListener( source, listener );
    }

    public static void RemoveListener( FrameworkElement source, IWeakEventListener listener )
    {
      if ( source == null )
      {
        throw new ArgumentNullException( "source" );
      }

      if ( listener == null )
      {
        throw new ArgumentNullException( "listener" );
      }

      CurrentManager.ProtectedRemoveListener( source, listener );
    }
    #endregion Public Methods
  }
}
