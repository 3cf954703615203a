/*
 * Runs the OPC plug-in against an in-process TestRuntime that serves two variables, a double tank
 * level and a boolean pump state. Start writes the connection config beside the plug-in assembly
 * unless the test has already written its own. It then registers callbacks that record each item's
 * handle, value and quality, and calls CreateServerItems. Names map to handles, and values and
 * qualities are keyed by handle, all under one lock on m_values because the callbacks arrive on
 * the plug-in's threads. Tests poll those dictionaries until the refresh thread catches up, and
 * always call ShutdownSignal in finally.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using QuaveTo;
using RALROVO.AlvoTix.Client.Configurator;
using RALROVO.AlvoTix.Client.Configurator.Clients.Properties;
using RALROVO.AlvoTix.DataAccess.RemoteAccess;
using RALROVO.AlvoTix.DataAccess.Server;
using RALROVO.EvaluationEngine.FBD.Variables;
using RALROVO.Tests.DataAccess;
using Xunit;

namespace RALROVO.Tests.Opc
{
    /// <summary>
    /// The OPC plug-in (435) against a runtime on 127.0.0.1 (172's SocketServer with the in-test
    /// device of the DataAccess tests), wired as the server's managed half (002 DASserverCLR) wires
    /// it: DefineCallbacks, then CreateServerItems; the callbacks stand for the native item cache.
    /// </summary>
    [Collection("AlvoTix runtime on 12345")] // one WinForms test at a time (167's settings panel)
    public class OpcPluginTests
    {
        /// <summary>
        /// Fixed ids let the runtime's descriptions and its values refer to the same two variables
        /// in every test.
        /// </summary>
        static readonly Guid Level = new Guid("0F4C2E6B-6A43-4F0B-9A3D-3E1B8C7A5D21");
        static readonly Guid Pump = new Guid("5B7E9D1A-2C64-4E8F-B0A7-91D3C2F4E6A8");

        /// <summary>
        /// Maps an item name to the handle the plug-in passed when adding it. Only the add-item
        /// callback fills it.
        /// </summary>
        readonly Dictionary<string, int> m_items = new Dictionary<string, int>();
        readonly Dictionary<int, object> m_values = new Dictionary<int, object>();
        readonly Dictionary<int, short> m_qualities = new Dictionary<int, short>();

        /// <summary>
        /// Every test shares this file. ReadsTheConfigurationTheConfiguratorWrites overwrites it
        /// with the configurator's output, and passes writeConfig as false so that Start leaves
        /// that output in place.
        /// </summary>
        static readonly string ConfigFile = Path.Combine(Path.GetDirectoryName(typeof(AppPlugin).Assembly.Location), "alvotix_opc.config");

        AppPlugin Start(TestRuntime runtime, bool writeConfig = true)
        {
            RemoteVersion version = new RemoteVersion(1, 0, 0, 0);
            // Item names are built from these descriptions as connection id, group and name,
            // joined by the branch separator, for example AlvoTix.Tank.Level.
            runtime.Descriptions = new VariableDescriptionList(version);
            runtime.Descriptions.AddDescription(new VariableDescription(version, Level, "Level", "Tank", "m", VariableType.VT_Double));
            runtime.Descriptions.AddDescription(new VariableDescription(version, Pump, "On", "Pump", "", VariableType.VT_Bool));
            // Both start out as now-and-good. The tests expect 21.5 and true to be the first
            // values published.
            runtime.Values[Level] = new VariableImage(Level, 21.5, VariableType.VT_Double, ValueAttributes.NowAndGood);
            runtime.Values[Pump] = new VariableImage(Pump, true, VariableType.VT_Bool, ValueAttributes.NowAndGood);
            // alvotix_opc.config beside the plug-in, in the client config format, pointing at the runtime.
            if (writeConfig) File.WriteAllText(ConfigFile, string.Format(
                "<opcServerConfig xmlns='http://dev.jalmedor.net/xml/config/client/tcp'><connection cid='AlvoTix'>" +
                "<host>127.0.0.1</host><port>{0}</port><credentials><user>admin</user><password>rw</password></credentials>" +
                "<performance><refreshRate>50</refreshRate></performance></connection></opcServerConfig>", runtime.Port));
            AppPlugin plugin = new AppPlugin();
            // Only the first and fourth callback slots are supplied. The first runs for each new
            // item, with its handle h and its name id; the fourth runs on value updates for an
            // existing handle.
            plugin.DefineCallbacks(
                (h, id, rights, value, quality, time, rate) => { lock (m_values) { m_items[id] = h; m_values[h] = value; m_qualities[h] = quality; } return 0; },
                null, null,
                (h, value, quality, time) => { lock (m_values) { m_values[h] = value; m_qualities[h] = quality; } return 0; },
                null, null, null, null);
            // The tests read m_items right after Start returns, so every item must already have
            // been added by the time this call succeeds.
            Assert.Equal(0, plugin.CreateServerItems(""));
            return plugin;
        }

        /// <summary>
        /// Throws KeyNotFoundException for an unknown item name or a handle with no value yet. The
        /// polling loops rely on every item existing from the start.
        /// </summary>
        object ValueOf(string item) { lock (m_values) return m_values[m_items[item]]; }
        short QualityOf(string item) { lock (m_values) return m_qualities[m_items[item]]; }

        [Fact]
        public void RuntimeVariablesArePublishedAsItemsAndFollowTheRuntime()
        {
            using (TestRuntime runtime = new TestRuntime())
            {
                AppPlugin plugin = Start(runtime);
                try
                {
                    // The default separator is a dot. The SortedSet makes the check independent of
                    // the order in which items were added.
                    Assert.Equal(new[] { "AlvoTix.Pump.On", "AlvoTix.Tank.Level" }, new SortedSet<string>(m_items.Keys));
                    // The refresh thread publishes the values read at start within a second.
                    for (int i = 0; i < 60 && !Equals(ValueOf("AlvoTix.Tank.Level"), 21.5); i++) Thread.Sleep(50);
                    Assert.Equal(21.5, ValueOf("AlvoTix.Tank.Level"));
                    Assert.Equal(true, ValueOf("AlvoTix.Pump.On"));
                    // 192 is the quality published while the runtime answers.
                    // ItemsTurnBadWhenTheRuntimeIsGone expects 0 once the runtime has stopped.
                    Assert.Equal((short)192, QualityOf("AlvoTix.Tank.Level"));

                    // Only the runtime's value changes, with no write from the test side. The new
                    // value must reach the item through the plug-in's own refresh.
                    lock (runtime.Values) runtime.Values[Level] = new VariableImage(Level, 7.25, VariableType.VT_Double, ValueAttributes.NowAndGood);
                    for (int i = 0; i < 60 && !Equals(ValueOf("AlvoTix.Tank.Level"), 7.25); i++) Thread.Sleep(50);
                    Assert.Equal(7.25, ValueOf("AlvoTix.Tank.Level"));
                }
                finally
                {
                    plugin.ShutdownSignal();
                }
            }
        }

        // A client writing two items in one call has both reach the runtime.
        [Fact]
        public void WritesEveryItemOfOneCall()
        {
            using (TestRuntime runtime = new TestRuntime())
            {
                AppPlugin plugin = Start(runtime);
                try
                {
                    int[] errors;
                    // 0 is the overall result of the call. The per-item errors array is not
                    // checked here.
                    Assert.Equal(0, plugin.WriteItems(new[] {
                        new DeviceItemValue { Handle = m_items["AlvoTix.Tank.Level"], Value = 3.5 },
                        new DeviceItemValue { Handle = m_items["AlvoTix.Pump.On"], Value = false } }, out errors));
                    // Waits on the pump, the second item written, for up to 100 × 20 ms. The level
                    // is then asserted without waiting, so both writes must have landed by the
                    // time the pump's arrives.
                    for (int i = 0; i < 100 && !Equals(runtime.Values[Pump].Value, false); i++) Thread.Sleep(20);
                    Assert.Equal(3.5, runtime.Values[Level].Value);
                    Assert.Equal(false, runtime.Values[Pump].Value);
                }
                finally
                {
                    plugin.ShutdownSignal();
                }
            }
        }

        // An OPC client configuration made with 167 (a connection, its variable selection and branch
        // separator set on its panel) is the one the plug-in reads.
        [Fact]
        public void ReadsTheConfigurationTheConfiguratorWrites()
        {
            using (TestRuntime runtime = new TestRuntime())
            {
                var manager = new ClientConfigurationManager();
                // Takes the OPC client's properties from the manager's client list. If no client
                // has that ID, the assignment never happens.
                foreach (IClientConfigurationProperties client in manager.GetClients())
                    if (client.ID == "OPC")
                        manager.ClientConfiguration.ClientConfigurationProperties = client;
                // Hooks the common settings' saver into the client config save, so
                // SaveConfiguration writes those settings too.
                manager.ClientConfiguration.ClientConfig.SaveClientCommonSpecificToXml += manager.ClientConfiguration.ClientCommon.SaveToXML;
                manager.CreateNewConnection("AlvoTix", "127.0.0.1", runtime.Port, "admin", "rw");
                var panel = (OPCServerProperties)manager.ClientConfiguration.ClientConfigurationProperties.ConnectionSpecificEditControl;
                IClientConnectionSpecificConfiguration opc = manager.ClientConfiguration.GetClientConnectionSpecific("AlvoTix");
                // FillValues loads the connection's settings into the panel, the panel fields are
                // then changed, and GetValues copies them back. Without either step the saved
                // connection would keep its old selection and separator.
                opc.FillValues(panel);
                panel.VariablesSelect = VariableSelection.OPC; // by the name 167's list shows
                panel.OPCBranchSeparator = "/";
                opc.GetValues(panel);
                // Overwrites the shared ConfigFile, the same file Start would otherwise write.
                Assert.True(manager.SaveConfiguration(ConfigFile));

                // Passing false keeps the configurator's file instead of replacing it with the
                // default one.
                AppPlugin plugin = Start(runtime, false);
                try
                {
                    // The selection the runtime received from the plug-in matches the one saved in
                    // the file.
                    Assert.Equal(VariableSelection.OPC, runtime.Selection);
                    // The "/" set on the panel replaces the default dot as the separator in item
                    // names.
                    Assert.Equal(new[] { "AlvoTix/Pump/On", "AlvoTix/Tank/Level" }, new SortedSet<string>(m_items.Keys));
                }
                finally
                {
                    plugin.ShutdownSignal();
                }
            }
        }

        [Fact]
        public void ItemsTurnBadWhenTheRuntimeIsGone()
        {
            // No using block here, because the runtime is disposed partway through to cut the
            // plug-in off.
            TestRuntime runtime = new TestRuntime();
            AppPlugin plugin = Start(runtime);
            try
            {
                // Waits until the first good value has been published, so that the later change to
                // 0 can only come from losing the runtime.
                for (int i = 0; i < 60 && QualityOf("AlvoTix.Tank.Level") != 192; i++) Thread.Sleep(50);
                Assert.Equal((short)192, QualityOf("AlvoTix.Tank.Level"));
                runtime.Dispose();
                int level = m_items["AlvoTix.Tank.Level"];
                // The refresher marks its variables CommError; a client refresh (mciRefreshItems) publishes them.
                for (int i = 0; i < 60 && QualityOf("AlvoTix.Tank.Level") != 0; i++) { Thread.Sleep(50); plugin.RefreshItems(new[] { level }); }
                Assert.Equal((short)0, QualityOf("AlvoTix.Tank.Level"));
                // The last good value stays in place, and only the quality drops to 0.
                Assert.Equal(21.5, ValueOf("AlvoTix.Tank.Level"));
            }
            finally
            {
                plugin.ShutdownSignal();
            }
        }
    }
}
