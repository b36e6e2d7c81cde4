using System.Text.Json.Nodes;

namespace ClassServer
{
    /// <summary>
    /// The live paths of the stand-in class server: permission, audio upload (raw PCM chunks, read
    /// and dropped), stop; and the lesson's comment (danmu) switch.
    /// </summary>
    public static class LiveApi
    {
        public static void Map(WebApplication app, State state)
        {
            // 本课的老师可以直播
            Api.Post(app, state, "/api/lesson/live/permission", (b, _) =>
            {
                JsonObject lesson = state.Find("lessons", "id", (int)b["lesson_id"]);
                if (lesson == null)
                {
                    return Api.Fail(404, "no such lesson");
                }
                return Api.Ok(new JsonObject { ["Allowed"] = (int)lesson["teacher_id"] == (int)state.Root["teacher"]["id"] });
            });

            app.MapPost("/api/lesson/live/audio", async (HttpRequest req) =>
            {
                JsonObject lesson = int.TryParse(req.Query["lesson_id"], out int id) ? state.Find("lessons", "id", id) : null;
                if (lesson == null)
                {
                    return Api.Fail(404, "no such lesson");
                }
                await req.Body.CopyToAsync(Stream.Null);
                return Api.Ok(new JsonObject());
            });

            // 结束直播
            Api.Post(app, state, "/api/lesson/live/stop", (b, _) =>
            {
                JsonObject lesson = state.Find("lessons", "id", (int)b["lesson_id"]);
                if (lesson == null)
                {
                    return Api.Fail(404, "no such lesson");
                }
                return Api.Ok(new JsonObject());
            });

            // 开关本课弹幕，答复新的状态
            Api.Post(app, state, "/api/lesson/danmu_switch", (b, _) =>
            {
                JsonObject lesson = state.Find("lessons", "id", (int)b["lesson_id"]);
                if (lesson == null)
                {
                    return Api.Fail(404, "no such lesson");
                }
                lesson["danmu_on"] = (bool)b["on"];
                return Api.Ok(new JsonObject { ["DanmuOn"] = (bool)lesson["danmu_on"] });
            });
        }
    }
}
