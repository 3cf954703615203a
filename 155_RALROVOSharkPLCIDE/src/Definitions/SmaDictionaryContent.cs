/*
 * Describes the XML layout of the dictionary file and supplies its default content. The root
 * element holds two lists of SmaDictionaryItem key/value pairs, one for device type prefixes and
 * one for variable names. ReadFrom and WriteTo map those lists to child elements through the
 * persistence reader and writer. SmaDictionary reads and writes the root using the namespace and
 * node name declared here, and writes CreateDefaultContent's result when no file exists. A new
 * instance points at the two shared static default lists until ReadFrom replaces them.
 */
using System;
using System.Collections.Generic;
using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.SharkPLC.IDE.Definitions
{
    /// <summary>
    /// TypeId reads this attribute back through SerializationGuidAttribute.GetTypeGuid, so the
    /// type's serialization identity comes from the attribute, not from the class name.
    /// </summary>
    [SerializationGuid("{78C23944-DFB6-68B3-4D8D-1AFA5CABC863}")]
    class SmaDictionaryContent : IRalrovoSerializable
    {
        /// <summary>
        /// Shared by SmaDictionaryItem for its key and value attributes, so the root, both lists
        /// and every item are qualified by this one namespace.
        /// </summary>
        public const string XML_NAMESPACE = "http://dev.vendor.example/hw/sma-dictionary";
        /// <summary>
        /// Root element name, passed by SmaDictionary to ReadRoot and WriteRoot and also returned
        /// by DefaultName. Changing it changes which existing files can be read.
        /// </summary>
        public const string XML_NODE_SmaDicitonary = "smaDictionary";
        /// <summary>
        /// Child element names for the two lists. ReadFrom and WriteTo must use the same names, or
        /// a written file will not read back.
        /// </summary>
        public const string XML_NODE_DevPrefixes = "devicesPrefixes";
        public const string XML_NODE_VarNames = "varNames";

        #region public members
        /// <summary>
        /// These static lists are shared by every instance that has not yet had ReadFrom run,
        /// because the constructor assigns these same objects rather than copies. Adding to an
        /// instance's list therefore adds to these lists too.
        /// </summary>
        public static readonly IList<SmaDictionaryItem> DEFAULT_DevicePrefixes = new List<SmaDictionaryItem>();
        public static readonly IList<SmaDictionaryItem> DEFAULT_VariableNames = new List<SmaDictionaryItem>();

        /// <summary>
        /// Settable, so ReadFrom can swap in the lists built by the reader. WriteTo skips a list
        /// that has been set to null.
        /// </summary>
        public IList<SmaDictionaryItem> DevicePrefixes { get; set; }
        public IList<SmaDictionaryItem> VariableNames { get; set; }
        #endregion

        #region constructors
        // ---------------------------------------------------------------------------
        public SmaDictionaryContent()
        {
            // Constructing the object points both properties at the shared default lists. Later
            // code relies on the lists being non-null, such as the collection initializers in
            // CreateDefaultContent.
            InitializeDefaultValues();
        }
        #endregion
        // ---------------------------------------------------------------------------
        #region private functions
        private void InitializeDefaultValues()
        {
            // This assigns the reference, not a copy: DevicePrefixes and DEFAULT_DevicePrefixes
            // are then the same list object.
            DevicePrefixes = DEFAULT_DevicePrefixes;
            VariableNames = DEFAULT_VariableNames;
        }
        #endregion

        #region IRalrovoSerializable Members
        // ---------------------------------------------------------------------------
        public string DefaultName
        {
            // Matches the root node name, so the object identifies itself under the same element
            // that SmaDictionary reads and writes.
            get
            {
                return XML_NODE_SmaDicitonary;
            }
        }

        // ---------------------------------------------------------------------------
        public void ReadFrom(IReader reader)
        {
            // Replaces both references with the reader's lists, each built from item elements
            // under its own child element. After a read, the instance no longer shares the static
            // default lists.
            DevicePrefixes = reader.ReadListOfObjects<SmaDictionaryItem>(
                XML_NAMESPACE, XML_NODE_DevPrefixes, SmaDictionaryItem.XML_NODE_SmaDicitonaryItem);
            VariableNames = reader.ReadListOfObjects<SmaDictionaryItem>(
                XML_NAMESPACE, XML_NODE_VarNames, SmaDictionaryItem.XML_NODE_SmaDicitonaryItem);
        }

        // ---------------------------------------------------------------------------
        public Guid TypeId
        {
            // Computed from the SerializationGuid attribute on the runtime type, so it changes
            // only when that attribute changes.
            get { return SerializationGuidAttribute.GetTypeGuid(GetType()); }
        }

        // ---------------------------------------------------------------------------
        public void WriteTo(IWriter writer)
        {
            // A null list is skipped rather than written. Such a file may then lack that child
            // element, and what ReadFrom gets back for it is up to the reader.
            if (DevicePrefixes != null)
                writer.WriteListOfObjects(XML_NAMESPACE, XML_NODE_DevPrefixes, DevicePrefixes);

            if (VariableNames != null)
                writer.WriteListOfObjects(XML_NAMESPACE, XML_NODE_VarNames, VariableNames);
        }
        #endregion

        /// <summary>
        /// Builds the content that SmaDictionary writes to disk when the dictionary file is
        /// missing. It holds four device type prefixes that GetDevicePrefix matches by the start of
        /// the type, and a long list of variable names. Several variable-name keys appear twice
        /// with equal values, and several keys share one value. FillUpDictionary tolerates both,
        /// because it overwrites a repeated key and values need not be unique.
        /// </summary>
        public static SmaDictionaryContent CreateDefaultContent()
        {
            // The nested braces are collection initializers, not new lists: they call Add on the
            // lists the constructor already assigned, which are the shared DEFAULT_ lists. The
            // entries therefore end up in those static lists, and each call appends another full
            // set to them.
            return new SmaDictionaryContent
            {
                DevicePrefixes =
                {
                      new SmaDictionaryItem {Key="WR", Value = "dinv" }
                    , new SmaDictionaryItem {Key="SENS", Value = "sensor" }
                    , new SmaDictionaryItem {Key="SCC", Value = "cinv" }
                    , new SmaDictionaryItem {Key="SMU", Value = "sb" }
                },
                VariableNames =
                {
                      new SmaDictionaryItem () { Key="Balancer",Value="status_text_balancer"}
                    , new SmaDictionaryItem () { Key="dI",Value="i_ac_diff"}
                    , new SmaDictionaryItem () { Key="E-Total",Value="e_ac"}
                    , new SmaDictionaryItem () { Key="Event-Cnt",Value="count_error"}
                    , new SmaDictionaryItem () { Key="Fac",Value="f_ac"}
                    , new SmaDictionaryItem () { Key="Fehler",Value="error_text"}
                    , new SmaDictionaryItem () { Key="h-On",Value="count_t_total"}
                    , new SmaDictionaryItem () { Key="h-Total",Value="count_t_on"}
                    , new SmaDictionaryItem () { Key="Iac-Ist",Value="i_ac"}
                    , new SmaDictionaryItem () { Key="Ipv",Value="i_dc"}
                    , new SmaDictionaryItem () { Key="Is",Value="i_s"}
                    , new SmaDictionaryItem () { Key="Netz-Ein",Value="count_ac_try"}
                    , new SmaDictionaryItem () { Key="Pac",Value="p_ac"}
                    , new SmaDictionaryItem () { Key="PF",Value="pf"}
                    , new SmaDictionaryItem () { Key="Qac",Value="q_ac"}
                    , new SmaDictionaryItem () { Key="Phase",Value="phase"}
                    , new SmaDictionaryItem () { Key="Riso",Value="r_iso"}
                    , new SmaDictionaryItem () { Key="Sac",Value="s_ac"}
                    , new SmaDictionaryItem () { Key="Seriennummer",Value="sn_text"}
                    , new SmaDictionaryItem () { Key="Status",Value="status_text"}
                    , new SmaDictionaryItem () { Key="Uac",Value="u_ac"}
                    , new SmaDictionaryItem () { Key="Upv-Ist",Value="u_dc"}
                    , new SmaDictionaryItem () { Key="Upv-Soll",Value="u_dc_rqd"}
                    , new SmaDictionaryItem () { Key="U-Fan",Value="u_fan"}
                    , new SmaDictionaryItem () { Key="Aktives Team",Value="team"}
                    , new SmaDictionaryItem () { Key="P-Filter",Value="p_ac_team"}
                    , new SmaDictionaryItem () { Key="Teamfunktion",Value="status_text_team"}
                    , new SmaDictionaryItem () { Key="A.Ms.Amp",Value="i_dc_a"}
                    , new SmaDictionaryItem () { Key="A.Ms.Vol",Value="u_dc_a"}
                    , new SmaDictionaryItem () { Key="A.Ms.Watt",Value="p_dc_a"}
                    , new SmaDictionaryItem () { Key="A1.Ms.Amp",Value="i_dc_a_1"}
                    , new SmaDictionaryItem () { Key="A2.Ms.Amp",Value="i_dc_a_2"}
                    , new SmaDictionaryItem () { Key="A3.Ms.Amp",Value="i_dc_a_3"}
                    , new SmaDictionaryItem () { Key="A4.Ms.Amp",Value="i_dc_a_4"}
                    , new SmaDictionaryItem () { Key="A5.Ms.Amp",Value="i_dc_a_5"}
                    , new SmaDictionaryItem () { Key="B.Ms.Amp",Value="i_dc_b"}
                    , new SmaDictionaryItem () { Key="B.Ms.Vol",Value="u_dc_b"}
                    , new SmaDictionaryItem () { Key="B.Ms.Watt",Value="p_dc_b"}
                    , new SmaDictionaryItem () { Key="B1.Ms.Amp",Value="i_dc_b_1"}
                    , new SmaDictionaryItem () { Key="Error",Value="error_text"}
                    , new SmaDictionaryItem () { Key="E-Total",Value="e_ac"}
                    , new SmaDictionaryItem () { Key="GM.TotS0Out",Value="count_s0_try"}
                    , new SmaDictionaryItem () { Key="GM.TotWhOut",Value="e_ac_s0"}
                    , new SmaDictionaryItem () { Key="GridMs.A.phsA",Value="i_ac_1"}
                    , new SmaDictionaryItem () { Key="GridMs.A.phsB",Value="i_ac_2"}
                    , new SmaDictionaryItem () { Key="GridMs.A.phsC",Value="i_ac_3"}
                    , new SmaDictionaryItem () { Key="GridMs.Hz",Value="f_ac"}
                    , new SmaDictionaryItem () { Key="GridMs.PhV.phsA",Value="u_ac_1"}
                    , new SmaDictionaryItem () { Key="GridMs.PhV.phsB",Value="u_ac_2"}
                    , new SmaDictionaryItem () { Key="GridMs.PhV.phsC",Value="u_ac_3"}
                    , new SmaDictionaryItem () { Key="GridMs.TotPFPrc",Value="pf"}
                    , new SmaDictionaryItem () { Key="GridMs.TotPF",Value="pf"}
                    , new SmaDictionaryItem () { Key="GridMs.TotVA",Value="s_ac"}
                    , new SmaDictionaryItem () { Key="GridMs.TotVAr",Value="q_ac"}
                    , new SmaDictionaryItem () { Key="GridMs.VA.phsA",Value="s_ac_1"}
                    , new SmaDictionaryItem () { Key="GridMs.VA.phsB",Value="s_ac_2"}
                    , new SmaDictionaryItem () { Key="GridMs.VA.phsC",Value="s_ac_3"}
                    , new SmaDictionaryItem () { Key="GridMs.VAr.phsA",Value="q_ac_1"}
                    , new SmaDictionaryItem () { Key="GridMs.VAr.phsB",Value="q_ac_2"}
                    , new SmaDictionaryItem () { Key="GridMs.VAr.phsC",Value="q_ac_3"}
                    , new SmaDictionaryItem () { Key="GridMs.W.phsA",Value="p_ac_1"}
                    , new SmaDictionaryItem () { Key="GridMs.W.phsB",Value="p_ac_2"}
                    , new SmaDictionaryItem () { Key="GridMs.W.phsC",Value="p_ac_3"}
                    , new SmaDictionaryItem () { Key="Inv.TmpLimStt",Value="status_text_derating"}
                    , new SmaDictionaryItem () { Key="InvCtl.Stt",Value="status_text_ctrl_loc"}
                    , new SmaDictionaryItem () { Key="Iso.FltA",Value="i_dc_fault"}
                    , new SmaDictionaryItem () { Key="Mode",Value="status_text"}
                    , new SmaDictionaryItem () { Key="Mt.TotOpTmh",Value="count_t_on"}
                    , new SmaDictionaryItem () { Key="Mt.TotTmh",Value="count_t_total"}
                    , new SmaDictionaryItem () { Key="Op.EvtCntIstl",Value="count_error_tech"}
                    , new SmaDictionaryItem () { Key="Op.EvtCntUsr",Value="count_error_user"}
                    , new SmaDictionaryItem () { Key="Op.EvtNo",Value="error_num"}
                    , new SmaDictionaryItem () { Key="Op.EvtNoDvlp",Value="error_num_dev"}
                    , new SmaDictionaryItem () { Key="Op.GriSwCnt",Value="count_ac_try"}
                    , new SmaDictionaryItem () { Key="Op.GriSwStt",Value="status_text_relay"}
                    , new SmaDictionaryItem () { Key="Op.Health",Value="status_text_diag"}
                    , new SmaDictionaryItem () { Key="Op.Prio",Value="suggestion_text"}
                    , new SmaDictionaryItem () { Key="Op.TmsRmg",Value="t_wait"}
                    , new SmaDictionaryItem () { Key="Pac",Value="p_ac"}
                    , new SmaDictionaryItem () { Key="PCM-DigInStt",Value="status_text_pcm"}
                    , new SmaDictionaryItem () { Key="PlntCtl.Stt",Value="status_text_ctrl"}
                    , new SmaDictionaryItem () { Key="Riso",Value="r_iso"}
                    , new SmaDictionaryItem () { Key="Serial Number",Value="sn_text"}
                    , new SmaDictionaryItem () { Key="U-Fan",Value="u_fan"}
                    , new SmaDictionaryItem () { Key="GriEgyTot",Value="e_ac"}
                    , new SmaDictionaryItem () { Key="GriEgyTdy",Value="e_ac_day_not_used"}
                    , new SmaDictionaryItem () { Key="GriPwr",Value="p_ac_not_used"}
                    , new SmaDictionaryItem () { Key="OpStt",Value="status_text"}
                    , new SmaDictionaryItem () { Key="Msg",Value="message_text"}
                    , new SmaDictionaryItem () { Key="IntSolIrr",Value="irrad"}
                    , new SmaDictionaryItem () { Key="ExlSolIrr",Value="irrad_ext"}
                    , new SmaDictionaryItem () { Key="SMA-h-On",Value="count_t_total"}
                    , new SmaDictionaryItem () { Key="TmpAmb C",Value="temp_amb"}
                    , new SmaDictionaryItem () { Key="TmpMdul C",Value="temp_mod"}
                    , new SmaDictionaryItem () { Key="WindVel m/s",Value="wind"}
                }
            };
        }
    }
}
