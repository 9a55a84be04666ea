// Stand-in for the PlayFab client API (PlayFabClientAPI): an in-process game server whose accounts, user data,
// statistics, display names, links and title data persist to PlayFabServer.json under Application.persistentDataPath.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using MovementEffects;
using Newtonsoft.Json;
using PlayFab.ClientModels;
using UnityEngine;

namespace PlayFab {
    public static class PlayFabClientAPI {
        class Account {
            public string PlayFabId, DisplayName;
            public DateTime Created;
            /// <summary>Login ids by kind: CustomId, GameCenter, Facebook.</summary>
            public Dictionary<string, string> Links = new Dictionary<string, string>();
            public Dictionary<string, UserDataRecord> Data = new Dictionary<string, UserDataRecord>();
            public Dictionary<string, int> Statistics = new Dictionary<string, int>();
        }
        class ServerData {
            public Dictionary<string, Account> Accounts = new Dictionary<string, Account>();
            public Dictionary<string, string> TitleData = new Dictionary<string, string>();
        }
        class Failure : Exception {
            public readonly PlayFabError Error;
            public Failure(PlayFabErrorCode code, string message, int http = 400) { Error = new PlayFabError { Error = code, ErrorMessage = message, HttpCode = http }; }
        }

        /// <summary>Host hook: while true every call fails as if the service could not be reached.</summary>
        public static bool Offline;

        static ServerData _db;
        static string _dbPath;
        static Account _me;
        static int _generation;

        /// <summary>Host hook: sets a title data value (the title's settings on the real service); saved to the file.</summary>
        public static void SetTitleData(string key, string value) { Db.TitleData[key] = value; Save(); }

        /// <summary>Host hook: forgets the session, the calls in flight and the loaded file (the file stays); Offline off.</summary>
        public static void ResetStandIn() { _db = null; _me = null; _generation++; Offline = false; }

        public static bool IsClientLoggedIn() { return Db != null && _me != null; }

        public static void LoginWithCustomID(LoginWithCustomIDRequest request, Action<LoginResult> resultCallback, Action<PlayFabError> errorCallback) {
            Login("CustomId", () => request.CustomId, request.CreateAccount, resultCallback, errorCallback);
        }

        public static void LoginWithGameCenter(LoginWithGameCenterRequest request, Action<LoginResult> resultCallback, Action<PlayFabError> errorCallback) {
            Login("GameCenter", () => request.PlayerId, request.CreateAccount, resultCallback, errorCallback);
        }

        public static void LoginWithFacebook(LoginWithFacebookRequest request, Action<LoginResult> resultCallback, Action<PlayFabError> errorCallback) {
            Login("Facebook", () => FacebookId(request.AccessToken), request.CreateAccount, resultCallback, errorCallback);
        }

        public static void LinkFacebookAccount(LinkFacebookAccountRequest request, Action<LinkFacebookAccountResult> resultCallback, Action<PlayFabError> errorCallback) {
            Call(() => {
                string fbId = FacebookId(request.AccessToken);
                Account owner = Find("Facebook", fbId);
                if (owner != _me) {
                    if (request.ForceLink != true && owner != null)
                        throw new Failure(PlayFabErrorCode.LinkedAccountAlreadyClaimed, "Linked account already claimed by another player");
                    if (request.ForceLink != true && _me.Links.ContainsKey("Facebook"))
                        throw new Failure(PlayFabErrorCode.AccountAlreadyLinked, "Account already linked to a Facebook account");
                    if (owner != null) owner.Links.Remove("Facebook");
                    _me.Links["Facebook"] = fbId;
                    Save();
                }
                return new LinkFacebookAccountResult();
            }, resultCallback, errorCallback);
        }

        /// <summary>Display names are 3-25 characters and unique across the title (case-insensitive).</summary>
        public static void UpdateUserTitleDisplayName(UpdateUserTitleDisplayNameRequest request, Action<UpdateUserTitleDisplayNameResult> resultCallback, Action<PlayFabError> errorCallback) {
            Call(() => {
                string name = request.DisplayName ?? "";
                if (name.Length < 3 || name.Length > 25) throw new Failure(PlayFabErrorCode.InvalidParams, "DisplayName must be 3 to 25 characters");
                if (Db.Accounts.Values.Any(a => a != _me && string.Equals(a.DisplayName, name, StringComparison.OrdinalIgnoreCase)))
                    throw new Failure(PlayFabErrorCode.NameNotAvailable, "Name not available");
                _me.DisplayName = name;
                Save();
                return new UpdateUserTitleDisplayNameResult { DisplayName = name };
            }, resultCallback, errorCallback);
        }

