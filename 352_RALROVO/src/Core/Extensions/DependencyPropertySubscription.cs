/*
 * Watches a dependency property on another object and reports each change to a callback. It binds
 * that property one-way into its own Value property, and Value's change callback forwards each new
 * value to the stored action along with the source. The source is held through a weak reference,
 * and Dispose removes the action, the reference and the binding.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace RALROVO.Core.Extensions
{
  public class DependencyPropertySubscription : DependencyObject, IDisposable
  {
    public static readonly DependencyProperty ValueProperty =
        DependencyProperty.Register(
            "Value",
            typeof( object ),
            typeof( DependencyPropertySubscription ),
            new FrameworkPropertyMetadata( null, new PropertyChangedCallback( OnPropertyChanged ) ) );

    /// <summary>
    /// This runs for every change of Value, including the first value the binding transfers during
    /// construction.
    /// </summary>
    static void OnPropertyChanged( DependencyObject sender, DependencyPropertyChangedEventArgs args )
    {
      var that = sender as DependencyPropertySubscription;
      if ( that == null )
        return;
      var action = that.m_Action;
      if ( action != null )
      {
        // When raiseOnInitialValue is false, a source value of 5 against the default null raises a
        // null-to-5 callback inside SetBinding. That callback is swallowed here and clears the
        // flag.
        if ( that.m_SkipFirst )
        {
          that.m_SkipFirst = false;
          return;
        }
        // Source can be null here if the source has been collected.
        action( that.Source, args );
      }
      else
      {
        // When the action is null, because Dispose has already run or no callback was given, the
        // subscription tears itself down instead of calling out.
        that.Dispose();
      }
    }
    System.WeakReference<DependencyObject> m_WeakSource;
    Action<object,DependencyPropertyChangedEventArgs> m_Action;
    bool m_SkipFirst;

    public DependencyPropertySubscription( DependencyObject valueSource,
          DependencyProperty property,
          Action<object, DependencyPropertyChangedEventArgs> valueChangedCallback,
          bool raiseOnInitialValue = false )
    {
      m_WeakSource = new System.WeakReference<DependencyObject>( valueSource );
      m_Action = valueChangedCallback;
      m_SkipFirst = !raiseOnInitialValue;
      var binding = new Binding();
      binding.Path = new PropertyPath( property );
      binding.Mode = BindingMode.OneWay;
      binding.Source = valueSource;
      BindingOperations.SetBinding( this, ValueProperty, binding );
      // No callback is raised when the initial value equals the default, so stop skipping here.
      m_SkipFirst = false;
    }

    /// <summary>
    /// Returns null after Dispose or once the source object has been collected.
    /// </summary>
    public DependencyObject Source
    {
      get
      {
        DependencyObject value;
        var w = m_WeakSource;
        return ((w != null) && w.TryGetTarget( out value )) ? value : null;
      }
    }

    public object Value
    {
      get { return GetValue( ValueProperty ); }
      set { SetValue( ValueProperty, value ); }
    }

    public void Dispose()
    {
      // The action is cleared before ClearBinding, so the change that ClearBinding may raise
      // reaches the Dispose branch rather than the caller's callback.
      m_Action = null;
      m_WeakSource = null; // Release the source object: allow garbage collecting
      BindingOperations.ClearBinding( this, ValueProperty );
    }
  }
}
