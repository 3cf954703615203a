using RALROVO.NotificationLibrary.Shared.Condition;
using RALROVO.NotificationLibrary.Shared.Data.Persistence;
using Microsoft.Extensions.Logging;

using RALROVO.StatServer.Shared;
using RALROVO.NotificationLibrary.Shared.Action;
using RALROVO.NotificationLibrary.Shared.Prototype;
using RALROVO.NotificationLibrary.Shared.CustomValue;

namespace RALROVO.NotificationLibrary.Shared.Data
{
}