        public static void GetAccountInfo(GetAccountInfoRequest request, Action<GetAccountInfoResult> resultCallback, Action<PlayFabError> errorCallback) {
            Call(() => {
                Account a = Player(request.PlayFabId);
                return new GetAccountInfoResult { AccountInfo = new UserAccountInfo { TitleInfo = new UserTitleInfo { DisplayName = a.DisplayName } } };
            }, resultCallback, errorCallback);
        }

        /// <summary>Another player's data (PlayFabId set) shows only its Public records.</summary>
        public static void GetUserData(GetUserDataRequest request, Action<GetUserDataResult> resultCallback, Action<PlayFabError> errorCallback) {
            Call(() => {
                Account a = Player(request.PlayFabId);
                return new GetUserDataResult {
                    Data = a.Data.Where(kv => Wanted(request.Keys, kv.Key) && (a == _me || kv.Value.Permission == UserDataPermission.Public))
                        .ToDictionary(kv => kv.Key, kv => new UserDataRecord { Value = kv.Value.Value, LastUpdated = kv.Value.LastUpdated, Permission = kv.Value.Permission })
                };
            }, resultCallback, errorCallback);
        }

        /// <summary>A null value or a key in KeysToRemove deletes the record; Permission defaults to Private.</summary>
        public static void UpdateUserData(UpdateUserDataRequest request, Action<UpdateUserDataResult> resultCallback, Action<PlayFabError> errorCallback) {
            Call(() => {
                foreach (var kv in request.Data ?? new Dictionary<string, string>()) {
                    if (kv.Value == null) _me.Data.Remove(kv.Key);
                    else _me.Data[kv.Key] = new UserDataRecord { Value = kv.Value, LastUpdated = DateTime.UtcNow, Permission = request.Permission ?? UserDataPermission.Private };
                }
                foreach (string key in request.KeysToRemove ?? new List<string>()) _me.Data.Remove(key);
                Save();
                return new UpdateUserDataResult();
            }, resultCallback, errorCallback);
        }

        public static void GetTitleData(GetTitleDataRequest request, Action<GetTitleDataResult> resultCallback, Action<PlayFabError> errorCallback) {
            Call(() => new GetTitleDataResult { Data = Db.TitleData.Where(kv => Wanted(request.Keys, kv.Key)).ToDictionary(kv => kv.Key, kv => kv.Value) },
                resultCallback, errorCallback);
        }

        public static void GetPhotonAuthenticationToken(GetPhotonAuthenticationTokenRequest request, Action<GetPhotonAuthenticationTokenResult> resultCallback, Action<PlayFabError> errorCallback) {
            Call(() => {
                if (string.IsNullOrEmpty(request.PhotonApplicationId)) throw new Failure(PlayFabErrorCode.InvalidParams, "PhotonApplicationId is required");
                return new GetPhotonAuthenticationTokenResult { PhotonCustomAuthenticationToken = Guid.NewGuid().ToString("N") };
            }, resultCallback, errorCallback);
        }

        /// <summary>
        /// Statistics aggregate by Max, as the title configures them: the best lap time is posted inverted
        /// (int.MaxValue - time), so the highest value is the best.
        /// </summary>
        public static void UpdatePlayerStatistics(UpdatePlayerStatisticsRequest request, Action<UpdatePlayerStatisticsResult> resultCallback, Action<PlayFabError> errorCallback) {
            Call(() => {
                foreach (var s in request.Statistics ?? new List<StatisticUpdate>())
                    _me.Statistics[s.StatisticName] = _me.Statistics.TryGetValue(s.StatisticName, out int old) ? Math.Max(old, s.Value) : s.Value;
                Save();
                return new UpdatePlayerStatisticsResult();
            }, resultCallback, errorCallback);
        }

        public static void GetLeaderboard(GetLeaderboardRequest request, Action<GetLeaderboardResult> resultCallback, Action<PlayFabError> errorCallback) {
            // MaxResultsCount has no upper limit here; the service takes at most 100.
            Call(() => new GetLeaderboardResult { Leaderboard = Board(request.StatisticName).Skip(request.StartPosition).Take(request.MaxResultsCount ?? 10).ToList() },
                resultCallback, errorCallback);
        }

        /// <summary>A window of MaxResultsCount entries around the player; a player without a value is listed last with 0.</summary>
        public static void GetLeaderboardAroundPlayer(GetLeaderboardAroundPlayerRequest request, Action<GetLeaderboardAroundPlayerResult> resultCallback, Action<PlayFabError> errorCallback) {
            Call(() => {
                Account a = Player(request.PlayFabId);
                List<PlayerLeaderboardEntry> board = Board(request.StatisticName);
                int i = board.FindIndex(e => e.PlayFabId == a.PlayFabId);
                if (i < 0) {
                    i = board.Count;
                    board.Add(new PlayerLeaderboardEntry { PlayFabId = a.PlayFabId, DisplayName = a.DisplayName, Position = i });
                }
                int n = request.MaxResultsCount ?? 10;
                int start = Math.Max(0, Math.Min(i - n / 2, board.Count - n));
                return new GetLeaderboardAroundPlayerResult { Leaderboard = board.Skip(start).Take(n).ToList() };
            }, resultCallback, errorCallback);
        }

