using System;
using System.Configuration;
using System.IO;
using System.Net;
using System.Text;
using Newtonsoft.Json;

namespace RainClassroom
{
    /// <summary>
    /// Result of a call to the class server: OK is true only for a 2xx answer; Response is the
    /// raw body; Status is the HTTP status (0 when the server could not be reached).
    /// </summary>
    public class CallRet
    {
        public bool OK { get; set; }
        public string Response { get; set; }
        public int Status { get; set; }
    }

    /// <summary>
    /// HTTP helpers of the add-in. Every path is relative to the class server's base address,
    /// the one setting "ServerUrl" (appSettings of the host's config).
    /// </summary>
    public static class Utils
    {
        private const int DefaultTimeout = 100 * 1000;

        public static string ServerUrl { get; set; } = (ConfigurationManager.AppSettings["ServerUrl"] ?? "").TrimEnd('/');

        /// <summary>
        /// POSTs body as JSON. timeoutMs 0 takes the default; a failed call is tried again
        /// retryTimes more times, retryIntervalMs apart.
        /// </summary>
        public static CallRet PostJSON(string path, object body, int timeoutMs = 0, int retryTimes = 0, int retryIntervalMs = 0)
        {
            string json = JsonConvert.SerializeObject(body);
            CallRet ret = Call("POST", path, "application/json", Encoding.UTF8.GetBytes(json), timeoutMs);
            for (int i = 0; i < retryTimes && !ret.OK; i++)
            {
                System.Threading.Thread.Sleep(retryIntervalMs);
                ret = Call("POST", path, "application/json", Encoding.UTF8.GetBytes(json), timeoutMs);
            }
            return ret;
        }

        public static CallRet GetJSON(string path, int timeoutMs)
        {
            return Call("GET", path, null, null, timeoutMs);
        }

        /// <summary>The add-in's folder for temporary files (created when missing).</summary>
        public static string GetTemporaryDirectory()
        {
            string dir = Path.Combine(Path.GetTempPath(), "RainClassroom");
            Directory.CreateDirectory(dir);
            return dir;
        }

        private class UploadRet
        {
            public string Url { get; set; }
        }

        /// <summary>
        /// Uploads the image file to the server and returns the address it is served at; null when
        /// the upload fails.
        /// </summary>
        public static string UploadImage(string filePath)
        {
            CallRet ret = Call("POST", "/api/upload?name=" + Uri.EscapeDataString(Path.GetFileName(filePath)), "image/jpeg", File.ReadAllBytes(filePath), 0);
            return ret.OK ? JsonConvert.DeserializeObject<UploadRet>(ret.Response).Url : null;
        }

        internal static CallRet Call(string method, string path, string contentType, byte[] content, int timeoutMs)
        {
            CallRet ret = new CallRet();
            try
            {
                HttpWebRequest req = (HttpWebRequest)WebRequest.Create(ServerUrl + path);
                req.Method = method;
                req.Timeout = timeoutMs > 0 ? timeoutMs : DefaultTimeout;
                req.ReadWriteTimeout = req.Timeout;
                RainUser user = Globals.ThisAddIn.ActiveUser;
                if (user != null && user.Auth != null)
                {
                    req.Headers["Authorization"] = user.Auth;
                }
                if (content != null)
                {
                    req.ContentType = contentType;
                    req.ContentLength = content.Length;
                    using (Stream s = req.GetRequestStream())
                    {
                        s.Write(content, 0, content.Length);
                    }
                }
                using (HttpWebResponse resp = (HttpWebResponse)req.GetResponse())
                {
                    ret.Status = (int)resp.StatusCode;
                    ret.Response = ReadBody(resp);
                    ret.OK = ret.Status >= 200 && ret.Status < 300;
                }
            }
            catch (WebException ex)
            {
                HttpWebResponse resp = ex.Response as HttpWebResponse;
                if (resp != null)
                {
                    ret.Status = (int)resp.StatusCode;
                    ret.Response = ReadBody(resp);
                    resp.Close();
                }
            }
            catch (Exception)
            {
                // 地址无效等：OK 保持 false
            }
            return ret;
        }

        private static string ReadBody(HttpWebResponse resp)
        {
            using (StreamReader sr = new StreamReader(resp.GetResponseStream(), Encoding.UTF8))
            {
                return sr.ReadToEnd();
            }
        }
    }
}
