using System.Text.Json.Nodes;

namespace ClassServer
{
    /// <summary>
    /// The live paths of the stand-in class server: permission, audio upload (raw PCM chunks, kept
    /// only as a byte count on the lesson), stop; and the lesson's comment (danmu) switch.
    /// </summary>
    public static class LiveApi
    {
        static IResult Json(JsonObject o, int status = 200)
        {
            return Results.Text(o.ToJsonString(), "application/json", null, status);
        }

        static async Task<JsonObject> Lesson(HttpRequest req, State state)
        {
            var body = (await JsonNode.ParseAsync(req.Body))?.AsObject();
            return state.Find("lessons", "id", (int)body["lesson_id"]);
        }

        static IResult NoLesson() => Json(new JsonObject { ["OK"] = false, ["Status"] = 404, ["Msg"] = "no such lesson" }, 404);

        public static void Map(WebApplication app, State state)
        {
            // 本课的老师可以直播
            app.MapPost("/api/lesson/live/permission", async (HttpRequest req) =>
            {
                var lesson = await Lesson(req, state);
                if (lesson == null)
                    return NoLesson();
                lock (state.Lock)
                    return Json(new JsonObject { ["OK"] = true, ["Allowed"] = (int)lesson["teacher_id"] == (int)state.Root["teacher"]["id"] });
            });

            app.MapPost("/api/lesson/live/audio", async (HttpRequest req) =>
            {
                var lesson = int.TryParse(req.Query["lesson_id"], out int id) ? state.Find("lessons", "id", id) : null;
                if (lesson == null)
                    return NoLesson();
                var ms = new MemoryStream();
                await req.Body.CopyToAsync(ms);
                lock (state.Lock)
                {
                    lesson["live_on"] = true;
                    lesson["live_bytes"] = (long?)lesson["live_bytes"] + ms.Length ?? ms.Length;
                    return Json(new JsonObject { ["OK"] = true });
                }
            });

            // 结束直播，答复收到的音频字节数
            app.MapPost("/api/lesson/live/stop", async (HttpRequest req) =>
            {
                var lesson = await Lesson(req, state);
                if (lesson == null)
                    return NoLesson();
                lock (state.Lock)
                {
                    long bytes = (long?)lesson["live_bytes"] ?? 0;
                    lesson["live_on"] = false;
                    lesson["live_bytes"] = 0L;
                    return Json(new JsonObject { ["OK"] = true, ["Bytes"] = bytes });
                }
            });

            // 开关本课弹幕，答复新的状态
            app.MapPost("/api/lesson/danmu_switch", async (HttpRequest req) =>
            {
                var body = (await JsonNode.ParseAsync(req.Body))?.AsObject();
                var lesson = state.Find("lessons", "id", (int)body["lesson_id"]);
                if (lesson == null)
                    return NoLesson();
                lock (state.Lock)
                {
                    lesson["danmu_on"] = (bool)body["on"];
                    return Json(new JsonObject { ["OK"] = true, ["DanmuOn"] = (bool)lesson["danmu_on"] });
                }
            });
        }
    }
}
