using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Services.Jobs;

public static class MigrationUndoOptions
{
    public const string UndoRunIdKey = "UndoRunId";
    public const string HardDeleteKey = "HardDelete";

    public static (int RunId, bool HardDelete) Read(string optionsJson)
    {
        if (string.IsNullOrWhiteSpace(optionsJson))
            return (0, false);

        try
        {
            var obj = JObject.Parse(optionsJson);
            return (obj.Value<int?>(UndoRunIdKey) ?? 0, obj.Value<bool?>(HardDeleteKey) ?? false);
        }
        catch (JsonException)
        {
            return (0, false);
        }
    }
}
