/*
 * Writes colored text to the console and then restores the previous foreground color. Locking on
 * Console.Out keeps the set-color, write and restore steps of concurrent callers from
 * interleaving. The two properties hand out delegates for plain writes and line-terminated writes.
 */
using System;

namespace Microsoft.Extensions.Logging
{
    public class ConsoleLogger
    {
        private static void WriteMessage(string message, ConsoleColor color = ConsoleColor.Gray)
        {
            lock (Console.Out)
            {
                var fore = Console.ForegroundColor;
                Console.ForegroundColor = color;
                try
                {
                    Console.Write(message);
                }
                finally
                {
                    // This runs in finally, so a failing write still leaves the console in its
                    // earlier color.
                    Console.ForegroundColor = fore;
                }
            }
        }

        public static Action<string, ConsoleColor> WriteAction
        {
            get { return (m, c) => WriteMessage(m, c); }
        }

        public static Action<string, ConsoleColor> WriteLineAction
        {
            get { return (m, c) => WriteMessage(m + Environment.NewLine, c); }
        }
    }
}
