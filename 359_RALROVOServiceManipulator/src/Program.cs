/*
 * Starts or stops a local Windows service named by the first argument, reporting the outcome as
 * the exit code: 1 started, 2 stopped, 254 unknown action, 255 error.
 */
using System;
using System.ServiceProcess;

namespace RALROVO.ServiceManipulator
{
    class Program
    {
        static int Main(string[] args)
        {
            int result = -1;
            try
            {
                // A missing argument throws IndexOutOfRangeException, which ends in exit code 255.
                using (ServiceController sc = new ServiceController(args[0], "."))
                {
                    // Lower-casing makes the action case-insensitive, so "STOP" also stops the
                    // service.
                    switch (args[1].ToLower())
                    {
                        case "start":
                            sc.Start();
                            result = 1;
                            break;
                        case "stop":
                            sc.Stop();
                            result = 2;
                            break;
                        default:
                            // An unrecognised action leaves the service untouched.
                            result = 254;
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
                result = 255;
            }
            return result;
        }
    }
}
