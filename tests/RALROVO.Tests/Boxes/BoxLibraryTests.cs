using System;
using System.IO;
using System.Linq;
using RALROVO.AlvoTix.Engine.Shared.Configuration;
using RALROVO.EvaluationEngine.FBD;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Channels;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Drivers;
using RALROVO.EvaluationEngine.FBD.Terminals;
using RALROVO.EvaluationEngine.FBD.Variables;
using Xunit;

namespace RALROVO.Tests.Boxes
{
    /// <summary>
    /// The FBD box libraries built into FBoxLibrary/ beside the runtime host (383), loaded as
    /// DeviceConfiguration loads them (BoxPluginsManipulation over that folder).
    /// </summary>
    public class BoxLibraryTests
    {
        static readonly string FBoxLibrary = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory,
            "../../../../../383_RALROVOAlvoTixHostWinForms/bin/Debug/net48/FBoxLibrary"));
        static readonly Guid Basic = new Guid("66D0C7AE-559A-4d50-8954-FB6F502DC094");
        static readonly Guid AdvancedControl = new Guid("E60A1B90-977C-4a3e-BE38-28CA7A3506B7");

        [Fact]
        public void HostsBoxFolderYieldsTheBoxLibraries()
        {
            var boxes = new BoxPluginsManipulation(FBoxLibrary);
            var libraries = Enumerable.Range(0, boxes.Count).Select(i => boxes[i].LibraryAccessor).ToList();
            IFBDLibraryAccessor advanced = Assert.Single(libraries, l => l.LibraryGUID == AdvancedControl);
            Assert.Equal("Advanced control blocks", advanced.LibraryName);
            Assert.Equal("String multiplexer", advanced.GetFBD("Special Control Boxes", "String multiplexer (C102)").Description);
            IFBDLibraryAccessor hvac = Assert.Single(libraries, l => l.LibraryGUID == new Guid("2BB319EE-3702-41eb-8A46-901978A1227B"));
            Assert.Equal("Heating Curve", hvac.GetFBD("HVAC", "Heating Curve (T1)").Description);
            Assert.Contains(libraries, l => l.LibraryGUID == Basic && l.LibraryName == "Basic blocks");
            // the IDE's editors of the advanced control boxes lie beside them
            var editors = RALROVO.JalmeDor.SCADA.Runtime.Shared.Plugins.Plugins.LoadTypesImplementingTypes(typeof(RALROVO.EvaluationEngine.FBD.UI.IFBDEditorAccess), FBoxLibrary, "*.dll");
            var access = (RALROVO.EvaluationEngine.FBD.UI.IFBDEditorAccess)Activator.CreateInstance(Assert.Single(editors, e => e.ImplementingType.Namespace.StartsWith("RALROVO.AlvoTix.FBDAdvancedControl")).ImplementingType);
            Assert.NotNull(access.GetEditor(advanced.CreateNode("RALROVO.AlvoTix.FBDAdvancedControl.C1_SystemSimulationNode", Guid.Empty).GetType()));
        }

        [Fact]
        public void MultiplexerPassesTheSelectedUsedInputAndKeepsTheLastValidSelection()
        {
            var boxes = new BoxPluginsManipulation(FBoxLibrary);
            FunctionNode mux = boxes.CreateNode(AdvancedControl, "RALROVO.AlvoTix.FBDAdvancedControl.C102_StringMultiplexer", Guid.NewGuid());
            var sel = new Int64Variable("sel", "", Guid.NewGuid(), 2L);
            mux.Inputs["sel"].AttachedVariable = sel;
            mux.Inputs["x1"].AttachedVariable = new StringVariable("a", "", Guid.NewGuid(), "first");
            mux.Inputs["x2"].AttachedVariable = new StringVariable("b", "", Guid.NewGuid(), "second");
            var expressions = new ExpressionItemsList("main");
            expressions.AddExpression("mux", mux);
            var group = new ExpressionGroup("group");
            group.AddExpressionsList(expressions);
            var evaluation = new Evaluation();
            evaluation.ExpressionGroups.AddGroup(group);
            evaluation.InitializeExpressions(InitializationReason.ProgramStart, null);

            evaluation.EvaluateAllExpressions();
            Assert.Equal("second", mux.Outputs["y"].Variable.GetStringValue(""));

            // x5 is not in use (created Unassigned): the selection is refused, x2 stays selected.
            sel.SetInt64Value(5L, ValueAttributes.NowAndGood);
            evaluation.EvaluateAllExpressions();
            Assert.Equal(2L, mux.Outputs["validsel"].Variable.GetInt64Value());
            Assert.Equal("second", mux.Outputs["y"].Variable.GetStringValue(""));
        }

        /// <summary>A basic box alone in a program, its terminals connected to variables holding the values given, started as the runtime starts it.</summary>
        static Evaluation Start(string box, out FunctionNode node, params (string terminal, object value)[] values)
            => Start(Basic, "RALROVO.AlvoTix.FBDBoxes." + box, out node, values);

        static Evaluation Start(Guid library, string type, out FunctionNode node, params (string terminal, object value)[] values)
        {
            node = new BoxPluginsManipulation(FBoxLibrary).CreateNode(library, type, Guid.NewGuid());
            foreach (var (terminal, value) in values)
                Set(node, terminal, value);
            return Program(node);
        }

        /// <summary>A program of the one box, initialized for the reason given (the runtime starts a program uncompiled, as DeviceConfiguration does).</summary>
        static Evaluation Program(FunctionNode node, InitializationReason reason = InitializationReason.RuntimeEvaluationStartup)
        {
            var expressions = new ExpressionItemsList("Program");
            expressions.AddExpression("box", node);
            var group = new ExpressionGroup("Main");
            group.AddExpressionsList(expressions);
            var evaluation = new Evaluation();
            evaluation.ExpressionGroups.AddGroup(group);
            evaluation.InitializeExpressions(reason, null);
            return evaluation;
        }

        static void Set(FunctionNode node, string terminal, object value)
        {
            Terminal t = node.Inputs[terminal] ?? node.Parameters[terminal];
            t.Status = TerminalStatus.Enabled; // in use, as a connected terminal is
            t.AttachedVariable = IVariable.CreateVariable(terminal, "", Guid.NewGuid(), value.GetType(), value);
        }

        [Fact]
        public void PidControllerSwitchedOffGivesItsDisabledValueAlsoAsARelay()
        {
            // Xp = 0 makes the P controller an on/off relay; enable connected and false
            Evaluation evaluation = Start("B32_to_B37_PIDNode", out FunctionNode pid, ("x", 20.0), ("w", 50.0), ("Xp", 0.0), ("disval", 42.0), ("enable", false));
            evaluation.EvaluateAllExpressions();
            Assert.Equal(42.0, pid.Outputs["y"].Variable.GetDoubleValue());
        }

        [Fact]
        public void PulseWidthModulationStartsEachPeriodWithItsOnPhase()
        {
            // T = 10 s, x = 30 of 0..100: 3 s on, 7 s off
            Evaluation evaluation = Start("B84_PulseWidthModulationNode", out FunctionNode pwm, ("x", 30.0), ("T", 10.0), ("enable", true));
            bool At(double seconds, bool enable = true)
            {
                pwm.Inputs["enable"].Variable.SetBoolValue(enable, ValueAttributes.NowAndGood);
                pwm.Inputs["enable"].Variable.CommitValue(true, true);
                evaluation.EvaluateAllExpressionsWithForcedEnvironment(DateTime.UtcNow, seconds);
                Assert.NotEqual(pwm.Outputs["by"].Variable.GetBoolValue(), pwm.Outputs["byn"].Variable.GetBoolValue());
                return pwm.Outputs["by"].Variable.GetBoolValue();
            }
            Assert.True(At(1));
            Assert.False(At(4));
            Assert.False(At(5, enable: false));
            // enabled again: a fresh period, on first
            Assert.True(At(6));
            Assert.True(At(8));
            Assert.False(At(9.5));
        }

        [Fact]
        public void LinearInterpolationAndIntegerCompositionUseEveryPointAndField()
        {
            // a step at x = 5: (0,0) (5,10) (5,30) (10,40); calibration off
            var points = new[] { (0.0, 0.0), (5.0, 10.0), (5.0, 30.0), (10.0, 40.0) }.SelectMany((p, i) => new[] {
                ("X" + (i + 1), (object)p.Item1), ("Y" + (i + 1), (object)p.Item2), ("E" + (i + 1), (object)true) });
            Evaluation evaluation = Start("B80_LinearInterpolationNode", out FunctionNode table, points.Append(("calibration_mode", false)).Append(("x", 8.0)).ToArray());
            evaluation.EvaluateAllExpressions();
            Assert.Equal(36.0, table.Outputs["y"].Variable.GetDoubleValue(), 6);

            // one-bit fields: x1 into bit 1 (the default), x2 into bit 2
            evaluation = Start("BD55_Int_CompositionNode", out FunctionNode composition, ("x1", 1L), ("dx1", 0.0), ("x2", 1L), ("dx2", 0.0), ("in2lo", 2L), ("in2hi", 2L));
            evaluation.EvaluateAllExpressions();
            Assert.Equal(3L, composition.Outputs["y"].Variable.GetInt64Value());
        }

        static readonly Guid Hvac = new Guid("2BB319EE-3702-41eb-8A46-901978A1227B");

        static void Scan(Evaluation evaluation, double seconds) => evaluation.EvaluateAllExpressionsWithForcedEnvironment(DateTime.UtcNow, seconds);

        /// <summary>A new value of a connected variable, as the runtime commits it before a scan.</summary>
        static void Put(FunctionNode node, string input, object value)
        {
            node.Inputs[input].Variable.SetValue(value, ValueAttributes.NowAndGood);
            node.Inputs[input].Variable.CommitValue(true, true);
        }

        [Fact]
        public void SolarCalculatorTakesAnIntegerLatitude()
        {
            // Latitude takes an Int64 variable as well as a Double one
            Evaluation evaluation = Start(Hvac, "RALROVO.AlvoTix.FBDHVAC.T40_SolarCalculatorNode", out FunctionNode sun,
                ("datetime", new DateTime(2024, 6, 21, 12, 0, 0)), ("Latitude", 50L));
            evaluation.EvaluateAllExpressions();
            Assert.NotEqual(DateTime.MinValue, (DateTime)sun.Outputs["Sunrise"].Variable.GetValue());
        }

        [Fact]
        public void ThreePointDrivesStopOnceTheDemandIsReached()
        {
            // no minimum step (dT = 0) and a steady demand: no close pulse
            Evaluation evaluation = Start(Hvac, "RALROVO.AlvoTix.FBDHVAC.T2_to_T3_ThreePointControlNode", out FunctionNode drive, ("x", 50.0), ("dT", 0.0));
            evaluation.EvaluateAllExpressions();
            Assert.False(drive.Outputs["close"].Variable.GetBoolValue());

            // with feedback: a demand of 120 % drives to 100 % (5 s, plus 1 s overshoot at the end stop), then stops
            evaluation = Start(Hvac, "RALROVO.AlvoTix.FBDHVAC.T4_ThreePointControlWithFeedbackNode", out FunctionNode valve, ("x", 120.0), ("fbk", 50.0));
            Scan(evaluation, 1);
            Assert.True(valve.Outputs["open"].Variable.GetBoolValue());
            Put(valve, "fbk", 100.0);
            Scan(evaluation, 8);
            Assert.False(valve.Outputs["open"].Variable.GetBoolValue());
        }

        [Fact]
        public void EmaxGroupSwitchedOnLateInAPeriodComesBackAfterTheRollover()
        {
            // groups 1 and 2 (10 kWh each) shed at 800 s of a 900 s, 100 kWh period; group 1 may come back only 100 s later
            Evaluation evaluation = Start(Hvac, "RALROVO.AlvoTix.FBDHVAC.T24_EmaxNode", out FunctionNode emax, ("tin", 0.0), ("Ein", 0.0), ("Tfmin1", 100.0));
            void At(double tin, double ein)
            {
                Put(emax, "tin", tin);
                Put(emax, "Ein", ein);
                evaluation.EvaluateAllExpressions();
            }
            At(800, 95);
            Assert.False(emax.Outputs["bygrp1"].Variable.GetBoolValue());
            At(850, 70); // enough reserve: group 2 back, group 1 due at 900 s
            At(880, 70);
            At(10, 0);   // the next period
            Assert.True(emax.Outputs["bygrp1"].Variable.GetBoolValue());
        }

        [Fact]
        public void ElectricityMeterRestartsAtZeroWhenResetAsItsCounterDrops()
        {
            FunctionNode meter = new BoxPluginsManipulation(FBoxLibrary).CreateNode(Hvac, "RALROVO.AlvoTix.FBDHVAC.T42_ElectricityMeterNode", Guid.NewGuid());
            foreach (var (terminal, value) in new (string, object)[] { ("q", 0L), ("x_act", 100.0), ("x_ind", 0.0), ("x_cap", 0.0), ("bx_act_rst", false), ("bx_ind_rst", false), ("bx_cap_rst", false) })
                Set(meter, terminal, value);
            Evaluation evaluation = Program(meter, InitializationReason.Compilation); // the IDE's compile gives the parameters their defaults
            evaluation.InitializeExpressions(InitializationReason.RuntimeEvaluationStartup, null);
            evaluation.EvaluateAllExpressions();
            Assert.Equal(100.0, meter.Outputs["y_act"].Variable.GetDoubleValue());
            // the meter replaced: its raw count falls to 0 in the cycle the reset rises
            Put(meter, "x_act", 0.0);
            Put(meter, "bx_act_rst", true);
            evaluation.EvaluateAllExpressions();
            Assert.Equal(0.0, meter.Outputs["y_act"].Variable.GetDoubleValue());
        }

        [Fact]
        public void SystemSimulationDelaysItsInputByTheDeadTime()
        {
            // A ramp x = t through a dead time of 1 s, scanned every millisecond: xlag is x of 1 s before.
            var boxes = new BoxPluginsManipulation(FBoxLibrary);
            FunctionNode sim = boxes.CreateNode(AdvancedControl, "RALROVO.AlvoTix.FBDAdvancedControl.C1_SystemSimulationNode", Guid.NewGuid());
            var x = new DoubleVariable("x", "", Guid.NewGuid(), 0.0);
            sim.Inputs["x"].AttachedVariable = x;
            sim.Parameters["tau"].AttachedVariable = new DoubleVariable("tau", "", Guid.NewGuid(), 1.0);
            Evaluation evaluation = Program(sim, InitializationReason.ProgramStart);

            DateTime start = DateTime.UtcNow;
            for (int ms = 1; ms <= 1500; ms++)
            {
                x.SetDoubleValue(ms / 1000.0, ValueAttributes.NowAndGood);
                x.CommitValue(false, true);
                evaluation.EvaluateAllExpressionsWithForcedEnvironment(start.AddMilliseconds(ms), ms / 1000.0);
            }
            Assert.Equal(0.5, sim.Outputs["xlag"].Variable.GetDoubleValue(), 2);
        }

        [Fact]
        public void ProgramWithAnObsoleteBoxStartsInTheRuntime()
        {
            var boxes = new BoxPluginsManipulation(FBoxLibrary);
            FunctionNode bits = boxes.CreateNode(Basic, "RALROVO.AlvoTix.FBDBoxes.BD17_BitDecompositionNode", Guid.NewGuid());
            bits.Inputs["x"].AttachedVariable = new Int64Variable("x", "", Guid.NewGuid(), 5L);
            Program(bits).EvaluateAllExpressions();
            Assert.True(bits.Outputs["by1"].Variable.GetBoolValue());
            Assert.False(bits.Outputs["by2"].Variable.GetBoolValue());
        }

        [Fact]
        public void ProjectWithAMinimumBoxLoadsAndCountsOnlyTheInputsInUse()
        {
            // The program is saved and loaded back through AlvoTixSettings, as the device loads its project.
            var boxes = new BoxPluginsManipulation(FBoxLibrary);
            string none = Path.Combine(Path.GetTempPath(), "boxes-none-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(none);
            AlvoTixSettings New() => new AlvoTixSettings(new DriversManager(none), new ChannelsManager(none), boxes, Guid.NewGuid(), Guid.Empty);
            AlvoTixSettings saved = New();
            FunctionNode min = boxes.CreateNode(Basic, "RALROVO.AlvoTix.FBDBoxes.B50_to_B52_MinMaxAverageValueNode", Guid.NewGuid());
            saved.Evaluation.Variables.RegisterNodeVariables(min); // as the IDE places a box
            foreach (var (input, value) in new[] { ("x1", 4.0), ("x2", 7.0) })
            {
                var v = new DoubleVariable(input, "", Guid.NewGuid(), value);
                saved.Evaluation.Variables.InsertVariable(v.GUID, new VariableItem(v));
                min.Inputs[input].AttachedVariable = v;
            }
            var expressions = new ExpressionItemsList("Program");
            expressions.AddExpression("min", min);
            var group = new ExpressionGroup("Main");
            group.AddExpressionsList(expressions);
            saved.Evaluation.ExpressionGroups.AddGroup(group);
            string file = Path.Combine(none, "min.splcproj");
            // AlvoTixSettings.SaveToXML stamps the entry assembly's version, which the test host lacks:
            // the same document written from its parts
            using (var writer = new System.Xml.XmlTextWriter(file, System.Text.Encoding.UTF8))
            {
                writer.WriteStartElement("AlvoTixSettings", "http://splcproj.example/xml/splcproj1.0");
                writer.WriteAttributeString("Version", "1.0");
                writer.WriteAttributeString("ProjectGUID", Guid.NewGuid().ToString());
                writer.WriteAttributeString("ProjectSaveTime", "0");
                saved.Channels.SaveToXML(writer);
                saved.Evaluation.SaveToXML(writer, boxes);
                writer.WriteEndElement();
            }

            AlvoTixSettings loaded = New();
            Assert.True(loaded.LoadFromXML(file, true, true, out string message), message);
            loaded.Evaluation.InitializeExpressions(InitializationReason.RuntimeEvaluationStartup, null);
            loaded.Evaluation.EvaluateAllExpressions();
            // x3..x16 are not in use (their default 0 would be the minimum)
            Assert.Equal(4.0, loaded.Evaluation.ExpressionGroups["Main"]["Program"]["min"].Outputs["y"].Variable.GetDoubleValue());
        }
    }
}
