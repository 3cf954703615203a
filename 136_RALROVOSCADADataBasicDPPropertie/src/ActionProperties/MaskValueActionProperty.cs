using System;
using RALROVO.SCADA.Shared.Data;
using RALROVO.SCADA.Shared.Plugins.DPProperties;
using RALROVO.SCADA.Shared.Plugins.DPProperties.LogicClasses;
using RALROVO.SCADA.Shared.Events;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.Core.Access.Authentication;
using RALROVO.Core.Utility;
using RALROVO.SCADA.Data.BasicDPProperties.ValueProperties;

namespace RALROVO.SCADA.Data.BasicDPProperties.ActionProperties
{
    /// <summary>
    /// Mit der DPProperty kann eine Aktion auf einem DP angelegt werden welche Werte maskieren kann.
    /// </summary>
    [SerializationGuidAttribute("01A4AAC0-700F-44F9-B965-D46EBB41AEEE")]
    public class MaskValueActionProperty : DPActionProperty
    {
        /// <summary>
        /// Name of the value property on the parent data point that is both read and overwritten by
        /// the mask.
        /// </summary>
        private string m_ToBeModifiedPropertyName;
        /// <summary>
        /// The mask is applied to the current target value. It is not set by the two-argument
        /// constructors, so it stays null until it is assigned or read from storage.
        /// </summary>
        private Data.BasicDPProperties.ValueProperties.StateMapping m_MaskValue;
        /// <summary>
        /// Kept and persisted, but not used by the execution in this class.
        /// </summary>
        private TimeSpan m_TimeButtonFunctionDuration;

        /// <summary>
        /// Initialisiert eine neue Instanz von <see cref="MaskValueActionProperty"/>.
        /// </summary>
        /// <param name="parentDataPoint">DP zu dessen Etiketten die neue Eigenschaft hinzugefügt wird.</param>
        public MaskValueActionProperty(DataPoint parentDataPoint)
            : this("???", parentDataPoint)
        {
        }

        /// <summary>
        /// Erzeugt eine neue Instanz von <see cref="MaskValueActionProperty"/>
        /// </summary>
        /// <param name="name">Anzeige-Name dieserProperty. Pflicht, muss innerhalb der DP-Etiketten eindeutig sein.</param>
        /// <param name="parentDataPoint">DP zu dessen Etiketten die neue Eigenschaft hinzugefügt wird.</param>
        public MaskValueActionProperty(string name, DataPoint parentDataPoint)
            : base(name, parentDataPoint)
        {
            // "Source" is the same default that ReadContent falls back to when the element is
            // missing.
            m_ToBeModifiedPropertyName = "Source";
            // Zero duration is also the value the writer treats as default.
            m_TimeButtonFunctionDuration = TimeSpan.Zero;
        }
        /// <summary>
        /// Erzeugt eine neue Instanz von <see cref="MaskValueActionProperty"/>
        /// </summary>
        /// <param name="name">Anzeige-Name dieserProperty. Pflicht, muss innerhalb der DP-Etiketten eindeutig sein.</param>
        /// <param name="toBeModifiedPropertyName">Name derEigenschaft in welcher geschrieben wird.</param>
        /// <param name="maskValue">Maskenwert.</param>
        /// <param name="parentDataPoint">DP zu dessen Etiketten die neue Eigenschaft hinzugefügt wird.</param>
        public MaskValueActionProperty(string name, string toBeModifiedPropertyName, Data.BasicDPProperties.ValueProperties.StateMapping maskValue, DataPoint parentDataPoint)
            : base(name, parentDataPoint)
        {
            // This constructor leaves the duration at the TimeSpan default, which is zero.
            m_ToBeModifiedPropertyName = toBeModifiedPropertyName;
            // The mask object is stored by reference, so later changes to it affect this action.
            m_MaskValue = maskValue;
        }

        /// <summary>
        /// Erzeugt eine neue Instanz von <see cref="MaskValueActionProperty"/>
        /// </summary>
        /// <param name="name">Anzeige-Name dieserProperty. Pflicht, muss innerhalb der DP-Etiketten eindeutig sein.</param>
        /// <param name="toBeModifiedPropertyName">Name derEigenschaft in welcher geschrieben wird.</param>
        /// <param name="timeButtonFunctionDuration">Maximale Zeitdauer</param>
        /// <param name="maskValue">Maskenwert.</param>
        /// <param name="parentDataPoint">DP zu dessen Etiketten die neue Eigenschaft hinzugefügt wird.</param>
        public MaskValueActionProperty(string name, string toBeModifiedPropertyName, TimeSpan timeButtonFunctionDuration, Data.BasicDPProperties.ValueProperties.StateMapping maskValue, DataPoint parentDataPoint)
            : base(name, parentDataPoint)
        {
            // Same as the previous constructor, but it also sets the persisted duration.
            m_ToBeModifiedPropertyName = toBeModifiedPropertyName;
            // The mask object is stored by reference.
            m_MaskValue = maskValue;
            // The duration is only stored and persisted here.
            m_TimeButtonFunctionDuration = timeButtonFunctionDuration;
        }

