/*
 * Starts a communication server using a config file and the Parsers and Channels folders beside
 * the running assembly, and sends its log output to the console. It runs the server until the user
 * presses Enter, then stops it. Main then waits for one more line before the program exits.
 */
namespace ConsoleHost
{
	using System;
	using System.IO;
	using System.Reflection;
	using System.Runtime.CompilerServices;
	using System.Threading;
	using RALROVO.AlvoTix.CommServer.Engine;
	using RALROVO.AlvoTix.DataAccess.Client;
	using RALROVO.AlvoTix.GeneralRuntimeAccessor;

    class Program
    {
		private static void StartSimpleReader()
		{
			ClientConfig clientConfig;
			ConnectionsManager mgr;

            clientConfig = new ClientConfig("alvotix_comm_server.config");
            mgr = new ConnectionsManager(clientConfig);
            mgr.RegisterVariable(new ValueProperties("svc://First/DEA651C3-8748-4D0D-B0A4-FA64AF79BED4", TimeSpan.FromSeconds(60)));
            mgr.StartRefresh();
            for (int i = 0; i < 100; i++ )
            {
                ValueSample val = mgr.GetValue("svc://First/DEA651C3-8748-4D0D-B0A4-FA64AF79BED4");
                if (val != null)
                    Console.WriteLine("{0} - {1}", val.mVariableImage.Value, val.mLastUpdate);
                Thread.Sleep(1000);
            }

		}
		
		private static void StartTestCommunicationServer(ILog log)
        {
            try
            {
                CommunicationServer server;
                // The folder of the first module of the executing assembly is the base for every
                // path, so the files resolve beside the executable rather than in the current
                // working directory.
                String directory = Path.GetDirectoryName(Assembly.GetExecutingAssembly().GetModules()[0].FullyQualifiedName);

                server = new CommunicationServer(new ClientConfig(directory + Path.DirectorySeparatorChar + "alvotix_comm_server.config"),
                                                 directory + Path.DirectorySeparatorChar + "Parsers",
                                                 directory + Path.DirectorySeparatorChar + "Channels", log);

                // A false result from StartServers leads to the "Cannot start" message, and no
                // stop is attempted.
                if (server != null && server.StartServers())
                {
                    Console.WriteLine("Server started - press Enter to stop it");
                    // Blocks here while the server keeps running, until the user presses Enter.
                    Console.ReadLine();
                    if (!server.StopServers())
                        Console.WriteLine("Cannot stop the server");
                }
                else
                    Console.WriteLine("Cannot start the server");
            }
            catch (Exception e)
            {
                // Exceptions from building, starting or stopping the server are reported only by
                // their message, and only when a log was passed in.
                if (log != null)
                    log.WriteLine(e.Message);
            }
        }

        [STAThread]
        static void Main(string[] args)
        {
		    try
            {
			    StartTestCommunicationServer(new ConsoleLog());
            }
		    catch(Exception)
		    {
		    }
		    // Keeps the console open so the output stays readable until the user presses Enter.
		    Console.WriteLine("Press a key to stop the program");
		    Console.ReadLine();
        }
    }
}
