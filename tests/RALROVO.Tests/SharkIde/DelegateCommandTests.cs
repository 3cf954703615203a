using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Windows.Input;
using Xunit;

namespace RALROVO.Tests.SharkIde
{
    /// <summary>
    /// 278's DelegateCommand&lt;T&gt; (RALROVO.Controls.Wpf.Commands): a parameter that needs conversion ("5" for an
    /// int command) runs the body once, and an exception of the body reaches the caller. Run in a domain based in the
    /// shell's folder, where the IDE loads RALROVO.Controls.Wpf from (it refers to WPF, which Mono lacks; the command
    /// needs none of it).
    /// </summary>
    [Collection(OtherFoldersLast.Collection)]
    public class DelegateCommandTests
    {
        static readonly string ShellDir = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../../301_RALROVO/bin/Debug/net48"));

        [Fact]
        public void A_converted_parameter_runs_a_throwing_body_once_and_the_exception_reaches_the_caller()
        {
            var domain = AppDomain.CreateDomain("SharkPLC IDE delegate command", null, new AppDomainSetup { ApplicationBase = ShellDir });
            try
            {
                var job = (DelegateCommandJob)domain.CreateInstanceFromAndUnwrap(typeof(DelegateCommandJob).Assembly.Location, typeof(DelegateCommandJob).FullName);
                Assert.Equal("thrown 5", job.Execute(Path.Combine(ShellDir, "RALROVO.Controls.Wpf.dll"), "5"));
            }
            finally
            {
                AppDomain.Unload(domain);
            }
        }
    }

    public class DelegateCommandJob : MarshalByRefObject
    {
        /// <summary>Executes an int command whose body records its argument and throws; gives the outcome and the recorded arguments.</summary>
        public string Execute(string controlsPath, object parameter)
        {
            var calls = new List<int>();
            Action<int> body = v => { calls.Add(v); throw new InvalidOperationException(); };
            var type = Assembly.LoadFrom(controlsPath).GetType("RALROVO.Controls.Wpf.Commands.DelegateCommand`1").MakeGenericType(typeof(int));
            var command = (ICommand)Activator.CreateInstance(type, body);
            var outcome = "returned";
            try { command.Execute(parameter); }
            catch (InvalidOperationException) { outcome = "thrown"; }
            return outcome + " " + string.Join(",", calls);
        }
    }
}
