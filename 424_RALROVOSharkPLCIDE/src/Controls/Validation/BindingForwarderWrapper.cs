/*
 * Markup extension that wraps a Binding and, when NotifyOnValidationError is set, sends validation
 * errors from the target element to its DataContext together with the bound path. The handler and
 * the path are kept on the element in attached properties. An IsHandlerAttached flag stops double
 * subscription. On Unloaded the handler is detached, and on the next Loaded it is attached again,
 * so an element that is reloaded still forwards errors.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Markup;


namespace RALROVO.SharkPLC.IDE.Controls.Validation
{
    public class BindingForwarderWrapper : MarkupExtension
    {
        /// <summary>
        /// One shared delegate is used so that RemoveHandler finds the exact instance that
        /// AddHandler registered.
        /// </summary>
        private static readonly RoutedEventHandler ValidationErrorHandler = OnValidationError;

        /// <summary>
        /// Binding path recorded on the element and passed along with each forwarded error.
        /// </summary>
        private static readonly DependencyProperty WrappedPathProperty = DependencyProperty.RegisterAttached("WrappedPath", typeof(string), typeof(BindingForwarderWrapper));

        /// <summary>
        /// Set while the error handler is attached, so a second wrapper on the same element does
        /// not attach it again. The WrappedPath stored is the first wrapper's.
        /// </summary>
        private static readonly DependencyProperty IsHandlerAttachedProperty = DependencyProperty.RegisterAttached("IsHandlerAttached", typeof(bool), typeof(BindingForwarderWrapper), new PropertyMetadata(false));


        /// <summary>
        /// Both setters write straight through to the wrapped Binding, so XAML attributes configure
        /// the real binding.
        /// </summary>
        public bool NotifyOnValidationError
        {
            get => WrappedBinding?.NotifyOnValidationError ?? false;
            set
            {
                if (WrappedBinding is not null)
                {
                    WrappedBinding.NotifyOnValidationError = value;
                }
            }
        }

        public UpdateSourceTrigger UpdateSourceTrigger
        {
            get => WrappedBinding?.UpdateSourceTrigger ?? UpdateSourceTrigger.Default;
            set
            {
                if (WrappedBinding is not null)
                {
                    WrappedBinding.UpdateSourceTrigger = value;
                }
            }
        }


        private Binding WrappedBinding { get; }


        public BindingForwarderWrapper(string path)
        {
            WrappedBinding = new Binding(path);
        }


        /// <summary>
        /// Hooks error forwarding onto the target element once, then hands back the wrapped
        /// binding's own value for the target.
        /// </summary>
        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            if (WrappedBinding is null)
            {
                throw new InvalidOperationException("WrappedBinding cannot be null.");
            }

            if (serviceProvider.GetService(typeof(IProvideValueTarget)) is IProvideValueTarget provideValueTarget)
            {
                // The handler is attached only if NotifyOnValidationError is already true when
                // ProvideValue runs, which means XAML must set it on this extension.
                if (provideValueTarget.TargetObject is FrameworkElement fe && WrappedBinding.NotifyOnValidationError && !GetIsHandlerAttached(fe))
                {
                    SetWrappedPath(fe, WrappedBinding.Path.Path);
                    SetIsHandlerAttached(fe, true);
                    fe.AddHandler(System.Windows.Controls.Validation.ErrorEvent, ValidationErrorHandler);
                    fe.Unloaded += Element_Unloaded;
                }

                if (provideValueTarget.TargetObject is DependencyObject)
                {
                    return WrappedBinding.ProvideValue(serviceProvider);
                }

                // A target that is not a DependencyObject gets the extension itself, not a binding
                // expression.
                return this;
            }

            // Without a provide-value target service, the wrapped binding decides the result on
            // its own.
            return WrappedBinding.ProvideValue(serviceProvider);
        }


        /// <summary>
        /// Detaches everything on unload; if the element loads again, the handler is reattached
        /// on Loaded.
        /// </summary>
        private static void Element_Unloaded(object sender, RoutedEventArgs e)
        {
            if (sender is FrameworkElement fe)
            {
                fe.RemoveHandler(System.Windows.Controls.Validation.ErrorEvent, ValidationErrorHandler);
                SetIsHandlerAttached(fe, false);
                fe.Unloaded -= Element_Unloaded;
                fe.Loaded -= Element_Loaded;
                // Removing before adding keeps exactly one Loaded subscription, even if the
                // element unloads more than once.
                fe.Loaded += Element_Loaded;
            }
        }

        private static void Element_Loaded(object sender, RoutedEventArgs e)
        {
            if (sender is FrameworkElement fe)
            {
                // The Loaded handler removes itself, so it runs once per reload.
                fe.Loaded -= Element_Loaded;
                if (!GetIsHandlerAttached(fe))
                {
                    SetIsHandlerAttached(fe, true);
                    fe.AddHandler(System.Windows.Controls.Validation.ErrorEvent, ValidationErrorHandler);
                    fe.Unloaded += Element_Unloaded;
                }
            }
        }

        private static void OnValidationError(object sender, RoutedEventArgs e)
        {
            // The handler is only registered for Validation.ErrorEvent, so the cast matches the
            // arguments that event carries.
            var errorEventArgs = (ValidationErrorEventArgs)e;
            // Errors reported through INotifyDataErrorInfo are skipped, so only errors from other
            // validation rules are forwarded.
            if (errorEventArgs.Error.RuleInError is NotifyDataErrorValidationRule)
            {
                return;
            }

            // Errors are forwarded only when the element's DataContext implements
            // IBindingNotifyDataErrorInfo, and they are passed with the path stored on that
            // element.
            if (sender is FrameworkElement { DataContext: IBindingNotifyDataErrorInfo current })
            {
                current.HandleErrorEvent(errorEventArgs, GetWrappedPath((FrameworkElement)sender));
            }
        }

        private static void SetWrappedPath(UIElement element, string value)
        {
            element.SetValue(WrappedPathProperty, value);
        }


        private static string GetWrappedPath(UIElement element)
        {
            return (string)element.GetValue(WrappedPathProperty);
        }


        private static bool GetIsHandlerAttached(UIElement element)
        {
            return (bool)element.GetValue(IsHandlerAttachedProperty);
        }

        private static void SetIsHandlerAttached(UIElement element, bool value)
        {
            element.SetValue(IsHandlerAttachedProperty, value);
        }
    }
}
