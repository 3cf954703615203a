/*
 * Extends the base state mapping with an alarm flag and supplies ready-made mapping tables for
 * digital, alarm and controller-connection values. The constructors that copy from an
 * IStateMapping or an HmiGraphicStateMapping take over the shared mapping fields, and only the HMI
 * overload also carries the alarm flag across. Equality and hashing combine the base result with
 * the flag. Serialization handles the flag as an optional attribute after the base class has read
 * or written its own data.
 */
using System;
using RALROVO.Core.Gettext;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor;

namespace RALROVO.SharkPLC.IDE.Definitions.LibraryModel
{
    [SerializationGuid("4EFCDF43-2112-4A36-8452-409F14B77C51")]
    public class ScadaStateMapping : StateMapping, IEquatable<ScadaStateMapping>
    {
        private bool m_IsAlarmState;
        public bool IsAlarmState
        {
            get => m_IsAlarmState;
            set { m_IsAlarmState = value; }
        }

        public ScadaStateMapping()
        {
            InitializeDefaultValues();
        }

        /// <summary>
        /// Copies the seven shared members one by one, but not IsAlarmState, so a mapping built
        /// this way stays non-alarm whatever the source was; a null argument throws
        /// NullReferenceException on the first read.
        /// </summary>
        public ScadaStateMapping(IStateMapping stateMapping)
        {
            InitializeDefaultValues();
            MappingType = stateMapping.MappingType;
            Value = stateMapping.Value;
            AndMask = stateMapping.AndMask;
            NopMask = stateMapping.NopMask;
            Text = stateMapping.Text;
            IsUnknownValue = stateMapping.IsUnknownValue;
            IsDefaultState = stateMapping.IsDefaultState;
        }

        /// <summary>
        /// Same copy as the IStateMapping overload plus IsAlarmState, so an HMI graphic mapping
        /// keeps its alarm marking.
        /// </summary>
        public ScadaStateMapping(HmiGraphicStateMapping hmiGraphicStateMapping)
        {
            InitializeDefaultValues();
            MappingType = hmiGraphicStateMapping.MappingType;
            Value = hmiGraphicStateMapping.Value;
            AndMask = hmiGraphicStateMapping.AndMask;
            NopMask = hmiGraphicStateMapping.NopMask;
            Text = hmiGraphicStateMapping.Text;
            IsUnknownValue = hmiGraphicStateMapping.IsUnknownValue;
            IsDefaultState = hmiGraphicStateMapping.IsDefaultState;
            IsAlarmState = hmiGraphicStateMapping.IsAlarmState;
        }

        /// <summary>
        /// Each constructor calls this first, so the values it copies afterwards overwrite the
        /// false set here.
        /// </summary>
        protected void InitializeDefaultValues()
        {
            IsAlarmState = false;
        }

        /// <summary>
        /// Value 0 shows OFF and 1 shows ON, and neither is marked as default or alarm. The
        /// readonly modifier fixes only the array reference, so changing an element changes it for
        /// every user of the table.
        /// </summary>
        public static readonly ScadaStateMapping[] DefaultDigitalMappings = new[]
        {
            new ScadaStateMapping
            {
                MappingType = StateMappingType.Value,
                Value = 0,
                Text = "OFF"
            },
            new ScadaStateMapping
            {
                MappingType = StateMappingType.Value,
                Value = 1,
                Text = "ON"
            }
        };

        /// <summary>
        /// States 0 to 4, where 0 is the default state and only 1 and 2 are marked as alarms.
        /// </summary>
        public static readonly ScadaStateMapping[] DefaultAlarmMappings = new[]
        {
            new ScadaStateMapping
            {
                MappingType = StateMappingType.Value,
                Value = 0,
                Text = "Normal",
                IsDefaultState = true
            },
            new ScadaStateMapping
            {
                MappingType = StateMappingType.Value,
                Value = 1,
                Text = "Active",
                IsAlarmState = true
            },
            new ScadaStateMapping
            {
                MappingType = StateMappingType.Value,
                Value = 2,
                Text = "Active Acknowledged",
                IsAlarmState = true
            },
            new ScadaStateMapping
            {
                MappingType = StateMappingType.Value,
                Value = 3,
                Text = "Memory Acknowledged"
            },
            new ScadaStateMapping
            {
                MappingType = StateMappingType.Value,
                Value = 4,
                Text = "Memory"
            }
        };

        /// <summary>
        /// Only value 1, the disconnected state, is marked as an alarm.
        /// </summary>
        public static readonly ScadaStateMapping[] DefaultControllerConnectionMappings = new[]
        {
            new ScadaStateMapping
            {
                MappingType = StateMappingType.Value,
                Value = 0,
                Text = "Connected"
            },
            new ScadaStateMapping
            {
                MappingType = StateMappingType.Value,
                Value = 1,
                Text = "Disconnected",
                IsAlarmState = true
            }
        };

        public override int GetHashCode()
        {
            // The flag's hash is 1 for true and 0 for false, so the XOR flips only the lowest bit.
            // Equal mappings still hash alike.
            return base.GetHashCode() ^ IsAlarmState.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            // The as cast turns null and any other type into null, so the typed overload decides.
            return Equals(obj as ScadaStateMapping);
        }

        public bool Equals(ScadaStateMapping other)
        {
            // The && short-circuits, so other's flag is read only after base.Equals has accepted
            // other.
            return 
                base.Equals(other) &&
                Equals(other.m_IsAlarmState, m_IsAlarmState);
        }

        public override object Clone()
        {
            // Shallow copy: the clone gets its own flag value, while reference-type fields keep
            // pointing at the original's objects.
            ScadaStateMapping clone = MemberwiseClone() as ScadaStateMapping;
            return clone;
        }

        // Serialization.

        public override void ReadFrom(IReader reader)
        {
            // Falls back to false when the attribute is absent.
            base.ReadFrom(reader);

            m_IsAlarmState =
                    reader.ReadValueAsAttribute<bool>(
                                    "http://dev.jalmedor.eu/shark-ide-2",
                                    "isAlarmState",
                                    false);
        }

        public override void WriteTo(IWriter writer)
        {
            base.WriteTo(writer);

            // A false flag is not written and reads back as false through the default in ReadFrom,
            // so the round trip keeps the value.
            if (IsAlarmState)
                writer.WriteValueAsAttribute(
                    "http://dev.jalmedor.eu/shark-ide-2",
                    "isAlarmState",
                    IsAlarmState);
        }
    }
}
