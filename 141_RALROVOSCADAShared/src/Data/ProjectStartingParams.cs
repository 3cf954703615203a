using RALROVO.SCADA.Shared.Diagnostics;

namespace RALROVO.SCADA.Shared.Data
{
}
