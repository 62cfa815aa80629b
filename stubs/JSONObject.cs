// Plain stand-in for the JSONObject asset (not its code): a thin wrapper over System.Text.Json nodes.
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;

public class JSONObject
{
    public enum Type { NULL, STRING, NUMBER, OBJECT, ARRAY, BOOL }

    static readonly JsonSerializerOptions plain = new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };
    JsonNode node;

    public JSONObject() => node = new JsonObject();
    /// <summary>
    /// Any type but ARRAY gives an empty object in this stub, unlike the JSONObject asset, where
    /// NULL, for one, makes a null value.
    /// </summary>
    public JSONObject(Type type) => node = type == Type.ARRAY ? new JsonArray() : new JsonObject();
    public JSONObject(string json) => node = JsonNode.Parse(json);

    static JSONObject Wrap(JsonNode n) => new JSONObject { node = n };

    public int Count => node is JsonArray a ? a.Count : node is JsonObject o ? o.Count : 0;
    public JSONObject this[int index] => Wrap(node.AsArray()[index]);
    public bool HasField(string name) => node is JsonObject o && o.ContainsKey(name);
    public JSONObject GetField(string name) => node is JsonObject o && o.TryGetPropertyValue(name, out var v) ? Wrap(v) : null;

    public void AddField(string name, string value) => SetField(name, value);
    public void AddField(string name, int value) => SetField(name, value);
    public void AddField(string name, long value) => SetField(name, value);
    public void AddField(string name, bool value) => SetField(name, value);
    public void AddField(string name, JSONObject value) => SetField(name, value);

    public void SetField(string name, string value) => node[name] = value;
    public void SetField(string name, int value) => node[name] = value;
    public void SetField(string name, long value) => node[name] = value;
    public void SetField(string name, bool value) => node[name] = value;
    public void SetField(string name, JSONObject value) => node[name] = value.node?.Parent == null ? value.node : value.node.DeepClone();

    /// <summary>JSON text; a string keeps its quotes.</summary>
    public override string ToString() => node?.ToJsonString(plain) ?? "null";
    public string Print() => ToString();
}
