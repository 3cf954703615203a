/*
 * Covers the evaluation engine and shared runtime pieces. Plug-in discovery runs over a folder of
 * assemblies emitted by WritePlugin. Other tests check the scan order of binding nodes, simulation
 * time under real and forced clocks, an XML save and load of an engine, and the stopwatch. Each
 * test builds its own objects, and the plug-in test uses a temporary folder and assembly name made
 * unique with new GUIDs.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using System.Threading;
using System.Xml;
using RALROVO.EvaluationEngine.FBD;
using RALROVO.EvaluationEngine.FBD.Variables;
using RALROVO.JalmeDor.SCADA.Runtime.Shared;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Drivers;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Plugins;
using Xunit;

namespace RALROVO.Tests.Engine
{
    public class EngineTests
    {
        /// <summary>
        /// Writes a plug-in dll whose types implement the interface (every member throws); a type
        /// gets a public static Guid field when a field name is given.
        /// </summary>
        static void WritePlugin(string dir, string name, Type iface, params (string type, string guidField)[] types)
        {
            // AssemblyBuilderAccess.Save with dir lets ab.Save write the dll file into that
            // folder.
            var ab = AppDomain.CurrentDomain.DefineDynamicAssembly(new AssemblyName(name), AssemblyBuilderAccess.Save, dir);
            var mb = ab.DefineDynamicModule(name, name + ".dll");
            foreach (var (type, guidField) in types)
            {
                var tb = mb.DefineType(type, TypeAttributes.Public | TypeAttributes.Class, typeof(object), new[] { iface });
                tb.DefineDefaultConstructor(MethodAttributes.Public);
                if (guidField != null)
                    tb.DefineField(guidField, typeof(Guid), FieldAttributes.Public | FieldAttributes.Static);
                // Includes methods of inherited interfaces, so every interface slot is filled;
                // property and event accessors appear here as ordinary methods.
                foreach (var m in new[] { iface }.Concat(iface.GetInterfaces()).SelectMany(i => i.GetMethods()))
                {
                    // Each method is an explicit implementation named Interface.Method, declared
                    // private virtual final newslot and bound by DefineMethodOverride. Its body
                    // only throws NotImplementedException, so the type loads and constructs, but
                    // any member call fails.
                    var mi = tb.DefineMethod(m.DeclaringType.Name + "." + m.Name, MethodAttributes.Private | MethodAttributes.Virtual | MethodAttributes.Final | MethodAttributes.HideBySig | MethodAttributes.NewSlot,
                        m.ReturnType, m.GetParameters().Select(p => p.ParameterType).ToArray());
                    var il = mi.GetILGenerator();
                    il.Emit(OpCodes.Newobj, typeof(NotImplementedException).GetConstructor(Type.EmptyTypes));
                    il.Emit(OpCodes.Throw);
                    tb.DefineMethodOverride(mi, m);
                }
                tb.CreateType();
            }
            ab.Save(name + ".dll");
        }

        [Fact]
        public void DriversManagerKeepsOnlyDriversWithStaticGuidFromTheFolder()
        {
            string dir = Path.Combine(Path.GetTempPath(), "engine-plugins-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            // This file has a dll extension but is not an assembly. The scan below still returns
            // both emitted types, so the file does not stop discovery.
            File.WriteAllText(Path.Combine(dir, "notes.dll"), "not an assembly");
            WritePlugin(dir, "Plugin" + Guid.NewGuid().ToString("N"), typeof(IDataUpdatingDriver), ("WithGuid", "DriverGUID"), ("WithoutGuid", null));

            var found = Plugins.LoadTypesImplementingTypes(typeof(IDataUpdatingDriver), dir, "*.dll");
            Assert.Equal(new[] { "WithGuid", "WithoutGuid" }, found.Select(p => p.ImplementingType.Name).OrderBy(n => n));

            // DriversManager enumerates DictionaryEntry items whose values are DriverInfo. Both
            // types implement the interface, but only the one with the static Guid field is kept.
            var drivers = new DriversManager(dir).Cast<System.Collections.DictionaryEntry>().Select(e => (DriversManager.DriverInfo)e.Value).ToList();
            Assert.Equal("WithGuid", Assert.Single(drivers).DriverType.Name);
            Assert.NotNull(drivers[0].FactoryInstance);
        }

        [Fact]
        public void ScanEvaluatesANodesSourceFirstAndCommitsItsOutputs()
        {
            var a = new DoubleVariable("a", "", Guid.NewGuid(), 5.0);
            var b = new DoubleVariable("b", "", Guid.NewGuid(), 0.0);
            var c = new DoubleVariable("c", "", Guid.NewGuid(), 0.0);
            // b's parent node is a_to_b, which is listed after b_to_c. So c can read 5.0 after one
            // scan only if the engine evaluates b's source before b_to_c reads b.
            var a_to_b = new VariableBindingNode(a, b, Guid.NewGuid());
            b.ParentNode = a_to_b;
            var expressions = new ExpressionItemsList("main");
            expressions.AddExpression("b_to_c", new VariableBindingNode(b, c, Guid.NewGuid()));
            expressions.AddExpression("a_to_b", a_to_b);
            var group = new ExpressionGroup("group");
            group.AddExpressionsList(expressions);
            var evaluation = new Evaluation();
            evaluation.ExpressionGroups.AddGroup(group);

            evaluation.InitializeExpressions(InitializationReason.ProgramStart, null);
            evaluation.EvaluateAllExpressions();
            Assert.Equal(5.0, c.GetDoubleValue());

            // Simulation time follows the stopwatch between scans.
            Thread.Sleep(200);
            evaluation.EvaluateAllExpressions();
            Assert.InRange(evaluation.TotalSimulationTime, 0.15, 10);
        }

        [Fact]
        public void SimulationTimeFollowsTheClockAgainAfterAStall()
        {
            var evaluation = new Evaluation();
            // A scan after a stall of more than 100 s advances by the substitute 0.1 s step.
            evaluation.EvaluateAllExpressionsWithForcedEnvironment(DateTime.UtcNow, 250.0);
            // The stall here is 250 s, well over the 100 s limit.
            Assert.Equal(0.1, evaluation.SimulationDeltaT, 6);
            // A second later the scans follow the clock again.
            evaluation.EvaluateAllExpressionsWithForcedEnvironment(DateTime.UtcNow, 251.0);
            // Between forced totals 250.0 and 251.0 the step is 251 − 250 = 1.0, and the total
            // then equals the forced value.
            Assert.Equal(1.0, evaluation.SimulationDeltaT, 6);
            Assert.Equal(251.0, evaluation.TotalSimulationTime, 6);
        }

        [Fact]
        public void SavedEngineLoadsBackItsVariablesAndTimeZone()
        {
            var saved = new Evaluation();
            var level = new DoubleVariable("level", "m", Guid.NewGuid(), 2.5);
            saved.Variables.InsertVariable(level.GUID, new VariableItem(level));
            saved.TimeTransformations = TimeTransformations.CreateDefaultTransformation(2030, 2030);
            saved.TimeTransformations.Name = "Plant zone";
            saved.TimeTransformations.UTCOffset = TimeSpan.FromHours(3);
            var text = new StringWriter();
            // Disposing the writer before text is read flushes all the XML into the StringWriter.
            using (var writer = new XmlTextWriter(text))
                saved.SaveToXML(writer, null);

            var loaded = new Evaluation();
            var reader = new XmlTextReader(new StringReader(text.ToString()));
            reader.MoveToContent();
            // MoveToContent puts the reader on the root element, and the creation parameters point
            // at the engine being loaded.
            loaded.LoadFromXML(new NodeCreationParameters { Engine = loaded }, reader);

            Assert.Equal(2.5, loaded.Variables.GetVariableItem(level.GUID).EngineVariable.GetDoubleValue());
            Assert.Equal("Plant zone", loaded.TimeTransformations.Name);
            Assert.Equal(TimeSpan.FromHours(3), loaded.TimeTransformations.UTCOffset);
            // Saving prolonged the table from this year on, so today converts.
            loaded.TimeTransformations.GetLocalTime(DateTime.UtcNow, out bool converted);
            Assert.True(converted);
        }

        [Fact]
        public void StopwatchCountsWhileRunningAndFreezesOnStop()
        {
            var watch = new RALROVO.JalmeDor.SCADA.Runtime.Shared.Stopwatch.Stopwatch();
            watch.Start();
            Thread.Sleep(100);
            watch.Stop();
            double elapsed = watch.ElapsedSeconds;
            Assert.InRange(elapsed, 0.08, 5);
            Thread.Sleep(50);
            // The reading is compared exactly, so ElapsedSeconds must not move at all while the
            // watch is stopped.
            Assert.Equal(elapsed, watch.ElapsedSeconds);
        }
    }
}