        /// <summary>
        /// Ist diese Property eine Server-Property (d.h. wird sie auf dem Server berechnet)?
        /// </summary>
        /// <returns>
        /// True wenn die Eigenschaft auf dem Server gerechnet wird.
        /// </returns>
        public override bool IsServerProperty
        {
            // Always false, so this is not a server-computed property.
            get { return false; }
        }

        #region Überschriebene Basis-Properties

        /// <summary>
        /// Erzeugt den Auftragsparameter, welcher durch den sendenden / anfordernden Teil übergeben werden muss
        /// (innerhalb eines <see cref="RALROVO.SCADA.Shared.Data.DataPointActionRequest"/>), wenn von <see cref="IsExecutableWithParameter"/> true
        /// geliefert wird.
        /// </summary>
        public override ActionParameterSerializationWrapper CreateActionParameterWrapper()
        {
            // Always null, because the mask is configured on the property and no client parameter
            // is needed.
            return null;
        }

        /// <summary>
        /// Führt die Aktion standardmäßig (auf Basis der Standard-Logik-Klasse) aus.
        /// </summary>
        /// <param name="parameter">Der Eingabeparameter, wenn der damit von einem Client gerufen wird.
        /// Es wird also ein Parameter <i>nur vom Client</i> übergeben, bzw. serverseitige Routinen übergeben da <c>null</c>. (Begründung: Siehe
        /// den Parameter der Methode <see cref="P:RALROVO.SCADA.Shared.Plugins.DPProperties.LogicClasses.SwitchAction.DefaultExpectedParameterType"/>.</param>
        /// <param name="eventSystems">
        /// Der Server-Teil des <see cref="T:RALROVO.SCADA.Backend.Standard.DataPoints.StandardDPStack"/> für einen Ereignis-Eintrag in das CEvent-System.
        /// Wird &quot;<c>null</c>&quot; übergeben (was auch bei der Ausführung von Clients passiert), geschieht halt nichts für diesen Punkt.
        /// </param>
        /// <param name="principal">Der Authentifizierte Benutzer. Wenn die Aktion lokal aufgerufen wird (z.B. durch Schwellwerte),
        /// kann dieser Parameter gleich <c>null</c> übergeben werden.</param>
        /// <returns>
        /// Gibt an, ob die Aktion komplett ausgeführt wurde.
        /// Bei Property-Aktionen immer blind positiv (auch wenn wer anderes als der Pascal-Teil dieses überschreibt),
        /// da das Ergebnis von zusätzlichen Prüfungen des Pascal-Programmes abhängig ist
        /// </returns>
        public override ExecuteActionResult ExecuteActionInDefaultManner(
            ActionParameterSerializationWrapper parameter,
            PrincipalBase principal,
            IEventSystemRegister eventSystems)
        {
            // Callback und Antwort vorbereiten
            ExecuteActionResult returnable = ExecuteActionResult.ExecutedInDefaultMannerBase;
            // Copy holen
            DPValueProperty targetProperty = ParentDataPoint.GetValueProperty(m_ToBeModifiedPropertyName);
            // The user name is null for local calls without a principal.
            string userName = principal != null ? principal.Identity.Name : null;
            // Only a resolved target is masked. Otherwise nothing is written and a
            // misconfiguration is logged.
            if (targetProperty != null)
            {
                // The long is reinterpreted bit for bit as ulong and back in an unchecked context,
                // so negative values keep their bit pattern. For example, -1 becomes
                // 0xFFFFFFFFFFFFFFFF before masking.
                long tmp = (long)m_MaskValue.ProduceMaskedOutput((ulong)targetProperty.GetTypedValue<long>());
                // The masked result replaces the source value and is marked current and good, so
                // repeated executions operate on the already masked value.
                targetProperty.SetValue(tmp, ValuePropertyAttributes.NowAndGood);
                // The logged value is the signed result that was written.
                LogResultOfActionInDefaultManner("Setting masked value of \"{1}\" by \"{0}\" on target property \"{2}\" to \"{3}\"", m_ToBeModifiedPropertyName, tmp, userName, eventSystems, out returnable.LogWritten);
            }
            else
            {
                // Null is logged as the value because nothing was changed.
                LogResultOfActionInDefaultManner("Setting masked value of \"{1}\" by \"{0}\" on property \"{2}\" is misconfigured.", m_ToBeModifiedPropertyName, null, userName, eventSystems, out returnable.LogWritten);
            }

            // The same result is returned on both branches.
            return returnable;
        }

        /// <summary>
        /// Der Vorgabename für diese Eigenschaft innerhalb der DataPoint-Etikette, welche für die Bestimmung des 
        /// Editor-Icons in Editoren und Engineering-Text-Exports heran gezogen wird.
        /// Wird dieser Wert <c>null</c> oder leerstring zurück gegeben, so ist dies die Objekt-Serialisierungs-Vorgabe.
        /// Standard-Property-Vorgabenamen sollte für die korrekte Handhabung von Klone-Aufrufen von der Klasse 
        /// <see cref="DPPropertyDescription"/> per Standard via Refletion aus den jeweiligen (abgeleiteten) Property-Typen ermittelt werden.
        /// </summary>
        public override string DefaultName
        {
            // Serialization default name. Stored configurations depend on it staying unchanged.
            get { return "maskValueAction"; }
        }

