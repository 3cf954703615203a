using RALROVO.Core.Extensions;
using RALROVO.Core.Utility;
using RALROVO.SharkPLC.IDE.Definitions;
using RALROVO.SharkPLC.IDE.Definitions.SettingsModel;
using System;
using System.Diagnostics;
using System.Globalization;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Threading;

namespace RALROVO.SharkPLC.IDE.Shell
{
  public class App : Application
  {
    private static bool TryFormatFrame(StackFrame frame, out string content)
    {
      content = null;

      var method = frame.GetMethod();
      if(method == null)
      {
        return false;
      }

      var sb = new StringBuilder();

      var type = method.DeclaringType;
      if(type != null)
      {
        sb.Append(type.FullName.Replace('+', '.'));
        sb.Append('.');
      }

      sb.Append(method.Name);

      if(method is MethodInfo && ((MethodInfo)method).IsGenericMethod)
      {
        var genericArgs = ((MethodInfo)method).GetGenericArguments();

        sb.Append('[');
        for(var i = 0; i < genericArgs.Length; i++)
        {
          if(i > 0)
          {
            sb.Append(',');
          }

          sb.Append(genericArgs[i].Name);
        }
        sb.Append(']');
      }

      var parameters = method.GetParameters();

      sb.Append('(');
      for(var i = 0; i < parameters.Length; i++)
      {
        if(i > 0)
        {
          sb.Append(", ");
        }

        if (parameters[i].ParameterType != null)
        {
          sb.Append(parameters[i].ParameterType.Name);
        }
        else
        {
          sb.Append("<UnknownType>");
        }

        sb.Append(' ');
        sb.Append(parameters[i].Name);
      }

      sb.Append(") @");
      sb.Append($" Line: {frame.GetFileLineNumber()}");
      sb.Append($" Column: {frame.GetFileColumnNumber()}");
      sb.Append($" Offset: {frame.GetNativeOffset()}");
      sb.Append($" IL: {frame.GetILOffset()}");

      content = sb.ToString();

      return true;
    }

    private static void DumpHwndSourceDiagnostics(StackTrace stackTrace, string fileName)
    {
      var debugInfo = new StringBuilder();

      var dispatcherSlot = (LocalDataStoreSlot)typeof(System.Windows.Interop.ComponentDispatcher).GetField("_threadSlot", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);
      var threads = dispatcherSlot.GetAllThreadData();
      var threadPreprocessField = System.Type.GetType("System.Windows.Interop.ComponentDispatcherThread, WindowsBase, Version=4.0.0.0, Culture=neutral, PublicKeyToken=31bf3856ad364e35").GetField("_threadPreprocessMessage", BindingFlags.NonPublic | BindingFlags.Instance);

      debugInfo.AppendLine("ComponentDispatcherThreads:");
      var id = 0;
      foreach (var thread in threads)
      {
        if(thread == null)
        {
          continue;
        }

        debugInfo.AppendLine($"CDT #{++id} pre-process handlers:");

        var handler = (ThreadMessageEventHandler)threadPreprocessField.GetValue(thread);
        if (handler == null)
        {
          continue;
        }

        foreach (var singleHandler in handler.GetInvocationList())
        {
          debugInfo.AppendLine($"\tMethod: {singleHandler.Method ?? (object)"<null>"}");

          var target = singleHandler.Target;
          while(target is WeakReference)
          {
            target = ((WeakReference)target).Target;
          }

          if (target == null)
          {
            debugInfo.AppendLine("\t<null>");
            continue;
          }

          var type = target.GetType();
          debugInfo.AppendLine("\t" + type.FullName);

          var prop = type.GetProperty("IsDisposed", BindingFlags.Public | BindingFlags.Instance);
          if (prop != null)
          {
            debugInfo.AppendLine($"\t\tIsDisposed: {prop.GetValue(target) ?? "<null>"}");
          }

          if (target is System.Windows.Threading.DispatcherObject)
          {
            var dispObj = (System.Windows.Threading.DispatcherObject)target;
            debugInfo.AppendLine("\t\tDispatcher: " + (dispObj.Dispatcher == null ? "<null>" : "exists"));
          }

          if (target is HwndSource)
          {
            var source = (HwndSource)target;

            debugInfo.Append("\t\tRootVisual: ");
            var rootVisual = source.RootVisual;
            if (rootVisual != null)
            {
              var visType = rootVisual.GetType();

              debugInfo.Append(visType.FullName);
              if (rootVisual is FrameworkElement)
              {
                var fe = (FrameworkElement)rootVisual;
                if (fe.CheckAccess()) // in the right thread?
                {
                  debugInfo.AppendLine(" ('" + fe.Name + "')");
                }
                else
                {
                  fe.Dispatcher.Invoke(() => debugInfo.AppendLine(" ('" + fe.Name + "')"), DispatcherPriority.Send);
                }
              }
            }
            else
            {
              debugInfo.AppendLine("<null>");
            }

            debugInfo.Append("\t\tHandle: ");
            var handle = source.Handle;
            if(IntPtr.Size == 8)
            {
              debugInfo.AppendLine($"0x{(Int64)handle:x16}");
            }
            else
            {
              debugInfo.AppendLine($"0x{(Int32)handle:x8}");
            }

            debugInfo.Append("\t\tKeyboard: ");
            var keyboardField = typeof(HwndSource).GetField("_keyboard", BindingFlags.Instance | BindingFlags.NonPublic);
            if(keyboardField != null)
            {
              var keyboard = keyboardField.GetValue(source);
              if(keyboard != null)
              {
                debugInfo.AppendLine("<assigned>");

                debugInfo.Append("\t\tKeyboardInputProvider: ");
                var keyboardInputProviderProp = keyboard.GetType().GetProperty("Value", BindingFlags.Instance | BindingFlags.NonPublic);
                if(keyboardInputProviderProp != null)
                {
                  var keyboardInputProvider = keyboardInputProviderProp.GetValue(keyboard);
                  if(keyboardInputProvider != null)
                  {
                    debugInfo.AppendLine("<assigned>");
                  }
                  else
                  {
                    debugInfo.AppendLine("<null>");
                  }
                }
                else
                {
                  debugInfo.AppendLine("<unresolved>");
                }
              }
              else
              {
                debugInfo.AppendLine("<null>");
              }
            }
            else
            {
              debugInfo.AppendLine("<unresolved>");
            }
          }
        }
      }

      debugInfo.AppendLine();
      debugInfo.AppendLine("Stack:");
      for (var i = 0; i < stackTrace.FrameCount; i++)
      {
        if (TryFormatFrame(stackTrace.GetFrame(i), out string frameInfo))
        {
          debugInfo.AppendLine(frameInfo);
        }
        else
        {
          debugInfo.AppendLine("<unresolved>");
        }
      }

      if (!PathNames.SupportPath.Exists)
      {
        FileAccessLock.CreateDirectory(PathNames.SupportPath);
      }

      FileAccessLock.PerformActionSafe(PathNames.SupportPath.GetFileInfo(fileName), fs =>
      {
        if (fs != null)
        {
          using (var streamWriter = new System.IO.StreamWriter(fs, Encoding.UTF8))
          {
            streamWriter.Write(debugInfo);
            streamWriter.Flush();
          }
        }
      },
      System.IO.FileMode.Create,
      System.IO.FileAccess.Write,
      System.IO.FileShare.None);
    }

