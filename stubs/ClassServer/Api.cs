using System.Text.Json.Nodes;

namespace ClassServer
{
    /// <summary>The HTTP paths the add-in calls, answered from and into the state.</summary>
    public static class Api
    {
        /// <summary>Maps a POST path whose JSON body is handed to the handler under the state's lock.</summary>
        internal static void Post(WebApplication app, State state, string path, Func<JsonObject, HttpRequest, IResult> handler)
        {
            app.MapPost(path, async (HttpRequest req) =>
            {
                JsonObject body = (await JsonNode.ParseAsync(req.Body))?.AsObject() ?? new JsonObject();
                lock (state.Lock) return handler(body, req);
            });
        }

        internal static IResult Ok(JsonObject o)
        {
            o["OK"] = true;
            return Results.Text(o.ToJsonString(), "application/json");
        }

        internal static IResult Fail(int status, string msg)
        {
            return Results.Text(new JsonObject { ["OK"] = false, ["Status"] = status, ["Msg"] = msg }.ToJsonString(), "application/json", null, status);
        }

        static string Utc(DateTime t) => t.ToUniversalTime().ToString("yyyy-MM-dd'T'HH:mm:ss'Z'");

        static string Local(DateTime t) => t.ToString("yyyy-MM-dd HH:mm:ss");

        static JsonArray Arr(IEnumerable<JsonNode> items) => new JsonArray(items.ToArray());

        static JsonArray Counts(IEnumerable<KeyValuePair<string, int>> counts)
        {
            return Arr(counts.Select(c => new JsonObject { ["Key"] = c.Key, ["Value"] = c.Value }));
        }

        static JsonObject Problem(JsonNode p)
        {
            return new JsonObject
            {
                ["ProblemID"] = (int)p["id"],
                ["Type"] = (string)p["type"],
                ["IsSend"] = (bool)p["is_send"],
                ["StartTime"] = p["start_time"]?.DeepClone(),
                ["EndTime"] = p["end_time"]?.DeepClone(),
                ["Submit"] = new JsonObject { ["Left"] = (double)p["submit"]["left"], ["Top"] = (double)p["submit"]["top"], ["Width"] = (double)p["submit"]["width"], ["Height"] = (double)p["submit"]["height"] }
            };
        }

        /// <summary>Tells the lesson's sockets the problem's new times.</summary>
        static void ProblemTime(State state, JsonObject p)
        {
            state.Hub.Broadcast(state.LessonOfProblem((int)p["id"]), new JsonObject
            {
                ["op"] = "problemtime",
                ["issend"] = (bool)p["is_send"],
                ["starttime"] = p["start_time"]?.DeepClone(),
                ["endtime"] = p["end_time"]?.DeepClone()
            });
        }

        static JsonObject PaperItem(JsonNode n, string kind)
        {
            bool quiz = kind == "quiz";
            return new JsonObject
            {
                ["IsFolder"] = kind == "folder",
                ["IsPaper"] = kind == "paper",
                ["IsCollected"] = quiz && (bool)n["finished"],
                ["PublishTime"] = quiz ? (string)n["publish_time"] : null,
                ["Direct_id"] = kind == "folder" ? (int)n["id"] : (int)n["folder_id"],
                ["Paper_id"] = kind == "paper" ? (int)n["id"] : quiz ? (int)n["paper_id"] : 0,
                ["Quiz_id"] = quiz ? (int)n["id"] : 0,
                ["Title"] = (string)(n["title"] ?? n["name"])
            };
        }

        static JsonObject Reply(State state, JsonNode r)
        {
            return new JsonObject { ["ID"] = (int)r["id"], ["IsSend"] = (bool)r["is_send"], ["Content"] = (string)r["content"], ["PicUrl"] = (string)r["pic"], ["UserName"] = (string)state.Find("students", "uid", (int)r["uid"])?["name"] };
        }

