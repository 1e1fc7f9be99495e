// Stands in for SimpleJSON, the JSON plug-in: JSON.Parse, and JSONNode with the string indexer and the
// conversion to string. System.Text.Json does the parsing.
using System.Text.Json;

namespace SimpleJSON
{
    public static class JSON
    {
        public static JSONNode Parse(string json)
        {
            using (JsonDocument document = JsonDocument.Parse(json)) return new JSONNode(document.RootElement.Clone());
        }
    }

    public class JSONNode
    {
        readonly JsonElement element;

        internal JSONNode(JsonElement element) { this.element = element; }

        // A missing key gives null, which converts to a null string.
        public JSONNode this[string key]
        {
            get
            {
                JsonElement value;
                return element.ValueKind == JsonValueKind.Object && element.TryGetProperty(key, out value) ? new JSONNode(value) : null;
            }
        }

        public static implicit operator string(JSONNode node)
        {
            if (node is null) return null;
            return node.element.ValueKind == JsonValueKind.String ? node.element.GetString() : node.element.GetRawText();
        }
    }
}
