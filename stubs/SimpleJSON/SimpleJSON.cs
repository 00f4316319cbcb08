// Small replacement for SimpleJSON (outside code): JSON.Parse and the JSONNode members that
// FacebookManager calls, on System.Text.Json. A missing key gives an empty node.
using System.Text.Json;
using System.Text.Json.Nodes;

namespace SimpleJSON
{
	public static class JSON
	{
		public static JSONNode Parse (string json)
		{
			return new JSONNode (JsonNode.Parse (json));
		}
	}

	public class JSONNode
	{
		readonly JsonNode node;

		internal JSONNode (JsonNode node)
		{
			this.node = node;
		}

		public JSONNode this [string key] {
			get { return new JSONNode (node is JsonObject o ? o [key] : null); }
		}

		public JSONNode this [int index] {
			get { return new JSONNode (node is JsonArray a && index < a.Count ? a [index] : null); }
		}

		public int Count {
			get { return node is JsonArray a ? a.Count : node is JsonObject o ? o.Count : 0; }
		}

		// Null for a missing key; a string's text; any other value as JSON.
		public string Value {
			get { return node is JsonValue v && v.GetValueKind () == JsonValueKind.String ? v.GetValue<string> () : node?.ToJsonString (); }
		}

		public int AsInt {
			get { return int.TryParse (Value, out int value) ? value : 0; }
		}

		public static implicit operator string (JSONNode d)
		{
			return d?.Value;
		}
	}
}
