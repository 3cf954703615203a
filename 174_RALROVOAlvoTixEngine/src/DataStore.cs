/*
 * Exposes the evaluation engine's variable storage to remote callers, serving variable
 * descriptions and value images and accepting writes. Reads go through VariablesStore, which
 * always reflects the Evaluation given to the constructor. Writes enter through SetVariables: a
 * variable with a communication variable updates that and the engine variable, while a variable
 * without one is first offered to SetSystemVariable, which handles the clock and status GUIDs, and
 * otherwise gets a plain engine write. Every plain engine write commits the value and raises a
 * save request on the device configuration captured at construction.
 */
using System;
using System.Collections;
using RALROVO.AlvoTix.DataAccess;
using RALROVO.AlvoTix.DataAccess.RemoteAccess;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;
using RALROVO.EvaluationEngine.FBD;
using RALROVO.EvaluationEngine.FBD.Variables;
using CommEngine = RALROVO.JalmeDor.SCADA.Runtime.Shared.Data.CommunicationVariable;
using EngineIVariable = RALROVO.EvaluationEngine.FBD.Variables.IVariable;
using RALROVO.AlvoTix.DataAccess.Server;

namespace RALROVO.AlvoTix.Engine
{
    /// <summary>
    /// Deriving from MarshalByRefObject lets remoting clients call this instance by reference
    /// rather than receiving a serialized copy.
    /// </summary>
    public class DataStore: MarshalByRefObject, IAlvoTixDataStorage
    {
        private DeviceConfiguration m_alvotix_device_configuration = null;

        public DataStore(Evaluation evaluation, AlvoTixDevice alvotix_device)
        {
            m_subscriptions = Hashtable.Synchronized(new Hashtable());
            m_evaluation = evaluation;
            // SetEngineVariable calls SetSaveRequest on this field after every write, so it must
            // hold a DeviceConfiguration from here on.
            m_alvotix_device_configuration = alvotix_device.AlvoTixDeviceConfiguration as DeviceConfiguration;
        }

        //members
        private Hashtable m_subscriptions;
        public Evaluation EvalEngine
        {
            get { return m_evaluation; }
        }
        private Evaluation m_evaluation;

        public RALROVO.EvaluationEngine.FBD.Variables.VariablesStorage VariablesStore
        {
            get { return m_evaluation.Variables; }
        }

        //Service methods
        public VariableDescriptionList ListAvailableVariables(VariableSelection selection)
        {
            VariableDescriptionList descriptions =
                new VariableDescriptionList(new RemoteVersion(0, 3, 0, 0));
            // The selection decides which entries of the variable store are described; the list
            // carries the same RemoteVersion as GetDescriptionsByName uses.
            descriptions.AddAllDescriptions(selection, VariablesStore);
            return descriptions;
        }

        public VariableDescriptionList GetDescriptionsByName(String[] variable_names)
        {
            VariableDescriptionList descriptions =
                new VariableDescriptionList(new RemoteVersion(0, 3, 0, 0));


            // Walks every store entry and compares its full name, prefix plus "." plus engine
            // name, against each requested name, so prefix "Pump1" and name "Speed" match
            // "Pump1.Speed". Null requested names are skipped, unknown names add nothing, and a
            // name requested twice adds its description twice.
            foreach (DictionaryEntry var_store_entry in VariablesStore)
            {
                VariableItem var_item = var_store_entry.Value as VariableItem;
                if (var_item != null)
                {
                    EngineIVariable engine_val = var_item.EngineVariable;
                    if (engine_val != null)
                    {
                        for (int i = 0; i < variable_names.Length; i++)
                        {
                            if ((variable_names[i] != null) && (var_item.VariableNamePrefix + "." + var_item.EngineVariable.Name
                                        == variable_names[i]))
                            {
                                descriptions.AddDescription(new VariableDescription(new RemoteVersion(0, 3, 0, 0),
                                                                               engine_val.GUID, engine_val.Name, var_item.VariableNamePrefix,
                                                                               var_item.EngineVariable.Unit,
                                                                               VariableImage.GetVariableType(engine_val)));
                            }
                        }
                    }
                }
            }
            // Output is sorted alphabetically, so it does not follow the order of the requested
            // names.
            descriptions.AlphabeticallySort();

            return descriptions;
        }

