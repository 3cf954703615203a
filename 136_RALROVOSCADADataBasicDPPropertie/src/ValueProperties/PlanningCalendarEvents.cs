/*
 * Holds a planning calendar as a set of ordered event layers plus a "Sum" layer that flattens
 * them, so that where events overlap, a later layer's event wins over earlier ones. Callers send
 * changes as per-layer create, update and delete commands.
 * CreateNewValueByApplyingChangesAndGetResult builds a new value with collision checks, then
 * MergeLayersToSum rebuilds the Sum layer. Other helpers delete ranges, sum durations, find the
 * event at a moment, and pair GetStartEndChanges with GetEmailBodyWithChanges to render an hourly
 * HTML before/after comparison. MergeLayersToSum and GetSumLayer write the SumLayer field of the
 * instance they run on, and ReadFrom resorts events by start after loading.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using RALROVO.Core.Access.Authentication;
using RALROVO.Core.License;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.SCADA.Data.BasicDPProperties.ActionProperties;
using RALROVO.SCADA.Shared.Alarm;
using RALROVO.SCADA.Shared.Data;
using RALROVO.SCADA.Shared.Data.PropertyValues;
using RALROVO.Core.Time;
using RALROVO.Core;
using RALROVO.Core.ConnectionHandling;
using RALROVO.Core.ConnectionHandling.V3;
using RALROVO.SCADA.Shared.Services.Client;
using RALROVO.SCADA.Shared.API.Client;
using RALROVO.SCADA.Backend.Common.Objects.Queries;

namespace RALROVO.SCADA.Data.BasicDPProperties.ValueProperties
{
    /// <summary>
    /// TypeId reads this attribute back, so this identifier is what ties stored data to this
    /// struct.
    /// </summary>
    [SerializationGuid("b0077b8b-4b15-4dc2-8a51-00365c07db92")]
    public struct PlanningCalendarEvents : IRalrovoSerializable
    {
        /// <summary>
        /// Copied by Clone, by the apply-changes method and by serialization; equality ignores it.
        /// </summary>
        public int DefaultValue;
        /// <summary>
        /// Read as "" when the attribute is absent; only SetEmailForNotifications replaces it, and
        /// equality ignores it.
        /// </summary>
        public string EmailForNotifications;
        /// <summary>
        /// Top-level events, kept in ascending Definition.Start order; ReadFrom sorts on load.
        /// Equality and the hash code use this array, while the layered events live in Layers.
        /// </summary>
        public PlanningCalendarEvent[ ] Events_MustBeSortedByStart;
        /// <summary>
        /// Keyed by layer name; operator == looks layers up by EventLayer.Name, so each key must
        /// equal its layer's Name, which ReadFrom and the apply-changes method both ensure.
        /// EventLayer.Order sets merge and display order.
        /// </summary>
        public Dictionary<string, EventLayer> Layers;
        /// <summary>
        /// Cached layer named "Sum", filled lazily by GetSumLayer or by MergeLayersToSum. It is not
        /// serialized, not compared and not set by Clone, so a clone finds it again on its first
        /// GetSumLayer call.
        /// </summary>
        public EventLayer SumLayer;
        /// <summary>
        /// Returns a copy with a new events array holding the same elements and a new Layers
        /// dictionary with the same entries. Null arrays and a null Layers stay null, and SumLayer
        /// is left unset.
        /// </summary>
        public PlanningCalendarEvents Clone( )
        {
            PlanningCalendarEvents result = new PlanningCalendarEvents();
            result.DefaultValue = DefaultValue;
            result.EmailForNotifications = EmailForNotifications;
            if( Events_MustBeSortedByStart != null )
            {
                int sortedByStartLength = Events_MustBeSortedByStart.Length;
                result.Events_MustBeSortedByStart = new PlanningCalendarEvent[ sortedByStartLength ];
                Events_MustBeSortedByStart.CopyTo( result.Events_MustBeSortedByStart , 0 );
            }
            else
            {
                result.Events_MustBeSortedByStart = null;
            }
            //pokud je layer null, nic nelze udelat
            if( Layers != null )
            {
                result.Layers = new Dictionary<string , EventLayer >( Layers );
            }
            return result;
        }
        /// <summary>
        /// Two values are equal when their layers match by name and their top-level event arrays
        /// match element by element. DefaultValue, EmailForNotifications and SumLayer play no part.
        /// </summary>
        public static bool operator ==( PlanningCalendarEvents x , PlanningCalendarEvents y )
        {
            // Fails fast when exactly one side has no Layers or when the layer counts differ, so
            // the lookups below compare sets of equal size.
            if( ( x.Layers == null ) != ( y.Layers == null ) || ( x.Layers != null && x.Layers.Count != y.Layers.Count ) )
            {
                return false;
            }
            // For each layer of x, finds the layer of the same name in y and compares only the
            // EditableOnlyBeforeMidnight ticks and the events in order, using
            // PlanningCalendarEvent's != operator.
            foreach( EventLayer EventLayer in ( x.Layers != null ? x.Layers.Values.ToArray( ) : new EventLayer[ 0 ] ) )
            {
                if( y.Layers[ EventLayer.Name ] == null )
                {
                    return false;
                }
                else
                {
                    EventLayer LayerToComareTo = y.Layers[ EventLayer.Name ];
                    if( EventLayer.EditableOnlyBeforeMidnight.Ticks != LayerToComareTo.EditableOnlyBeforeMidnight.Ticks )
                    {
                        return false;
                    }
                    int eventsCount = EventLayer.Events_MustBeSortedByStart.Length;
                    if( eventsCount != LayerToComareTo.Events_MustBeSortedByStart.Length )
                    {
                        return false;
                    }
                    for( int i = 0; i < eventsCount; i++ )
                    {
                        if( EventLayer.Events_MustBeSortedByStart[ i ] != LayerToComareTo.Events_MustBeSortedByStart[ i ] )
                        {
                            return false;
                        }
                    }
                }
            }
            // Two null top-level arrays count as equal, null against non-null does not, and
            // otherwise lengths and elements must match pairwise.
            if( x.Events_MustBeSortedByStart == null && y.Events_MustBeSortedByStart == null )
            {
                return true;
            }
            if( x.Events_MustBeSortedByStart == null || y.Events_MustBeSortedByStart == null )
            {
                return false;
            }
            int evensCount = x.Events_MustBeSortedByStart.Length;
            if( evensCount == y.Events_MustBeSortedByStart.Length )
            {
                for( int i = 0; i < evensCount; i++ )
                {
                    if( x.Events_MustBeSortedByStart[ i ] != y.Events_MustBeSortedByStart[ i ] )
                    {
                        return false;
                    }
                }
                return true;
            }
            else
            {
                return false;
            }
        }
        public static bool operator !=( PlanningCalendarEvents x , PlanningCalendarEvents y )
        {
            return !( x == y );
        }
        /// <summary>
        /// Rejects null and other types before unboxing, so the cast below cannot fail.
        /// </summary>
        public override bool Equals( object obj )
        {
            if( obj == null || !( obj is PlanningCalendarEvents ) )
            {
                return false;
            }
            return ( this == ( PlanningCalendarEvents ) obj );
        }
        /// <summary>
        /// Uses only the top-level event count (0 when null); values equal under == always have the
        /// same count, so they always hash alike.
        /// </summary>
        public override int GetHashCode( )
        {
            if( Events_MustBeSortedByStart != null )
            {
                return Events_MustBeSortedByStart.Length;
            }
            return 0;
        }
        /// <summary>
        /// Returns the cached SumLayer; otherwise scans Layers for the name "Sum" and caches it on
        /// this instance.
        /// </summary>
        public EventLayer GetSumLayer( )
        {
            if( SumLayer != null )
            {
                return SumLayer;
            }
            // The loop does not stop at the first match, so with several layers named "Sum" the
            // last one enumerated wins. Layers must be non-null whenever the cache is empty.
            foreach( var item in Layers.Values )
            {
                if( item.Name == "Sum" )
                {
                    SumLayer = item;
                }
            }
            return SumLayer;
        }
        /// <summary>
        /// Merges layers to Sum event layer.
        /// </summary>
        /// <returns></returns>
        public bool MergeLayersToSum( )
        {
            // Rebuilds the Sum layer's events by stacking all other layers in Order, with each
            // later layer overriding the span it covers. It always returns true.
            bool result = true;
            Dictionary<int , PlanningCalendarEvent> Events = new Dictionary<int , PlanningCalendarEvent>();
            // Sorts by EventLayer.Order; index 0 becomes the base and is taken without checking
            // its name.
            KeyValuePair<string , RALROVO.SCADA.Data.BasicDPProperties.ValueProperties.EventLayer >[ ] layersArray = Layers.OrderBy( item => item.Value.Order ).ToArray( );
            // Clones the base layer's events, tags each with the base layer name as ParentLayer,
            // and keys them 0,1,2… in start order, which is the indexed form MergeEventsToSum
            // expects.
            foreach( PlanningCalendarEvent pc in layersArray[ 0 ].Value.Events_MustBeSortedByStart )
            {
                PlanningCalendarEvent cloned = pc.Clone( );
                cloned.Definition.ParentLayer = layersArray[ 0 ].Value.Name;
                Events.Add( Events.Count , cloned );
            }
            // Each further non-Sum layer is merged over the running result, so a layer with a
            // higher Order has priority over every layer before it.
            for( int i = 1 ; i < layersArray.Length ; ++i )
            {
                if( layersArray[ i ].Value.Name != "Sum" )
                {
                    Events = MergeEventsToSum( layersArray[ i ].Value.Events_MustBeSortedByStart , Events , layersArray[ i ].Value.Name );
                }
                else
                {
                    // The Sum layer is never merged as input; it is only remembered here as the
                    // target. A layer named "Sum" must exist past index 0, or SumLayer must
                    // already be set.
                    this.SumLayer = layersArray[ i ].Value;
                }
            }
            // Writes the merged events back sorted by start, keeping the array's ordering
            // invariant.
            SumLayer.Events_MustBeSortedByStart = Events.Values.OrderBy( ii => ii.Definition.Start ).ToArray( );
            return result;
        }
        /// <summary>
        /// Merges a higher-priority layer (eventsMain, sorted by start) over the accumulated events
        /// (keyed 0..Count-1 in start order). Main events are always inserted whole and tagged with
        /// layerName; accumulated events are clipped or dropped around them. The result is keyed
        /// sequentially again. Example: accumulated A 08:00–16:00 and main B 10:00–12:00 give A
        /// 08:00–10:00, B 10:00–12:00, A 12:00–16:00.
        /// </summary>
        public Dictionary<int , PlanningCalendarEvent> MergeEventsToSum( PlanningCalendarEvent[ ] eventsMain , Dictionary<int , PlanningCalendarEvent> events , string layerName )
        {
            Dictionary<int , PlanningCalendarEvent> result = new Dictionary<int , PlanningCalendarEvent>();
            int idxMain = 0;
            int idxSum = 0;
            while( idxMain < eventsMain.Length )
            {
                // Copies accumulated events that end before the current main event starts.
                while( idxSum < events.Count && events[ idxSum ].Definition.End < eventsMain[ idxMain ].Definition.Start )
                {
                    // An event starting at or after the last output end is copied whole. One that
                    // overlaps the last output but runs past it is copied with its start moved to
                    // that end. One fully covered by earlier output is dropped.
                    if( result.Count == 0 || events[ idxSum ].Definition.Start >= result[ result.Count - 1 ].Definition.End )
                    {
                        result.Add( result.Count , events[ idxSum ].Clone( ) );
                    }
                    else if( events[ idxSum ].Definition.Start < result[ result.Count - 1 ].Definition.End && events[ idxSum ].Definition.End > result[ result.Count - 1 ].Definition.End )
                    {
                        PlanningCalendarEvent temp = events[ idxSum ].Clone( );
                        temp.Definition.Start = result[ result.Count - 1 ].Definition.End;
                        result.Add( result.Count , temp );
                    }
                    idxSum++;
                }
                // The main event goes in unchanged when no accumulated events remain, when the
                // next one starts after the main event ends, or when the next one lies inside it.
                // A contained event stays at idxSum and is dropped by the clipping rule on the
                // next pass.
                if( idxSum >= events.Count || events[ idxSum ].Definition.Start > eventsMain[ idxMain ].Definition.End || ( ( events[ idxSum ].Definition.Start >= eventsMain[ idxMain ].Definition.Start && events[ idxSum ].Definition.End <= eventsMain[ idxMain ].Definition.End ) ) )
                {
                    PlanningCalendarEvent temp = eventsMain[ idxMain ].Clone( );
                    temp.Definition.ParentLayer = layerName;
                    result.Add( result.Count , temp );
                }
                else
                {
                    bool decrementMAinIdx = false;
                    // Case where one accumulated event spans the main event: the span is cut into
                    // pieces around every consecutive main event it fully contains.
                    if( ( events[ idxSum ].Definition.Start <= eventsMain[ idxMain ].Definition.Start && events[ idxSum ].Definition.End >= eventsMain[ idxMain ].Definition.End ) )
                    {
                        DateTime lastStart = events[ idxSum ].Definition.Start;
                        // Each step adds the accumulated piece from lastStart up to the main
                        // start, then the main event, then moves lastStart to that main end. In
                        // the example this yields A 08:00–10:00 and B 10:00–12:00.
                        while( idxMain < eventsMain.Length && ( events[ idxSum ].Definition.Start <= eventsMain[ idxMain ].Definition.Start && events[ idxSum ].Definition.End >= eventsMain[ idxMain ].Definition.End ) )
                        {
                            PlanningCalendarEvent temp = events[ idxSum ].Clone( );
                            temp.Definition.Start = lastStart;
                            temp.Definition.End = eventsMain[ idxMain ].Definition.Start;
                            // Clamps the piece so it never starts before the last output end; the
                            // piece may then have zero length, and it is still added.
                            if( result.Count > 0 && temp.Definition.Start < result[ result.Count - 1 ].Definition.End )
                            {
                                temp.Definition.Start = result[ result.Count - 1 ].Definition.End;
                            }
                            result.Add( result.Count , temp );

                            PlanningCalendarEvent temp3 = eventsMain[ idxMain ].Clone( );
                            temp3.Definition.ParentLayer = layerName;
                            result.Add( result.Count , temp3 );
                            lastStart = temp3.Definition.End;
                            idxMain++;
                        }
                        // The inner loop has already advanced idxMain past the contained main
                        // events, so the flag later cancels the outer idxMain++.
                        decrementMAinIdx = true;
                    }
                    // The next main event starts inside the accumulated event but ends after it.
                    // The accumulated event is cut at the main start, the main event follows, and
                    // idxSum advances because nothing of the accumulated event remains after it.
                    if( idxMain < eventsMain.Length && events[ idxSum ].Definition.End >= eventsMain[ idxMain ].Definition.Start && events[ idxSum ].Definition.Start <= eventsMain[ idxMain ].Definition.Start )
                    {
                        //kouknout na konec merged events, pokud to neni konec eventu, tak napred dat toto a misto konce events ho dat na zacatek. 
                        PlanningCalendarEvent temp1 = events[ idxSum ].Clone( );
                        temp1.Definition.End = eventsMain[ idxMain ].Definition.Start;
                        if( result.Count > 0 && temp1.Definition.Start < result[ result.Count - 1 ].Definition.End )
                        {
                            temp1.Definition.Start = result[ result.Count - 1 ].Definition.End;
                        }
                        // Skips the leading piece when clamping left it empty, as when the
                        // accumulated event ends exactly at the main start.
                        if( temp1.Definition.Start < temp1.Definition.End )
                        {
                            result.Add( result.Count , temp1 );
                        }

                        PlanningCalendarEvent temp2 = eventsMain[ idxMain ].Clone( );
                        temp2.Definition.ParentLayer = layerName;
                        result.Add( result.Count , temp2 );
                        idxSum++;
                        decrementMAinIdx = false;
                    }
                    else
                    {
                        // Reached either after the spanning case or when the accumulated event
                        // starts inside the main event and ends after it. Only in the second
                        // situation is the main event still unwritten.
                        if( !decrementMAinIdx )
                        {
                            PlanningCalendarEvent temp4 = eventsMain[ idxMain ].Clone( );
                            temp4.Definition.ParentLayer = layerName;
                            result.Add( result.Count , temp4 );
                        }
                        // Adds the tail of the accumulated event after the last output, e.g. A
                        // 12:00–16:00 in the example. The event remains at idxSum, but the
                        // clipping rule later drops it because it no longer extends past the
                        // output.
                        if( result[ result.Count - 1 ].Definition.End < events[ idxSum ].Definition.End )
                        {
                            PlanningCalendarEvent temp = events[ idxSum ].Clone( );
                            temp.Definition.Start = result[ result.Count - 1 ].Definition.End;
                            // Cuts the tail at the next main event's start so the two do not
                            // overlap; that main event then handles the rest of the accumulated
                            // event.
                            if( idxMain + 1 < eventsMain.Length && eventsMain[ idxMain + 1 ].Definition.Start < temp.Definition.End )
                            {
                                temp.Definition.End = eventsMain[ idxMain + 1 ].Definition.Start;
                            }
                            result.Add( result.Count , temp );
                        }
                    }

                    // Cancels the increment below so the outer loop resumes at the first main
                    // event the spanning loop did not consume.
                    if( decrementMAinIdx )
                    {
                        idxMain--;
                    }
                }
                idxMain++;
            }
            //for both cases when nothing was found in loop above and when there is more added.
            for( ; idxSum < events.Count ; idxSum++ )
            {
                // Appends the accumulated events left after the last main event, using the same
                // clipping rule as the inner loop above.
                if( result.Count == 0 || events[ idxSum ].Definition.Start >= result[ result.Count - 1 ].Definition.End )
                {
                    result.Add( result.Count , events[ idxSum ].Clone( ) );
                }
                else if( events[ idxSum ].Definition.Start < result[ result.Count - 1 ].Definition.End && events[ idxSum ].Definition.End > result[ result.Count - 1 ].Definition.End )
                {
                    PlanningCalendarEvent temp = events[ idxSum ].Clone( );
                    temp.Definition.Start = result[ result.Count - 1 ].Definition.End;
                    result.Add( result.Count , temp );
                }
            }
            return result;
        }
        /// <summary>
        /// Shorthand without a principal, so no edit-rights check is made and no editor is stamped
        /// on created or updated events.
        /// </summary>
        public PlanningCalendarEvents CreateNewValueByApplyingChangesAndGetResult( RALROVO.SCADA.Data.BasicDPProperties.ActionProperties.PlanningCalendarSetActionWrapperValue changes , out PlanningCalendarApplyChangesResult result )
        {
            return CreateNewValueByApplyingChangesAndGetResult( changes , out result , null , false );
        }

        /// <summary>
        /// Returns a value holding only copies of the named layers, each limited to the events
        /// EventLayer.GetLayerEventsFromTo yields for the range and sorted by start. Unknown names
        /// are skipped, and the other fields keep their defaults.
        /// </summary>
        public PlanningCalendarEvents GetLayersEventsFromTo( string[ ] layersNames , DateTime from , DateTime to )
        {
            var res = new Dictionary<string , RALROVO.SCADA.Data.BasicDPProperties.ValueProperties.EventLayer>( layersNames.Length );
            foreach( var item in layersNames )
            {
                RALROVO.SCADA.Data.BasicDPProperties.ValueProperties.EventLayer layer;
                if( Layers.TryGetValue( item , out layer ) )
                {
                    var toAdd = layer.Clone( );
                    var events = layer.GetLayerEventsFromTo( from , to );
                    toAdd.Events_MustBeSortedByStart = events.Values.OrderBy( ii => ii.Definition.Start ).ToArray( );
                    res.Add( item , toAdd );
                }
            }
            return new PlanningCalendarEvents
            {
                Layers = res
            };
        }
        /// <summary>
        /// Returns a clone with only the email replaced; this instance is left unchanged.
        /// </summary>
        public PlanningCalendarEvents SetEmailForNotifications( string emailForNotifications , PrincipalBase principal )
        {
            PlanningCalendarEvents result = this.Clone( );
            result.EmailForNotifications = emailForNotifications;
            return result;
        }
        /// <summary>
        /// Returns a clone in which the named layer has lost the events strictly inside (from, to),
        /// with the Sum layer rebuilt afterwards. The layer name must exist in Layers.
        /// </summary>
        public PlanningCalendarEvents DeleteEventsFromLayer( string layerName , DateTime from , DateTime to , PrincipalBase principal )
        {
            PlanningCalendarEvents result = this.Clone( );
            EventLayer eventLayer = Layers[ layerName ];
            Dictionary<int , PlanningCalendarEvent> Events = new Dictionary<int , PlanningCalendarEvent>();
            bool userCanEditateLayer = true;
            // Without edit rights every event is kept, so the result carries the same events with
            // a freshly merged Sum.
            if( principal != null && !Layers[ eventLayer.Name ].UserCanEditateLayer( principal ) )
            {
                userCanEditateLayer = false;
            }
            PlanningCalendarEvent[ ] events = Layers[ eventLayer.Name ].Events_MustBeSortedByStart;
            if( events != null )
            {
                foreach( PlanningCalendarEvent pc in events )
                {
                    PlanningCalendarEvent cloned = pc;
                    // Both bounds are strict: with from 08:00 and to 12:00, an event 08:00–10:00
                    // survives because its start is not after from.
                    if( !userCanEditateLayer || !( ( cloned.Definition.Start > from ) && ( cloned.Definition.End < to ) ) )
                    {
                        Events.Add( Events.Count , cloned );
                    }
                }
            }
            EventLayer tempEventLayer = Layers[ eventLayer.Name ].Clone( );
            tempEventLayer.Events_MustBeSortedByStart = Events.Values.OrderBy( ii => ii.Definition.Start ).ToArray( );
            // The clone's Layers is a separate dictionary, so replacing the entry leaves this
            // instance's dictionary unchanged.
            result.Layers[ eventLayer.Name ] = tempEventLayer;
            result.MergeLayersToSum( );
            return result;
        }
        /// <summary>
        /// Returns the total duration in ticks of matching events in one layer whose start falls in
        /// [from, to], with durations cut off at to.
        /// </summary>
        public long GetStatistics( string layerName , PlanningStatValueType valueType , int value , DateTime from , DateTime to )
        {
            long result = 0;
            EventLayer eventLayer = Layers[ layerName ];
            PlanningCalendarEvent[ ] events = Layers[ eventLayer.Name ].Events_MustBeSortedByStart;
            if( events != null )
            {
                foreach( var pc in events )
                {
                    PlanningCalendarEvent cloned = pc;
                    // Selects by start only; an event that starts before from is not counted even
                    // when it runs into the range.
                    if( cloned.Definition.Start >= from && cloned.Definition.Start <= to )
                    {
                        bool statIsGood = false;
                        switch( valueType )
                        {
                            case PlanningStatValueType.Index:
                                // Index mode compares the event's stored item index directly with
                                // value.
                                if( cloned.Definition.Value == value )
                                {
                                    statIsGood = true;
                                }
                                break;
                            // Value mode maps the index to a setup item, taken from the event's
                            // ParentLayer when set (as in Sum-layer events) or else from this
                            // layer, and compares its IntValue.
                            case PlanningStatValueType.Value:
                                PlanninCalendarSetupItem planningSetupItem;
                                if( cloned.Definition.ParentLayer != "" )
                                {
                                    planningSetupItem = Layers[ cloned.Definition.ParentLayer ].Items[ cloned.Definition.Value ];
                                }
                                else
                                {
                                    planningSetupItem = eventLayer.Items[ cloned.Definition.Value ];
                                }
                                if( planningSetupItem.IntValue == value )
                                {
                                    statIsGood = true;
                                }
                                break;
                        }
                        if( statIsGood )
                        {
                            // Clips at to. Example: an event 10:00–14:00 with to at 12:00 adds two
                            // hours, 72,000,000,000 ticks.
                            if( cloned.Definition.End < to )
                            {
                                result += ( cloned.Definition.End - cloned.Definition.Start ).Ticks;
                            }
                            else
                            {
                                result += ( to - cloned.Definition.Start ).Ticks;
                            }
                        }
                    }
                }
            }
            return result;
        }
        /// <summary>
        /// Builds a new value by applying per-layer changes, reports a status per event change
        /// through result, and rebuilds the Sum layer. This instance is not modified.
        /// </summary>
        public PlanningCalendarEvents CreateNewValueByApplyingChangesAndGetResult( RALROVO.SCADA.Data.BasicDPProperties.ActionProperties.PlanningCalendarSetActionWrapperValue changes , out PlanningCalendarApplyChangesResult result , PrincipalBase principal , bool sendMail )
        {
            PlanningCalendarEvents tempResult = new PlanningCalendarEvents();
            // Starts from clones of every layer, re-keyed by layer Name, so layers the changes do
            // not mention carry over unchanged.
            tempResult.Layers = new Dictionary<string , EventLayer >( );
            foreach( var item in this.Layers )
            {
                tempResult.Layers.Add( item.Value.Name , item.Value.Clone( ) );
            }
            // Both counters carry across the changes layers, so each layer's revision and any new
            // event Ids are above everything seen in the layers processed before it.
            int maxRevision = 0;
            int maxEventId = 0;
            List<PlanningCalendarApplyChangesResultItem> allResultItems = new List<PlanningCalendarApplyChangesResultItem>();
            PlanningCalendarEvent[ ] tempLayerEvents = this.Events_MustBeSortedByStart;
            for( int tempLayerIndex = 0 ; tempLayerIndex < changes.Layers.Length ; tempLayerIndex++ )
            {
                Dictionary<int , PlanningCalendarEvent> Events = new Dictionary<int , PlanningCalendarEvent>();
                RALROVO.SCADA.Data.BasicDPProperties.ActionProperties.PlanningCalendarLayer tempChangesLayer = changes.Layers[ tempLayerIndex ];
                bool userCanEditateLayer = true;
                // Each changes layer name must exist in Layers, since the indexer throws
                // otherwise. Without edit rights the layer's changes are ignored and its events
                // are copied as they were.
                if( principal != null && !Layers[ tempChangesLayer.Name ].UserCanEditateLayer( principal ) )
                {
                    userCanEditateLayer = false;
                }
                tempLayerEvents = Layers[ tempChangesLayer.Name ].Events_MustBeSortedByStart;
                if( tempLayerEvents != null )
                {
                    foreach( PlanningCalendarEvent pc in tempLayerEvents )
                    {
                        PlanningCalendarEvent cloned = pc;
                        if( maxRevision < cloned.Revision )
                        {
                            maxRevision = cloned.Revision;
                        }
                        if( maxEventId < cloned.Definition.Id )
                        {
                            maxEventId = cloned.Definition.Id;
                        }
                        // Keyed by event Id; if Ids repeat, the later event replaces the earlier
                        // one.
                        Events[ cloned.Definition.Id ] = cloned;
                    }
                }
                // The incremented revision stamps every change in this layer; maxEventId becomes
                // the first free Id for creates.
                maxRevision++;
                maxEventId++;
                List<PlanningCalendarApplyChangesResultItem> resultItems = new List<PlanningCalendarApplyChangesResultItem>();
                Dictionary<int , bool> alreadyDeletedIds = new Dictionary<int , bool>();
                // The non-short-circuit & still evaluates both operands, and both are plain bools
                // here.
                if( tempChangesLayer.Changes != null & userCanEditateLayer )
                {
                    // Deletes run in a first pass so that creates and updates in the second pass
                    // are checked for collisions against the remaining events only.
                    foreach( RALROVO.SCADA.Data.BasicDPProperties.ActionProperties.PlanningCalendarEventChange change in tempChangesLayer.Changes )
                    {
                        RALROVO.SCADA.Data.BasicDPProperties.ActionProperties.PlanningCalendarEventChange cloned = change;
                        if( cloned.Command == RALROVO.SCADA.Data.BasicDPProperties.ActionProperties.PlanningEventCommand.Delete )
                        {
                            // A delete for an unknown Id is dropped without adding a result item.
                            if( Events.ContainsKey( cloned.Definition.Id ) )
                            {
                                Events.Remove( cloned.Definition.Id );
                                alreadyDeletedIds[ cloned.Definition.Id ] = true;
                                resultItems.Add( new PlanningCalendarApplyChangesResultItem( )
                                {
                                    EventId = cloned.Definition.Id ,
                                    Command = cloned.Command ,
                                    Status = PlanningCalendarApplyStatus.Success
                                } );
                            }
                        }
                    }
                    // Any change whose Id was deleted in this batch is skipped, whatever its
                    // command.
                    foreach( RALROVO.SCADA.Data.BasicDPProperties.ActionProperties.PlanningCalendarEventChange change in tempChangesLayer.Changes )
                    {
                        RALROVO.SCADA.Data.BasicDPProperties.ActionProperties.PlanningCalendarEventChange cloned = change;
                        if( !alreadyDeletedIds.ContainsKey( cloned.Definition.Id ) )
                        {
                            PlanningCalendarEventDefinition changeDefinition = cloned.Definition;
                            // Invalid definitions are reported as InvalidData and never reach
                            // collision checks.
                            if( !changeDefinition.IsValid )
                            {
                                resultItems.Add( new PlanningCalendarApplyChangesResultItem( )
                                {
                                    EventId = cloned.Definition.Id ,
                                    Command = cloned.Command ,
                                    Status = PlanningCalendarApplyStatus.InvalidData
                                } );
                                continue;
                            }
                            // Delete commands match no case here, since the first pass has already
                            // handled them.
                            switch( cloned.Command )
                            {
                                case RALROVO.SCADA.Data.BasicDPProperties.ActionProperties.PlanningEventCommand.Create:
                                    CreateEvent( Events , resultItems , cloned.Definition , maxRevision , ref maxEventId , principal );
                                    break;
                                case RALROVO.SCADA.Data.BasicDPProperties.ActionProperties.PlanningEventCommand.Update:
                                    UpdateEvent( Events , resultItems , cloned.Definition , maxRevision , principal );
                                    break;
                            }
                        }
                    }
                }
                // The layer is rebuilt from this instance's layer, sorted by start, even when no
                // change applied.
                EventLayer tempEventLayer = Layers[ tempChangesLayer.Name ].Clone( );
                tempEventLayer.Events_MustBeSortedByStart = Events.Values.OrderBy( ii => ii.Definition.Start ).ToArray( );
                tempResult.Layers[ tempChangesLayer.Name ] = tempEventLayer;
                allResultItems.AddRange( resultItems );
            }
            result = new PlanningCalendarApplyChangesResult( ) { Result = allResultItems.ToArray( ) };
            // Copies the scalar fields and the top-level events unchanged, then derives the Sum
            // layer from the new layers.
            tempResult.DefaultValue = DefaultValue;
            tempResult.EmailForNotifications = EmailForNotifications;
            tempResult.Events_MustBeSortedByStart = Events_MustBeSortedByStart;
            tempResult.MergeLayersToSum( );
            return tempResult;
        }
        /// <summary>
        /// Nejprve se zjisti start a end zmen. Pak se vykresli nove stavy v layerech a kombinovanem.
        /// </summary>
        /// <param name="newValue">hodnota, ktera se bude ukladat.</param>
        /// <param name="principal">pdle toho se pozna kdo poslal mail.</param>
        /// <param name="changedDays">vsechny dny kdy se zmenily eventy</param>
        /// <param name="parentDataPoint">aby se dalo sjscadovat timpath</param>
        /// <param name="changedEvents">pro obecnou zmenu v eventech rozdelenou po radcich.</param>
        /// <returns></returns>
        public string GetEmailBodyWithChanges( DateTime start , DateTime end , PlanningCalendarEvents newValue , PrincipalBase principal , List<string> changedDays , RALROVO.SCADA.Shared.Data.DataPoint parentDataPoint , List<PlanningEventChange> changedEvents )
        {
            // Renders hour-by-hour states of every layer for the new and old values over whole
            // days around the change, then builds the HTML body. It returns "" when changedEvents
            // is empty. This instance's Sum layer is recomputed as a side effect.
            List<mailHourState> newSum = new List<mailHourState>();
            List<mailHourState> oldSum = new List<mailHourState>();
            List<List<mailHourState>> hourStatesInLayersOld = new List<List<mailHourState>>();
            List<List<mailHourState>> hourStatesInLayersNew = new List<List<mailHourState>>();
            long startTicks = start.Ticks;
            // Aligns the window to whole days: a start at 14:30 moves back to 00:00 that day, and
            // an end at 09:15 moves on to 00:00 the next day, while an end already at midnight
            // stays.
            DateTime startCompleteHour = start.AddTicks( -( startTicks % ( TimeSpan.FromDays( 1 ) ).Ticks ) );
            long endTicks = end.Ticks % ( TimeSpan.FromDays( 1 ).Ticks );
            DateTime endCompleteHour = endTicks == 0 ? end : end.AddTicks( ( TimeSpan.FromDays( 1 ).Ticks ) - endTicks );
            // Layers are taken in Order, and each one's hour list sits at the same position in
            // hourStatesInLayersNew. The old lists below use the same positions, so both values
            // need matching layers.
            KeyValuePair<string , RALROVO.SCADA.Data.BasicDPProperties.ValueProperties.EventLayer >[ ] layersArrayNew = newValue.Layers.OrderBy( item => item.Value.Order ).ToArray( );
            int actualLayerNameId = 0;
            foreach( KeyValuePair<string , RALROVO.SCADA.Data.BasicDPProperties.ValueProperties.EventLayer > planningLayerNew in layersArrayNew )
            {
                hourStatesInLayersNew.Add( new List<mailHourState>( ) );
                foreach( PlanningCalendarEvent pc in planningLayerNew.Value.Events_MustBeSortedByStart )
                {
                    PlanningCalendarEvent cloned = pc;
                    // Stops once events start after the window and skips events that end, in
                    // project-local time, before it begins; this relies on the start-sorted array.
                    if( cloned.Definition.Start > endCompleteHour )
                    {
                        break;
                    }
                    if( startCompleteHour >= parentDataPoint.ParentProject.GetProjectLocalTimeFromUtcTime( cloned.Definition.End ) )
                    {
                        continue;
                    }
                    // List index n stands for the hour starting at startCompleteHour plus n. Hours
                    // before the event's local start are padded with -1, meaning no event.
                    while( ( startCompleteHour.AddHours( hourStatesInLayersNew[ actualLayerNameId ].Count ) < parentDataPoint.ParentProject.GetProjectLocalTimeFromUtcTime( cloned.Definition.Start ) ) &&
                        startCompleteHour.AddHours( hourStatesInLayersNew[ actualLayerNameId ].Count ) < endCompleteHour )
                    {
                        hourStatesInLayersNew[ actualLayerNameId ].Add( new mailHourState(
                            startCompleteHour.AddHours( hourStatesInLayersNew[ actualLayerNameId ].Count ) ,
                            -1 ) );
                    }
                    // An hour takes the event's value when the hour starts at or after the event
                    // start and before its end. Example: an event from 10:30 to 12:15 leaves 10:00
                    // at -1 and fills 11:00 and 12:00.
                    while( ( startCompleteHour.AddHours( hourStatesInLayersNew[ actualLayerNameId ].Count ) < parentDataPoint.ParentProject.GetProjectLocalTimeFromUtcTime( cloned.Definition.End ) ) &&
                        startCompleteHour.AddHours( hourStatesInLayersNew[ actualLayerNameId ].Count ) < endCompleteHour )
                    {
                        long itemValue = 0;
                        // Sum-layer events carry their item in their ParentLayer, so the value is
                        // resolved through that layer in Layers.
                        if( planningLayerNew.Value.Name == "Sum" ) //sumLayer
                        {
                            itemValue = Layers[ cloned.Definition.ParentLayer ].GetItemIntValue( cloned.Definition );
                        }
                        else
                        {
                            itemValue = planningLayerNew.Value.GetItemIntValue( cloned.Definition );
                        }
                        hourStatesInLayersNew[ actualLayerNameId ].Add( new mailHourState(
                            startCompleteHour.AddHours( hourStatesInLayersNew[ actualLayerNameId ].Count ) ,
                            itemValue ) );
                    }
                }
                actualLayerNameId++;
            }
            // Recomputes this instance's Sum layer so that the old hour states reflect its current
            // layers.
            this.MergeLayersToSum( );
            KeyValuePair<string , RALROVO.SCADA.Data.BasicDPProperties.ValueProperties.EventLayer >[ ] layersArray = Layers.OrderBy( item => item.Value.Order ).ToArray( );
            actualLayerNameId = 0;
            foreach( KeyValuePair<string , RALROVO.SCADA.Data.BasicDPProperties.ValueProperties.EventLayer > planningLayer in layersArray )
            {
                hourStatesInLayersOld.Add( new List<mailHourState>( ) );
                foreach( PlanningCalendarEvent pc in planningLayer.Value.Events_MustBeSortedByStart )
                {
                    PlanningCalendarEvent cloned = pc;
                    if( cloned.Definition.Start > endCompleteHour )
                    {
                        break;
                    }
                    if( startCompleteHour >= parentDataPoint.ParentProject.GetProjectLocalTimeFromUtcTime( cloned.Definition.End ) )
                    {
                        continue;
                    }
                    while( ( startCompleteHour.AddHours( hourStatesInLayersOld[ actualLayerNameId ].Count ) < parentDataPoint.ParentProject.GetProjectLocalTimeFromUtcTime( cloned.Definition.Start ) ) &&
                        startCompleteHour.AddHours( hourStatesInLayersOld[ actualLayerNameId ].Count ) < endCompleteHour )
                    {
                        hourStatesInLayersOld[ actualLayerNameId ].Add( new mailHourState(
                            startCompleteHour.AddHours( hourStatesInLayersOld[ actualLayerNameId ].Count ) ,
                            -1 ) );
                    }
                    while( ( startCompleteHour.AddHours( hourStatesInLayersOld[ actualLayerNameId ].Count ) < parentDataPoint.ParentProject.GetProjectLocalTimeFromUtcTime( cloned.Definition.End ) ) &&
                        startCompleteHour.AddHours( hourStatesInLayersOld[ actualLayerNameId ].Count ) < endCompleteHour )
                    {
                        long itemValue = 0;
                        if( planningLayer.Value.Name == "Sum" ) //sumLayer
                        {
                            itemValue = Layers[ cloned.Definition.ParentLayer ].GetItemIntValue( cloned.Definition );
                        }
                        else
                        {
                            itemValue = planningLayer.Value.GetItemIntValue( cloned.Definition );
                        }
                        hourStatesInLayersOld[ actualLayerNameId ].Add( new mailHourState(
                            startCompleteHour.AddHours( hourStatesInLayersOld[ actualLayerNameId ].Count ) ,
                            itemValue ) );
                    }
                }
                actualLayerNameId++;
            }
            // Hour lists stop at the last event inside the window, so they can be shorter than the
            // window; the renderer shows missing hours as "-".
            if( changedEvents.Count > 0 )
            {
                return PremareMessageBody( hourStatesInLayersNew , hourStatesInLayersOld , principal , changedDays , parentDataPoint , changedEvents );
            }
            return "";
        }
        
        /// <summary>
        /// Builds the notification HTML: a header with the data point, the principal and the local
        /// time, the comments of the changed events, a table of 24-hour rows per layer with changed
        /// hours highlighted, and a colour legend.
        /// </summary>
        private string PremareMessageBody( List<List<mailHourState>> newSums , List<List<mailHourState>> oldSums , PrincipalBase principal , List<string> changedDays , RALROVO.SCADA.Shared.Data.DataPoint parentDataPoint , List<PlanningEventChange> changedEvents )
        {
            string bodyFinal = "";
            string bodyTable = "";
            bodyFinal += "<p><strong>Změna v plánovacím kalendáři - " + parentDataPoint.Name + "</strong></p>";
            bodyFinal += "<br />";
            bodyFinal += "<p>" + "Uživatel <strong>" + principal.ToString( ) + "</strong> v čase <strong>" + DateTime.Now + "</strong> změnil nastavení plánovacího kalendáře takto" + ": " + "</p>";
            bodyFinal += "<br />";
            EventLayer sumLayer = GetSumLayer( );
            // Maps item values to setup items of the Sum layer; every hour value other than -1
            // must match some item's DoubleValue, or the lookups below throw.
            Dictionary<double , PlanninCalendarSetupItem > itemsToLabels = new Dictionary<double , PlanninCalendarSetupItem>( );
            foreach( var item in sumLayer.Items )
            {
                itemsToLabels[ item.DoubleValue ] = item;
            }

            string commentChanges = "";
            foreach( PlanningEventChange item in changedEvents )
            {
                // Only changes with a non-empty comment appear, each prefixed by its command.
                if( item.Definition.Comment != "" )
                {
                    commentChanges += "<p>";
                    if( item.Command == RALROVO.SCADA.Data.BasicDPProperties.ActionProperties.PlanningEventCommand.Create )
                    {
                        commentChanges += "Vytvořena událost: ";
                    }
                    else if( item.Command == RALROVO.SCADA.Data.BasicDPProperties.ActionProperties.PlanningEventCommand.Delete )
                    {
                        commentChanges += "Smazána událost: ";
                    }
                    else if( item.Command == RALROVO.SCADA.Data.BasicDPProperties.ActionProperties.PlanningEventCommand.Update )
                    {
                        commentChanges += "Upravena událost: ";
                    }
                    // The comment is HTML-encoded before insertion into the body.
                    commentChanges += "<strong>" + System.Net.WebUtility.HtmlEncode( item.Definition.Comment ) + "</strong>";
                    commentChanges += "</p>";
                }
            }

            // Row labels come from this instance's layers in Order and are matched by position to
            // the hour lists.
            KeyValuePair<string , RALROVO.SCADA.Data.BasicDPProperties.ValueProperties.EventLayer >[ ] layersArray = Layers.OrderBy( item => item.Value.Order ).ToArray( );
            if( commentChanges != "" )
            {
                bodyFinal += commentChanges;
                bodyFinal += "<br />";
            }
            int actualLayerNameId = 0;
            foreach( var newSumChanged in newSums )
            {
                var oldSumChanged = oldSums[ actualLayerNameId ];
                // Each step of 24 slots is one day of the window for the current layer.
                for( int i = 0 ; i < newSumChanged.Count ; i += 24 )
                {
                    string tempRow = "";

                    // Only the first layer emits the two header rows for each day, and its rows
                    // stop when a full 24 slots no longer remain.
                    if( actualLayerNameId == 0 ) //Energy Hour.
                    {
                        if( newSumChanged.Count <= ( i + 23 ) )
                        {
                            break;

                        }
                        // Takes the date from slot i+12, the midday hour of that day's chunk.
                        DateTime usedTime = newSumChanged[ i + 12 ].Date;
                        string date = usedTime.ToString( "dd.MM.yyyy" );
                        string PastaPastaPastaFazole = "<tr>";
                        PastaPastaPastaFazole += "<td><strong>Energetický čas</strong></td>";
                        tempRow += "<tr>";
                        tempRow += "<td><strong>" + date + "</strong></td>";
                        for( int w = 1 ; w < 25 ; ++w )
                        {
                            // The first header row shows the date followed by hours 00 to 23,
                            // zero-padded, so 7 becomes "07".
                            tempRow += "<td style=\"text-align: center;\">" + ( w - 1 < 10 ? "0" + ( w - 1 ) : ( w - 1 ).ToString( ) ) + "</td>";
                            // PastaPastaPastaFazole builds a second header row with the same hours
                            // numbered 1 to 24.
                            PastaPastaPastaFazole += "<td style=\"text-align: center;\">" + w + "</td>";
                        }
                        tempRow += "</tr>";
                        PastaPastaPastaFazole += "</tr>";
                        tempRow += PastaPastaPastaFazole;
                    }
                    tempRow += "<tr>";
                    tempRow += "<td>" + layersArray[ actualLayerNameId ].Value.Name + "</td>";
                    for( int w = 0 ; w < 24 ; ++w )
                    {
                        // "-" stands for an hour beyond the list or one holding -1.
                        string labelValue = "-";
                        if( i + w < newSumChanged.Count )
                        {
                            if ((i + w) < newSumChanged.Count && newSumChanged[i + w].Value != -1)
                            {
                                labelValue = itemsToLabels[ ( int ) newSumChanged[ i + w ].Value ].Label;
                            }
                        }
                        string backColor = "white";
                        string fontColour = "black";
                        // The labels "Vyp" and "Zap" get gray and green cells, which match the
                        // legend rows below.
                        if( labelValue == "Vyp" )
                        {
                            backColor = "gray";
                            fontColour = "white";
                        }
                        else if( labelValue == "Zap" )
                        {
                            backColor = "#66FF66";
                        }

                        string labelValueOld = "-";
                        if( i + w < oldSumChanged.Count )
                        {
                            if( ( i + w ) < oldSumChanged.Count && oldSumChanged[ i + w ].Value != -1 )
                            {
                                labelValueOld = itemsToLabels[ ( int ) oldSumChanged[ i + w ].Value ].Label;
                            }
                        }
                        // Any hour whose label differs from the old value is shown orange,
                        // overriding the label colours.
                        if( labelValue != labelValueOld )
                        {
                            backColor = "#FF9966";
                            fontColour = "black";
                        }
                        tempRow += "<td style=\"background-color: " + backColor + "; color: " + fontColour + "; padding: 4px;\">" + labelValue + "</td>";
                    }
                    tempRow += "</tr>";
                    bodyTable += tempRow;
                }
                // A layer with no new hours still gets one row of "-", compared against the first
                // 24 old hours, so removed events show as changes.
                if( newSumChanged.Count == 0 )
                {
                    string tempRow = "";
                    tempRow += "<tr>";
                    tempRow += "<td>" + layersArray[ actualLayerNameId ].Value.Name + "</td>";
                    for( int w = 0 ; w < 24 ; ++w )
                    {
                        string labelValue = "-";

                        string backColor = "white";

                        string labelValueOld = "-";
                        if (w < oldSumChanged.Count)
                        {
                            if ((w) < oldSumChanged.Count && oldSumChanged[w].Value != -1)
                            {
                                labelValueOld = itemsToLabels[ ( int ) oldSumChanged[w].Value].Label;
                            }
                        }
                        if (labelValue != labelValueOld)
                        {
                            backColor = "#FF9966";
                        }
                        tempRow += "<td style=\"background-color: " + backColor + "; color: black; padding: 4px;\">" + labelValue + "</td>";
                    }
                    tempRow += "</tr>";
                    bodyTable += tempRow;
                }
                actualLayerNameId++;
            }
            //finish
            if( bodyTable != "" )
            {
                // Wraps the rows in a table; with no rows at all, a fixed paragraph takes the
                // table's place.
                bodyFinal += "<table>" + bodyTable + "</table>";
            }
            else
            {
                bodyFinal += "<p>Kalendář byl uložen beze změny.</p>";
            }
            bodyFinal += "<br />";
            // The legend lists the three cell colours used above.
            bodyFinal += "<table>";
            bodyFinal += "<tr><td style=\"background-color: #FF9966; width: 30px;\"></td><td>Došlo ke změně oproti předchozímu nastavení</td></tr>";
            bodyFinal += "<tr><td style=\"background-color: #66FF66; width: 30px;\"></td><td>Zap - nedošlo ke změně oproti předchozímu nastavení</td></tr>";
            bodyFinal += "<tr><td style=\"background-color: gray; width: 30px;\"></td><td>Vyp - nedošlo ke změně oproti předchozímu nastavení</td></tr>";
            bodyFinal += "</table>";
            return bodyFinal;
        }
        /// <summary>
        /// Scans the requested changes against the current layers and returns the overall UTC span
        /// they touch, the list of affected days as "dd.MM.yyyy" strings, and the changed event
        /// definitions for the email.
        /// </summary>
        public void GetStartEndChanges( RALROVO.SCADA.Data.BasicDPProperties.ActionProperties.PlanningCalendarSetActionWrapperValue changes , out DateTime start , out DateTime end , out List<string> changedDays , out List<PlanningEventChange> changedEvents , PrincipalBase principal )
        {
            // Sentinels that the first change replaces; with no applicable change, start stays
            // after end.
            start = DateTimeHelper.UtcMax;
            end = DateTimeHelper.UtcMin;
            changedDays = new List<string>( );
            changedEvents = new List<PlanningEventChange>( );
            for( int tempLayerIndex = 0 ; tempLayerIndex < changes.Layers.Length ; tempLayerIndex++ )
            {
                RALROVO.SCADA.Data.BasicDPProperties.ActionProperties.PlanningCalendarLayer tempChangesLayer = changes.Layers[ tempLayerIndex ];
                bool userCanEditateLayer = true;
                Dictionary<int , PlanningCalendarEvent> Events = new Dictionary<int , PlanningCalendarEvent>();
                // Uses the same edit-rights rule as the apply method, so layers a principal may
                // not edit add nothing here.
                if( principal != null && !Layers[ tempChangesLayer.Name ].UserCanEditateLayer( principal ) )
                {
                    userCanEditateLayer = false;
                }
                PlanningCalendarEvent[ ] tempLayerEvents = Layers[ tempChangesLayer.Name ].Events_MustBeSortedByStart;
                if( tempLayerEvents != null )
                {
                    foreach( PlanningCalendarEvent pc in tempLayerEvents )
                    {
                        PlanningCalendarEvent cloned = pc;
                        Events[ cloned.Definition.Id ] = cloned;
                    }
                }
                if( tempChangesLayer.Changes != null & userCanEditateLayer )
                {
                    foreach( RALROVO.SCADA.Data.BasicDPProperties.ActionProperties.PlanningCalendarEventChange change in tempChangesLayer.Changes )
                    {
                        RALROVO.SCADA.Data.BasicDPProperties.ActionProperties.PlanningCalendarEventChange cloned = change;
                        DateTime tempStart = DateTimeHelper.UtcMin;
                        DateTime tempEnd = DateTimeHelper.UtcMin;
                        // Creates and updates are listed with the requested definition; deletes
                        // are listed below with the stored definition, so their comment is still
                        // shown.
                        if( cloned.Command != RALROVO.SCADA.Data.BasicDPProperties.ActionProperties.PlanningEventCommand.Delete )
                        {
                            changedEvents.Add( new PlanningEventChange( cloned.Definition , cloned.Command ) );
                        }
                        if( cloned.Command == RALROVO.SCADA.Data.BasicDPProperties.ActionProperties.PlanningEventCommand.Create )
                        {
                            // SpecifyKind only relabels the kind as UTC; the clock value is not
                            // converted.
                            tempStart = DateTime.SpecifyKind( cloned.Definition.Start , DateTimeKind.Utc );
                            tempEnd = DateTime.SpecifyKind( cloned.Definition.End , DateTimeKind.Utc );
                        }
                        else
                        {
                            PlanningCalendarEvent eventTemp;
                            // A delete of an unknown Id is skipped entirely. An update of an
                            // unknown Id still counts, using the requested times.
                            if( !Events.TryGetValue( cloned.Definition.Id , out eventTemp ) && cloned.Command == RALROVO.SCADA.Data.BasicDPProperties.ActionProperties.PlanningEventCommand.Delete )
                            {
                                continue;
                            }
                            if( cloned.Command == RALROVO.SCADA.Data.BasicDPProperties.ActionProperties.PlanningEventCommand.Delete )
                            {
                                changedEvents.Add( new PlanningEventChange( eventTemp.Definition , cloned.Command ) );

                                tempStart = DateTime.SpecifyKind( eventTemp.Definition.Start , DateTimeKind.Utc );
                                tempEnd = DateTime.SpecifyKind( eventTemp.Definition.End , DateTimeKind.Utc );
                            }
                            if( cloned.Command == RALROVO.SCADA.Data.BasicDPProperties.ActionProperties.PlanningEventCommand.Update )
                            {
                                tempStart = DateTime.SpecifyKind( cloned.Definition.Start , DateTimeKind.Utc );
                                tempEnd = DateTime.SpecifyKind( cloned.Definition.End , DateTimeKind.Utc );
                            }
                        }
                        // Adds every calendar day from the start day to the end day once. Example:
                        // 22:00 to 02:00 the next day adds both days, and the post-increment in
                        // the condition moves to the next day only after the check.
                        int days = 0;
                        do
                        {
                            if( changedDays.IndexOf( tempStart.AddDays( days ).ToString( "dd.MM.yyyy" ) ) == -1 )
                            {
                                changedDays.Add( tempStart.AddDays( days ).ToString( "dd.MM.yyyy" ) );
                            }
                        } while( tempStart.AddDays( days++ ).Date < tempEnd.Date );
                        // Widens the overall span to cover this change.
                        if( start > tempStart )
                        {
                            start = DateTime.SpecifyKind( tempStart , DateTimeKind.Utc );
                        }
                        if( end < tempEnd )
                        {
                            end = DateTime.SpecifyKind( tempEnd , DateTimeKind.Utc );
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Adds a new event unless it collides with an existing one; the result item starts as
        /// Failed and becomes Success or Collision.
        /// </summary>
        private static void CreateEvent( Dictionary<int , PlanningCalendarEvent > events , List<PlanningCalendarApplyChangesResultItem> resultItems , PlanningCalendarEventDefinition change , int revision , ref int maxId , PrincipalBase principal )
        {
            PlanningCalendarApplyChangesResultItem newItem = new PlanningCalendarApplyChangesResultItem( )
            {
                EventId = change.Id ,
                Command = RALROVO.SCADA.Data.BasicDPProperties.ActionProperties.PlanningEventCommand.Create ,
                Status = PlanningCalendarApplyStatus.Failed
            };
            // Passes true so that an existing event with the same incoming Id is left out of the
            // check.
            if( EventColission( change , events , true ) == false )
            {
                // Gives the event the next free Id and advances the shared counter, so several
                // creates in one call get distinct Ids.
                change.Id = maxId++;
                PlanningCalendarEvent temp = new PlanningCalendarEvent( ) { Revision = revision , Definition = change };
                if( principal != null )
                {
                    // Stamps the editor and the local time only when a principal is given.
                    temp.Definition.LastEditedBy = principal.ToString( );
                    temp.Definition.LastEdited = DateTime.Now;
                }
                events[ change.Id ] = temp;
                newItem.Status = PlanningCalendarApplyStatus.Success;
            }
            else
            {
                newItem.Status = PlanningCalendarApplyStatus.Collision;
            }
            resultItems.Add( newItem );
        }
        /// <summary>
        /// Replaces the definition of an existing event and gives it the batch revision. It reports
        /// InvalidId for unknown Ids and Collision when the new span overlaps another event.
        /// </summary>
        private static void UpdateEvent( Dictionary<int , PlanningCalendarEvent > events , List<PlanningCalendarApplyChangesResultItem> resultItems , PlanningCalendarEventDefinition change , int revision , PrincipalBase principal )
        {
            PlanningCalendarApplyChangesResultItem newItem = new PlanningCalendarApplyChangesResultItem( )
            {
                EventId = change.Id ,
                Command = RALROVO.SCADA.Data.BasicDPProperties.ActionProperties.PlanningEventCommand.Update ,
                Status = PlanningCalendarApplyStatus.Failed
            };
            PlanningCalendarEvent existingEvent;
            if( events.TryGetValue( change.Id , out existingEvent ) )
            {
                // The event's own Id is excluded, so it cannot collide with its old span.
                if( !EventColission( change , events , true ) )
                {
                    PlanningCalendarEvent temp = existingEvent;
                    temp.Revision = revision;
                    temp.Definition = change;
                    if( principal != null )
                    {
                        temp.Definition.LastEditedBy = principal.ToString( );
                        // Stamps the editor with UTC time when a principal is given.
                        temp.Definition.LastEdited = DateTime.UtcNow;
                    }
                    events[ change.Id ] = temp;
                    newItem.Status = PlanningCalendarApplyStatus.Success;
                }
                else
                {
                    newItem.Status = PlanningCalendarApplyStatus.Collision;
                }
            }
            else
            {
                newItem.Status = PlanningCalendarApplyStatus.InvalidId;
            }
            resultItems.Add( newItem );
        }
        /// <summary>
        /// Returns true when the new span overlaps any existing event, optionally skipping the
        /// event with the same Id. Spans that only touch do not collide: an existing 10:00–12:00
        /// and a new 12:00–14:00 are accepted, while a new 09:00–11:00 collides through its end.
        /// </summary>
        private static bool EventColission( PlanningCalendarEventDefinition newDefinition , Dictionary<int , PlanningCalendarEvent > eventDictionary , bool excludeNewDefId )
        {
            foreach( PlanningCalendarEvent ev in eventDictionary.Values )
            {
                PlanningCalendarEvent existingEvent = ev;
                if( !excludeNewDefId || newDefinition.Id != existingEvent.Definition.Id )
                {
                    PlanningCalendarEventDefinition existingDefinition = existingEvent.Definition;
                    // The new start lies strictly inside an existing event.
                    if( newDefinition.Start > existingDefinition.Start && newDefinition.Start < existingDefinition.End )
                    {
                        return true;
                    }
                    // The new end lies strictly inside an existing event.
                    if( newDefinition.End > existingDefinition.Start && newDefinition.End < existingDefinition.End )
                    {
                        return true;
                    }
                    // The new span covers an existing event entirely, which includes identical
                    // spans.
                    if( newDefinition.Start <= existingDefinition.Start && newDefinition.End >= existingDefinition.End )
                    {
                        return true;
                    }
                }
            }
            return false;
        }
        /// <summary>
        /// Returns the first Sum-layer event whose inclusive [Start, End] contains dateTime, or
        /// PlanningCalendarEvent.Empty. With back-to-back events 10:00–12:00 and 12:00–14:00, a
        /// time of 12:00 returns the first.
        /// </summary>
        public PlanningCalendarEvent FindItem( DateTime dateTime )
        {
            PlanningCalendarEvent result = PlanningCalendarEvent.Empty;
            EventLayer sumLayer = GetSumLayer( );
            for( int i = 0 ; i < sumLayer.Events_MustBeSortedByStart.Length ; i++ )
            {
                // Calls GetSumLayer first, so the SumLayer field read here is already filled on
                // this instance.
                if( SumLayer.Events_MustBeSortedByStart[ i ].Definition.Start <= dateTime && SumLayer.Events_MustBeSortedByStart[ i ].Definition.End >= dateTime )
                {
                    result = SumLayer.Events_MustBeSortedByStart[ i ];
                    break;
                }
                else if( dateTime < SumLayer.Events_MustBeSortedByStart[ i ].Definition.Start )
                {
                    // Stops early because events are sorted by start, so no later event can
                    // contain dateTime.
                    break;
                }
            }
            return result;
        }
        /// <summary>
        /// Derived from the SerializationGuid attribute on this struct.
        /// </summary>
        public Guid TypeId { get { return SerializationGuidAttribute.GetTypeGuid( GetType( ) ); } }
        /// <summary>
        /// Default element name used when this value is serialized.
        /// </summary>
        public string DefaultName { get { return "planCalEvents"; } }
        /// <summary>
        /// Loads scalars as attributes, then layers and events as object lists.
        /// </summary>
        public void ReadFrom( IReader reader )
        {
            DefaultValue = reader.ReadValueAsAttribute<int>( "http://dev.vendor.example/scada/basic-props" , "defaultValue" , 0 );
            EmailForNotifications = reader.ReadValueAsAttribute<string>( "http://dev.vendor.example/scada/basic-props" , "emailForNotifications" , "" );
            EventLayer[ ] layers = reader.ReadListOfObjects<EventLayer>( "http://dev.vendor.example/scada/basic-props" , "layers" , "l" ).ToArray( );
            if( layers != null )
            {
                this.Layers = new Dictionary<string , EventLayer>( layers.Length );
                int layerId = 0;
                foreach( var item in layers )
                {
                    // Order is assigned from list position (0, 1, 2…), so the stored sequence
                    // alone decides merge and display order; a repeated layer name makes
                    // Dictionary.Add throw.
                    item.Order = layerId;
                    layerId++;
                    this.Layers.Add( item.Name , item );
                }
            }
            IList<PlanningCalendarEvent> events = reader.ReadListOfObjects<PlanningCalendarEvent>( "http://dev.vendor.example/scada/basic-props" , "events" , "e" );
            if( events != null )
            {
                // Sorting on load restores the start-order invariant the comparison, merge and
                // search methods rely on.
                Events_MustBeSortedByStart = events.OrderBy( i => i.Definition.Start ).ToArray( );
            }
            else
            {
                // Missing events become an empty array rather than null.
                Events_MustBeSortedByStart = new PlanningCalendarEvent[ ]{ };
            }
        }
        /// <summary>
        /// Writes layers and events only when non-empty; ReadFrom then yields an empty event array
        /// and no Layers dictionary for them.
        /// </summary>
        public void WriteTo( IWriter writer )
        {
            if( Layers != null && Layers.Count > 0 )
            {
                // ReadFrom renumbers Order from the written sequence, so the enumeration order of
                // Layers.Values here sets layer order after a reload.
                writer.WriteListOfObjects( "http://dev.vendor.example/scada/basic-props" , "layers" , "l" , Layers.Values.ToArray( ) );
            }
            writer.WriteValueAsAttribute( "http://dev.vendor.example/scada/basic-props" , "defaultValue" , DefaultValue );
            writer.WriteValueAsAttribute( "http://dev.vendor.example/scada/basic-props" , "emailForNotifications" , EmailForNotifications );
            if( Events_MustBeSortedByStart != null && Events_MustBeSortedByStart.Length > 0 )
            {
                writer.WriteListOfObjects( "http://dev.vendor.example/scada/basic-props" , "events" , "e" , Events_MustBeSortedByStart );
            }
        }
        /// <summary>
        /// Shared value with an empty event array and no layers, used as a neutral starting value.
        /// </summary>
        public static readonly PlanningCalendarEvents Empty = new PlanningCalendarEvents { Events_MustBeSortedByStart = new PlanningCalendarEvent[ ] { } };
    }
}
