using System;
using RALROVO.SCADA.Shared.Data;
using RALROVO.SCADA.Shared.Events;
using RALROVO.Core.Access.Authentication;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.SCADA.Shared.Plugins.DPProperties;

namespace RALROVO.SCADA.Data.BasicDPProperties.ActionProperties
{
    /// <summary>
    /// Aktionseigenschaft für das Setzen eines Stringwertes.
    /// </summary>
    [SerializationGuidAttribute("4D07499F-AE5B-49AC-A8D3-A49A3228091F")]
    public class StringValueInitActionProperty : ValueInitActionPropertyBase<string>
    {
        /// <summary>
        /// Erzeugt eine neue Instanz von <see cref="StringValueInitActionProperty"/>
        /// </summary>
        /// <param name="parentDataPoint">DP zu dessen Etiketten die neue Eigenschaft hinzugefügt wird.</param>
        public StringValueInitActionProperty(DataPoint parentDataPoint)
            : this("???", parentDataPoint)
        {
        }

        /// <summary>
        /// Erzeugt eine neue Instanz von <see cref="StringValueInitActionProperty"/>
        /// </summary>
        /// <param name="name">Anzeige-Name dieserProperty. Pflicht, muss innerhalb der DP-Etiketten eindeutig sein.</param>
        /// <param name="parentDataPoint">DP zu dessen Etiketten die neue Eigenschaft hinzugefügt wird.</param>
        public StringValueInitActionProperty(string name, DataPoint parentDataPoint)
            : base(name, parentDataPoint)
        {
        }

        /// <summary>
        /// Erzeugt eine neue Instanz von <see cref="StringValueInitActionProperty"/>
        /// </summary>
        /// <param name="name">Anzeige-Name dieserProperty. Pflicht, muss innerhalb der DP-Etiketten eindeutig sein.</param>
        /// <param name="targetPropertyName">Zielproperty</param>
        /// <param name="interactiveValueInput">true bei interaktiver Input, false bei Standardinput</param>
        /// <param name="nonInteractiveValue">Standardwert</param>
        /// <param name="parentDataPoint">DP zu dessen Etiketten die neue Eigenschaft hinzugefügt wird.</param>
        public StringValueInitActionProperty(string name, string targetPropertyName, bool interactiveValueInput, string nonInteractiveValue, DataPoint parentDataPoint)
            : base(name, targetPropertyName, interactiveValueInput, nonInteractiveValue, parentDataPoint)
        {
        }

        /// <summary>
        /// Erzeugt den Auftragsparameter, welcher durch den sendenden / anfordernden Teil übergeben werden muss
        /// (innerhalb eines <see cref="RALROVO.SCADA.Shared.Data.DataPointActionRequest" />), wenn von <see cref="IsExecutableWithParameter" /> true
        /// geliefert wird.
        /// </summary>
        /// <returns>Für diverse Werttypen spezialisierter Wrapper.</returns>
        public override ActionParameterSerializationWrapper CreateActionParameterWrapper()
        {
            // A parameter wrapper is only offered for interactive input.
            if (m_InteractiveValueInput)
                return new StringValueActionParameterSerializationWrapper(string.Empty);

            // With null here, no client parameter is expected.
            return null;
        }

        /// <summary>
        /// Führt die Aktion standardmäßig (auf Basis der Basis-Logik-Klasse) aus.
        /// </summary>
        /// <param name="parameter">Der Eingabeparameter, wenn der damit von einem Client gerufen wird.
        /// Es wird also ein Parameter <i>nur vom Client</i> übergeben, bzw. serverseitige Routinen übergeben da <c>null</c>.</param>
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
            // Property holen
            DPValueProperty targetProperty = ParentDataPoint.GetValueProperty(m_TargetPropertyName);

            // The user name is null when no principal is given.
            string userName = principal != null ? principal.Identity.Name : null;
            // A target that does not resolve is only logged as misconfigured.
            if (targetProperty != null)
            {
                // Without a parameter (non-interactive input) the configured value is used. A
                // parameter's value is cast to string; a non-string value throws InvalidCastException.
                string newValue = parameter != null ? (string)parameter.Value : m_NonInteractiveValue;
                // The new string is marked as current and good.
                targetProperty.SetValue(newValue, ValuePropertyAttributes.NowAndGood);
                // The exact string written is logged.
                LogResultOfActionInDefaultManner("Setting String of \"{1}\" by \"{0}\" on target property \"{2}\" to \"{3}\"", m_TargetPropertyName, newValue, userName, eventSystems, out returnable.LogWritten);
            }
            else
            {
                // Null is logged as the value because nothing was set.
                LogResultOfActionInDefaultManner("Setting String of \"{1}\" by \"{0}\" on property \"{2}\" is misconfigured.", m_TargetPropertyName, null, userName, eventSystems, out returnable.LogWritten);
            }
            // The same result is returned on both branches.
            return returnable;
        }

        #region Overrides of DataContainer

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
            get { return "stringInitAction"; }
        }

        #endregion
    }
}