        /// <summary>
        /// Lese-Routine für den alleinigen Objekt-Inhalt einer Instanz dieser Klasse.
        /// Diese wird von der Standard-Implementierung von <see cref="ReadFrom"/> sowie aufrufenden, davon abgeleiteten
        /// Klassen aufgerufen nachdem diese ihre eigenen <see cref="IsReadOnly"/>-prüfungen und anderen Locks geprüft und eingeführt haben.
        /// </summary>
        /// <param name="reader">Quelle, aus welche die serialisierte Darstellung des Inhalts/Zustands dieses Objeks stammt.</param>
        protected override void ReadContent_AlreadyLockedBySyncLockForDPPropertyAccess(IReader reader)
        {
            // Basisklasse
            base.ReadContent_AlreadyLockedBySyncLockForDPPropertyAccess(reader);

            // The mask is read as a nested object under "mask". The field is assigned whatever the
            // reader yields, including null when the element is absent.
            m_MaskValue = reader.ReadObject<Data.BasicDPProperties.ValueProperties.StateMapping>("http://dev.jalmedor.eu/scada/basic-props", "mask");
            // Falls back to "Source", matching the constructor default. The name is interned
            // because it is shared across many points.
            m_ToBeModifiedPropertyName = StringHelper.InternSafe(reader.ReadValueAsElement("http://dev.jalmedor.eu/scada/basic-props", "toBeModified", "Source"));
            // Falls back to zero, matching the default that WriteContent passes.
            m_TimeButtonFunctionDuration = reader.ReadValueAsElement("http://dev.jalmedor.eu/scada/basic-props", "timeFuncDur", TimeSpan.Zero);

        }

        /// <summary>
        /// Schreibe-Routine für den alleinigen Objekt-Inhalt einer Instanz dieser Klasse.
        /// Diese wird von der Standard-Implementierung von <see cref="ReadFrom"/> sowie vor von davon abgeleiteten Klassen aufgerufen, nachdem
        /// deren <see cref="IsReadOnly"/>- und weitere <see cref="ContainerBase.SyncLock">SyncLock-</see>Prüfungen abgeschlossen wurden.
        /// </summary>
        /// <param name="writer">Ziel, in welches die serialisierte Darstellung des Inhalts/Zustands dieses Objeks geschrieben wird.</param>
        protected override void WriteContent_AlreadyLockedBySyncLockForDPPropertyAccess(IWriter writer)
        {
            // Basisklasse
            base.WriteContent_AlreadyLockedBySyncLockForDPPropertyAccess(writer);
            // The write order mask, toBeModified, timeFuncDur mirrors the read order above. Keep
            // both in step.
            writer.WriteObject("http://dev.jalmedor.eu/scada/basic-props", "mask", m_MaskValue);
            // The element name must match "toBeModified" in ReadContent.
            writer.WriteValueAsElement("http://dev.jalmedor.eu/scada/basic-props", "toBeModified", m_ToBeModifiedPropertyName);
            // Zero is passed as the default so the writer can leave out the element, and the
            // reader restores zero when it is missing.
            writer.WriteValueAsElement("http://dev.jalmedor.eu/scada/basic-props", "timeFuncDur", m_TimeButtonFunctionDuration, TimeSpan.Zero);
        }

        #endregion

        /// <summary>
        /// Die Aktion ist maskierend (ist in <see cref="ExecuteActionInDefaultManner"/> aktiv)
        /// </summary>
        /// <value>Maskenwert</value>
        public Data.BasicDPProperties.ValueProperties.StateMapping MaskValue
        {
            // Returns the stored reference, not a copy.
            get { return m_MaskValue; }
            // Setting null is accepted here. Execution then calls ProduceMaskedOutput on this
            // field.
            set { m_MaskValue = value; }
        }

        /// <summary>
        ///  Desjenigen Property auf dem DP das maskiert wird. Hat nichts mit der Aktion an sich zu tun.
        /// </summary>
        /// <value>Property das verändert wird.</value>
        public string ToBeModifiedPropertyName
        {
            // Read-only from outside. It can only be set by the constructors or by
            // deserialization.
            get
            {
                // Plain field access.
                return m_ToBeModifiedPropertyName;
            }
        }

        /// <summary>
        /// Gibt die maximale Zeit an Nach_welcher/in_welcher ein zweiter Aufruf akzeptiert wird.
        /// </summary>
        /// <value>Maximale Zeitdauer</value>
        public TimeSpan TimeButtonFunctionDuration
        {
            // Read-only. Only the constructors and deserialization set it.
            get { return m_TimeButtonFunctionDuration; }
        }

    }
}
