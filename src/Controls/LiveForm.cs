/*
 * Streams the teacher's microphone to the server during a live class. LiveForm records 16 kHz mono
 * PCM with NAudio, gathers capture buffers into chunks and hands them to LiveSession.
 * LiveSession's background thread posts the chunks in order while capture continues. The dialog
 * returns Yes only after recording and uploading have both started. CloseLive then stops
 * recording, queues the last partial chunk and restores a microphone muted by SetMute. It finally
 * has LiveSession drain the queue and tell the server the live has ended. Muting acts on the
 * default communications capture device through Core Audio.
 */
using System;
using System.Collections.Concurrent;
using System.Drawing;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using NAudio.CoreAudioApi;
using NAudio.Wave;
using Newtonsoft.Json.Linq;
using RainClassroom.Globals;

namespace RainClassroom
{
    /// <summary>
    /// 课堂直播的服务器部分：申请直播、按顺序上传音频块（后台线程）、结束直播。
    /// </summary>
    public class LiveSession
    {
        /// <summary>
        /// Replaced by each Start and set to null by Stop; Enqueue copies it to a local first so
        /// the field can change under it without a null reference.
        /// </summary>
        private BlockingCollection<byte[]> queue;
        private Thread sender;

        /// <summary>音频格式：16 kHz、16 位、单声道 PCM。</summary>
        public const int SampleRate = 16000, Bits = 16, Channels = 1;

        /// <summary>
        /// Every request carries the active user's credentials and the active lesson id, so
        /// ActiveUser and ActiveLesson must be set before any call here.
        /// </summary>
        private static object Body()
        {
            RainUser user = ThisAddIn.ActiveUser;
            return new
            {
                user_id = user.UserID,
                auth = user.Auth,
                version = "1.3",
                lang = ResourcesManager.CurrentUsedCultureName,
                lesson_id = ThisAddIn.ActiveLesson.ID
            };
        }

