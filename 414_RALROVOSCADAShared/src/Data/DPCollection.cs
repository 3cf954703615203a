namespace RALROVO.SCADA.Shared.Data
{
}
