/*
 * Event delegate types for script errors and executed statements, plus a statement record holding
 * its text, line and position.
 */
namespace MySql.Data.MySqlClient
{
    public delegate void MySqlScriptErrorEventHandler(object sender, MySqlScriptErrorEventArgs args);

    public delegate void MySqlStatementExecutedEventHandler(object sender, MySqlScriptEventArgs args);

    internal struct ScriptStatement
    {
        public string text;
        public int line;
        public int position;
    }
}
