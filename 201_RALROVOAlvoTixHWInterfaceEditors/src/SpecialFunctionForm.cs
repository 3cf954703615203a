/*
 * Offers bulk edits over the S-Bus addresses of a channel's communication variables, which are
 * picked by a name pattern, a data type, a station number and an element type. Execute does one of
 * two things: it rewrites station numbers and element counts in place, or it groups the matching
 * variables per station into read blocks and sets their element counts and update periods. Show
 * lists the matching names in an fmVariableList dialog, and Process duplicates finds variables
 * that share an address string. Each action walks m_channel_info.DataList, and every action except
 * duplicate processing selects variables through MatchFilter.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using static RALROVO.AlvoTix.Engine.Shared.Configuration.AlvoTixChannels;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;
using RALROVO.JalmeDor.SCADA.Runtime.Drivers.SBus;
using System.Text.RegularExpressions;
using System.IO;

namespace RALROVO.AlvoTix.HW.Interface.Editors.Sbus {
    public partial class SpecialFunctionForm : Form {
        /// <summary>
        /// Channel whose DataList every button handler reads and edits; set once by the
        /// constructor.
        /// </summary>
        ChannelInfo m_channel_info = null;

        public SpecialFunctionForm(ChannelInfo channel_info) {
            InitializeComponent();
            m_channel_info = channel_info;
            // Preselects the filter combos so that MatchDataType and the element-type check never
            // see a null selection; "All" lets every data type pass.
            cmbDataType.SelectedIndex = cmbDataType.Items.IndexOf("All");
            cmbType.SelectedIndex = cmbType.Items.IndexOf("I");
        }


        #region Private Members
        /// <summary>
        /// Maps the chosen combo text to a .NET type and compares it with the variable's
        /// UnderlyingType; any text not listed here yields false.
        /// </summary>
        bool MatchDataType(CommunicationVariable variable) {
            switch((string)cmbDataType.SelectedItem) {
                case "All":
                    return true;
                case "Double64":
                    return variable.UnderlyingType == typeof(double);
                case "Int64":
                    return variable.UnderlyingType == typeof(Int64);
                case "Boolean":
                    return variable.UnderlyingType == typeof(bool);
                case "String":
                    return variable.UnderlyingType == typeof(string);
            }
            return false;
        }
        
        /// <summary>
        /// checks if variable name matches new filter
        /// </summary>
        bool MatchFilter(Regex nameFilter, CommunicationVariable commVar) {
            SBusHwAddress addr = commVar.CommunicationParameters as SBusHwAddress;
            // Each of these checks passes automatically when its checkbox is unchecked, so an
            // unchecked filter does not narrow the selection.
            bool stationAddressMatches = cbFilterBySN.Checked && addr.StationAddress == (byte)udFilterBySN.Value || !cbFilterBySN.Checked;
            // Element is a char, so it is turned into a one-character string before it is compared
            // with the combo item, e.g. 'I' becomes "I".
            bool elementTypeMatches = cbType.Checked && "" + addr.Element == (string)cmbType.SelectedItem || !cbType.Checked;

            // Regex.Match is unanchored, so a pattern matches anywhere in the name: "Pump" also
            // matches "MainPump1".
            return
                nameFilter.Match(commVar.Name).Success &&
                MatchDataType(commVar) &&
                stationAddressMatches &&
                elementTypeMatches;
        }


        /// <summary>
        /// Sort comparer that puts nulls first, then orders by Element character and then by
        /// ElementAddress, e.g. F5 &lt; F20 &lt; I0. Station is not compared, because callers sort
        /// lists that are already split by station.
        /// </summary>
        private static int CompareCommVar(CommunicationVariable v1, CommunicationVariable v2) {
            if (v1 == null) return v2 == null ? 0 : -1;
            if (v2 == null) return 1;
            SBusHwAddress addr1 = (v1.CommunicationParameters as SBusHwAddress);
            SBusHwAddress addr2 = (v2.CommunicationParameters as SBusHwAddress);
            if (addr1.Element < addr2.Element) return -1;
            if (addr1.Element == addr2.Element) {
                if (addr1.ElementAddress < addr2.ElementAddress) return -1;
                if (addr1.ElementAddress == addr2.ElementAddress) return 0;
                return 1;
            }
            //here's only "addr1.Element > addr2.Element" case
            return 1;
        }

        /// <summary>
        /// Block size per element letter used when grouping reads; 'S' and any unlisted letter give
        /// 0.
        /// </summary>
        int GetMaxElementCount(char element) {
            switch (element) {
                case 'F':
                    return 128;
                case 'I':
                    return 128;
                case 'K':
                    return 1;
                case 'R':
                    return 32;
                case 'O':
                    return 128;
                case 'S':
                    break;
                case 'T':
                    return 32;
            }
            return 0;
        }

        private void btExecute_Click(object sender, EventArgs e) {
            String filter = tbFilter.Text;
            // The order matters: dots are escaped before stars are expanded, otherwise the dot in
            // ".*" would be escaped too. For example, "Pump.*" becomes "Pump[\.]" and then
            // "Pump[\.].*".
            filter = filter.Replace(".", "[\\.]");
            filter = filter.Replace("*", ".*");
            Regex nameFilter = new Regex(filter, RegexOptions.IgnoreCase | RegexOptions.Compiled);

            // Unchecked: edit each matching address directly. Checked: build per-station read
            // blocks.
            if (!cbSetUpdatePeriod.Checked) {
                foreach (CommunicationVariable commVar in m_channel_info.DataList) {
                    if (MatchFilter(nameFilter, commVar)) {
                        SBusHwAddress addr = commVar.CommunicationParameters as SBusHwAddress;
                        if (cbSetStationNumber.Checked) {
                            addr.StationAddress = (byte)udStationNumber.Value;
                        }
                        if (cbLimitElemCount.Checked) {
                            // Without Force, only addresses that run past the limit are trimmed.
                            // For example, with a limit of 100, ElementAddress 90 and ElementCount
                            // 20, the sum is 110, so the count becomes 10. With Force, every match
                            // is set to limit minus address, which can also raise a count.
                            if (addr.ElementAddress + addr.ElementCount > (int)udLimitElemCount.Value || cbElemLimitForce.Checked) {
                                int newElementCount = (int)udLimitElemCount.Value - addr.ElementAddress;
                                switch (addr.Element) {
                                    case 'I':
                                        // 'I' elements are additionally capped at 32 per variable.
                                        // For example, a limit of 100 at address 10 would give 90,
                                        // but the count becomes 32.
                                        if (newElementCount > 32) {
                                            newElementCount = 32;
                                        }
                                        break;
                                }
                                // A zero or negative result, where the address is at or past the
                                // limit, leaves the count unchanged.
                                if (newElementCount > 0) {
                                    addr.ElementCount = newElementCount;
                                }
                            }
                        }
                    }
                }
            } else {
                // Each matching station gets a key even when all its variables are TPGValue, so
                // such a station still appears in the report with 0 blocks.
                Dictionary<byte, List<CommunicationVariable>> stationLists = new Dictionary<byte, List<CommunicationVariable>>();
                foreach (CommunicationVariable commVar in m_channel_info.DataList) {
                    if (MatchFilter(nameFilter, commVar)) {
                        SBusHwAddress addr = commVar.CommunicationParameters as SBusHwAddress;
                        if (!stationLists.ContainsKey(addr.StationAddress)) {
                            stationLists.Add(addr.StationAddress, new List<CommunicationVariable>());
                        }
                        if (commVar.UnderlyingType != typeof(TPGValue)) {
                            stationLists[addr.StationAddress].Add(commVar);
                        }
                    }
                }
                string output = "";
                int totalElemCount = 0;
                foreach (KeyValuePair<byte, List<CommunicationVariable>> stationList in stationLists) {
                    // Sorting by element and address lets a single forward pass gather
                    // neighbouring addresses into blocks.
                    stationList.Value.Sort(CompareCommVar);

                    int elemCount = 0;

                    if (stationList.Value.Count > 0) {
                        
                        char curElem = ' ';
                        int curAddr = -1;
                        for (int i = 0; i < stationList.Value.Count; i++) {
                            SBusHwAddress addr = stationList.Value[i].CommunicationParameters as SBusHwAddress;
                            // The first variable opens the first block.
                            if (i == 0) {
                                //always first one
                                elemCount++;
                                curElem = addr.Element;
                                curAddr = addr.ElementAddress;
                                // The block head reads the full block size and gets a zero update
                                // period.
                                addr.ElementCount = GetMaxElementCount(curElem);
                                stationList.Value[i].UpdatePeriod = TimeSpan.FromMinutes(0);
                            } else {
                                // A variable joins the current block when it has the same element
                                // and its address lies in [curAddr, curAddr + max). Its count then
                                // runs to the block end, and it gets the user's period in minutes.
                                // For example, with 'F' (max 128) and addresses 0, 50 and 130: 0
                                // opens a block with count 128; 50 joins with count 78; 130 opens
                                // a new block.
                                if (addr.Element == curElem && addr.ElementAddress >= curAddr && addr.ElementAddress < curAddr + GetMaxElementCount(curElem)) {
                                    addr.ElementCount = curAddr + GetMaxElementCount(curElem) - addr.ElementAddress;
                                    stationList.Value[i].UpdatePeriod = TimeSpan.FromMinutes(((double)(udUpdatePeriod.Value )));
                                } else {
                                    elemCount++;
                                    curAddr = addr.ElementAddress;
                                    curElem = addr.Element;
                                    // Since curAddr was just set to this address, the result
                                    // equals GetMaxElementCount(curElem). For 'S' it is 0, so each
                                    // 'S' variable forms its own block.
                                    addr.ElementCount = curAddr + GetMaxElementCount(curElem) - addr.ElementAddress;
                                    //set default update period
                                    stationList.Value[i].UpdatePeriod = TimeSpan.FromMinutes(0);
                                }
                            }
                        }
                    }
                    totalElemCount += elemCount;
                    // Reports the number of blocks per station, followed by the total over all
                    // stations.
                    output += "Station " + stationList.Key + ": " + elemCount + "\n";
                    
                }
                output += "Total " + totalElemCount;
                MessageBox.Show(output);
            }
        }

        /// <summary>
        /// Uses the same pattern translation and MatchFilter as Execute, so the list shows exactly
        /// the variables that Execute would touch.
        /// </summary>
        private void btShowVars_Click(object sender, EventArgs e) {
            
            using (fmVariableList frm = new fmVariableList()) {
                frm.Owner = this;
                string output = "";
                String filter = tbFilter.Text;
                filter = filter.Replace(".", "[\\.]");
                filter = filter.Replace("*", ".*");

                Regex nameFilter = new Regex(filter, RegexOptions.IgnoreCase | RegexOptions.Compiled);
                foreach (CommunicationVariable commVar in m_channel_info.DataList) {
                    if (MatchFilter(nameFilter, commVar)) {
                        output += commVar.Name + "\r\n";
                    }
                }
                // tbInfo is public on fmVariableList so that this form can fill it before showing
                // the dialog.
                frm.tbInfo.Text = output;
                frm.ShowDialog();
            }
        }

        /// <summary>
        /// The station-number field is editable only while its checkbox is ticked.
        /// </summary>
        private void cbSetStationNumber_CheckedChanged(object sender, EventArgs e) {
            udStationNumber.Enabled = cbSetStationNumber.Checked;
        }

        private void btProcessDuplicates_Click(object sender, EventArgs e) {
            // Maps each address string to the first variable seen with it; later variables with
            // the same address count as duplicates of that one.
            Dictionary<string, CommunicationVariable> dict = new Dictionary<string, CommunicationVariable>();

            foreach (CommunicationVariable commVar in m_channel_info.DataList) {
                SBusHwAddress addr = commVar.CommunicationParameters as SBusHwAddress;
                if (!dict.ContainsKey(addr.ToString())) {
                    dict.Add(addr.ToString(), commVar);
                }
            }

            string output = "";
            string outputNames = "";
            List<CommunicationVariable> deleteList = new List<CommunicationVariable>();
            foreach (CommunicationVariable commVar in m_channel_info.DataList) {
                SBusHwAddress addr = commVar.CommunicationParameters as SBusHwAddress;
                if (dict.ContainsKey(addr.ToString())) {
                    // The GUID check skips the kept variable itself. TPGValue variables are never
                    // marked for deletion, but one can still be the kept entry that others point
                    // to.
                    if (commVar.GUID != dict[addr.ToString()].GUID && commVar.UnderlyingType != typeof(TPGValue)) {
                        output += commVar.GUID + " " + dict[addr.ToString()].GUID + "\n";
                        outputNames += commVar.Name + " -> " + dict[addr.ToString()].Name + "\n";
                        deleteList.Add(commVar);
                    }
                }
            }

            // Deletions are gathered first and removed after the loop, so DataList is not changed
            // while it is being enumerated.
            if (MessageBox.Show("Delete duplicates?", "Question", MessageBoxButtons.YesNo) == DialogResult.Yes) {
                foreach (CommunicationVariable commVar in deleteList) {
                    m_channel_info.DataList.Remove(commVar);
                }
            }


            // The report is offered whether or not the user chose to delete. GUID pairs go to the
            // chosen file, and "name -> kept name" lines go to the same path with "_names"
            // appended.
            SaveFileDialog f = new SaveFileDialog();
            if (f != null) {
                f.Filter = "Text files (*.txt)|*.txt|All files(*.*)|*.*";
                f.FilterIndex = 0;
                f.DefaultExt = ".txt";
                if (f.ShowDialog() == DialogResult.OK) {
                    using (TextWriter writer = File.CreateText(f.FileName)) {
                        writer.Write(output);
                        writer.Close();
                    }
                    using (TextWriter writer = File.CreateText(f.FileName + "_names"))
                    {
                        writer.Write(outputNames);
                        writer.Close();
                    }
                }
            }
        }
        #endregion
    }
}
