// Stand-in for MiniJSON on System.Text.Json: objects become Hashtable, arrays ArrayList, whole
// numbers int (or long when they don't fit), other numbers double.
using System.Collections;
using System.Linq;
using System.Text.Json;

namespace MiniJSON
{
    public static class Json
    {
        public static object Deserialize(string json)
        {
            try
            {
                // A null string throws ArgumentNullException here, which is not caught, whereas
                // MiniJSON returns null.
                return Convert(JsonDocument.Parse(json).RootElement);
            }
            catch (JsonException)
            {
                return null;
            }
        }

        static object Convert(JsonElement e)
        {
            switch (e.ValueKind)
            {
                case JsonValueKind.Object:
                    Hashtable table = new Hashtable();
                    foreach (JsonProperty p in e.EnumerateObject())
                    {
                        table[p.Name] = Convert(p.Value);
                    }
                    return table;
                case JsonValueKind.Array:
                    return new ArrayList(e.EnumerateArray().Select(Convert).ToArray());
                case JsonValueKind.String:
                    return e.GetString();
                case JsonValueKind.Number:
                    return e.TryGetInt32(out int i) ? i : e.TryGetInt64(out long l) ? (object)l : e.GetDouble();
                case JsonValueKind.True:
                case JsonValueKind.False:
                    return e.GetBoolean();
                default:
                    return null;
            }
        }
    }
}