        static List<PlayerLeaderboardEntry> Board(string statistic) {
            return Db.Accounts.Values.Where(a => a.Statistics.ContainsKey(statistic))
                .OrderByDescending(a => a.Statistics[statistic]).ThenBy(a => a.Created)
                .Select((a, i) => new PlayerLeaderboardEntry { PlayFabId = a.PlayFabId, DisplayName = a.DisplayName, StatValue = a.Statistics[statistic], Position = i })
                .ToList();
        }

        static bool Wanted(List<string> keys, string key) { return keys == null || keys.Count == 0 || keys.Contains(key); }

        static Account Find(string kind, string id) {
            return Db.Accounts.Values.FirstOrDefault(a => a.Links.TryGetValue(kind, out string v) && v == id);
        }

        static Account Player(string playFabId) {
            if (playFabId == null) return _me;
            return Db.Accounts.TryGetValue(playFabId, out Account a) ? a : throw new Failure(PlayFabErrorCode.AccountNotFound, "Account not found");
        }

        /// <summary>Stands in for the service asking Facebook whose token this is: the Facebook stand-in's tokens read "FB-userId-nonce".</summary>
        static string FacebookId(string token) {
            int end = token == null ? -1 : token.LastIndexOf('-');
            if (token == null || !token.StartsWith("FB-") || end <= 3) throw new Failure(PlayFabErrorCode.InvalidFacebookToken, "Invalid Facebook access token");
            return token.Substring(3, end - 3);
        }

        /// <summary>
        /// No TitleId is needed here; the SDK's login calls throw at once when PlayFabSettings has
        /// no TitleId.
        /// </summary>
        static void Login(string kind, Func<string> id, bool? createAccount, Action<LoginResult> resultCallback, Action<PlayFabError> errorCallback) {
            Call(() => {
                string key = id();
                if (string.IsNullOrEmpty(key)) throw new Failure(PlayFabErrorCode.InvalidParams, kind + " is required");
                Account a = Find(kind, key);
                bool created = a == null;
                if (created) {
                    if (createAccount != true) throw new Failure(PlayFabErrorCode.AccountNotFound, "User not found");
                    a = new Account { PlayFabId = Guid.NewGuid().ToString("N").Substring(0, 16).ToUpperInvariant(), Created = DateTime.UtcNow };
                    a.Links[kind] = key;
                    Db.Accounts[a.PlayFabId] = a;
                    Save();
                }
                _me = a;
                return new LoginResult { PlayFabId = a.PlayFabId, SessionTicket = a.PlayFabId + "-" + Guid.NewGuid().ToString("N"), NewlyCreated = created };
            }, resultCallback, errorCallback, false);
        }

        /// <summary>Does the work and answers on a later frame, as the real SDK's web requests do.</summary>
        static void Call<T>(Func<T> work, Action<T> resultCallback, Action<PlayFabError> errorCallback, bool needsLogin = true) {
            int generation = _generation;
            Timing.NextFrame(() => {
                if (generation != _generation) return;
                T result;
                try {
                    if (Offline) throw new Failure(PlayFabErrorCode.ServiceUnavailable, "Cannot reach the PlayFab service", 503);
                    // Without a login, this stub calls errorCallback with NotAuthenticated on the
                    // next frame; the SDK throws a PlayFabException from the call itself and calls
                    // neither callback.
                    if (needsLogin && !IsClientLoggedIn()) throw new Failure(PlayFabErrorCode.NotAuthenticated, "Must be logged in to call this method", 401);
                    result = work();
                } catch (Failure f) {
                    if (errorCallback != null) errorCallback(f.Error);
                    return;
                }
                if (resultCallback != null) resultCallback(result);
            });
        }

        /// <summary>The server file, loaded on first use and again when persistentDataPath changes (which ends the session).</summary>
        static ServerData Db {
            get {
                string path = Path.Combine(Application.persistentDataPath ?? "", "PlayFabServer.json");
                if (_db == null || path != _dbPath) {
                    _me = null;
                    _dbPath = path;
                    _db = File.Exists(path) ? JsonConvert.DeserializeObject<ServerData>(File.ReadAllText(path)) : new ServerData();
                }
                return _db;
            }
        }

        static void Save() {
            string dir = Path.GetDirectoryName(_dbPath);
            if (dir != "") Directory.CreateDirectory(dir);
            File.WriteAllText(_dbPath, JsonConvert.SerializeObject(_db, Formatting.Indented));
        }
    }
}