        public static void Map(WebApplication app, State state)
        {
            // 弹幕分页：id 小于 from_id 的最新 num 条，rest_num 为更早的条数
            Post(app, state, "/api/lesson/danmu_list", (b, _) =>
            {
                int lessonId = (int)b["lesson_id"], fromId = (int)b["from_id"], num = (int)b["num"];
                List<JsonNode> older = state.Array("danmus").Where(d => (int)d["lesson_id"] == lessonId && (int)d["id"] < fromId)
                    .OrderByDescending(d => (int)d["id"]).ToList();
                JsonArray page = new JsonArray(older.Take(num).Select(d => (JsonNode)new JsonObject
                {
                    ["ID"] = (int)d["id"],
                    ["Message"] = (string)d["message"],
                    ["User_id"] = (int)d["user_id"],
                    ["Time"] = (string)d["time"]
                }).ToArray());
                return Ok(new JsonObject { ["Danmus"] = page, ["Rest_num"] = Math.Max(0, older.Count - num) });
            });

            // 用户设置
            Post(app, state, "/api/user/info", (b, _) =>
            {
                JsonNode t = state.Root["teacher"];
                if ((int)b["user_id"] != (int)t["id"])
                {
                    return Fail(404, "no such user");
                }
                JsonNode s = t["settings"];
                return Ok(new JsonObject
                {
                    ["Settings"] = new JsonObject
                    {
                        ["problem_show_answer"] = (bool)s["problem_show_answer"],
                        ["show_user_profile"] = (bool)s["show_user_profile"],
                        ["DanmukuConfig"] = new JsonObject { ["SpeedRatio"] = (double)s["danmu_speed_ratio"] }
                    }
                });
            });

            // 课程：邀请码与加入地址（地址取自请求的主机）
            Post(app, state, "/api/lesson/info", (b, req) =>
            {
                JsonObject l = state.Find("lessons", "id", (int)b["lesson_id"]);
                if (l == null)
                {
                    return Fail(404, "no such lesson");
                }
                return Ok(new JsonObject
                {
                    ["DanmuOn"] = (bool)l["danmu_on"],
                    ["InviteCode"] = (string)l["invite_code"],
                    ["JoinUrl"] = req.Scheme + "://" + req.Host + "/join/" + (string)l["invite_code"]
                });
            });

            // 课程的课件：各页及其问题
            Post(app, state, "/api/lesson/presentation", (b, _) =>
            {
                JsonNode pr = state.Array("presentations").FirstOrDefault(p => (int)p["lesson_id"] == (int)b["lesson_id"]);
                if (pr == null)
                {
                    return Fail(404, "no presentation");
                }
                return Ok(new JsonObject
                {
                    ["PresentationID"] = (int)pr["id"],
                    ["Slides"] = Arr(pr["slides"].AsArray().Select(s => new JsonObject
                    {
                        ["SlideID"] = (int)s["id"],
                        ["SlideIndex"] = (int)s["index"],
                        ["Doubt_Count"] = (int)s["doubt_count"],
                        ["Problem"] = s["problem_id"] == null ? null : Problem(state.Find("problems", "id", (int)s["problem_id"]))
                    }))
                });
            });

            Post(app, state, "/api/show_teacher_ppt", (b, _) =>
            {
                JsonObject pr = state.Find("presentations", "id", (int)b["presentationID"]);
                if (pr == null)
                {
                    return Fail(404, "no presentation");
                }
                return Ok(new JsonObject
                {
                    ["LessonSlides"] = Arr(pr["slides"].AsArray().Select(s => new JsonObject { ["ID"] = (int)s["id"], ["Doubt_Count"] = (int)s["doubt_count"] }))
                });
            });

            app.MapGet("/api/XTVideoInfo", (int id, HttpRequest req) =>
            {
                lock (state.Lock)
                {
                    JsonObject v = state.Find("videos", "id", id);
                    if (v == null)
                    {
                        return Fail(404, "no such video");
                    }
                    return Ok(new JsonObject { ["ID"] = id, ["URL"] = req.Scheme + "://" + req.Host + (string)v["url"] });
                }
            });

            // 发送问题：limit 秒（-1 不限时），记下开始与结束时间；已发送过的答 201 并重新计时
            Post(app, state, "/api/lesson_unlock_problem", (b, _) =>
            {
                JsonObject p = state.Find("problems", "id", (int)b["problem_id"]);
                if (p == null)
                {
                    return Fail(404, "no such problem");
                }
                bool again = (bool)p["is_send"];
                int limit = (int)b["limit"];
                DateTime now = DateTime.UtcNow;
                p["is_send"] = true;
                p["start_time"] = Utc(now);
                p["end_time"] = limit > 0 ? Utc(now.AddSeconds(limit)) : null;
                ProblemTime(state, p);
                return again ? Ok(new JsonObject { ["Status"] = 201, ["Msg"] = "该题已发送，已重新计时" }) : Ok(new JsonObject { ["Status"] = 200 });
            });

            // 延时（extendtime：从现在起 lesson_limit 秒，-1 不限时）或立即结束（problemfinished）
            Post(app, state, "/api/lesson/ppt_delay_problem", (b, _) =>
            {
                JsonObject p = state.Find("problems", "id", (int)b["problem_id"]);
                if (p == null || !(bool)p["is_send"])
                {
                    return Fail(400, "problem not sent");
                }
                string cmd = (string)b["cmd"];
                if (cmd == "extendtime")
                {
                    int limit = (int)b["lesson_limit"];
                    p["end_time"] = limit > 0 ? Utc(DateTime.UtcNow.AddSeconds(limit)) : null;
                }
                else if (cmd == "problemfinished")
                {
                    p["end_time"] = Utc(DateTime.UtcNow);
                }
                else
                {
                    return Fail(400, "unknown cmd");
                }
                ProblemTime(state, p);
                return Ok(new JsonObject());
            });

            // 作答统计：只计已发送的问题；选择/投票按选项，填空按答案文本
            Post(app, state, "/api/lesson/problem_result", (b, _) =>
            {
                JsonObject p = state.Find("problems", "id", (int)b["problem_id"]);
                if (p == null)
                {
                    return Fail(404, "no such problem");
                }
                List<string> given = (bool)p["is_send"]
                    ? state.Array("answers").Where(a => (int)a["problem_id"] == (int)p["id"]).SelectMany(a => a["answer"].AsArray().Select(x => (string)x)).ToList()
                    : new List<string>();
                List<string> options = p["options"].AsArray().Select(x => (string)x).ToList();
                List<string> keys = options.Count > 0 ? options : given.Distinct().OrderByDescending(k => given.Count(g => g == k)).ThenBy(k => k).ToList();
                return Ok(new JsonObject
                {
                    ["Collection"] = Counts(keys.Select(k => new KeyValuePair<string, int>(k, given.Count(g => g == k)))),
                    ["CompareCol"] = p["answer"].DeepClone()
                });
            });

            // 投稿：newest first；post_id 为 -1 时全部标为已读，否则只标该条
            Post(app, state, "/api/lesson/post_list", (b, _) =>
            {
                int lessonId = (int)b["lesson_id"], postId = (int)b["post_id"];
                JsonObject l = state.Find("lessons", "id", lessonId);
                if (l == null)
                {
                    return Fail(404, "no such lesson");
                }
                List<JsonNode> posts = state.Array("posts").Where(p => (int)p["lesson_id"] == lessonId).OrderByDescending(p => (int)p["id"]).ToList();
                foreach (JsonNode p in posts.Where(p => postId < 0 || (int)p["id"] == postId))
                {
                    p["read"] = true;
                }
                return Ok(new JsonObject
                {
                    ["ShowProfile"] = (bool)l["show_profile"],
                    ["Posts"] = Arr(posts.Select(p => Reply(state, p)))
                });
            });

            Post(app, state, "/api/lesson/post_unread", (b, _) =>
            {
                return Ok(new JsonObject { ["Num"] = state.Array("posts").Count(p => (int)p["lesson_id"] == (int)b["lesson_id"] && !(bool)p["read"]) });
            });

            // 主观题回答
            Post(app, state, "/api/lesson/subjective_replies", (b, _) =>
            {
                JsonObject l = state.Find("lessons", "id", (int)b["lesson_id"]);
                if (l == null)
                {
                    return Fail(404, "no such lesson");
                }
                return Ok(new JsonObject
                {
                    ["ShowProfile"] = (bool)l["show_profile"],
                    ["Replies"] = Arr(state.Array("replies").Where(r => (int)r["problem_id"] == (int)b["problem_id"]).Select(r => Reply(state, r)))
                });
            });

            // 点名名单与已点到的学生（最近的在前）
            Post(app, state, "/api/lesson/students", (b, _) =>
            {
                JsonObject l = state.Find("lessons", "id", (int)b["lesson_id"]);
                if (l == null)
                {
                    return Fail(404, "no such lesson");
                }
                return Ok(new JsonObject
                {
                    ["Students"] = Arr(state.Array("students").Select(s => new JsonObject { ["UID"] = (int)s["uid"], ["Name"] = (string)s["name"], ["SID"] = (string)s["sid"], ["Avatar"] = (string)s["avatar"] })),
                    ["Called"] = l["called"].DeepClone()
                });
            });

            // 试卷库：文件夹、试卷及本课已发的试卷
            Post(app, state, "/api/paper/directory", (b, _) =>
            {
                int lessonId = (int)b["lesson_id"], folderId = (int)b["folder_id"];
                IEnumerable<JsonNode> items = state.Array("paper_folders").Where(f => (int)f["parent_id"] == folderId).Select(f => PaperItem(f, "folder"))
                    .Concat(state.Array("quizzes").Where(q => (int)q["folder_id"] == folderId && (int)q["lesson_id"] == lessonId).OrderByDescending(q => (int)q["id"]).Select(q => PaperItem(q, "quiz")))
                    .Concat(state.Array("papers").Where(p => (int)p["folder_id"] == folderId).Select(p => PaperItem(p, "paper")));
                return Ok(new JsonObject { ["Items"] = Arr(items) });
            });

            // 发送试卷：生成一份试卷的测验
            Post(app, state, "/api/paper/send", (b, _) =>
            {
                int lessonId = (int)b["lesson_id"];
                JsonObject p = state.Find("papers", "id", (int)b["paper_id"]);
                if (p == null || state.Find("lessons", "id", lessonId) == null)
                {
                    return Fail(404, "no such paper or lesson");
                }
                JsonObject q = new JsonObject
                {
                    ["id"] = state.NextId("quizzes"),
                    ["paper_id"] = (int)p["id"],
                    ["lesson_id"] = lessonId,
                    ["folder_id"] = (int)p["folder_id"],
                    ["title"] = (string)p["title"],
                    ["total"] = (int)p["total"],
                    ["publish_time"] = Local(DateTime.Now),
                    ["deadline"] = "",
                    ["finished"] = false,
                    ["submissions"] = new JsonArray()
                };
                state.Array("quizzes").Add(q);
                state.Hub.Broadcast(lessonId, new JsonObject { ["op"] = "quizsent" });
                return Ok(new JsonObject { ["Item"] = PaperItem(q, "quiz") });
            });

            // 测验结果：按得分率分段计人数
            Post(app, state, "/api/quiz/quiz_result", (b, _) =>
            {
                JsonObject q = state.Find("quizzes", "id", (int)b["quiz_id"]);
                if (q == null)
                {
                    return Fail(404, "no such quiz");
                }
                int total = (int)q["total"];
                List<int> percents = q["submissions"].AsArray().Select(s => total > 0 ? (int)s["score"] * 100 / total : 0).ToList();
                (string, int, int)[] bands = new[] { ("0-59", 0, 59), ("60-69", 60, 69), ("70-79", 70, 79), ("80-89", 80, 89), ("90-100", 90, 100) };
                return Ok(new JsonObject
                {
                    ["HasScore"] = total > 0,
                    ["NoTurnin"] = percents.Count == 0,
                    ["IsFinished"] = (bool)q["finished"],
                    ["Deadline"] = (string)q["deadline"],
                    ["PublishTime"] = (string)q["publish_time"],
                    ["Collection"] = Counts(bands.Select(r => new KeyValuePair<string, int>(r.Item1, percents.Count(x => x >= r.Item2 && x <= r.Item3))))
                });
            });

            // 收卷
            Post(app, state, "/api/quiz/quiz_finish_pc", (b, _) =>
            {
                JsonObject q = state.Find("quizzes", "id", (int)b["quiz_id"]);
                if (q == null)
                {
                    return Fail(404, "no such quiz");
                }
                if (!(bool)q["finished"])
                {
                    q["finished"] = true;
                    q["deadline"] = Local(DateTime.Now);
                }
                state.Hub.Broadcast((int)q["lesson_id"], new JsonObject { ["op"] = "quizcollected" });
                return Ok(new JsonObject());
            });

            // 分享截屏与板书（地址来自上传）
            Post(app, state, "/api/lesson/file_sharing/share_screenshot", (b, _) => Share(state, (int)b["LessonId"], (string)b["Url"]));
            Post(app, state, "/api/lesson/file_sharing/share_board", (b, _) => Share(state, (int)b["lesson_id"], (string)b["url"]));

            // 白板：编号递增，保存笔迹
            Post(app, state, "/api/lesson/file_sharing/create_share_board_track", (b, _) =>
            {
                int id = state.NextId("boards");
                state.Array("boards").Add(new JsonObject { ["id"] = id, ["lesson_id"] = (int)b["lesson_id"], ["strokes"] = new JsonArray() });
                return Ok(new JsonObject { ["Data"] = new JsonObject { ["BoardID"] = id } });
            });

            Post(app, state, "/api/lesson/file_sharing/update_share_board_track", (b, _) =>
            {
                JsonObject board = state.Find("boards", "id", (int)b["id"]);
                if (board == null || (int)board["lesson_id"] != (int)b["lesson_id"])
                {
                    return Fail(404, "no such board");
                }
                board["strokes"].AsArray().Add(b["data"]?.DeepClone());
                return Ok(new JsonObject());
            });

            // 上传：原始字节，存下并在 /files/ 下提供
            app.MapPost("/api/upload", async (HttpRequest req, string name) =>
            {
                MemoryStream ms = new MemoryStream();
                await req.Body.CopyToAsync(ms);
                string stored = Guid.NewGuid().ToString("N") + Path.GetExtension(name);
                lock (state.Lock) state.Files[stored] = ms.ToArray();
                return Ok(new JsonObject { ["Url"] = req.Scheme + "://" + req.Host + "/files/" + stored });
            });

            app.MapGet("/files/{name}", (string name) =>
            {
                lock (state.Lock)
                {
                    return state.Files.TryGetValue(name, out byte[] bytes) ? Results.Bytes(bytes, "image/jpeg") : Results.NotFound();
                }
            });
        }

        static IResult Share(State state, int lessonId, string url)
        {
            JsonObject l = state.Find("lessons", "id", lessonId);
            if (l == null || string.IsNullOrEmpty(url))
            {
                return Fail(400, "no lesson or url");
            }
            return Ok(new JsonObject());
        }
    }
}
