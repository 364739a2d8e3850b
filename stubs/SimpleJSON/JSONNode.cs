// Stands in for SimpleJSON: JSONNode, the half that src/SimpleJSON/JSON.cs hands its text to; the
// parsing itself is done by System.Text.Json.
using System.Text.Json;

namespace SimpleJSON
{
    public class JSONNode
    {
        readonly JsonElement element;

        JSONNode(JsonElement element)
        {
            this.element = element;
        }

        public static JSONNode Parse(string aJSON) => new JSONNode(JsonSerializer.Deserialize<JsonElement>(aJSON));

        /// <summary>The member of that name; a missing one gives an empty node.</summary>
        public JSONNode this[string aKey] =>
            new JSONNode(element.ValueKind == JsonValueKind.Object && element.TryGetProperty(aKey, out var v) ? v : default);

        /// <summary>A string without quotes, any other value as its JSON text, a missing one as "".</summary>
        public string Value => element.ValueKind == JsonValueKind.String ? element.GetString()
            : element.ValueKind == JsonValueKind.Undefined ? "" : element.GetRawText();

        public static implicit operator string(JSONNode d) => d?.Value;

        public override string ToString() => element.ValueKind == JsonValueKind.Undefined ? "" : element.GetRawText();
    }
}
