using System.Net.WebSockets;
using System.Text;

namespace ClassServer
{
    /// <summary>
    /// The lesson's websockets: each message is relayed to the other sockets of the same lesson.
    /// </summary>
    public class Hub
    {
        readonly State state;
        readonly List<(int Lesson, WebSocket Socket)> sockets = new List<(int, WebSocket)>();

        public Hub(State state)
        {
            this.state = state;
        }

        public async Task Serve(int lessonId, WebSocket ws)
        {
            lock (sockets) sockets.Add((lessonId, ws));
            var buffer = new byte[64 * 1024];
            try
            {
                while (ws.State == WebSocketState.Open)
                {
                    var ms = new MemoryStream();
                    WebSocketReceiveResult r;
                    do
                    {
                        r = await ws.ReceiveAsync(buffer, CancellationToken.None);
                        if (r.MessageType == WebSocketMessageType.Close) return;
                        ms.Write(buffer, 0, r.Count);
                    } while (!r.EndOfMessage);
                    string text = Encoding.UTF8.GetString(ms.ToArray());
                    await Relay(lessonId, ws, text);
                }
            }
            catch (WebSocketException) { }
            finally
            {
                lock (sockets) sockets.Remove((lessonId, ws));
            }
        }

        async Task Relay(int lessonId, WebSocket from, string text)
        {
            List<WebSocket> targets;
            lock (sockets) targets = sockets.Where(s => s.Lesson == lessonId && s.Socket != from).Select(s => s.Socket).ToList();
            var bytes = Encoding.UTF8.GetBytes(text);
            foreach (var t in targets)
            {
                try { await t.SendAsync(bytes, WebSocketMessageType.Text, true, CancellationToken.None); }
                catch (WebSocketException) { }
            }
        }
    }
}
