using RALROVO.Core.Persistence.Serialization;
using RALROVO.Core.Access.Authentication;
using RALROVO.Core.Utility;
using RALROVO.SCADA.Shared.Data;
using RALROVO.SCADA.Shared.Events;

namespace RALROVO.SCADA.Data.BasicDPProperties.ActionProperties
{
    /// <summary>
    /// Aktionseigenschaft welche den Inhalt einer Kalendereigenschaft (<see cref="DataPoint" /> in der Regel via Serialisierungsobject und Serialisierungswrapper
    /// einer <see cref="ValueProperties.PlanningCalendarProperty"/> vollständig ersetzen kann.
    /// </summary>
    [SerializationGuidAttribute("E6625F08-D4A7-41BC-A861-2388B2837BCF")]
    public class PlanningCalendarSetActionProperty : DPActionProperty
    {
        /// <summary>
        /// Name of the calendar value property that is replaced wholesale on execution.
        /// </summary>
        private string m_DefinitionPropertyName;

        /// <summary>
        /// Erzeugt eine neue Instanz von <see cref="PlanningCalendarSetActionProperty"/>
        /// </summary>
        /// <param name="parentDataPoint">DP zu dessen Etiketten die neue Eigenschaft hinzugefügt wird.</param>
        public PlanningCalendarSetActionProperty(DataPoint parentDataPoint)
            : this("???", parentDataPoint)
        {
        }
        /// <summary>
        /// Erzeugt eine neue Instanz von <see cref="PlanningCalendarSetActionProperty"/>
        /// </summary>
        /// <param name="name">Anzeige-Name dieserProperty. Pflicht, muss innerhalb der DP-Etiketten eindeutig sein.</param>
        /// <param name="parentDataPoint">DP zu dessen Etiketten die neue Eigenschaft hinzugefügt wird.</param>
        public PlanningCalendarSetActionProperty(string name, DataPoint parentDataPoint)
            : base(name, parentDataPoint)
        {
            // "PlanningCalendar" matches the fallback used when the attribute is missing on read.
            m_DefinitionPropertyName = "PlanningCalendar";
        }

        /// <summary>
        /// Erzeugt eine neue Instanz von <see cref="PlanningCalendarSetActionProperty"/>
        /// </summary>
        /// <param name="name">Anzeige-Name dieserProperty. Pflicht, muss innerhalb der DP-Etiketten eindeutig sein.</param>
        /// <param name="definitionPropertyName">Zielproperty</param>
        /// <param name="parentDataPoint">DP zu dessen Etiketten die neue Eigenschaft hinzugefügt wird.</param>
        public PlanningCalendarSetActionProperty(string name, string definitionPropertyName, DataPoint parentDataPoint)
            : base(name, parentDataPoint)
        {
            // No check is made. An unknown name leads to the misconfiguration log at execution
            // time.
            m_DefinitionPropertyName = definitionPropertyName;
        }

        /// <summary>
        /// Property die den "Primärwert" des Kalenders mit behaltet.
        /// </summary>
        public string DefinitionPropertyName {
            // Plain accessor. The property is looked up by this name on every execution.
            get { return m_DefinitionPropertyName; }
            // No validation. The value written on save is whatever is set here.
            set { m_DefinitionPropertyName = value; }
        }

        #region Overrides of DPProperty
        /// <summary>
        /// Ist diese Property eine Server-Property (d.h. wird sie auf dem Server berechnet)?
        /// </summary>
        /// <value></value>
        /// <returns>
        /// True wenn die Eigenschaft auf dem Server gerechnet wird.
        /// </returns>
        public override bool IsServerProperty
        {
            // Always false, so this is not a server-computed property.
            get { return false; }
        }

        /// <summary>
        /// Erzeugt den Auftragsparameter, welcher durch den sendenden / anfordernden Teil übergeben werden muss
        /// (innerhalb eines <see cref="RALROVO.SCADA.Shared.Data.DataPointActionRequest" />), wenn von <see cref="IsExecutableWithParameter" /> true
        /// geliefert wird.
        /// </summary>
        public override ActionParameterSerializationWrapper CreateActionParameterWrapper()
        {
            // A fresh wrapper that starts from the empty value is always returned, so a client
            // always has to supply the new calendar content.
            return new PlanningCalendarSetActionPropertySerializationWrapper();
        }