        /// <summary>服务器是否允许本课直播。</summary>
        public bool CheckPermission()
        {
            // Inside the try, a non-OK call, unparsable JSON or a missing or non-boolean Allowed
            // field all give false instead of an exception.
            CallRet ret = Utils.PostJSON("/api/lesson/live/permission", Body(), 10 * 1000);
            try
            {
                return ret.OK && (bool)JObject.Parse(ret.Response)["Allowed"];
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>开始上传：之后 Enqueue 的音频块按顺序发出。</summary>
        public void Start()
        {
            queue = new BlockingCollection<byte[]>();
            // The thread uses its own copy q, so it drains exactly the queue created by this Start
            // even after the field is replaced or cleared.
            BlockingCollection<byte[]> q = queue;
            string path = string.Format("/api/lesson/live/audio?lesson_id={0}&rate={1}&bits={2}&channels={3}", ThisAddIn.ActiveLesson.ID, SampleRate, Bits, Channels);
            // As a background thread, it does not keep the process alive.
            sender = new Thread(() =>
            {
                // GetConsumingEnumerable blocks while the queue is empty and ends only after
                // CompleteAdding and the last chunk, so uploads go one at a time in enqueue order.
                // A failed upload is logged and the next chunk is still sent.
                foreach (byte[] chunk in q.GetConsumingEnumerable())
                {
                    if (!Utils.Call("POST", path, "application/octet-stream", chunk, 10 * 1000).OK)
                    {
                        ThisAddIn.log("live audio upload failed");
                    }
                }
            }) { IsBackground = true };
            sender.Start();
        }

        public void Enqueue(byte[] chunk)
        {
            BlockingCollection<byte[]> q = queue;
            // Chunks offered before Start or after Stop are dropped without notice.
            if (q != null && !q.IsAddingCompleted)
            {
                q.Add(chunk);
            }
        }

        /// <summary>发完已排队的音频（最多等 10 秒），再通知服务器结束直播。</summary>
        public bool Stop()
        {
            if (queue != null)
            {
                // After CompleteAdding the sender finishes the remaining chunks and exits. Join
                // waits at most 10 seconds, and the stop request below follows whether or not the
                // thread has finished.
                queue.CompleteAdding();
                sender.Join(10 * 1000);
                queue = null;
            }
            // The stop request is sent even when Start was never called.
            return Utils.PostJSON("/api/lesson/live/stop", Body(), 10 * 1000).OK;
        }
    }

    /// <summary>
    /// 直播对话框：教师点“开始”（DialogResult.Yes）后采集麦克风并上传，CloseLive 结束；SetMute / SetCurrentVolume 静音与恢复麦克风。
    /// </summary>
    public class LiveForm : Form
    {
        private readonly LiveSession session = new LiveSession();
        /// <summary>
        /// Filled on NAudio's capture thread and emptied from StopCapture, so every access locks on
        /// it.
        /// </summary>
        private readonly MemoryStream chunk = new MemoryStream();
        private readonly Label tip = new Label { Dock = DockStyle.Top, Height = 60, TextAlign = ContentAlignment.MiddleCenter, Text = RainData.Properties.Resources.livetip };
        private WaveInEvent waveIn;
        private float? savedVolume;

        public LiveForm()
        {
            Text = RainData.Properties.Resources.live;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            MinimizeBox = false;
            MaximizeBox = false;
            ClientSize = new System.Drawing.Size(300, 110);
            Button startBtn = new Button { Text = RainData.Properties.Resources.startonlive, Location = new Point(60, 70), Width = 80 };
            Button cancelBtn = new Button { Text = RainData.Properties.Resources.cancel, Location = new Point(160, 70), Width = 80, DialogResult = DialogResult.Cancel };
            // On success, DialogResult Yes closes the modal dialog with recording running; on
            // failure the dialog stays open showing the microphone error.
            startBtn.Click += (s, e) =>
            {
                if (StartCapture())
                {
                    DialogResult = DialogResult.Yes;
                }
                else
                {
                    tip.Text = RainData.Properties.Resources.micfailed;
                }
            };
            Controls.Add(tip);
            Controls.Add(startBtn);
            Controls.Add(cancelBtn);
            AcceptButton = startBtn;
            CancelButton = cancelBtn;
        }

        public bool CheckPermission()
        {
            return session.CheckPermission();
        }

        private bool StartCapture()
        {
            try
            {
                // The capture format matches the LiveSession constants sent in the upload path. At
                // 32000 bytes per second, 100 ms buffers hold about 3200 bytes each.
                waveIn = new WaveInEvent { WaveFormat = new WaveFormat(LiveSession.SampleRate, LiveSession.Bits, LiveSession.Channels), BufferMilliseconds = 100 };
                waveIn.DataAvailable += WaveIn_DataAvailable;
                // Uploading starts before recording, so the queue exists when the first buffer
                // arrives. On any exception, StopCapture releases whatever was set up.
                session.Start();
                waveIn.StartRecording();
                return true;
            }
            catch (Exception ex)
            {
                ThisAddIn.log("live start: " + ex.Message);
                StopCapture();
                return false;
            }
        }

        // 攒满一秒的音频发一块
        private void WaveIn_DataAvailable(object sender, WaveInEventArgs e)
        {
            // The threshold is 16000 * 16 / 8 * 1 = 32000 bytes, so with 3200-byte buffers a chunk
            // goes out after about ten of them. A chunk can exceed the threshold by part of a
            // buffer; ToArray copies it before the stream is reset for reuse.
            lock (chunk)
            {
                chunk.Write(e.Buffer, 0, e.BytesRecorded);
                if (chunk.Length >= LiveSession.SampleRate * LiveSession.Bits / 8 * LiveSession.Channels)
                {
                    session.Enqueue(chunk.ToArray());
                    chunk.SetLength(0);
                }
            }
        }

        private void StopCapture()
        {
            if (waveIn != null)
            {
                // Detaching first means no buffer delivered during shutdown reaches the chunk.
                waveIn.DataAvailable -= WaveIn_DataAvailable;
                waveIn.StopRecording();
                waveIn.Dispose();
                waveIn = null;
            }
            // Any leftover audio shorter than a full chunk is queued as a final short chunk before
            // LiveSession.Stop completes the queue.
            lock (chunk)
            {
                if (chunk.Length > 0)
                {
                    session.Enqueue(chunk.ToArray());
                }
                chunk.SetLength(0);
            }
        }

        public bool CloseLive()
        {
            try
            {
                StopCapture();
                // Only a microphone muted through SetMute is restored, since only then does
                // savedVolume hold a value.
                if (savedVolume.HasValue)
                {
                    SetCurrentVolume();
                }
                // An exception from any step is logged and turned into false.
                return session.Stop();
            }
            catch (Exception ex)
            {
                ThisAddIn.log("CloseLive: " + ex.Message);
                return false;
            }
        }

        private static MMDevice Microphone(MMDeviceEnumerator en)
        {
            // The default capture endpoint for the communications role, looked up afresh on each
            // call.
            return en.GetDefaultAudioEndpoint(DataFlow.Capture, Role.Communications);
        }

        /// <summary>麦克风静音，记下原音量。</summary>
        public bool SetMute()
        {
            try
            {
                using (MMDeviceEnumerator en = new MMDeviceEnumerator())
                {
                    AudioEndpointVolume volume = Microphone(en).AudioEndpointVolume;
                    // The scalar level, from 0.0 to 1.0, is saved before muting so
                    // SetCurrentVolume can put it back.
                    savedVolume = volume.MasterVolumeLevelScalar;
                    volume.Mute = true;
                }
                return true;
            }
            catch (Exception ex)
            {
                ThisAddIn.log("SetMute: " + ex.Message);
                return false;
            }
        }

        /// <summary>取消静音，恢复静音前的音量。</summary>
        public bool SetCurrentVolume()
        {
            try
            {
                using (MMDeviceEnumerator en = new MMDeviceEnumerator())
                {
                    AudioEndpointVolume volume = Microphone(en).AudioEndpointVolume;
                    volume.Mute = false;
                    // Without a saved level it only unmutes. Clearing savedVolume afterwards keeps
                    // CloseLive from restoring a second time.
                    if (savedVolume.HasValue)
                    {
                        volume.MasterVolumeLevelScalar = savedVolume.Value;
                    }
                    savedVolume = null;
                }
                return true;
            }
            catch (Exception ex)
            {
                ThisAddIn.log("SetCurrentVolume: " + ex.Message);
                return false;
            }
        }

        protected override void Dispose(bool disposing)
        {
            // Only an explicit Dispose stops recording and queues the remaining audio before the
            // stream is disposed; the finalizer path does neither.
            if (disposing)
            {
                StopCapture();
                chunk.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