        public VariableImageList GetVariablesByGUIDs(Guid[] guids)
        {
            VariableImageList images = new VariableImageList();
            // A null array yields an empty list rather than an exception.
            if (guids != null)
            {
                for (int i = 0; i < guids.Length; i++)
                {
                    // Pauses 10 ms before items 0, 20, 40 and so on, so a request of 45 GUIDs
                    // sleeps three times, about 30 ms in all.
                    if (i % 20 == 0)
                    {
                        System.Threading.Thread.Sleep(10);
                    }

                    // GUIDs not found in the store are skipped silently, so the result can be
                    // shorter than the request and keeps only the order of the GUIDs that were
                    // found.
                    VariableItem var_item = VariablesStore.GetVariableItem(guids[i]);
                    if (var_item != null)
                    {
                        VariableImage img = new VariableImage(var_item.EngineVariable);
                        if (img != null)
                        {
                            images.AddVariable(img);
                        }
                    }
                }
            }
            return images;
        }

        public VariableImageList GetVariablesByGUIDs(Guid[] guids, int offset, int length)
        {
            // Clamps the window to the end of the array: with 10 GUIDs, offset 7 and length 5,
            // Math.Min(5, 3) gives 3 and items 7, 8 and 9 are copied. An offset past the end or a
            // negative offset returns an empty list.
            int real_array_length = Math.Min(length, guids.Length - offset);
            if ((offset >= 0) && (real_array_length > 0))
            {
                Guid[] array_segment = new Guid[real_array_length];
                for (int i = 0; i < real_array_length; i++)
                {
                    array_segment[i] = guids[offset + i];
                }

                return GetVariablesByGUIDs(array_segment);
            }
            else
            {
                return new VariableImageList();
            }
        }

        /// <summary>
        /// Field order and short widths follow the Win32 SYSTEMTIME layout, which is passed by
        /// reference to SetSystemTime, so the fields must not be reordered.
        /// </summary>
        internal struct SYSTEMTIME
        {
            public short year;
            public short month;
            public short day_of_week;
            public short day;
            public short hour;
            public short minute;
            public short second;
            public short milliseconds;
        };

        [System.Runtime.InteropServices.DllImport("kernel32.dll")]
        extern internal static bool SetSystemTime(ref SYSTEMTIME time);


        internal static SYSTEMTIME FillSystemTimeStruct(DateTime dt)
        {
            SYSTEMTIME sys_t = new SYSTEMTIME();
            sys_t.day = (short)dt.Day;
            sys_t.month = (short)dt.Month;
            sys_t.year = (short)dt.Year;
            sys_t.hour = (short)dt.Hour;
            sys_t.minute = (short)dt.Minute;
            sys_t.second = (short)dt.Second;
            sys_t.milliseconds = (short)dt.Millisecond;
            // DayOfWeek counts from Sunday as 0, the same numbering SYSTEMTIME uses.
            sys_t.day_of_week = (short)dt.DayOfWeek;

            return sys_t;
        }

        internal void SetSystemTimeWrapper(DateTime dt)
        {
            if (System.Environment.OSVersion.Platform == PlatformID.Unix)
            {
                // Builds month, day, hour and minute as two digits each, then the four-digit year,
                // a dot and two-digit seconds, the layout the date command accepts after -u.
                string date = String.Format("{0:D2}{1:D2}{2:D2}{3:D2}{4:D4}.{5:D2}", dt.Month, dt.Day, dt.Hour, dt.Minute, dt.Year, dt.Second);
                if (System.IO.File.Exists("/sbin/dateset"))
                {
                    // Prefers a dateset tool in /sbin, then /bin, and falls back to date found on
                    // the path; the process is started without waiting, so its exit status is
                    // never checked.
                    System.Diagnostics.Process.Start("/sbin/dateset", "\"--utc " + date + "\"");
                }
                else if (System.IO.File.Exists("/bin/dateset"))
                {
                    System.Diagnostics.Process.Start("/bin/dateset", "\"--utc " + date + "\"");
                }
                else
                {
                    System.Diagnostics.Process.Start("date", "-u " + date);
                }
            }
            else
            {
                // SetSystemTime expects UTC, which is why callers convert local values first; its
                // return value is ignored.
                SYSTEMTIME sys_t = FillSystemTimeStruct(dt);
                SetSystemTime(ref sys_t);
            }
        }

