using System.ServiceModel;
using RALROVO.SCADA.Shared.Base;
using RALROVO.SCADA.Shared.Data;
using RALROVO.Core.Persistence.Serialization;
using System.ServiceModel.Channels;
using RALROVO.Core.Utility;
using RALROVO.SCADA.Shared.Plugins.DPProperties;
using RALROVO.Core.Access.Authentication;
using RALROVO.SCADA.Shared.Events;

namespace RALROVO.SCADA.Data.BasicDPProperties.ActionProperties
{
    /// <summary>
    /// DP Aktionsproperty welche eine Differenz zu einem Sollwert addiert
    /// </summary>
    [SerializationGuidAttribute("2E0A871A-AF8E-4234-8D27-E3145AEB6BD3")]
    public class IncDecActionProperty : Shared.Data.DPActionProperty
    {
        /// <summary>
        /// Holds the name of the value property whose value is added to the target. It is resolved
        /// on the parent data point only when the action runs, so a wrong name shows up as a
        /// misconfiguration log entry, not as an error at construction.
        /// </summary>
        private string m_DifferencePropertyName;
        /// <summary>
        /// Holds the name of the value property that receives the sum. It is resolved by name on
        /// every execution, like the difference property.
        /// </summary>
        private string m_TargetPropertyName;

        /// <summary>
        /// Erzeugt eine neue Instanz von <see cref="IncDecActionProperty"/>
        /// </summary>
        /// <param name="parentDataPoint">DP zu dessen Etiketten die neue Eigenschaft hinzugefügt wird.</param>
        public IncDecActionProperty(DataPoint parentDataPoint)
            : this("???", parentDataPoint)
        {
        }
        /// <summary>
        /// Erzeugt eine neue Instanz von <see cref="IncDecActionProperty"/>
        /// </summary>
        /// <param name="name">Anzeige-Name dieserProperty. Pflicht, muss innerhalb der DP-Etiketten eindeutig sein.</param>
        /// <param name="parentDataPoint">DP zu dessen Etiketten die neue Eigenschaft hinzugefügt wird.</param>
        public IncDecActionProperty(string name, DataPoint parentDataPoint)
            : this(name, "Inc", "Output", parentDataPoint)
        {
        }

        /// <summary>
        /// Erzeugt eine neue Instanz von <see cref="IncDecActionProperty"/>
        /// </summary>
        /// <param name="name">Anzeige-Name dieserProperty. Pflicht, muss innerhalb der DP-Etiketten eindeutig sein.</param>
        /// <param name="diffPropertyName">Name des Inkrementwertwertepropertys</param>
        /// <param name="targetPropertyName">Name des Zielpropertys</param>
        /// <param name="parentDataPoint">DP zu dessen Etiketten die neue Eigenschaft hinzugefügt wird.</param>
        public IncDecActionProperty(string name, string diffPropertyName, string targetPropertyName, DataPoint parentDataPoint)
            : base(name, parentDataPoint)
        {
            // No check is made here. Null or unknown names are accepted and only lead to the
            // misconfigured branch when the action executes.
            m_DifferencePropertyName = diffPropertyName;
            m_TargetPropertyName = targetPropertyName;
        }

        /// <summary>
        /// Property als Eingabe für die Funktion
        /// </summary>
        public string TargetPropertyName
        {
            // Plain accessor. Changing the name takes effect on the next execution, because the
            // property is looked up again each time.
            get
            {
                return m_TargetPropertyName;
            }
            // No validation. The persisted form writes whatever value is set here.
            set
            {
                m_TargetPropertyName = value;
            }
        }

        /// <summary>
        /// Property in dem die Veränderung gelagert wird.
        /// </summary>
        public string DifferencePropertyName
        {
            // Plain accessor for the name of the property that holds the increment.
            get
            {
                return m_DifferencePropertyName;
            }
            // No validation. A name that does not resolve on the parent data point makes execution
            // log "misconfigured".
            set
            {
                m_DifferencePropertyName = value;
            }
        }

        /// <summary>
        /// Ist diese Property eine Server-Property (d.h. wird sie auf dem Server berechnet)?
        /// </summary>
        /// <value></value>
        /// <returns>
        /// True wenn die Eigenschaft auf dem Server gerechnet wird.
        /// </returns>
        public override bool IsServerProperty
        {
            // Always false, so this action is not computed on the server side as a server
            // property.
            get { return false; }
        }

