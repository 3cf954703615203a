/*
 * Builds a single SimpleAppLogger at construction and returns it for every category name. The
 * shorter constructors select console-only or file-only output, and added providers are ignored.
 */
using System;
using System.IO;

namespace Microsoft.Extensions.Logging
{
    public class SimpleAppLoggerFactory : ILoggerFactory, IDisposable
    {
        private ILogger m_Logger;

        public SimpleAppLoggerFactory(Action<string, ConsoleColor> consoleWriteLine)
            : this(null, null, consoleWriteLine)
        {
        }

        public SimpleAppLoggerFactory(string path, string baseFileName)
            : this(path, baseFileName, null)
        {
        }

        public SimpleAppLoggerFactory(string path, string baseFileName, Action<string, ConsoleColor> consoleWriteLine)
        {
            // A null path turns file output off. Otherwise the name is the construction time
            // followed by the base name; "app" gives "yyyy-MM-dd--HH-mm-ss--app.log" inside path,
            // so factories built in different seconds write separate files.
            string fileName = path == null ? null :
                Path.Combine(path, $"{DateTime.Now:yyyy-MM-dd--HH-mm-ss}--{baseFileName}.log");
            // Constructing the logger writes its START entry right away.
            m_Logger = new SimpleAppLogger(fileName, consoleWriteLine);
        }

        public void AddProvider(ILoggerProvider provider)
        {
        }

        public ILogger CreateLogger(string categoryName)
        {
            return m_Logger;
        }

        public void Dispose()
        {
        }
    }
}
