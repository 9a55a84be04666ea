// Stand-in for the PlayFab Unity SDK's models (PlayFab.ClientModels, PlayFab.SharedModels, PlayFab.DataModels) and errors.
using System;
using System.Collections.Generic;
using PlayFab.SharedModels;

namespace PlayFab.SharedModels {
    public class PlayFabRequestCommon { }
    public class PlayFabResultCommon { }
}

namespace PlayFab.DataModels {
    // The game imports this namespace and uses none of it.
    public class EntityKey { }
}

namespace PlayFab {
    /// <summary>
    /// Only these codes, numbered from 0 in order; the SDK's enum is far longer and most codes have
    /// the service's own numbers (InvalidParams is 1000), so casts to int differ.
    /// </summary>
    public enum PlayFabErrorCode {
        Success, Unknown, ServiceUnavailable, NotAuthenticated, InvalidParams, AccountNotFound, InvalidFacebookToken,
        NameNotAvailable, AccountAlreadyLinked, LinkedAccountAlreadyClaimed
    }

    public class PlayFabError {
        public int HttpCode;
        public PlayFabErrorCode Error;
        public string ErrorMessage;

        /// <summary>
        /// The report here is one fixed line of Error, HttpCode and ErrorMessage; the SDK builds
        /// its report from the message and ErrorDetails, which this class lacks.
        /// </summary>
        public string GenerateErrorReport() { return string.Format("{0} (HTTP {1}): {2}", Error, HttpCode, ErrorMessage); }
        public override string ToString() { return GenerateErrorReport(); }
    }
}

namespace PlayFab.ClientModels {
    public enum UserDataPermission { Private, Public }

    public class UserDataRecord { public string Value; public DateTime LastUpdated; public UserDataPermission? Permission; }

    public class LoginResult : PlayFabResultCommon { public string PlayFabId; public string SessionTicket; public bool NewlyCreated; }
    public class LoginWithCustomIDRequest : PlayFabRequestCommon { public string CustomId; public bool? CreateAccount; }
    public class LoginWithGameCenterRequest : PlayFabRequestCommon { public string PlayerId; public bool? CreateAccount; }
    public class LoginWithFacebookRequest : PlayFabRequestCommon { public string AccessToken; public bool? CreateAccount; }

    public class LinkFacebookAccountRequest : PlayFabRequestCommon { public string AccessToken; public bool? ForceLink; }
    public class LinkFacebookAccountResult : PlayFabResultCommon { }

    public class UpdateUserTitleDisplayNameRequest : PlayFabRequestCommon { public string DisplayName; }
    public class UpdateUserTitleDisplayNameResult : PlayFabResultCommon { public string DisplayName; }

    public class GetUserDataRequest : PlayFabRequestCommon { public string PlayFabId; public List<string> Keys; }
    public class GetUserDataResult : PlayFabResultCommon { public Dictionary<string, UserDataRecord> Data; }
    public class UpdateUserDataRequest : PlayFabRequestCommon {
        public Dictionary<string, string> Data; public List<string> KeysToRemove; public UserDataPermission? Permission;
    }
    public class UpdateUserDataResult : PlayFabResultCommon { }

    public class GetTitleDataRequest : PlayFabRequestCommon { public List<string> Keys; }
    public class GetTitleDataResult : PlayFabResultCommon { public Dictionary<string, string> Data; }

    public class GetPhotonAuthenticationTokenRequest : PlayFabRequestCommon { public string PhotonApplicationId; }
    public class GetPhotonAuthenticationTokenResult : PlayFabResultCommon { public string PhotonCustomAuthenticationToken; }

    public class GetAccountInfoRequest : PlayFabRequestCommon { public string PlayFabId; }
    public class GetAccountInfoResult : PlayFabResultCommon { public UserAccountInfo AccountInfo; }
    public class UserAccountInfo { public UserTitleInfo TitleInfo; }
    public class UserTitleInfo { public string DisplayName; }

    public class StatisticUpdate { public string StatisticName; public int Value; }
    public class UpdatePlayerStatisticsRequest : PlayFabRequestCommon { public List<StatisticUpdate> Statistics; }
    public class UpdatePlayerStatisticsResult : PlayFabResultCommon { }

    public class PlayerLeaderboardEntry { public string PlayFabId; public string DisplayName; public int StatValue; public int Position; }
    public class GetLeaderboardRequest : PlayFabRequestCommon { public string StatisticName; public int StartPosition; public int? MaxResultsCount; }
    public class GetLeaderboardResult : PlayFabResultCommon { public List<PlayerLeaderboardEntry> Leaderboard; }
    public class GetLeaderboardAroundPlayerRequest : PlayFabRequestCommon { public string StatisticName; public string PlayFabId; public int? MaxResultsCount; }
    public class GetLeaderboardAroundPlayerResult : PlayFabResultCommon { public List<PlayerLeaderboardEntry> Leaderboard; }
}