        /// <summary>
        /// Erzeugt den Auftragsparameter, welcher durch den sendenden / anfordernden Teil übergeben werden muss
        /// (innerhalb eines <see cref="RALROVO.SCADA.Shared.Data.DataPointActionRequest" />), wenn von <see cref="IsExecutableWithParameter" /> true
        /// geliefert wird.
        /// </summary>
        public override ActionParameterSerializationWrapper CreateActionParameterWrapper()
        {
            // Always null, because the increment comes from a property on the data point and not
            // from a client-supplied parameter.
            return null;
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
        public override ExecuteActionResult ExecuteActionInDefaultManner(ActionParameterSerializationWrapper parameter, PrincipalBase principal, IEventSystemRegister eventSystems)
        {
            // Callback und Antwort vorbereiten
            ExecuteActionResult returnable = ExecuteActionResult.ExecutedInDefaultMannerBase;
            // Properties holen
            DPValueProperty diffProperty= ParentDataPoint.GetValueProperty(m_DifferencePropertyName);
            // Both lookups go by name on the parent data point. Either one may return null if the
            // name does not exist there.
            DPValueProperty targetProperty = ParentDataPoint.GetValueProperty(m_TargetPropertyName);

            // The user name stays null for local calls without a principal, for example threshold
            // triggers. The log text then carries no user.
            string userName = principal != null ? principal.Identity.Name : null;
            // Only when both properties resolve is the target written. Otherwise nothing is
            // changed and only the misconfiguration is logged.
            if (diffProperty != null && targetProperty != null)
            {
                // Both values are read as double, so integer targets go through floating-point
                // arithmetic. A negative difference decrements: a difference of -2.5 applied to 10
                // gives 7.5.
                double difference = diffProperty.GetTypedValue<double>();
                // The new value is always difference plus current target, read at this moment. Two
                // quick executions therefore add the difference twice.
                double newValue = difference + targetProperty.GetTypedValue<double>();
                // The result is stamped as current and of good quality, regardless of the quality
                // the inputs had.
                targetProperty.SetValue(newValue, ValuePropertyAttributes.NowAndGood);
                // The target name and the new value fill the log text. The out parameter reports
                // whether a log entry was actually written.
                LogResultOfActionInDefaultManner("Inc/Dec of \"{1}\" by \"{0}\" on target property \"{2}\" to \"{3}\"", m_TargetPropertyName, newValue, userName, eventSystems, out returnable.LogWritten);
            }
            else
            {
                // Null is passed as the value because nothing was written. The returned result is
                // still the default-executed result, not a failure.
                LogResultOfActionInDefaultManner("Inc/Dec of \"{1}\" by \"{0}\" on property \"{2}\" is misconfigured.", m_TargetPropertyName, null, userName, eventSystems, out returnable.LogWritten);
            }

            // The method returns the same result object on both branches, so callers cannot tell a
            // misconfiguration from success by this value.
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
            // Serialization default name. Changing it affects how stored configurations and
            // exports identify this property.
            get { return "incDecAction"; }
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

            // The fallback defaults "Inc" and "Output" match the constructor defaults, so a
            // missing element yields the same configuration as a new instance. The names are
            // interned because many data points share them.
            m_DifferencePropertyName = StringHelper.InternSafe(reader.ReadValueAsElement("http://dev.jalmedor.eu/scada/basic-props", "diff", "Inc"));
            // The target element falls back to "Output" when absent, the same value the
            // two-argument constructor uses.
            m_TargetPropertyName = StringHelper.InternSafe(reader.ReadValueAsElement("http://dev.jalmedor.eu/scada/basic-props", "target", "Output"));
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

            // Element names and the namespace must stay identical to those read in ReadContent, or
            // stored configurations lose their property names.
            writer.WriteValueAsElement("http://dev.jalmedor.eu/scada/basic-props", "diff", m_DifferencePropertyName);
            // The base content is written first and read first, so the order of these elements
            // follows the base class.
            writer.WriteValueAsElement("http://dev.jalmedor.eu/scada/basic-props", "target", m_TargetPropertyName);
        }
    }
}
