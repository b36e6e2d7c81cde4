/*
 * Runs a loopback TCP service for a handwriting pad and passes what it sends to the owner's
 * strokes. The constructor binds the listener and starts the accept thread, which starts one
 * reader thread per client; each reader turns lines into TDP or DrawData through ReadMessage and
 * queues them on the owner's Dispatcher for DrawStrokes. The clients list is shared by these
 * threads, InitPotEngine and Dispose, so every access takes its lock. The board counter tags each
 * message so that a board change can drop draws still queued.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Newtonsoft.Json.Linq;

namespace RainClassroom.Pot
{
    /// <summary>
    /// 手写板设置（appSettings）与消息读取。
    /// </summary>
    public static class PotHelper
    {
        /// <summary>appSettings "IsPotSupported"：是否启用手写板服务。</summary>
        public static bool IsPotSupported
        {
            get
            {
                bool b;
                // A missing or unparsable value gives false; bool.TryParse ignores case, so both
                // "True" and "true" turn the service on.
                return bool.TryParse(ConfigurationManager.AppSettings["IsPotSupported"], out b) && b;
            }
        }

        /// <summary>appSettings "PotServerPort"：手写板服务在 127.0.0.1 上监听的端口。</summary>
        public static int Port
        {
            get
            {
                int p;
                // A missing or non-numeric value gives 0, which makes TcpListener bind to a port
                // the OS picks.
                return int.TryParse(ConfigurationManager.AppSettings["PotServerPort"], out p) ? p : 0;
            }
        }

        /// <summary>
        /// 读一条消息（一行 JSON）：有 frames 的是 TDP，有 data_points 的是 DrawData，其他（或坏的 JSON）为 null。
        /// </summary>
        public static object ReadMessage(string line)
        {
            try
            {
                JObject o = JObject.Parse(line);
                // Checked before data_points, so a line holding both arrays becomes a TDP; any
                // parse or conversion error falls to the catch, and only that line is lost.
                if (o["frames"] is JArray)
                {
                    return o.ToObject<PotServer.TDP>();
                }
                if (o["data_points"] is JArray)
                {
                    return o.ToObject<PotServer.DrawData>();
                }
            }
            catch (Exception)
            {
            }
            return null;
        }
    }

    /// <summary>
    /// 手写板的本机服务：在 127.0.0.1:PotHelper.Port 监听，每个连接按行读 JSON 消息（TDP 或 DrawData），
    /// 在界面线程上交给白板的 DrawStrokes。
    /// </summary>
    public partial class PotServer : IDisposable
    {
        private readonly Rain.DanmakuCurtain owner;
        private readonly TcpListener listener;
        private readonly List<TcpClient> clients = new List<TcpClient>();
        // 每块新白板加一；旧白板的未画消息被丢弃
        private int board;
        private volatile bool disposed;

        public bool ServerWorking { get; private set; }

        public PotServer(Rain.DanmakuCurtain owner)
        {
            this.owner = owner;
            try
            {
                listener = new TcpListener(IPAddress.Loopback, PotHelper.Port);
                listener.Start();
                ServerWorking = true;
                new Thread(AcceptLoop) { IsBackground = true }.Start();
            }
            catch (SocketException ex)
            {
                // ServerWorking then stays false and no accept thread starts, so no pad can
                // connect.
                Globals.ThisAddIn.log("PotServer: " + ex.Message);
            }
        }

        /// <summary>为新白板清理状态：断开现有连接（手写板重连），丢弃尚未画出的消息。</summary>
        public void InitPotEngine()
        {
            // Incrementing first means draws already queued carry the old number and are dropped
            // in Draw; closing the sockets then ends each ReadLoop.
            Interlocked.Increment(ref board);
            CloseClients();
        }

        private void AcceptLoop()
        {
            while (!disposed)
            {
                TcpClient client;
                try
                {
                    client = listener.AcceptTcpClient();
                }
                catch (Exception)
                {
                    break;
                }
                lock (clients)
                    clients.Add(client);
                new Thread(() => ReadLoop(client)) { IsBackground = true }.Start();
            }
            ServerWorking = false;
        }

        private void ReadLoop(TcpClient client)
        {
            try
            {
                using (StreamReader reader = new StreamReader(client.GetStream(), Encoding.UTF8))
                {
                    string line;
                    while (!disposed && (line = reader.ReadLine()) != null)
                    {
                        object msg = PotHelper.ReadMessage(line);
                        if (msg != null)
                        {
                            // board is read when the line arrives, not when the callback runs,
                            // which is what lets Draw notice a board change in between.
                            Draw(msg, board);
                        }
                    }
                }
            }
            catch (Exception)
            {
                // 连接断开
            }
            // Reached at end of stream, on a read error, or after CloseClients closed the socket;
            // Remove does nothing if the list was already cleared.
            lock (clients)
                clients.Remove(client);
            client.Close();
        }

        private void Draw(object msg, int forBoard)
        {
            // BeginInvoke returns at once, so the reader keeps reading while the UI thread draws
            // the messages in arrival order.
            owner.Dispatcher.BeginInvoke(new Action(() =>
            {
                if (disposed || forBoard != board)
                {
                    return;
                }
                TDP tdp = msg as TDP;
                if (tdp != null)
                {
                    owner.DrawStrokes(tdp);
                }
                else
                {
                    owner.DrawStrokes((DrawData)msg);
                }
            }));
        }

        private void CloseClients()
        {
            lock (clients)
            {
                foreach (TcpClient c in clients)
                {
                    c.Close();
                }
                clients.Clear();
            }
        }

        public void Dispose()
        {
            if (disposed)
            {
                return;
            }
            disposed = true;
            ServerWorking = false;
            if (listener != null)
            {
                listener.Stop();
            }
            CloseClients();
        }
    }
}
