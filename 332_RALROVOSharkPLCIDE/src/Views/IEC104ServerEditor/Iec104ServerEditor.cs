/*
 * Wraps a document item as an editor for IEC104 server settings and gives it its own lookup scope.
 * The constructor builds that scope, stores the item's enclosing solution in it under
 * "ActiveDocument", registers the editor in ContextsList and creates a variables editor over the
 * same item. When the editor gains focus, its scope is attached to the global UI context lookup,
 * so the stored values become reachable there. Dispose releases the held subscription.
 */
using System;
using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.Lookup;
using RALROVO.ApplicationModel.Infrastructure;

using System.Runtime.CompilerServices;
using RALROVO.ApplicationModel.View;
using RALROVO.Core.Documents;
using RALROVO.Core.Extensions;
using RALROVO.SharkPLC.IDE.Definitions;
using RALROVO.SharkPLC.IDE.Base;
using RALROVO.SharkPLC.IDE.Definitions.Hw.Iec104.IO;
using System.ComponentModel;
using RALROVO.Core.Persistence;
using RALROVO.Core.Extensions.Diagnostics;
using RALROVO.Core.Extensions.IO;
using RALROVO.SharkPLC.IDE.Definitions.Hw.Iec104.Tls;

using RALROVO.SharkPLC.IDE.Definitions.Hw.Iec104.Common.Vars;
using System.Windows;

namespace RALROVO.SharkPLC.IDE.Views.IEC104ServerEditor
{
    /// <summary>
    /// Editor for IEC104 server configuration parameters.
    /// </summary>
    public class Iec104ServerEditor : RALROVO.ApplicationModel.View.ModelViewModel<RALROVO.ApplicationModel.Infrastructure.Document.Item>, IFocusable, IGuiContextProvider, IActivable, IDisposable, ILocallyCommandable
    {
        //---------------------------------------------------------------------------------------------------------------------
        //-----------------------------------------------------public constants------------------------------------------------
        //---------------------------------------------------------------------------------------------------------------------

        public const string DefaultViewKey = "IEC104SERVER_EDITOR";

        //---------------------------------------------------------------------------------------------------------------------
        //-----------------------------------------------------private fields--------------------------------------------------
        //---------------------------------------------------------------------------------------------------------------------

        LookupBase m_Lookup;

        /// <summary>
        /// Subscription that Dispose releases; Dispose checks it for null before releasing it.
        /// </summary>
        System.IDisposable m_ChildrenSourceSubscription;
        //---------------------------------------------------------------------------------------------------------------------
        //-----------------------------------------------------public properties=----------------------------------------------
        //---------------------------------------------------------------------------------------------------------------------
        public string Name
        {
            // Read from the wrapped item through NameProperty on every access, so a rename shows
            // up without any cached copy.
            get { return ItemProperties.NameProperty.Get(WrappedItem); }
        }

        public bool HasChange
        {
            get
            {


                return false;
            }
        }

        public bool IsLocked
        {
            get
            {
                // Re-evaluated on each read: the editor counts as locked exactly while RemoteDebug
                // is the current editing mode.
                return EditingModes.RemoteDebug.IsCurrent();
            }
        }
        //-----------------------------------------------------public properties======--------------------------------------------
        /// <summary>
        /// Editor for local variables.
        /// </summary>
        public Iec104ServerVariablesEditor VariablesEditor { get; private set; }
        //---------------------------------------------------------------------------------------------------------------------
        //-----------------------------------------------------public ctor-----------------------------------------------------
        //---------------------------------------------------------------------------------------------------------------------



        public Iec104ServerEditor(RALROVO.ApplicationModel.Infrastructure.Document.Item wrappedItem)
            : base("editor", wrappedItem)
        {
            // Gets this editor's own lookup from the global manager, using the factory to build a
            // CompositeLookup, and keeps it for OnFocused to attach.
            m_Lookup = RALROVO.ApplicationModel.Infrastructure.GlobalContext.LookupManager.GetNewLookup(this, x => new CompositeLookup());

            // current active document is always a solution it contains the object
            m_Lookup.SetValue("ActiveDocument", wrappedItem.ParentsFirstOrDefault("solution"));

            // Nests a StackLookup obtained for this editor inside the composite, so the editor's
            // scope includes both the stored "ActiveDocument" value and that stack.
            m_Lookup.AddChild(RALROVO.ApplicationModel.Infrastructure.GlobalContext.LookupManager.GetLookup(this, x => new StackLookup(), true));

            //add to context list
            ContextsList.Add(this);

            // The variables editor wraps the same item as this editor, so both edit one underlying
            // object.
            VariablesEditor = new Iec104ServerVariablesEditor(wrappedItem);
            // Records this editor as the parent of the variables editor.
            VariablesEditor.ParentInfo.ParentSetter = this;


        }


        //---------------------------------------------------------------------------------------------------------------------
        //---------------------------------------------------private Methods--------------------------------------------------
        //---------------------------------------------------------------------------------------------------------------------

        #region IFocusable Implementation

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnFocused()
        {
            // Copies the field into a local so the null check and the AddChild call use the same
            // reference.
            LookupBase uiScope = m_Lookup;

            // Attaches the scope only when the lookup exists; with a null lookup, focusing leaves
            // the global UI context unchanged.
            if (uiScope != null)
                GlobalContext.LookupManager.UIContextLookup.AddChild(uiScope);
        }

        #endregion

        #region IDisposable Implementation

        /// <summary>
        /// Must be called to avoid memory leaks
        /// </summary>
        public void Dispose()
        {
            // The null-conditional call lets Dispose run without error when no subscription has
            // been set, and it does nothing else.
            m_ChildrenSourceSubscription?.Dispose();
        }
        #endregion
    }

}
