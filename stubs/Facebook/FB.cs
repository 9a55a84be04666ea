// Stand-in for the Facebook SDK for Unity (Facebook.Unity, Facebook.MiniJSON): a local sign-in with one local user.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using MovementEffects;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace Facebook.Unity {
    public delegate void InitDelegate();
    public delegate void HideUnityDelegate(bool isUnityShown);
    public delegate void FacebookDelegate<T>(T result) where T : IResult;

    public enum HttpMethod { GET, POST, DELETE }

    public interface IResult { string Error { get; } string RawResult { get; } }
    public interface ILoginResult : IResult { AccessToken AccessToken { get; } }
    public interface IGraphResult : IResult { }

    public class AccessToken {
        /// <summary>
        /// The lastRefresh argument is taken but dropped, and this AccessToken has no LastRefresh
        /// property, unlike the SDK's AccessToken, which keeps it.
        /// </summary>
        public AccessToken(string tokenString, string userId, DateTime expirationTime, IEnumerable<string> permissions, DateTime? lastRefresh) {
            TokenString = tokenString; UserId = userId; ExpirationTime = expirationTime; Permissions = permissions;
        }
        public static AccessToken CurrentAccessToken { get; internal set; }
        public string TokenString { get; private set; }
        public DateTime ExpirationTime { get; private set; }
        public string UserId { get; private set; }
        public IEnumerable<string> Permissions { get; private set; }
    }

    public class ResultBase : IGraphResult {
        public string Error { get; internal set; }
        public string RawResult { get; internal set; }
        /// <summary>
        /// Nothing in this stub ever sets Cancelled to true, so a login or Graph call never reports
        /// a cancel, unlike the SDK, where a dismissed login dialog yields a cancelled result.
        /// </summary>
        public bool Cancelled { get; internal set; }
        public override string ToString() { return string.Format("{0}: Error={1}, Cancelled={2}, RawResult={3}", GetType().Name, Error, Cancelled, RawResult); }
    }

    /// <summary>A login's outcome; its keys name the fields of a stored session.</summary>
    public class LoginResult : ResultBase, ILoginResult {
        public const string AccessTokenKey = "access_token";
        public const string ExpirationTimestampKey = "expiration_timestamp";
        public const string UserIdKey = "user_id";
        public const string PermissionsKey = "permissions";
        public AccessToken AccessToken { get; internal set; }
    }

    /// <summary>Callbacks arrive on a later frame. As the SDK's own cache does, the session is kept (in a file under
    /// persistentDataPath) and Init signs it back in while unexpired.</summary>
    public static class FB {
        /// <summary>Host settings: the local user the stand-in signs in, and whether sign-in or the Graph API fails.</summary>
        public static string UserFirstName = "Alex", UserId = "10001";
        public static bool FailLogin, FailGraph;

        public static bool IsInitialized { get; private set; }
        public static bool IsLoggedIn { get { return AccessToken.CurrentAccessToken != null; } }

        public static void Init(InitDelegate onInitComplete = null, HideUnityDelegate onHideUnity = null) {
            Timing.NextFrame(() => {
                IsInitialized = true;
                if (File.Exists(SessionPath)) {
                    JObject s = JObject.Parse(File.ReadAllText(SessionPath));
                    DateTime expires = DateTimeOffset.FromUnixTimeSeconds((long)s[LoginResult.ExpirationTimestampKey]).LocalDateTime;
                    if (expires > DateTime.Now) AccessToken.CurrentAccessToken = new AccessToken((string)s[LoginResult.AccessTokenKey],
                        (string)s[LoginResult.UserIdKey], expires, s[LoginResult.PermissionsKey].ToObject<List<string>>(), null);
                }
                if (onInitComplete != null) onInitComplete();
            });
        }

        /// <summary>Host hook: a fresh process (not initialised, signed out of the running SDK) with the default settings.</summary>
        public static void ResetStandIn() { IsInitialized = FailLogin = FailGraph = false; AccessToken.CurrentAccessToken = null; UserFirstName = "Alex"; UserId = "10001"; }

        static string SessionPath { get { return Path.Combine(Application.persistentDataPath ?? "", "FacebookSession.json"); } }

        public static void LogInWithReadPermissions(IEnumerable<string> permissions = null, FacebookDelegate<ILoginResult> callback = null) {
            Timing.NextFrame(() => {
                var result = new LoginResult();
                if (FailLogin) {
                    AccessToken.CurrentAccessToken = null;
                    result.Error = "Login failed";
                    result.RawResult = JsonConvert.SerializeObject(new { error = result.Error });
                } else {
                    var perms = (permissions ?? new[] { "public_profile" }).ToList();
                    DateTime expires = DateTime.Now.AddDays(60);
                    result.AccessToken = AccessToken.CurrentAccessToken =
                        new AccessToken("FB-" + UserId + "-" + Guid.NewGuid().ToString("N"), UserId, expires, perms, DateTime.Now);
                    result.RawResult = JsonConvert.SerializeObject(new Dictionary<string, object> {
                        { LoginResult.AccessTokenKey, result.AccessToken.TokenString }, { LoginResult.UserIdKey, UserId },
                        { LoginResult.ExpirationTimestampKey, new DateTimeOffset(expires).ToUnixTimeSeconds() }, { LoginResult.PermissionsKey, perms } });
                    File.WriteAllText(SessionPath, result.RawResult);
                }
                if (callback != null) callback(result);
            });
        }

        public static void LogOut() { AccessToken.CurrentAccessToken = null; File.Delete(SessionPath); }

        /// <summary>Answers "me?..." for the logged-in user with id, first_name and picture.data.url (a blank PNG file).</summary>
        public static void API(string query, HttpMethod method, FacebookDelegate<IGraphResult> callback) {
            Timing.NextFrame(() => {
                var result = new ResultBase();
                if (!IsLoggedIn) result.Error = "An active access token must be used to query information about the current user.";
                else if (FailGraph) result.Error = "The Graph API is unavailable";
                else if (!query.StartsWith("me")) result.Error = "Unsupported query: " + query;
                else result.RawResult = JsonConvert.SerializeObject(new { id = UserId, first_name = UserFirstName, picture = new { data = new { url = Picture() } } });
                if (result.Error != null) result.RawResult = JsonConvert.SerializeObject(new { error = new { message = result.Error } });
                if (callback != null) callback(result);
            });
        }

        static string Picture() {
            string path = Path.Combine(Application.persistentDataPath ?? "", "FacebookPicture_" + UserId + ".png");
            if (!File.Exists(path)) {
                Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path)));
                File.WriteAllBytes(path, Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAAC0lEQVR4nGP4DwQACfsD/fteaysAAAAASUVORK5CYII="));
            }
            return new Uri(Path.GetFullPath(path)).AbsoluteUri;
        }
    }
}

namespace Facebook.MiniJSON {
    /// <summary>Objects come back as Dictionary&lt;string, object&gt;, arrays as List&lt;object&gt;, numbers as long or double; bad JSON as null.</summary>
    public static class Json {
        public static object Deserialize(string json) {
            try { return Plain(JsonConvert.DeserializeObject<JToken>(json, new JsonSerializerSettings { DateParseHandling = DateParseHandling.None })); }
            catch (JsonException) { return null; }
        }

        static object Plain(JToken token) {
            if (token is JObject o) return o.Properties().ToDictionary(p => p.Name, p => Plain(p.Value));
            if (token is JArray a) return a.Select(Plain).ToList();
            return (token as JValue)?.Value;
        }
    }
}
