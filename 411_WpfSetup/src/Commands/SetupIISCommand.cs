/*
 * Turns on a fixed list of IIS features by running DISM through a hidden cmd.exe, and reports to
 * callers through three public delegates. Execute calls OnStarted, awaits Setup and passes the
 * success flag to OnFinished. Setup starts the process with redirected output and waits on a
 * TaskCompletionSource that the Exited handler completes. Output lines shaped like a bracketed
 * progress bar are parsed into an integer for OnProgress.
 */
namespace WpfSetup.Commands
{
    using System;
    using System.Diagnostics;
    using System.Linq;
    using System.Text;
    using System.Threading.Tasks;
    using System.Windows.Input;
    using WpfSetup.Controller;

    public class SetupIISCommand : ICommand
    {

        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }


        /// <summary>
        /// Each Setup call creates a new source, Process_Exited completes it once, and Execute
        /// reads its result after the await.
        /// </summary>
        private TaskCompletionSource<bool> _TaskCompletionSourceEnd;

        public Action<int> OnProgress = null;
        public Action<bool> OnFinished = null;
        public Action<bool> OnStarted = null;


        /// <summary>
        /// The /C switch makes cmd exit after DISM finishes, which is what lets the Exited event
        /// fire.
        /// </summary>
        private readonly string IISDismArgs = "/C dism /NoRestart /Online /Enable-Feature";
        private readonly string[] IISFeatureNames = new string[] { "IIS-ASP /All", "IIS-HttpCompressionStatic /All", "IIS-HttpErrors", "IIS-StaticContent /All", "IIS-HttpLogging /All", "IIS-ManagementConsole /All", "IIS-DefaultDocument /All", "IIS-ASPNET45 /All", "IIS-CertProvider /All" };






        public SetupIISCommand()
        {

        }

        public bool CanExecute(object parameter)
        {
            return true;
        }

        /// <summary>
        /// async void: an exception thrown here cannot be awaited by the caller. OnFinished
        /// receives true only when DISM's exit code reports success.
        /// </summary>
        public async void Execute(object parameter)
        {
            OnStarted(true);
            string res = await Setup();
            // The task has completed by this point, so reading Result does not block.
            OnFinished(_TaskCompletionSourceEnd.Task.Result);
        }


        public async Task<string> Setup()
        {
            string res = string.Empty;
            StringBuilder sb = new StringBuilder();
            sb.Append(IISDismArgs);
            foreach (var f in IISFeatureNames)
                sb.Append($" /FeatureName:{f}");
            ProcessStartInfo pStartInfo =
                       new ProcessStartInfo()
                       {
                           FileName = "cmd.exe",
                           Arguments = sb.ToString(),
                           CreateNoWindow = true,
                           WindowStyle = ProcessWindowStyle.Hidden,
                           RedirectStandardOutput = true,
                           RedirectStandardError = true,
                           UseShellExecute = false
                       };

            var process = new Process();
            process.StartInfo = pStartInfo;
            // Without EnableRaisingEvents the Exited event never fires, and the await below would
            // never finish.
            process.EnableRaisingEvents = true;
            process.OutputDataReceived += new DataReceivedEventHandler(Process_OutputDataReceived);
            process.ErrorDataReceived += new DataReceivedEventHandler(Process_ErrorDataReceived);
            process.Exited += new EventHandler(Process_Exited);

            // Created before Start so the Exited handler finds the new source even if the process
            // ends at once.
            _TaskCompletionSourceEnd = new TaskCompletionSource<bool>();
            process.Start();
            // These calls start the asynchronous reads that raise the data events; they are valid
            // only after Start, with redirection on and UseShellExecute off.
            process.BeginOutputReadLine();
            process.BeginErrorReadLine();
            await _TaskCompletionSourceEnd.Task;

            process.OutputDataReceived -= Process_OutputDataReceived;
            process.ErrorDataReceived -= Process_ErrorDataReceived;
            process.Exited -= Process_Exited;
            process.Dispose();

            return res;
        }


        private void Process_ErrorDataReceived(object sender, DataReceivedEventArgs e)
        {
            if (e.Data != null)
            {

            }
        }


        private void Process_Exited(object sender, EventArgs e)
        {
            Process process = sender as Process;
            // Exit codes 0 and 3010 both count as success, and any other code gives false.
            if (process != null && process.HasExited)
                _TaskCompletionSourceEnd.SetResult(process.ExitCode == 0 || process.ExitCode == 3010);
            else
            {
            }
        }


        private void Process_OutputDataReceived(object sender, DataReceivedEventArgs e)
        {
            // These events arrive on a thread-pool thread, so OnProgress runs off the UI thread.
            if (OnProgress != null)
            {
                if (e.Data != null && e.Data != string.Empty)
                {
                    // Only lines that start with "[" and end with "] " count as progress. From a
                    // line such as "[== 45.3% ==] " only digits and dots are kept, giving "45.3",
                    // and the part before the first dot parses to 45. A line with no digits
                    // reports 0, because TryParse leaves the value at zero.
                    if (e.Data.StartsWith("[") && e.Data.EndsWith("] "))
                    {
                        string number = new string(e.Data.Where(c => Char.IsDigit(c) || c == '.').ToArray());
                        int numberInt = 0;
                        Int32.TryParse(number.Split('.')[0], out numberInt);
                        OnProgress(numberInt);
                    }
                }
            }
        }


    }
}