        /// <summary>
        /// Returns true when the image was consumed here, telling SetVariables to skip the ordinary
        /// engine write.
        /// </summary>
        private bool SetSystemVariable(VariableItem var_item, VariableImage var_image)
        {
            if (var_item.EngineVariable.GUID == EvaluationEngine.FBD.Variables.VariablesStorage.RTC_GUID)
            {
                try
                {
                    if (var_item.EngineVariable.GUID == EvaluationEngine.FBD.Variables.VariablesStorage.RTC_GUID)
                    {
                        DateTime st = (DateTime)var_image.Value;
                        bool is_dst;
                        // The RTC value is taken as local time and converted to UTC through the
                        // engine's time transformations before the clock is set.
                        st = m_evaluation.TimeTransformations.GetUtcTime(st, out is_dst);
                        SetSystemTimeWrapper(st);
                        return true;
                    }
                }
                catch
                {
                    //naturally, users can set the same value over and over
                }
            }

            if (var_item.EngineVariable.GUID == EvaluationEngine.FBD.Variables.VariablesStorage.RTC_UTC_GUID)
            {
                try
                {
                    // The UTC clock variable is applied as given; a failed cast or call is
                    // swallowed and falls through to the checks below.
                    DateTime dt = (DateTime)var_image.Value;
                    SetSystemTimeWrapper(dt);
                    return true;
                }
                catch { }
            }

            if ((var_item.EngineVariable.GUID == EvaluationEngine.FBD.Variables.VariablesStorage.ALARM_SERVER_STATUS_GUID) ||
                (var_item.EngineVariable.GUID == EvaluationEngine.FBD.Variables.VariablesStorage.FORCE_SAVE_VALUES) ||
                (var_item.EngineVariable.GUID == EvaluationEngine.FBD.Variables.VariablesStorage.LOGGER_ENABLE) ||
                (var_item.EngineVariable.GUID == EvaluationEngine.FBD.Variables.VariablesStorage.JALMEDOR_DB_STATUS_GUID) ||
                (var_item.EngineVariable.GUID == EvaluationEngine.FBD.Variables.VariablesStorage.ALVOTIX_PROXY_STATUS_GUID))
            {
                // Status and control GUIDs are written and committed directly, without the save
                // request that SetEngineVariable raises.
                var_item.EngineVariable.SetValue(var_image.Value, var_image.ValueAttrs);
                var_item.EngineVariable.CommitValue(true, true);
                return true;
            }

            // Reached also when setting a clock variable failed, so the caller then stores the
            // value as an ordinary engine variable.
            return false;
        }

        private void SetEngineVariable(VariableItem var_item, VariableImage var_image, bool could_set_last_known_quality)
        {
            ValueAttributes new_val_attrs = var_image.ValueAttrs;
            if (!could_set_last_known_quality)
            {
                // Clears the LastKnown bit from the incoming quality; all calls in SetVariables
                // pass false, so remote writes never keep that bit.
                new_val_attrs.RuntimeAttributes.Quality &= ~RALROVO.JalmeDor.SCADA.Runtime.Shared.Data.ValueQuality.LastKnown;
            }

            var_item.EngineVariable.SetValue(var_image.Value, new_val_attrs);
            var_item.EngineVariable.CommitValue(true, true);
            // Every engine write marks the device configuration for saving.
            m_alvotix_device_configuration.SetSaveRequest();
        }

        public void SetVariables(VariableImageList new_values, RemoteVersion remoteVersion)
        {
            foreach (VariableImage image in new_values)
            {
                // Images whose GUID is not in the store are ignored.
                VariableItem var_item = VariablesStore[image.GUID];
                if (var_item != null)
                {
                    if (var_item.CommunicationVariable != null)
                    {
                        CommEngine comm_var = var_item.CommunicationVariable;
                        // The communication variable receives the value under the AlvoTix
                        // selection with no transformation, and the engine variable is then
                        // updated with the same image.
                        comm_var.SetValue(ValueSelection.AlvoTix, image.Value, image.ValueAttrs.RuntimeAttributes,
                            RALROVO.JalmeDor.SCADA.Runtime.Shared.Data.ValueTransformation.None); //This one just can't fail, as it is our own thread
                        SetEngineVariable(var_item, image, false);
                    }
                    else
                    {
                        //this is a fake marker variable - used for GUI refreshes or server commands
                        if (!SetSystemVariable(var_item, image))
                        {
                            SetEngineVariable(var_item, image, false);
                        }
                    }
                }
            }
        }

        public void SetEverythingToAutomat()
        {
            foreach (DictionaryEntry entry in m_evaluation.Variables)
            {
                VariableItem var_item = entry.Value as VariableItem;
                if (var_item != null)
                {
                    // Only variables whose origin is Mode are changed; each receives integer value
                    // 0 with Good quality stamped with the current UTC time.
                    if (var_item.VariableOrigin == VariableOrigin.Mode)
                    {
                        var_item.EngineVariable.SetInt64Value(0, new EvaluationEngine.FBD.Variables.ValueAttributes(new RuntimeValueAttributes(DateTime.UtcNow, ValueQuality.Good)));
                        var_item.EngineVariable.CommitValue(false, true);
                    }
                }
            }
        }
    }
}