        /// <summary>
        /// Führt die Aktion standardmäßig (auf Basis der Standard-Logik-Klasse) aus.
        /// </summary>
        /// <param name="parameter">Der Eingabeparameter, wenn der damit von einem Client gerufen wird.
        /// Es wird also ein Parameter <i>nur vom Client</i> übergeben, bzw. serverseitige Routinen übergeben da <c>null</c>. (Begründung: Siehe
        /// den Parameter der Methode <see cref="P:RALROVO.SCADA.Shared.Plugins.DPProperties.LogicClasses.SwitchAction.DefaultExpectedParameterType" />.</param>
        /// <param name="eventSystems">
        /// Der Server-Teil des <see cref="T:RALROVO.SCADA.Backend.Standard.DataPoints.StandardDPStack" /> für einen Ereignis-Eintrag in das CEvent-System.
        /// Wird &quot;<c>null</c>&quot; übergeben (was auch bei der Ausführung von Clients passiert), geschieht halt nichts für diesen Punkt.
        /// </param>
        /// <param name="principal">Der Authentifizierte Benutzer. Wenn die Aktion lokal aufgerufen wird (z.B. durch Schwellwerte),
        /// kann dieser Parameter gleich <c>null</c> übergeben werden.</param>
        /// <returns>Gibt an, ob die Aktion komplett ausgeführt wurde.
        /// Bei Property-Aktionen immer blind positiv (auch wenn wer anderes als der Pascal-Teil dieses überschreibt),
        /// da das Ergebnis von zusätzlichen Prüfungen des Pascal-Programmes abhängig ist</returns>
        public override ExecuteActionResult ExecuteActionInDefaultManner(
            ActionParameterSerializationWrapper parameter,
            PrincipalBase principal,
            IEventSystemRegister eventSystems)
        {
            // Callback und Antwort vorbereiten
            ExecuteActionResult returnable = ExecuteActionResult.ExecutedInDefaultMannerBase;
            // Properties holen
            DPValueProperty definitionProperty = m_ParentDataPoint.GetValueProperty(m_DefinitionPropertyName);

            // The user name is null when no principal is given.
            string userName = principal != null ? principal.Identity.Name : null;
            // The calendar is only replaced when the definition property resolves.
            if (definitionProperty != null)
            {
                // The parameter value is unboxed as PlanningCalendarSetActionWrapperValue and its
                // changes are applied to the calendar's current value. A null parameter throws
                // NullReferenceException, and a value of any other type throws
                // InvalidCastException.
                definitionProperty.SetValue(definitionProperty.GetTypedValue<ValueProperties.PlanningCalendarEvents>()
                    .CreateNewValueByApplyingChangesAndGetResult((PlanningCalendarSetActionWrapperValue)parameter.Value, out _)
                    , ValuePropertyAttributes.NowAndGood);
                // Null is passed as the value, so the log records only that the calendar was set,
                // not its content.
                LogResultOfActionInDefaultManner("Setting Calendar of \"{1}\" by \"{0}\" on target property \"{2}\"", m_DefinitionPropertyName, null, userName, eventSystems, out returnable.LogWritten);
            }
            else
            {
                // Nothing is written in this branch. Only the misconfiguration is logged.
                LogResultOfActionInDefaultManner("Setting Calendar of \"{1}\" by \"{0}\" on property \"{2}\" is misconfigured.", m_DefinitionPropertyName, null, userName, eventSystems, out returnable.LogWritten);
            }
            // The same default-executed result is returned on both branches.
            return returnable;
        }

        /// <summary>
        /// Der Vorgabename für diese Eigenschaft innerhalb der DataPoint-Etikette, welche für die Bestimmung des 
        /// Editor-Icons in Editoren und Engineering-Text-Exports heran gezogen wird.
        /// Wird dieser Wert <c>null</c> oder leerstring zurück gegeben, so ist dies die Objekt-Serialisierungs-Vorgabe.
        /// Standard-Property-Vorgabenamen sollte für die korrekte Handhabung von Klone-Aufrufen von der Klasse 
        /// <see cref="DPPropertyDescription" /> per Standard via Refletion aus den jeweiligen (abgeleiteten) Property-Typen ermittelt werden.
        /// </summary>
        public override string DefaultName
        {
            // Serialization default name. Stored configurations depend on it staying unchanged.
            get { return "panCalSetAction"; }
        }

        /// <summary>
        /// Lese-Routine für den alleinigen Objekt-Inhalt einer Instanz dieser Klasse.
        /// Diese wird von der Standard-Implementierung von <see cref="ReadFrom(IReader)"/> sowie aufrufenden, davon abgeleiteten
        /// Klassen aufgerufen nachdem diese ihre eigenen <see cref="IsReadOnly"/>-prüfungen und anderen Locks geprüft und eingeführt haben.
        /// </summary>
        /// <param name="reader">Quelle, aus welche die serialisierte Darstellung des Inhalts/Zustands dieses Objeks stammt.</param>
        protected override void ReadContent_AlreadyLockedBySyncLockForDPPropertyAccess(IReader reader)
        {
            // Basisklasse
            base.ReadContent_AlreadyLockedBySyncLockForDPPropertyAccess(reader);

            // Unlike the other action properties, this name is stored as an attribute, not an
            // element. It falls back to "PlanningCalendar" when missing.
            m_DefinitionPropertyName = StringHelper.InternSafe(reader.ReadValueAsAttribute("http://dev.jalmedor.eu/scada/basic-props", "definition", "PlanningCalendar"));
        }

        /// <summary>
        /// Schreibe-Routine für den alleinigen Objekt-Inhalt einer Instanz dieser Klasse.
        /// Diese wird von der Standard-Implementierung von <see cref="ReadFrom(IReader)"/> sowie vor von davon abgeleiteten Klassen aufgerufen, nachdem
        /// deren <see cref="IsReadOnly"/>- und weitere <see cref="ContainerBase.SyncLock">SyncLock-</see>Prüfungen abgeschlossen wurden.
        /// </summary>
        /// <param name="writer">Ziel, in welches die serialisierte Darstellung des Inhalts/Zustands dieses Objeks geschrieben wird.</param>
        protected override void WriteContent_AlreadyLockedBySyncLockForDPPropertyAccess(IWriter writer)
        {
            // Basisklasse
            base.WriteContent_AlreadyLockedBySyncLockForDPPropertyAccess(writer);

            // Must stay an attribute named "definition" to match the read side.
            writer.WriteValueAsAttribute("http://dev.jalmedor.eu/scada/basic-props", "definition", m_DefinitionPropertyName);
        }

        #endregion

    }
}
