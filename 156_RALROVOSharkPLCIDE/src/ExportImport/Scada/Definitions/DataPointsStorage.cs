/*
 * Groups data-point table gadgets by the HMI link they are bound to, then decides, when a schema
 * asks for a gadget on a link, whether an existing compatible gadget can be reused or the schema's
 * gadget must be added with a fresh Id. RegisterDpTableGadgets walks the table tree and fills one
 * DpTableGadgetsStorage per link, which lists the gadgets under their TypeId. GetOrAddSchemaGadget
 * looks up that per-link storage, and the storage searches the types allowed by the compatibility
 * table, using GadgetParametersMatch to test each candidate. HmiLinkComparer makes distinct link
 * objects that name the same item and variable share one storage.
 */
namespace RALROVO.SharkPLC.IDE.ExportImport.Scada.Definitions
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using RALROVO.ApplicationModel.Infrastructure.Document;
    using RALROVO.Core.Extensions;
    using StType = RALROVO.SharkPLC.Compiler.STLib.Type;
    using RALROVO.SharkPLC.IDE.Definitions;
    using RALROVO.SharkPLC.IDE.Definitions.DpTableTemplateModel;
    using RALROVO.SharkPLC.IDE.Definitions.Hmi.Base;
    using RALROVO.SharkPLC.IDE.Definitions.LibraryModel;

    /// <summary>
    /// Shared by registration and schema lookup: both the per-link dictionary and the schema set
    /// are guarded by locking the collection object itself, and each DpTableGadgetsStorage locks
    /// its own dictionary.
    /// </summary>
    public class DataPointsStorage
    {
        /// <summary>
        /// Receives the Id of every registered gadget and later issues Ids for newly added schema
        /// gadgets, so both paths go through this one generator.
        /// </summary>
        private DpIdGenerator m_DpIdGenerator;
        /// <summary>
        /// Keyed through HmiLinkComparer rather than reference equality, so two PlcVariableLink
        /// objects with equal item and variable references map to the same storage.
        /// </summary>
        private Dictionary<IHmiLinkBase, DpTableGadgetsStorage> m_DpTableGadgets;
        
        /// <summary>
        /// Holds only gadgets that GetOrAddSchemaGadget added itself; reused existing gadgets never
        /// land here.
        /// </summary>
        private HashSet<DpTableGadget> m_SchemaGadgets;
        /// <summary>
        /// Returns an array copied under the lock, so callers can enumerate while other threads
        /// keep adding schema gadgets.
        /// </summary>
        public IEnumerable<DpTableGadget> SchemaGadgets
        {
            get
            {
                lock (m_SchemaGadgets)
                {
                    return m_SchemaGadgets.ToArray();
                }
            }
        }

        public DataPointsStorage()
        {
            m_DpIdGenerator = DpIdGenerator.GetGenerator();
            m_DpTableGadgets = new Dictionary<IHmiLinkBase, DpTableGadgetsStorage>(new HmiLinkComparer());
            m_SchemaGadgets = new HashSet<DpTableGadget>();
        }

        /// <summary>
        /// Snapshots the storages under the dictionary lock, then lets each storage append its
        /// gadgets under its own lock, so neither lock is held across the other. The result is a
        /// new list, and a gadget registered twice appears twice.
        /// </summary>
        public IEnumerable<DpTableGadget> AllGadgets
        {
            get
            {
                var allGadgets = new List<DpTableGadget>();
                DpTableGadgetsStorage[] dTGsCopy;
                lock (m_DpTableGadgets)
                {
                    dTGsCopy = m_DpTableGadgets.Values.ToArray();
                }
                foreach (var dtg in dTGsCopy)
                {
                    dtg.GetAllGadgets(allGadgets);
                }

                return allGadgets;
            }
        }

        /// <summary>
        /// Recursive: groups are descended into and data points are filed by link. Items that are
        /// neither kind are skipped, as are data points with no gadget, no variable link property
        /// or a null link. Add does not check for duplicates, so calling this twice with the same
        /// items stores each gadget twice.
        /// </summary>
        public void RegisterDpTableGadgets(IEnumerable<DpTableItem> dpTableItems)
        {
            foreach (DpTableItem dpTableItem in dpTableItems)
            {
                if (dpTableItem.IsItem("dpt_data_point"))
                {
                    DpTableGadget dpTableGadget = DpTableItemProperties.GadgetProperty.Get(dpTableItem);
                    //some gadget may create only outher editors for lan/scope what is not visible in hmits
                    if (dpTableGadget != null && DpTableGadgetProperties.VariableLinkProperty.IsDefinedFor(dpTableGadget))
                    {
                        IHmiLinkBase hmiLink = DpTableGadgetProperties.VariableLinkProperty.Get(dpTableGadget);
                        if (hmiLink != null)
                        {
                            DpTableGadgetsStorage dpTableGadgetsStorage;
                            // The dictionary lock covers only lookup or creation. Adding to the
                            // storage happens outside it, because the storage has its own lock.
                            lock (m_DpTableGadgets)
                            {
                                dpTableGadgetsStorage = GetOrCreateDpTableGadgetsStorage(hmiLink);
                            }
                            dpTableGadgetsStorage.Add(dpTableGadget);

                            // Each registered gadget's existing Id is handed to the shared
                            // generator, the same one GetOrAddSchemaGadget later asks for new Ids.
                            Guid currentDpId = ItemProperties.IdProperty.Get(dpTableGadget);
                            m_DpIdGenerator.AddGuid(currentDpId);
                        }
                    }
                }
                else if (dpTableItem.IsItem("dpt_group"))
                {
                    RegisterDpTableGadgets(dpTableItem.Children);
                }
            }
        }

        /// <summary>
        /// Returns either an existing compatible gadget for the link or schemaGadget itself. Only
        /// in the second case is schemaGadget given a new Id and recorded in SchemaGadgets. A
        /// schema gadget whose TypeId is missing from the compatibility table makes the storage
        /// throw ArgumentException.
        /// </summary>
        public DpTableGadget GetOrAddSchemaGadget(IHmiLinkBase link, DpTableGadget schemaGadget)
        {
            // A null link has no storage to search, so nothing is added and the caller gets null.
            if (link == null)
                return null;

            DpTableGadgetsStorage dpTableGadgetsStorage;
            lock (m_DpTableGadgets)
            {
                dpTableGadgetsStorage = GetOrCreateDpTableGadgetsStorage(link);
            }

            var result = dpTableGadgetsStorage.GetOrAdd(schemaGadget);
            // Item2 is true only when the storage stored schemaGadget as a new entry. A reused
            // gadget keeps its registered Id.
            if (result.Item2)
            {
                lock (m_SchemaGadgets)
                {
                    // The Id is assigned inside the schema lock, so a gadget is already identified
                    // by the time another thread can see it in SchemaGadgets.
                    ItemProperties.IdProperty.Set(result.Item1, m_DpIdGenerator.GetDpId(link));
                    m_SchemaGadgets.Add(result.Item1);
                }
            }

            return result.Item1;
        }

        /// <summary>
        /// Not thread safe by itself: both callers hold the m_DpTableGadgets lock around this call.
        /// The factory creates an empty storage when the link has none yet.
        /// </summary>
        private DpTableGadgetsStorage GetOrCreateDpTableGadgetsStorage(IHmiLinkBase link)
        {
            return m_DpTableGadgets.GetCreate(link, () => new DpTableGadgetsStorage());
        }
    }

    /// <summary>
    /// Gadgets bound to one HMI link, bucketed by TypeId. All reads and writes lock
    /// m_GadgetsForType.
    /// </summary>
    internal class DpTableGadgetsStorage
    {
        private readonly Dictionary<string, List<DpTableGadget>> m_GadgetsForType = new Dictionary<string, List<DpTableGadget>>();

        /// <summary>
        /// Appends into the caller's buffer instead of returning a new list, so AllGadgets can
        /// gather every storage into one list.
        /// </summary>
        public void GetAllGadgets(List<DpTableGadget> buffer)
        {
            lock (m_GadgetsForType)
            {
                foreach(var gadgetsForType in m_GadgetsForType.Values)
                    buffer.AddRange(gadgetsForType);
            }
        }

        /// <summary>
        /// Creates the bucket for a TypeId the first time it is seen, then appends. The same gadget
        /// can be appended more than once.
        /// </summary>
        internal void Add(DpTableGadget dpTableGadget)
        {
            var dpTableGadgetTypeId = dpTableGadget.TypeId;
            lock (m_GadgetsForType)
            {
                if (!m_GadgetsForType.ContainsKey(dpTableGadgetTypeId))
                {
                    m_GadgetsForType.Add(dpTableGadgetTypeId, new List<DpTableGadget>());
                }

                m_GadgetsForType[dpTableGadgetTypeId].Add(dpTableGadget);
            }
        }

        /// <summary>
        /// Searches the compatible TypeIds in table order, and each bucket in insertion order. The
        /// first gadget whose parameters match is returned with false. If none matches, the schema
        /// gadget is stored under its own TypeId and returned with true. Everything runs under one
        /// lock, so two concurrent calls cannot both add an equivalent gadget.
        /// </summary>
        internal (DpTableGadget, bool) GetOrAdd(DpTableGadget fromSchemaGadget)
        {
            var gadgetTypeId = fromSchemaGadget.TypeId;

            lock (m_GadgetsForType)
            {
                // This throws for an unknown TypeId while inside the lock. The lock statement
                // releases the lock as the exception leaves.
                var compatibleGadgetTypes = GetCompatibleGadgets(gadgetTypeId);
                foreach (var typeId in compatibleGadgetTypes)
                {
                    if (m_GadgetsForType.ContainsKey(typeId))
                    {
                        var compatibleGadgetsByTypeId = m_GadgetsForType[typeId];
                        foreach (var dtg in compatibleGadgetsByTypeId)
                        {
                            if (GadgetParametersMatch(fromSchemaGadget, dtg))
                            {
                                return (dtg, false);
                            }
                        }
                    }
                }

                if (!m_GadgetsForType.ContainsKey(gadgetTypeId))
                {
                    m_GadgetsForType.Add(gadgetTypeId, new List<DpTableGadget>()); //must be added beause it gets new dpId from m_DpIdGenerator
                }

                // Storing the schema gadget here lets a later request for the same link and an
                // equivalent gadget reuse it instead of adding another.
                m_GadgetsForType[gadgetTypeId].Add(fromSchemaGadget);

                return (fromSchemaGadget, true);
            }
        }

        /// <summary>
        /// Maps a requested TypeId to the existing TypeIds that may stand in for it. For example, a
        /// requested dp_analogInput may reuse an existing analogInput, analogOutput, digitalInput
        /// or digitalOutput gadget. Each output type, and the other listed types, accepts only its
        /// own TypeId.
        /// </summary>
        private readonly static Dictionary<string, string[]> m_GadgetsCompatibility = new Dictionary<string, string[]>
        {
            { "dp_alarmStatus" , new[] {"dp_alarmStatus"} },
            { "dp_alarmPoint" , new[] {"dp_alarmPoint"} },
            { "dp_analogInput" , new[] {"dp_analogInput", "dp_analogOutput", "dp_digitalInput", "dp_digitalOutput" } },
            { "dp_analogOutput" , new[] {"dp_analogOutput"} },
            { "dp_dateTimeInput" , new[] {"dp_dateTimeInput", "dp_dateTimeOutput"} },
            { "dp_dateTimeOutput" , new[] {"dp_dateTimeOutput"} },
            { "dp_digitalInput" , new[] {"dp_digitalInput", "dp_digitalOutput"} },
            { "dp_digitalOutput" , new[] {"dp_digitalOutput"} },
            { "dp_stringInput" , new[] {"dp_stringInput", "dp_stringOutput"} },
            { "dp_stringOutput" , new[] {"dp_stringOutput"} },
            { "dp_timeSpanInput" , new[] {"dp_timeSpanInput", "dp_timeSpanOutput"} },
            { "dp_timeSpanOutput" , new[] {"dp_timeSpanOutput"} },
            { "dp_controllerConnectionStatus" , new[] {"dp_controllerConnectionStatus"} },
            { "dp_tpg" , new[] {"dp_tpg"} }
        };

        /// <summary>
        /// Every TypeId used by GetOrAdd must be a key here. Any other TypeId is rejected with an
        /// exception instead of matching nothing.
        /// </summary>
        private string[] GetCompatibleGadgets(string gadgetTypeId)
        {
            if (!m_GadgetsCompatibility.ContainsKey(gadgetTypeId))
            {
                throw new ArgumentException("IsCompatibleGadget - dpTableGadget1.TypeId unknown gadget TypeId");
            }

            return m_GadgetsCompatibility[gadgetTypeId];
        }

        /// <summary>
        /// Starts at true and only ANDs in the checks for the requested type, so a type with no
        /// checks accepts any compatible candidate. For example, a requested dp_analogInput matches
        /// an existing dp_digitalOutput on the same link. A TypeId with no case here also yields
        /// true.
        /// </summary>
        private bool GadgetParametersMatch(DpTableGadget fromSchemaGadget, DpTableGadget existingGadget)
        {
            bool a2Match = true;
            switch (fromSchemaGadget.TypeId)
            {
                case "dp_alarmStatus":
                    a2Match &= Match_StateMappings(fromSchemaGadget, existingGadget);
                    break;
                case "dp_alarmPoint":
                    a2Match &= Match_StateMappings(fromSchemaGadget, existingGadget);
                    break;
                case "dp_analogInput":
                    break;
                case "dp_analogOutput":
                    // Output-type parameters are compared only when the candidate is itself an
                    // analog output.
                    if (existingGadget.TypeId == "dp_analogOutput")
                    {
                        a2Match &= Match_AnalogOutputType(fromSchemaGadget, existingGadget);

                        // Which extra parameters must agree depends on the output mode of the
                        // requested gadget: button sets for discrete values, limits and steps for
                        // plus/minus. Other modes compare only the output type.
                        var outputType = DpTableGadgetProperties.AnalogOutputType.Get(fromSchemaGadget);
                        switch (outputType)
                        {
                            case AnalogOutputType.DiscreteValues:
                                a2Match &= Match_AnalogButtons(fromSchemaGadget, existingGadget);
                                break;
                            case AnalogOutputType.PlusMinusInit:
                                a2Match &= Match_CheckLowLimit(fromSchemaGadget, existingGadget);
                                a2Match &= Match_CheckHighLimit(fromSchemaGadget, existingGadget);
                                a2Match &= Match_Decrement(fromSchemaGadget, existingGadget);
                                a2Match &= Match_Increment(fromSchemaGadget, existingGadget);
                                break;
                            default:
                                break;
                        }
                    }
                    break;
                case "dp_dateTimeInput":
                case "dp_dateTimeOutput":
                    break;
                case "dp_digitalInput":
                case "dp_controllerConnectionStatus":
                    break;
                case "dp_digitalOutput":
                    // The mask-action flag is compared only between two digital outputs. State
                    // mappings are compared for digital output or digital input candidates.
                    if (existingGadget.TypeId == "dp_digitalOutput")
                    {
                        a2Match &= Match_GenerateSetMaskActionProperty(fromSchemaGadget, existingGadget);
                    }
                    
                    if (existingGadget.TypeId == "dp_digitalOutput" || existingGadget.TypeId == "dp_digitalInput")
                    {
                        a2Match &= Match_StateMappings(fromSchemaGadget, existingGadget);
                    }
                    break;
                case "dp_stringInput":
                case "dp_stringOutput":
                    break;
                case "dp_timeSpanInput":
                case "dp_timeSpanOutput":
                    break;
                // TPG gadgets are compared only by their TPG state mappings.
                case "dp_tpg":
                    a2Match &= Match_TpgStateMappings(fromSchemaGadget, existingGadget);
                    break;
            }

            return a2Match;
        }

        /// <summary>
        /// Each of these Match_ helpers reads one property from both gadgets and reports whether
        /// the two values are equal.
        /// </summary>
        private bool Match_CheckAlarmMin(DpTableGadget dpTableGadget1, DpTableGadget dpTableGadget2)
        {
            bool value1 = DpTableGadgetProperties.CheckAlarmMin.Get(dpTableGadget1);
            bool value2 = DpTableGadgetProperties.CheckAlarmMin.Get(dpTableGadget2);
            return value1 == value2;
        }

        private bool Match_CheckAlarmMax(DpTableGadget dpTableGadget1, DpTableGadget dpTableGadget2)
        {
            bool value1 = DpTableGadgetProperties.CheckAlarmMax.Get(dpTableGadget1);
            bool value2 = DpTableGadgetProperties.CheckAlarmMax.Get(dpTableGadget2);
            return value1 == value2;
        }

        private bool Match_AlarmMemoryEnabled(DpTableGadget dpTableGadget1, DpTableGadget dpTableGadget2)
        {
            bool value1 = DpTableGadgetProperties.AlarmMemoryEnabled.Get(dpTableGadget1);
            bool value2 = DpTableGadgetProperties.AlarmMemoryEnabled.Get(dpTableGadget2);
            return value1 == value2;
        }

        private bool Match_AlarmDelay(DpTableGadget dpTableGadget1, DpTableGadget dpTableGadget2)
        {
            var alarmDelayMs1 = DpTableGadgetProperties.AlarmDelay.Get(dpTableGadget1);
            var alarmDelayMs2 = DpTableGadgetProperties.AlarmDelay.Get(dpTableGadget2);
            return alarmDelayMs1 == alarmDelayMs2;
        }

        private bool Match_AnalogOutputType(DpTableGadget dpTableGadget1, DpTableGadget dpTableGadget2)
        {
            var analogOutputType1 = DpTableGadgetProperties.AnalogOutputType.Get(dpTableGadget1);
            var analogOutputType2 = DpTableGadgetProperties.AnalogOutputType.Get(dpTableGadget2);
            return analogOutputType1 == analogOutputType2;
        }

        private bool Match_CheckLowLimit(DpTableGadget dpTableGadget1, DpTableGadget dpTableGadget2)
        {
            bool checkLowLimit1 = DpTableGadgetProperties.CheckLowLimit.Get(dpTableGadget1);
            bool checkLowLimit2 = DpTableGadgetProperties.CheckLowLimit.Get(dpTableGadget2);
            return checkLowLimit1 == checkLowLimit2;
        }

        private bool Match_CheckHighLimit(DpTableGadget dpTableGadget1, DpTableGadget dpTableGadget2)
        {
            bool checkHighLimit1 = DpTableGadgetProperties.CheckHighLimit.Get(dpTableGadget1);
            bool checkHighLimit2 = DpTableGadgetProperties.CheckHighLimit.Get(dpTableGadget2);
            return checkHighLimit1 == checkHighLimit2;
        }

        private bool Match_Decrement(DpTableGadget dpTableGadget1, DpTableGadget dpTableGadget2)
        {
            double decrement1 = DpTableGadgetProperties.Decrement.Get(dpTableGadget1);
            double decrement2 = DpTableGadgetProperties.Decrement.Get(dpTableGadget2);
            return decrement1 == decrement2;
        }

        private bool Match_Increment(DpTableGadget dpTableGadget1, DpTableGadget dpTableGadget2)
        {
            double increment1 = DpTableGadgetProperties.Increment.Get(dpTableGadget1);
            double increment2 = DpTableGadgetProperties.Increment.Get(dpTableGadget2);
            return increment1 == increment2;
        }

        /// <summary>
        /// Treats null and zero-length button arrays as the same empty set. Two non-empty sets
        /// match when they have equal length and every button of the second set is found in the
        /// first, compared with ScadaAnalogButtonComparer. Order is ignored. For example, [A,B]
        /// matches [B,A], but [A,B] does not match [A,B,C] because the lengths differ.
        /// </summary>
        private bool Match_AnalogButtons(DpTableGadget dpTableGadget1, DpTableGadget dpTableGadget2)
        {
            AnalogButtons analogButtons1 = DpTableGadgetProperties.AnalogButtons.Get(dpTableGadget1);
            AnalogButtons analogButtons2 = DpTableGadgetProperties.AnalogButtons.Get(dpTableGadget2);

            var analogButtons1IsEmpty = analogButtons1.Buttons == null || analogButtons1.Buttons.Length == 0;
            var analogButtons2IsEmpty = analogButtons2.Buttons == null || analogButtons2.Buttons.Length == 0;

            if (analogButtons1IsEmpty && analogButtons2IsEmpty)
                return true;
            // Exactly one side is empty here, so the sets cannot match.
            if ((analogButtons1IsEmpty && !analogButtons2IsEmpty) || (!analogButtons1IsEmpty && analogButtons2IsEmpty))
                return false;

            if (analogButtons1.Buttons.Length != analogButtons2.Buttons.Length)
            {
                return false;
            }

            // Hashing the first set makes each lookup from the second set cheap, instead of
            // comparing every pair.
            var hashSet = new HashSet<AnalogButton>(ScadaAnalogButtonComparer.Instance);
            foreach (var analogButton in analogButtons1.Buttons)
            {
                hashSet.Add(analogButton);
            }

            foreach (var analogButton in analogButtons2.Buttons)
            {
                if (!hashSet.Contains(analogButton))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Apart from the empty case, units must match exactly, using the ordinal comparison of
        /// string.Equals.
        /// </summary>
        private bool Match_Unit(DpTableGadget dpTableGadget1, DpTableGadget dpTableGadget2)
        {
            string unit1 = DpTableGadgetProperties.Unit.Get(dpTableGadget1);
            string unit2 = DpTableGadgetProperties.Unit.Get(dpTableGadget2);
            if (string.IsNullOrEmpty(unit1) && string.IsNullOrEmpty(unit2)) //accept empty and null strings for unit
                return true;

            return string.Equals(unit1, unit2);
        }

        private bool Match_DecimalPlaces(DpTableGadget dpTableGadget1, DpTableGadget dpTableGadget2)
        {
            int decimalPlaces1 = DpTableGadgetProperties.DecimalPlaces.Get(dpTableGadget1);
            int decimalPlaces2 = DpTableGadgetProperties.DecimalPlaces.Get(dpTableGadget2);
            return decimalPlaces1 == decimalPlaces2;
        }

        private bool Match_Min(DpTableGadget dpTableGadget1, DpTableGadget dpTableGadget2)
        {
            return DpTableGadgetProperties.Min.Get(dpTableGadget1) == DpTableGadgetProperties.Min.Get(dpTableGadget2);
        }

        private bool Match_Max(DpTableGadget dpTableGadget1, DpTableGadget dpTableGadget2)
        {
            return DpTableGadgetProperties.Max.Get(dpTableGadget1) == DpTableGadgetProperties.Max.Get(dpTableGadget2);
        }

        private bool Match_Step(DpTableGadget dpTableGadget1, DpTableGadget dpTableGadget2)
        {
            return DpTableGadgetProperties.Step.Get(dpTableGadget1) == DpTableGadgetProperties.Step.Get(dpTableGadget2);
        }

        /// <summary>
        /// Compares the GenerateUnsetMaskActionProperties value of both gadgets.
        /// </summary>
        private bool Match_GenerateSetMaskActionProperty(DpTableGadget dpTableGadget1, DpTableGadget dpTableGadget2)
        {
            return DpTableGadgetProperties.GenerateUnsetMaskActionProperties.Get(dpTableGadget1)
                == DpTableGadgetProperties.GenerateUnsetMaskActionProperties.Get(dpTableGadget2);
        }

        /// <summary>
        /// A null mapping and an empty mapping count as equal, in either order. All other cases,
        /// including both null, fall back to object.Equals.
        /// </summary>
        private bool Match_StateMappings(DpTableGadget dpTableGadget1, DpTableGadget dpTableGadget2)
        {
            var stateMappings1 = DpTableGadgetProperties.StateMappings.Get(dpTableGadget1);
            var stateMappings2 = DpTableGadgetProperties.StateMappings.Get(dpTableGadget2);

            if (stateMappings1 == null && stateMappings2?.Count == 0)
                return true;

            if ((stateMappings1 != null && stateMappings1.Count == 0) && stateMappings2 == null)
                return true;
            
            return object.Equals(stateMappings1, stateMappings2);
        }

        /// <summary>
        /// Same null and empty rules as Match_StateMappings, applied to the TPG state mappings
        /// property.
        /// </summary>
        private bool Match_TpgStateMappings(DpTableGadget dpTableGadget1, DpTableGadget dpTableGadget2)
        {
            var stateMappings1 = DpTableGadgetProperties.TpgStateMappings.Get(dpTableGadget1);
            var stateMappings2 = DpTableGadgetProperties.TpgStateMappings.Get(dpTableGadget2);

            if (stateMappings1 == null && stateMappings2?.Count == 0)
                return true;

            if ((stateMappings1 != null && stateMappings1.Count == 0) && stateMappings2 == null)
                return true;

            return object.Equals(stateMappings1, stateMappings2);
        }

        /// <summary>
        /// Min, Max and Step are compared only when either gadget's linked variable has a double
        /// TPG type. Otherwise the gadgets match on these fields whatever their values.
        /// </summary>
        private bool Match_TpgMinMaxStep(DpTableGadget dpTableGadget1, DpTableGadget dpTableGadget2)
        {
            var hmiLink1 = DpTableGadgetProperties.VariableLinkProperty.Get(dpTableGadget1);
            var hmiLink2 = DpTableGadgetProperties.VariableLinkProperty.Get(dpTableGadget2);

            StType varType1 = null;
            StType varType2 = null;
            // With a null link the call is skipped, the variable type stays null, and that side
            // cannot turn the comparison on.
            hmiLink1?.TryGetVariableType(out varType1);
            hmiLink2?.TryGetVariableType(out varType2);

            if ((varType1 != null && varType1.IsDoubleTPG()) || (varType2 != null && varType2.IsDoubleTPG()))
            {
                bool minMaxStepMatch = true;
                minMaxStepMatch &= Match_Min(dpTableGadget1, dpTableGadget2);
                minMaxStepMatch &= Match_Max(dpTableGadget1, dpTableGadget2);
                minMaxStepMatch &= Match_Step(dpTableGadget1, dpTableGadget2);
                return minMaxStepMatch;
            }

            return true;
        }
    }

    /// <summary>
    /// Equality and hashing for link-keyed dictionaries. PlcVariableLink pairs are compared by what
    /// they point at, and any other link falls back to its own Equals and GetHashCode.
    /// </summary>
    public class HmiLinkComparer : IEqualityComparer<IHmiLinkBase>
    {
        /// <summary>
        /// Null-tolerant comparison: two null links, or two null references, are equal. One null
        /// and one non-null are not. Otherwise the references' own Equals decides.
        /// </summary>
        private bool VariableModelLinkEquals(VariableModelLink variableModelLink1, VariableModelLink variableModelLink2)
        {
            if (variableModelLink1 == null || variableModelLink2 == null)
            {
                return variableModelLink1 == variableModelLink2;
            }

            var varRef1 = variableModelLink1.Reference;
            var varRef2 = variableModelLink2.Reference;

            if (varRef1 == null || varRef2 == null)
            {
                return varRef1 == varRef2;
            }
            return varRef1.Equals(varRef2);
        }

        public bool Equals(IHmiLinkBase x, IHmiLinkBase y)
        {
            // Both links must be PlcVariableLink for value comparison. A PlcVariableLink paired
            // with another kind of link goes to object.Equals.
            if (x is PlcVariableLink a1 && y is PlcVariableLink a2)
            {
                return Equals(a1.ItemReference, a2.ItemReference) && VariableModelLinkEquals(a1.InnerLink, a2.InnerLink);
            }

            return object.Equals(x, y);
        }

        public int GetHashCode(IHmiLinkBase obj)
        {
            if (obj is PlcVariableLink oo1)
            {
                int hashCode = oo1.ItemReference?.GetHashCode() ?? 0;
                // Combines the same two parts that Equals compares, with null parts counting as 0,
                // so equal links hash alike. Two PlcVariableLink objects whose references are both
                // null hash to 0.
                return hashCode ^ (oo1.InnerLink?.Reference?.GetHashCode()).GetValueOrDefault();
            }

            return obj.GetHashCode();
        }
    }
}
