// Stand-in for the Qiniu C# SDK (6.x API), written for this project: the keys and the upload
// token, as the client calls them. The upload host is a setting, so uploads go to the project's
// StoreServer stand-in.
using System;
using System.Configuration;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;

namespace Qiniu.Conf
{
    public static class Config
    {
        public static string ACCESS_KEY = "";
        public static string SECRET_KEY = "";

        private static string _upHost;

        /// <summary>The upload host; at first use read from appSettings "Qiniu.UP_HOST", else http://127.0.0.1:8090.</summary>
        public static string UP_HOST
        {
            get
            {
                if (_upHost == null)
                {
                    string fromConfig = null;
                    try { fromConfig = ConfigurationManager.AppSettings["Qiniu.UP_HOST"]; }
                    catch (ConfigurationErrorsException) { }
                    _upHost = string.IsNullOrWhiteSpace(fromConfig) ? "http://127.0.0.1:8090" : fromConfig.Trim();
                }
                return _upHost;
            }
            set { _upHost = value; }
        }
    }
}

namespace Qiniu.Auth
{
    /// <summary>An access key and secret key pair.</summary>
    public class Mac
    {
        public Mac() : this(Qiniu.Conf.Config.ACCESS_KEY, Qiniu.Conf.Config.SECRET_KEY) { }

        public Mac(string accessKey, string secretKey)
        {
            AccessKey = accessKey ?? "";
            SecretKey = secretKey ?? "";
        }

        public string AccessKey { get; private set; }
        public string SecretKey { get; private set; }

        /// <summary>AccessKey:base64url(HMAC-SHA1(SecretKey, data)).</summary>
        public string Sign(string data)
        {
            using (var hmac = new HMACSHA1(Encoding.UTF8.GetBytes(SecretKey)))
            {
                return AccessKey + ":" + Base64Url.Encode(hmac.ComputeHash(Encoding.UTF8.GetBytes(data)));
            }
        }
    }

    internal static class Base64Url
    {
        public static string Encode(byte[] data)
        {
            return Convert.ToBase64String(data).Replace('+', '-').Replace('/', '_');
        }
    }
}

namespace Qiniu.RS
{
    using Qiniu.Auth;

    /// <summary>An upload policy: which bucket, and for how many seconds the token is valid.</summary>
    public class PutPolicy
    {
        public PutPolicy(string scope, uint expires)
        {
            Scope = scope;
            Expires = expires;
        }

        public string Scope { get; set; }
        public uint Expires { get; set; }

        /// <summary>ACCESS_KEY:base64url(HMAC-SHA1(SECRET_KEY, policy)):policy, policy being
        /// base64url of {"scope":..,"deadline":unix seconds now + Expires}.</summary>
        public string Token(Mac mac = null)
        {
            if (mac == null) mac = new Mac();
            long deadline = DateTimeOffset.UtcNow.ToUnixTimeSeconds() + Expires;
            string json = "{\"scope\":" + JsonConvert.ToString(Scope ?? "") + ",\"deadline\":" + deadline + "}";
            string encodedPolicy = Base64Url.Encode(Encoding.UTF8.GetBytes(json));
            return mac.Sign(encodedPolicy) + ":" + encodedPolicy;
        }
    }
}
