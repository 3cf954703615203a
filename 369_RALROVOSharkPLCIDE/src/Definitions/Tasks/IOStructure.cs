namespace RALROVO.SharkPLC.IDE.Definitions.Tasks
{
}
