/*
 * Declares two exported routed commands for SCADA solution items, plus a struct that describes one
 * history profile by its owning terminal and, optionally, a PLC. The struct stores the terminal as
 * a reference obtained through GetRefSafe rather than keeping the item itself. Its Id and Name are
 * read from the profile parameters on each access. ToString turns these into a display label.
 */
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.SharkPLC.IDE.Definitions.Resources;
using RALROVO.Core.Gettext;
using RALROVO.Core.Extensions;
using System.ComponentModel.Composition;
using System.Windows;
using System.Windows.Input;

namespace RALROVO.SharkPLC.IDE.Definitions
{
    public static class SolutionItemCommandsScada
    {
        /// <summary>
        /// The command name strings serve as identifiers, so they must stay stable for anything
        /// that binds to these exported commands.
        /// </summary>
        [Export]
        public static readonly RoutedCommand ReAssignHmiTemplate = new RoutedCommand("RALROVO.SharkPLC.IDE.Definitions.SCADA.ReAssignHmiTemplate", typeof(SolutionItemCommandsScada));

        [Export]
        public static readonly RoutedCommand ImportSCADAVariables = new RoutedCommand("RALROVO.SharkPLC.IDE.Definitions.SCADA.ImportSCADAVariables", typeof(SolutionItemCommandsScada));
    }

    public struct HistoryProfileInfo
    {
        /// <summary>
        /// Leaves Plc null, which marks the profile as a terminal profile rather than a PLC
        /// profile.
        /// </summary>
        public HistoryProfileInfo(RALROVO.ApplicationModel.Infrastructure.Document.Item terminal, HistoryProfileParameters historyProfile)
        {
            Terminal = terminal.GetRefSafe();
            HistoryProfile = historyProfile;
            Plc = null;
        }

        /// <summary>
        /// Passing a non-null plc makes IsPlcHistoryProfile true.
        /// </summary>
        public HistoryProfileInfo(RALROVO.ApplicationModel.Infrastructure.Document.Item terminal, HistoryProfileParameters historyProfile, ItemReference plc)
        {
            Terminal = terminal.GetRefSafe();
            HistoryProfile = historyProfile;
            Plc = plc;
        }

        /// <summary>
        /// A default or profile-less instance gives Guid.Empty here and null for Name.
        /// </summary>
        public System.Guid Id { get { return HistoryProfile != null ? HistoryProfileParameters.Id.Get(HistoryProfile) : System.Guid.Empty; } }

        public string Name { 
            get { return HistoryProfile != null ? HistoryProfileParameters.Name.Get(HistoryProfile) : null; } 
        }

        public HistoryProfileParameters HistoryProfile { get; private set; }

        public ItemReference Terminal { get; private set; }

        public ItemReference Plc { get; private set; }

        /// <summary>
        /// Whether the profile is a PLC profile is decided only by whether a PLC reference was
        /// supplied.
        /// </summary>
        public bool IsPlcHistoryProfile { get { return Plc != null; } }

        public override string ToString()
        {
            if (HistoryProfile != null)
            {
                // Plc.GetName() is reached only when Plc is non-null. With terminal T1, profile
                // Fast and PLC P1, the untranslated label is T1\Fast (P1); without a PLC it is
                // T1\Fast.
                if(IsPlcHistoryProfile)  
                    return SH.Format(GT._("{0}\\{1} ({2})"), Terminal?.GetName(), Name, Plc.GetName());
                else
                    return SH.Format(GT._("{0}\\{1}"), Terminal?.GetName(), Name);    
            }
            // Reached when no profile parameters are set, for example on a default-constructed
            // instance.
            return GT._("N/A");
        }
    }
}
