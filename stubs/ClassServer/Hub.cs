using System.Net.WebSockets;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace ClassServer
{
    /// <summary>
    /// The lesson's websockets: each message is relayed to the other sockets of the same lesson;
    /// those that change the state (a post or reply marked sent, a roll call paused,
    /// a new comment, the comment switch) are applied first; a new comment is dropped while the
    /// lesson's comments are off.
    /// </summary>
    public class Hub
    {
        readonly State state;
        readonly List<(int Lesson, WebSocket Socket)> sockets = new List<(int, WebSocket)>();
        readonly SemaphoreSlim sendLock = new SemaphoreSlim(1);
        readonly Random random = new Random();

        public Hub(State state)
        {
            this.state = state;
        }

        public async Task Serve(int lessonId, WebSocket ws)
        {
            lock (sockets) sockets.Add((lessonId, ws));
            byte[] buffer = new byte[64 * 1024];
            try
            {
                while (ws.State == WebSocketState.Open)
                {
                    MemoryStream ms = new MemoryStream();
                    WebSocketReceiveResult r;
                    do
                    {
                        r = await ws.ReceiveAsync(buffer, CancellationToken.None);
                        if (r.MessageType == WebSocketMessageType.Close)
                        {
                            return;
                        }
                        ms.Write(buffer, 0, r.Count);
                    } while (!r.EndOfMessage);
                    string text = Encoding.UTF8.GetString(ms.ToArray());
                    JsonObject answer = Apply(lessonId, text);
                    if (answer == Dropped)
                    {
                        continue;
                    }
                    await Relay(lessonId, ws, text);
                    if (answer != null)
                    {
                        Broadcast(lessonId, answer);
                    }
                }
            }
            catch (WebSocketException) { }
            finally
            {
                lock (sockets) sockets.Remove((lessonId, ws));
            }
        }

        /// <summary>A message that is neither stored nor relayed (a new comment while comments are off).</summary>
        static readonly JsonObject Dropped = new JsonObject();

        /// <summary>Applies a message to the state; returns the answer to every socket of the lesson, if any, or Dropped.</summary>
        JsonObject Apply(int lessonId, string text)
        {
            JsonObject m;
            try { m = JsonNode.Parse(text) as JsonObject; }
            catch (JsonException) { return null; }
            if (m == null)
            {
                return null;
            }
            lock (state.Lock)
            {
                JsonObject lesson = state.Find("lessons", "id", lessonId);
                if (lesson == null)
                {
                    return null;
                }
                switch ((string)m["op"])
                {
                    case "sendpost":
                        JsonObject post = state.Find("posts", "id", (int)m["postid"]);
                        if (post != null)
                        {
                            post["is_send"] = true;
                        }
                        break;
                    case "sendsproblem":
                        JsonObject reply = state.Find("replies", "id", (int)m["replyid"]);
                        if (reply != null)
                        {
                            reply["is_send"] = true;
                        }
                        break;
                    case "newdanmu":
                        if (!(bool)lesson["danmu_on"])
                        {
                            return Dropped;
                        }
                        state.Array("danmus").Add(new JsonObject
                        {
                            ["id"] = (int?)m["danmuid"] ?? state.NextId("danmus"),
                            ["lesson_id"] = lessonId,
                            ["user_id"] = (int?)m["uid"] ?? 0,
                            ["message"] = (string)m["text"],
                            ["time"] = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")
                        });
                        break;
                    case "danmuswitch":
                        lesson["danmu_on"] = (bool)m["on"];
                        break;
                    case "callpause":
                        // 暂停请求：由服务器选出一名学生，向本课所有连接答 rollstop
                        JsonArray students = state.Array("students");
                        return new JsonObject
                        {
                            ["op"] = "rollstop",
                            ["uid"] = (int)students[random.Next(students.Count)]["uid"],
                            ["dt"] = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds()
                        };
                    case "callpaused":
                        JsonArray called = lesson["called"].AsArray();
                        int uid = (int)m["uid"];
                        JsonNode old = called.FirstOrDefault(c => (int)c == uid);
                        if (old != null)
                        {
                            called.Remove(old);
                        }
                        called.Insert(0, uid);
                        break;
                }
            }
            return null;
        }

        /// <summary>Sends a server message to every socket of the lesson.</summary>
        public void Broadcast(int lessonId, JsonObject message)
        {
            List<WebSocket> targets;
            lock (sockets) targets = sockets.Where(s => s.Lesson == lessonId).Select(s => s.Socket).ToList();
            _ = Send(targets, message.ToJsonString());
        }

        async Task Relay(int lessonId, WebSocket from, string text)
        {
            List<WebSocket> targets;
            lock (sockets) targets = sockets.Where(s => s.Lesson == lessonId && s.Socket != from).Select(s => s.Socket).ToList();
            await Send(targets, text);
        }

        async Task Send(IEnumerable<WebSocket> targets, string text)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(text);
            await sendLock.WaitAsync();
            try
            {
                foreach (WebSocket t in targets)
                {
                    try { await t.SendAsync(bytes, WebSocketMessageType.Text, true, CancellationToken.None); }
                    catch (WebSocketException) { }
                    catch (ObjectDisposedException) { }
                }
            }
            finally
            {
                sendLock.Release();
            }
        }
    }
}
