/*
 * Describes a schema editing tool: the schema view and document it works on, the lock state, its
 * name and whether it was started manually.
 */
namespace RALROVO.AlvoTix.IDE.Gadgets
{
    public interface IPLCTool
    {
        PLCVisualSchema sview
        {
            get;
            set;
        }

        PLCSchemaDocument doc
        {
            get;
        }

        bool SchemaLocked
        {
            get;
        }

        string ToolName { get; }

        bool StartedManually { get; }
    }
}
