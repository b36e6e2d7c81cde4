using System.Text.Json.Nodes;

namespace ClassServer
{
    /// <summary>The HTTP paths the add-in calls, answered from and into the state.</summary>
    public static class Api
    {
        /// <summary>Maps a POST path whose JSON body is handed to the handler under the state's lock.</summary>
        static void Post(WebApplication app, State state, string path, Func<JsonObject, IResult> handler)
        {
            app.MapPost(path, async (HttpRequest req) =>
            {
                var body = (await JsonNode.ParseAsync(req.Body))?.AsObject() ?? new JsonObject();
                lock (state.Lock) return handler(body);
            });
        }

        static IResult Ok(JsonObject o)
        {
            o["OK"] = true;
            return Results.Text(o.ToJsonString(), "application/json");
        }

        static IResult Fail(int status, string msg)
        {
            return Results.Text(new JsonObject { ["OK"] = false, ["Status"] = status, ["Msg"] = msg }.ToJsonString(), "application/json", null, status);
        }

        public static void Map(WebApplication app, State state)
        {
            // 弹幕分页：id 小于 from_id 的最新 num 条，rest_num 为更早的条数
            Post(app, state, "/api/lesson/danmu_list", b =>
            {
                int lessonId = (int)b["lesson_id"], fromId = (int)b["from_id"], num = (int)b["num"];
                var older = state.Array("danmus").Where(d => (int)d["lesson_id"] == lessonId && (int)d["id"] < fromId)
                    .OrderByDescending(d => (int)d["id"]).ToList();
                var page = new JsonArray(older.Take(num).Select(d => (JsonNode)new JsonObject
                {
                    ["ID"] = (int)d["id"],
                    ["Message"] = (string)d["message"],
                    ["User_id"] = (int)d["user_id"],
                    ["Time"] = (string)d["time"]
                }).ToArray());
                return Ok(new JsonObject { ["Danmus"] = page, ["Rest_num"] = Math.Max(0, older.Count - num) });
            });
        }
    }
}
