// Stand-in for the Qiniu C# SDK (6.x API), written for this project: the resumable upload as the
// client calls it. It sends the file in blocks to {Config.UP_HOST}/upload/{key}?offset=N, then
// finishes with POST {Config.UP_HOST}/upload/{key}/done, the protocol of the StoreServer stand-in.
using System;
using System.IO;
using System.Net;
using System.Text;
using Qiniu.Conf;
using Qiniu.RPC;

namespace Qiniu.RPC
{
    /// <summary>The outcome of a call: OK and the reply text, or the error.</summary>
    public class CallRet : EventArgs
    {
        public CallRet(HttpStatusCode statusCode, string response)
        {
            StatusCode = statusCode;
            Response = response;
            OK = (int)statusCode >= 200 && (int)statusCode < 300;
        }

        public CallRet(HttpStatusCode statusCode, Exception e)
        {
            StatusCode = statusCode;
            Response = e == null ? "" : e.Message;
            OK = false;
        }

        public bool OK { get; private set; }
        public string Response { get; private set; }
        public HttpStatusCode StatusCode { get; private set; }
    }
}

namespace Qiniu.IO.Resumable
{
    public class Settings
    {
        public Settings(int chunkSize, int tryTimes)
        {
            ChunkSize = chunkSize;
            TryTimes = tryTimes;
        }

        /// <summary>Bytes sent in one request.</summary>
        public int ChunkSize { get; set; }
        /// <summary>Attempts made for one block before the upload fails.</summary>
        public int TryTimes { get; set; }
    }

    public class ResumablePutExtra
    {
        public string Bucket;
        public string MimeType;
    }

    public class ResumablePut
    {
        private readonly Settings _settings;
        private readonly ResumablePutExtra _extra;

        public ResumablePut(Settings putSetting, ResumablePutExtra extra)
        {
            _settings = putSetting ?? new Settings(4 * 1024 * 1024, 3);
            _extra = extra ?? new ResumablePutExtra();
        }

        /// <summary>Fraction of the file sent (0..1), raised after each block.</summary>
        public event Action<float> Progress;
        /// <summary>Raised once at the end, whether the upload succeeded or not.</summary>
        public event EventHandler<CallRet> PutFinished;

        /// <summary>Uploads the file synchronously; never throws, the failure is in the CallRet.</summary>
        public CallRet PutFile(string upToken, string localFile, string key)
        {
            CallRet ret;
            try
            {
                ret = Upload(upToken, localFile, key ?? "");
            }
            catch (Exception e)
            {
                ret = new CallRet(HttpStatusCode.BadRequest, e);
            }
            var finished = PutFinished;
            if (finished != null) finished(this, ret);
            return ret;
        }

        private CallRet Upload(string upToken, string localFile, string key)
        {
            string baseUrl = Config.UP_HOST.TrimEnd('/') + "/upload/" + Uri.EscapeDataString(key);
            int chunkSize = Math.Max(1, _settings.ChunkSize);
            int tries = Math.Max(1, _settings.TryTimes);

            long length;
            using (var file = new FileStream(localFile, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                length = file.Length;
                var buffer = new byte[chunkSize];
                long offset = 0;
                while (offset < length)
                {
                    int count = ReadBlock(file, buffer);
                    if (count == 0) break;
                    CallRet block = null;
                    for (int attempt = 1; attempt <= tries; attempt++)
                    {
                        block = Send("PUT", baseUrl + "?offset=" + offset, upToken, buffer, count);
                        // A refusal (4xx) will not change on a retry.
                        if (block.OK || ((int)block.StatusCode >= 400 && (int)block.StatusCode < 500)) break;
                    }
                    if (!block.OK) return block;
                    offset += count;
                    var progress = Progress;
                    if (progress != null) progress(length == 0 ? 1f : (float)offset / length);
                }
            }

            string mimeType = string.IsNullOrEmpty(_extra.MimeType) ? "application/octet-stream" : _extra.MimeType;
            return Send("POST", baseUrl + "/done?size=" + length + "&mimeType=" + Uri.EscapeDataString(mimeType),
                upToken, new byte[0], 0);
        }

        private static int ReadBlock(Stream s, byte[] buffer)
        {
            int total = 0, n;
            while (total < buffer.Length && (n = s.Read(buffer, total, buffer.Length - total)) > 0) total += n;
            return total;
        }

        private static CallRet Send(string method, string url, string upToken, byte[] body, int count)
        {
            try
            {
                var request = (HttpWebRequest)WebRequest.Create(url);
                request.Method = method;
                request.Headers[HttpRequestHeader.Authorization] = "UpToken " + upToken;
                request.ContentType = "application/octet-stream";
                request.ContentLength = count;
                request.KeepAlive = true;
                using (var stream = request.GetRequestStream()) stream.Write(body, 0, count);
                using (var response = (HttpWebResponse)request.GetResponse())
                {
                    return new CallRet(response.StatusCode, ReadText(response));
                }
            }
            catch (WebException e)
            {
                var response = e.Response as HttpWebResponse;
                if (response == null) return new CallRet(HttpStatusCode.ServiceUnavailable, e);
                using (response)
                {
                    string text = ReadText(response);
                    return new CallRet(response.StatusCode,
                        new WebException(string.IsNullOrEmpty(text) ? e.Message : text, e, e.Status, null));
                }
            }
        }

        private static string ReadText(WebResponse response)
        {
            using (var reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8)) return reader.ReadToEnd();
        }
    }
}
