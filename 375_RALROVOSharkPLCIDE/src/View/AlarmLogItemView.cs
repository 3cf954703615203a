/*
 * Wraps one alarm log entry for display. The timestamp, identification, client identification and
 * note are passed through read-only from the wrapped item. The state is converted to an
 * AlarmStateWrapper.
 */
using System;
using RALROVO.Drivers.SscpParser;
using RALROVO.ApplicationModel;
using RALROVO.SharkPLC.IDE.Views.Alarms;

namespace RALROVO.SharkPLC.IDE.View
    {
    public class AlarmLogItemView : ViewModelBase<AlarmLogItem>
                                    ,
                                    ISelectable
        {
        public AlarmLogItemView( AlarmLogItem wrappedItem )
            : base( wrappedItem )
            {
            }

        public DateTime TimeStamp
            {
            get { return this.WrappedItem.Timestamp; }
            }

        public string Identification
            {
            get { return this.WrappedItem.Identification; }
            }

        public AlarmStateWrapper State
            {
            // A new wrapper is built on every read, from the wrapped state cast to its integer
            // value.
            get { return AlarmStateWrapper.Create( (int)this.WrappedItem.State ); }
            }

        public string ClientIdentification
            {
            get { return this.WrappedItem.ClientIdentification; }
            }

        public string Note
            {
            get { return this.WrappedItem.Note; }
            }
        }
    }
