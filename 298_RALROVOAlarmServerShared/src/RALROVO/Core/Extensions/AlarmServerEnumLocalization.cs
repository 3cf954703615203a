/*
 * Turns alarm command, permission, record-flag and state enum values into display text taken from
 * localized resource strings. Command and permission values map one to one and fall back to the
 * enum's own name for values not listed. Flag and state values are checked bit by bit, and the
 * texts of the bits present are joined with a comma and a space through AppendFlagState.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using RALROVO.AlarmServer.Shared.Data;
using RALROVO.AlarmServer.Shared.Data.Rights;



namespace RALROVO.Core.Extensions
{
    public static class AlarmServerEnumLocalization
    {
        public static string ToLocalizedString( this AlarmCommand value, string format, IFormatProvider formatProvider )
        {
            switch( value )
            {
                case AlarmCommand.Acknowledge:      return RALROVO.AlarmServer.Shared.Resources.AlarmCommandLocalizedStringConverter.Acknowledge;
                case AlarmCommand.NoCommand:        return RALROVO.AlarmServer.Shared.Resources.AlarmCommandLocalizedStringConverter.NoCommand;
                case AlarmCommand.Reset:            return RALROVO.AlarmServer.Shared.Resources.AlarmCommandLocalizedStringConverter.Reset;
            }
            // Any command outside the three listed cases shows its enum name, not localized text.
            return value.ToString();
        }

        public static string ToLocalizedString( this AlarmPointPermission value, string format, IFormatProvider formatProvider )
        {
            switch( value )
            {
                case AlarmPointPermission.Nothing:                      return RALROVO.AlarmServer.Shared.Resources.PermissionsLocalizedStringConverter.NoPermission;
                case AlarmPointPermission.View:                         return RALROVO.AlarmServer.Shared.Resources.PermissionsLocalizedStringConverter.ViewPermission;
                case AlarmPointPermission.ChangeGenericState:           return RALROVO.AlarmServer.Shared.Resources.PermissionsLocalizedStringConverter.ChangeGenericStatePermission;
                case AlarmPointPermission.Acknowledge:                  return RALROVO.AlarmServer.Shared.Resources.PermissionsLocalizedStringConverter.AcknowledgePermission;
                case AlarmPointPermission.ResetMemory:                  return RALROVO.AlarmServer.Shared.Resources.PermissionsLocalizedStringConverter.ResetMemoryPermission;
                case AlarmPointPermission.ChangeApplicationDependentData:   return RALROVO.AlarmServer.Shared.Resources.PermissionsLocalizedStringConverter.ChangeDataPermission;
            }
            // Same fallback for permissions; a combination of permission values matches no case
            // and shows its enum name.
            return value.ToString();
        }

        public static string ToLocalizedString( this RecordFlags value, string format, IFormatProvider formatProvider )
        {
            string result = string.Empty;

            // Unknown is tested by equality before any bit, so it yields only its own text and is
            // never joined with other texts.
            if( value == RecordFlags.Unknown )
            {
                AppendFlagState( ref result, ", ", RALROVO.AlarmServer.Shared.Resources.AlarmRecordFlagsLocalizedStringConverter.Unknown );
                return result;
            }

            // The order of these checks sets the output order: restarted, reconnected, updated.
            // For example, ClientReconnected|Updated gives the reconnected text, a comma and a
            // space, then the updated text. A value other than Unknown with none of these bits
            // gives an empty string.
            if( ( value & RecordFlags.AlarmServerRestarted ) != 0 )
            {
                // Plain concatenation works here because result is still empty, so no separator is
                // due.
                result += RALROVO.AlarmServer.Shared.Resources.AlarmRecordFlagsLocalizedStringConverter.AlarmServerRestarted;
            }

            if( ( value & RecordFlags.ClientReconnected ) != 0 )
            {
                AppendFlagState( ref result, ", ", RALROVO.AlarmServer.Shared.Resources.AlarmRecordFlagsLocalizedStringConverter.ClientReconnected );
            }

            if( ( value & RecordFlags.Updated ) != 0 )
            {
                AppendFlagState( ref result, ", ", RALROVO.AlarmServer.Shared.Resources.AlarmRecordFlagsLocalizedStringConverter.Updated );
            }

            return result;
        }

        public static string ToLocalizedString( this State value, string format, IFormatProvider formatProvider )
        {
            string result = string.Empty;

            // As with RecordFlags, Unknown returns on its own before any bit test.
            if( value == RALROVO.AlarmServer.Shared.Data.State.Unknown )
            {
                AppendFlagState( ref result, ", ", RALROVO.AlarmServer.Shared.Resources.AlarmStateLocalizedStringConverter.Unknown );
                return result;
            }

            // Texts follow the order Acknowledged, Active, Memory, Ok. Active|Memory gives the
            // active text, then a comma and a space, then the memory text.
            if( ( value & RALROVO.AlarmServer.Shared.Data.State.Acknowledged ) != 0 )
            {
                result += RALROVO.AlarmServer.Shared.Resources.AlarmStateLocalizedStringConverter.Acknowledged;
            }

            if( ( value & RALROVO.AlarmServer.Shared.Data.State.Active ) != 0 )
            {
                AppendFlagState( ref result, ", ", RALROVO.AlarmServer.Shared.Resources.AlarmStateLocalizedStringConverter.Active );
            }

            if( ( value & RALROVO.AlarmServer.Shared.Data.State.Memory ) != 0 )
            {
                AppendFlagState( ref result, ", ", RALROVO.AlarmServer.Shared.Resources.AlarmStateLocalizedStringConverter.Memory );
            }

            if( ( value & RALROVO.AlarmServer.Shared.Data.State.Ok ) != 0 )
            {
                AppendFlagState( ref result, ", ", RALROVO.AlarmServer.Shared.Resources.AlarmStateLocalizedStringConverter.Ok );
            }

            return result;
        }

        [SuppressMessage( "Performance", "CA1804:RemoveUnusedLocals", MessageId = "result" )]
        private static string AppendFlagState( ref string result, string separator, string locName )
        {
            // Writes the joined text back through ref and also returns it; callers rely only on
            // the ref. The separator is skipped while result is empty: "" plus X gives X, then X
            // plus Y gives "X, Y".
            return result = result + ( result == string.Empty ? string.Empty : separator ) + locName;
        }
    }
}