    protected override void OnStartup(StartupEventArgs e)
    {
      base.OnStartup(e);

      DispatcherUnhandledException += OnDispatcherUnhandledException;

      var cultureInfo = new CultureInfo(SettingsService.Current.Settings.CultureName);

      CultureInfo.DefaultThreadCurrentUICulture = CultureInfo.DefaultThreadCurrentCulture = cultureInfo;

      Thread.CurrentThread.CurrentCulture = cultureInfo;
      Thread.CurrentThread.CurrentUICulture = cultureInfo;

      Task.Run(async () => await new Bootstrapper().Run(this, e))
        .ContinueWith(t => Dispatcher.BeginInvoke(new Action(() => ExceptionDispatchInfo.Capture(t.Exception.InnerException ?? t.Exception).Throw())), TaskContinuationOptions.OnlyOnFaulted);
    }

    private void OnDispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs args)
    {
      var stackTrace = new StackTrace(args.Exception, true);

      var comException = args.Exception as COMException;
      if(comException != null && comException.ErrorCode == -2147221040)
      {
        args.Handled = true;
      }

      if (args.Exception is NullReferenceException)
      {
        var mb = args.Exception.TargetSite;
        if (mb != null && mb.DeclaringType == typeof(HwndSource) && mb.Name == "OnPreprocessMessage")
        {
          DumpHwndSourceDiagnostics(stackTrace, $"{DateTime.UtcNow:yyyy-MM-dd_HH-mm-ss}_hwndSourceDiag.txt");
          args.Handled = true;
        }
      }

      args.Exception.Data["original-stacktrace"] = stackTrace;

      args.Exception.ExpandStackTrace(new StackTrace(1));              // capture this side of async/await
    }

    static App()
    {
      AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;
    }

    private static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
    {
      Trace.WriteLine(e.ExceptionObject.ToString());
      var exception = e.ExceptionObject as System.Reflection.ReflectionTypeLoadException;
      if(exception != null && exception.LoaderExceptions != null)
      {
        Trace.WriteLine("Loader Exceptions:");
        foreach(var ex in exception.LoaderExceptions)
        {
          Trace.WriteLine(ex.Message);
        }
      }
    }

    [System.STAThreadAttribute()]
    [System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.8.1.0")]
    public static void Main()
    {
      var splash = new SplashScreen("resources/images/splashscreen.png");
      splash.Show(true);
      var app = new App();
      app.Run();
    }
  }
}
