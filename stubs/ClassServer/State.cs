using System.Text.Json.Nodes;

namespace ClassServer
{
    /// <summary>The server's whole state: data.json, changed by the calls.</summary>
    public class State
    {
        public JsonObject Root { get; private set; }
        public readonly object Lock = new object();
        /// <summary>Uploaded files by name, served under /files/.</summary>
        public readonly Dictionary<string, byte[]> Files = new Dictionary<string, byte[]>();
        public Hub Hub { get; set; }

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

        /// <summary>The next free id of an array: one above the largest.</summary>
        public int NextId(string array)
        {
            return Array(array).Select(n => (int)n["id"]).DefaultIfEmpty(0).Max() + 1;
        }

        /// <summary>The lesson whose presentation holds the problem (0 when none does).</summary>
        public int LessonOfProblem(int problemId)
        {
            JsonNode p = Array("presentations").FirstOrDefault(pr => pr["slides"].AsArray().Any(s => (int?)s["problem_id"] == problemId));
            return p == null ? 0 : (int)p["lesson_id"];
        }
    }
}
