/*
 * Builds a disposable subscription that invokes a callback whenever the target's capabilities
 * object raises HwCapabilitiesChangedEvent. When the target implements INotifyPropertyChanged, it
 * also follows changes of the capabilities property itself by unhooking the old object and hooking
 * the new one. The currently hooked object is held only through a weak reference. Disposing
 * removes the property-change handler and the capabilities event handler and releases the captured
 * delegates.
 */
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.View.SimplePropertyGrid;
using RALROVO.Core.Extensions;
using RALROVO.Core.Gettext;
using RALROVO.Core.Utility;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using System;
using System.ComponentModel;

namespace RALROVO.SharkPLC.IDE.Definitions.View
{
    public static partial class PropertyGridRulesController
    {
        /// <summary>
        /// Returns null for a null target. Otherwise it returns an ActionDisposable whose action
        /// undoes the hooks made here.
        /// </summary>
        public static IDisposable BuildCapabilitiesChangedSubscription( object target, Action callback, PropertyDefinitionBase<ControllerHwCapabilities> capabiltiesProperty)
        {
            if(target == null){
                return null;
            }
            IDisposable propertyChangedSubscription = null;
            // The handler ignores its arguments. Keeping this one delegate instance lets the later
            // -= remove exactly what += added.
            HwCapabilitiesChanged capabilityChangedHandler = ( caps, cap ) => callback();
            // Remembers which capabilities object is hooked without this closure keeping that
            // object alive.
            WeakReference<ControllerHwCapabilities> weakCapabilities = new WeakReference<ControllerHwCapabilities>( null );

            // The capabilities present now are hooked immediately, so changes fire the callback
            // even before any property change.
            ControllerHwCapabilities currentCapabilities =  capabiltiesProperty.Get(target);
            if(currentCapabilities != null){
                weakCapabilities.SetTarget(currentCapabilities);
                currentCapabilities.HwCapabilitiesChangedEvent += capabilityChangedHandler;
            }
            // A target without change notification only gets the initial hook. In that case
            // propertyChangedSubscription stays null and the disposer just unhooks the initial
            // capabilities.
            if(!(target is INotifyPropertyChanged notifyTarget)){
                return new ActionDisposable(
                                        () => {
                                        propertyChangedSubscription?.Dispose();
                                        propertyChangedSubscription = null;
                                        ControllerHwCapabilities oldCapabilities;
                                        if( weakCapabilities.TryGetTarget( out oldCapabilities ) )
                                        {
                                            oldCapabilities.HwCapabilitiesChangedEvent -= capabilityChangedHandler;
                                            weakCapabilities.SetTarget( null );
                                        }
                                        // Clearing these releases the captured delegates. A second
                                        // dispose finds no weak target and removes nothing.
                                        capabilityChangedHandler = null;
                                        callback = null;
                                        });
            }
            // Only changes to the named capabilities property reach this handler. The capabilities
            // object is re-read from the notifying object on each change.
            propertyChangedSubscription = notifyTarget.AddPropertyChangedHandler( 
                                        _notify => {
                                            ControllerHwCapabilities oldCapabilities;
                                            if( weakCapabilities.TryGetTarget( out oldCapabilities ) )
                                            {
                                                oldCapabilities.HwCapabilitiesChangedEvent -= capabilityChangedHandler;
                                            }
                                            ControllerHwCapabilities newCapabilities = capabiltiesProperty.Get( _notify );
                                            weakCapabilities.SetTarget(newCapabilities);
                                            // The callback runs even when the new capabilities are
                                            // null, so rules that depend on capabilities are
                                            // re-evaluated for their absence too.
                                            callback();
                                            if(newCapabilities != null){
                                                newCapabilities.HwCapabilitiesChangedEvent += capabilityChangedHandler;
                                            }
                                            },
                                     capabiltiesProperty.Name );
                        
            // The property-change subscription is disposed first, so no handler can hook a new
            // capabilities object after the unhook below.
            return new ActionDisposable(
                                        () => {
                                        propertyChangedSubscription?.Dispose();
                                        propertyChangedSubscription = null;
                                        ControllerHwCapabilities oldCapabilities;
                                        if( weakCapabilities.TryGetTarget( out oldCapabilities ) )
                                        {
                                            oldCapabilities.HwCapabilitiesChangedEvent -= capabilityChangedHandler;
                                            weakCapabilities.SetTarget( null );
                                        }
                                        capabilityChangedHandler = null;
                                        callback = null;
                                        });
        }
    }
}
