/*
 * Keeps the websocket for one lesson. Connect builds the socket address from Utils.ServerUrl,
 * waits up to 10 seconds to connect, and starts a background thread that runs Receive on that
 * socket; Receive joins the message fragments, parses each message as a JSON object and raises
 * MessageReceived on that thread. Send and Close take the same lock, so a close cannot interrupt a
 * send in progress, and Close sets the socket to null so that later sends are dropped.
 * RainProtocol hands out message ids for the whole process and sends "closemask" notices through
 * the add-in's messager.
 */
using System;
using System.IO;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace RainClassroom
{
    /// <summary>
    /// The lesson's websocket to the class server (ws://&lt;server&gt;/ws?lesson_id=N). Each JSON
    /// object received is raised on the receive thread.
    /// </summary>
    public class RainMessager
    {
        private readonly int lessonId;
        /// <summary>
        /// Shared by Send and Close so that writes and the close handshake never overlap and ws
        /// cannot become null in the middle of a send.
        /// </summary>
        private readonly object sendLock = new object();
        private ClientWebSocket ws;

        public event Action<JObject> MessageReceived;

        public RainMessager(int lessonId)
        {
            this.lessonId = lessonId;
        }

        /// <summary>Connects and starts receiving; false when the server can't be reached.</summary>
        public bool Connect()
        {
            ws = new ClientWebSocket();
            string url = (Utils.ServerUrl.StartsWith("https") ? "wss" : "ws") + Utils.ServerUrl.Substring(Utils.ServerUrl.IndexOf(':')) + "/ws?lesson_id=" + lessonId;
            try
            {
                // Wait returns false if the 10-second limit passes first; a refused connection
                // comes out of Wait as an AggregateException.
                if (!ws.ConnectAsync(new Uri(url), CancellationToken.None).Wait(10 * 1000))
                {
                    return false;
                }
            }
            catch (AggregateException)
            {
                return false;
            }
            // The thread receives the socket as its argument, so it keeps reading that socket even
            // after Close sets ws to null or a later Connect replaces it.
            new Thread(Receive) { IsBackground = true }.Start(ws);
            return true;
        }

        /// <summary>Sends the object as JSON; dropped while not connected.</summary>
        public void Send(object message)
        {
            // The message is serialized before the lock is taken, so other senders do not wait for
            // JSON work.
            ArraySegment<byte> bytes = new ArraySegment<byte>(Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(message)));
            lock (sendLock)
            {
                if (ws == null || ws.State != WebSocketState.Open)
                {
                    return;
                }
                try
                {
                    // Blocks the caller until the frame is written; a failed send is swallowed and
                    // the message is lost.
                    ws.SendAsync(bytes, WebSocketMessageType.Text, true, CancellationToken.None).Wait();
                }
                catch (AggregateException) { }
            }
        }

        public void Close()
        {
            lock (sendLock)
            {
                if (ws == null)
                {
                    return;
                }
                try
                {
                    // Waits at most 3 seconds for the close handshake; ws is set to null
                    // afterwards whether or not it finished.
                    ws.CloseAsync(WebSocketCloseStatus.NormalClosure, "", CancellationToken.None).Wait(3000);
                }
                catch (AggregateException) { }
                ws = null;
            }
        }

        private void Receive(object socket)
        {
            ClientWebSocket s = (ClientWebSocket)socket;
            // Reads arrive in chunks of at most 64 KB; longer messages are built up in the
            // MemoryStream over several reads until EndOfMessage.
            byte[] buffer = new byte[64 * 1024];
            try
            {
                while (s.State == WebSocketState.Open)
                {
                    MemoryStream ms = new MemoryStream();
                    WebSocketReceiveResult r;
                    do
                    {
                        r = s.ReceiveAsync(new ArraySegment<byte>(buffer), CancellationToken.None).Result;
                        // A close frame from the server ends the thread without raising anything
                        // for the partial message.
                        if (r.MessageType == WebSocketMessageType.Close)
                        {
                            return;
                        }
                        ms.Write(buffer, 0, r.Count);
                    } while (!r.EndOfMessage);
                    JObject msg;
                    try
                    {
                        msg = JObject.Parse(Encoding.UTF8.GetString(ms.ToArray()));
                    }
                    catch (JsonException)
                    {
                        // Text that is not a JSON object is skipped, and the loop waits for the
                        // next message.
                        continue;
                    }
                    // The handler is copied first, so an unsubscribe between the null check and
                    // the call cannot leave a null delegate.
                    Action<JObject> handler = MessageReceived;
                    if (handler != null)
                    {
                        // Handlers run on this receive thread, not the UI thread, and the next
                        // message is not read until they return.
                        handler(msg);
                    }
                }
            }
            catch (AggregateException)
            {
                // 连接断开
            }
        }
    }

    /// <summary>
    /// Message ids and the close notices of the socket protocol.
    /// </summary>
    public static class RainProtocol
    {
        private static int lastMsgId;

        public static int NewMsgID()
        {
            // Interlocked makes the ids unique across threads; the first id is 1, and they count
            // up for the life of the process.
            return Interlocked.Increment(ref lastMsgId);
        }

        /// <summary>Tells the lesson that the panel named by mask (call, post, subjective, danmu, all, ...) closed.</summary>
        public static void WSSend_ClosedMask(int lessonId, int msgId, string mask)
        {
            // If there is no messager, for example before Connect, the notice is silently not
            // sent.
            RainMessager messager = Globals.ThisAddIn.RainMessager;
            if (messager != null)
            {
                messager.Send(new { op = "closemask", lessonid = lessonId, msgid = msgId, mask = mask });
            }
        }
    }
}
