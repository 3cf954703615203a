using RALROVO.Service.Shared.SerializationStj;
using RALROVO.Service.Shared.Rest.V3;
using System.Text.Json;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace RALROVO.SCADA.Shared;

public static class AmSimpleAnalogInputAlarmSettingsData_Def
{
    public const string Name = "AmSimpleAnalogInputAlarmSettingsData";

    public const int LAlr_Index = 0;
    public const string LAlr_JsonName = "lAlr";
    public const int HAlr_Index = 1;
    public const string HAlr_JsonName = "hAlr";
    public const int LAlrAct_Index = 2;
    public const string LAlrAct_JsonName = "lAlrAct";
    public const int HAlrAct_Index = 3;
    public const string HAlrAct_JsonName = "hAlrAct";

    public static readonly ReadOnlyDictionary<string, int> Properties = new ReadOnlyDictionary<string, int>(new Dictionary<string, int>
    {
        [LAlr_JsonName] = LAlr_Index,
        [HAlr_JsonName] = HAlr_Index,
        [LAlrAct_JsonName] = LAlrAct_Index,
        [HAlrAct_JsonName] = HAlrAct_Index
    });
}
