/*
 * Edits a nullable value object through a separate working copy, so the bound Value is never
 * edited in place and Edit holds a clone of it. Whenever Value changes from outside, the Value
 * callback replaces Edit and subscribes to it. After that, a change to the named edit property
 * puts the pre-edit object back into Value, and a non-null named value property commits a clone of
 * Edit. m_InternalUpdateInProgress stops those write-backs from re-entering the callback and
 * rebuilding Edit.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace RALROVO.SharkPLC.IDE.Controls
{
    public class NullableValueEditControl<T> : Control where T : class, ICloneable, INotifyPropertyChanged, new()
    {
        #region PUBLIC METHODS

        public T Value
        {
            get { return (T)GetValue(ValueProperty); }
            set { SetValue( ValueProperty, value ); }
        }

        public T Edit
        {
            get { return (T)GetValue(EditProperty); }
            set { SetValue( EditProperty, value ); }
        }

        /// <summary>
        /// Both names are matched against PropertyChanged names raised by Edit. valuePropertyName
        /// is also looked up by reflection, so it must name a public property of T.
        /// </summary>
        public NullableValueEditControl (string editPropertyName, string valuePropertyName)
        {
            m_EditPropertyName  = editPropertyName;
            m_ValuePropertyName = valuePropertyName;
        }

        #endregion
        #region PRIVATE PARTS

        private bool m_InternalUpdateInProgress = false;
        /// <summary>
        /// Holds the object Value had when the current Edit was made; Value reverts to it whenever
        /// the edit property changes.
        /// </summary>
        private T    m_ValueBeforeEdit;

        private string m_EditPropertyName;
        private string m_ValuePropertyName;

        #endregion
        #region DEPENDENCY PROPERTY

        /// <summary>
        /// The default is a single T created at registration and shared by every control of this T.
        /// The callback does not run for that default, so Edit stays null until Value is first set.
        /// </summary>
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register("Value", typeof(T), typeof(NullableValueEditControl<T>),
            new FrameworkPropertyMetadata(Activator.CreateInstance(typeof(T)) as T, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                    new PropertyChangedCallback
                    (
                        ( d, e ) =>
                        {
                            var @this = d as NullableValueEditControl<T>;
                            if ( @this == null ) return;

                            if ( @this.m_InternalUpdateInProgress )
                            {
                                return;
                            }

                            T newValue = e.NewValue is T ? (T)e.NewValue : default(T);

                            // A null Value gets a blank Edit, and m_ValueBeforeEdit becomes
                            // null too.
                            if ( newValue == null )
                            {
                                @this.m_ValueBeforeEdit = null;
                                @this.Edit = Activator.CreateInstance(typeof(T)) as T;
                            }
                            else
                            {
                                 @this.m_ValueBeforeEdit = newValue;
                                 @this.Edit              = newValue.Clone() as T;
                            }

                            // Example with TimeSpanValue: a StringValue change sets Value back to
                            // m_ValueBeforeEdit. Once TimeSpan becomes non-null, Value becomes a
                            // clone of Edit, and the flag keeps both writes from replacing Edit.
                            @this.Edit.PropertyChanged += (sender, args) =>
                            {
                                if ( args.PropertyName == @this.m_EditPropertyName )
                                {
                                    @this.m_InternalUpdateInProgress = true;
                                    @this.Value = @this.m_ValueBeforeEdit;
                                    @this.m_InternalUpdateInProgress = false;

                                    return;
                                }

                                if ( args.PropertyName == @this.m_ValuePropertyName && ( typeof(T).GetProperty(@this.m_ValuePropertyName).GetValue(@this.Edit,null) != null ) )
                                {
                                    @this.m_InternalUpdateInProgress = true;
                                    @this.Value                      = @this.Edit.Clone() as T;
                                    @this.m_InternalUpdateInProgress = false;
                                }
                            };
                        }
                    )
            )
        );

        public static readonly DependencyProperty EditProperty= DependencyProperty.Register("Edit", typeof(T), typeof(NullableValueEditControl<T>), new PropertyMetadata(null));

        #endregion
    }
}
