using System.Text.Json.Nodes;

namespace ClassServer
{
    /// <summary>The server's whole state: data.json, changed by the calls.</summary>
    public class State
    {
        public JsonObject Root { get; private set; }
        public readonly object Lock = new object();

        public static State Load(string path)
        {
            return new State { Root = JsonNode.Parse(File.ReadAllText(path)).AsObject() };
        }

        public string TeacherAuth => (string)Root["teacher"]["auth"];

        public JsonArray Array(string name) => Root[name].AsArray();

        public JsonObject Find(string array, string key, int id)
        {
            return Array(array).FirstOrDefault(n => (int)n[key] == id)?.AsObject();
        }
    }
}
