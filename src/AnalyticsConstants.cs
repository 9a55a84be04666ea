/// <summary>
/// Holds the string names of analytics events and of the parameter keys sent with them, plus a few
/// shared parameter values and two small enums of outcome states. AnalyticsManager passes these
/// strings to Unity Analytics' custom event call, using one as the event name and others as keys of
/// the data dictionary. The string value, not the field name, is what gets reported. The members
/// are public static fields rather than constants, so they can be read without an instance, and any
/// assignment to one changes every later event that uses it.
/// </summary>
public class AnalyticsConstants
{
    /// <summary>
    /// Generic on/off values and a key under which such a value can be sent.
    /// </summary>
    public static string On = "On";
    public static string Off = "Off";
    public static string State = "State";

    /// <summary>
    /// Generic outcome values for events that report a pass or fail result.
    /// </summary>
    public static string Failed = "Failed";
    public static string Success = "Success";

    /// <summary>
    /// Outcome states for the Facebook link flow; member order fixes their numeric values, so
    /// inserting a member renumbers the ones after it.
    /// </summary>
    public enum FacebookLinkAnalyticsStates { Success,ForceLink, LoginPreviousAccount}
    /// <summary>
    /// Outcome states for a name change: success, a PFFailed failure, a rejected word, or a name
    /// too long or too short.
    /// </summary>
    public enum NameChangeStates { Success, PFFailed, BadWord, TooLong, TooShort}

    /// <summary>
    /// Parameter key under which AnalyticsManager.Start sends Application.version with the app
    /// start event.
    /// </summary>
    public static string AppVersion = "AppVersion";
    public static string AppStartediOs = "AppStartediOS";
    public static string AppStartedAndroid = "AppStartedAndroid";
    public static string IosDeviceGeneration = "IosDeviceGeneration";
    public static string InstallMode = "InstallMode";
    public static string InstallerName = "InstallerName";
    /// <summary>
    /// Event name for the start-up event that carries the installer name and install mode.
    /// </summary>
    public static string AppStartedSource = "AppStartedSource";
    public static string CurrentLanguage = "CurrentLanguage";
    public static string DefaultLanguageOnStartup = "DefaultLanguageOnStartup";
    public static string OnLinkFacebook = "OnLinkFacebook";
    public static string OnNameChangeResult = "OnNameChangeResult";
    public static string LoginSuccess = "LoginSucess";
    public static string LoginPreference = "LoginPreference";
    public static string LoginFailed = "LoginFailed";
    public static string LoginFailErrorCode = "LoginFailErrorCode";
    public static string RaceMode = "RaceMode";
    public static string SelectedCarType = "SelectedCarType";
    public static string SelectedTrack = "SelectedTrack";
    public static string SelectedTime = "SelectedTime";
    public static string SelectedLaps = "SelectedLaps";
    public static string SelectedAICount = "SelectedAICount";
    public static string SelectedAIDifficulty = "SelectedAIDifficulty";
    public static string SelectedCameraView = "SelectedCameraView";

    /// <summary>
    /// Parameter keys of the OnRaceComplete event built in AnalyticsManager.SendEndOfRaceEvent,
    /// alongside SelectedCameraView, SelectedControls and ControlsSensitivity.
    /// </summary>
    public static string IsSFXOn = "IsSFXOn";
    public static string IsMusicOn = "IsMusicOn";
    public static string SelectedControls = "SelectedControls";
    public static string ControlsSensitivity = "ControlsSensitivity";
    public static string PreferredSkin = "PreferredSkin";
    public static string OnRaceStarting = "OnRaceStarting";
    public static string OnRaceRestart = "OnRaceRestart";
    public static string OnRaceComplete = "OnRaceComplete";
    public static string OnRaceEarlyQuit = "OnRaceEarlyQuit";
    /// <summary>
    /// Parameter keys of the PlayerStats event sent at start-up; the level is sent one above
    /// GetPlayerLevel's result, and the hours are whole hours rounded down.
    /// </summary>
    public static string XPLevel = "XPLevel";
    public static string HoursPlayed = "HoursPlayed";
    public static string PlayerStats = "PlayerStats";
    public static string ContactCS = "ContactCS";
    public static string AccessCredits = "AccessCredits";
    public static string AccessContactCS = "AccessContactCS";
    /// <summary>
    /// The sent value is "AccessLeaderboard", without the trailing s of the field name.
    /// </summary>
    public static string AccessLeaderboards = "AccessLeaderboard";
    public static string AccessStatistics = "AccessStatistics";
    public static string AccessAppSettings = "AccessAppSettings";
    public static string PressCleanVisorButton   = "PressCleanVisorButton";
    public static string ChangedNotificationsState = "ChangedNotificationsState";
    /// MP EVENTS
    public static string PublicRace             = "PublicRace";
    /// <summary>
    /// Multiplayer event names and keys; AnalyticsManager's own methods send none of them, so they
    /// are reported only when passed to SendCustomEvent.
    /// </summary>
    public static string PrivateRace            = "PrivateRace";
    public static string CreateMpRace           = "CreateMpRace";
    public static string ClickedJoinRandomRace  = "ClickedJoinRandomRace";
    public static string AttemptJoinMPRace      = "AttemptJoinMPRace";
    public static string LeftLobbyWaitingRoom    = "LeftLobbyWaitingRoom";
    public static string IsPublicOrPrivateRace  = "IsPublicOrPrivateRace";
    public static string SuccessJoinMpRoom      = "SuccessJoinMpRoom";
    public static string PressedReadyToStartMpRace = "PressedReadyToStartMpRace";
    public static string FailedJoiningMPRace    = "FailedJoiningMPRace";
    public static string FailedCreatingMPRace   = "FailedCreatingMPRace";
    public static string HostStartingMPRace     = "HostStartingMPRace";
    public static string CountOfPlayersInMPRace = "CountOfPlayersInMPRace";
    /// <summary>
    /// The field names say TimedOut while the sent values say TimeOut, and reports are keyed by the
    /// value.
    /// </summary>
    public static string MPTimedOutPlayers      = "MPTimeOutPlayers";
    public static string MPTimedOutPlayerCount  = "MPTimeOutPlayerCount";
    public static string MPFilters              = "MPFilters";
    public static string MPPasswordFilter       = "MPPasswordFilter";
    /// Career Events
    public static string FailedCareerSeries = "FailedCareerSeries";
    /// <summary>
    /// Career mode event names.
    /// </summary>
    public static string ResetCareerProgress = "ResetCareerProgress";
    public static string CompletedACareerRace = "CompletedACareerRace";
    public static string CompletedCareerSeries = "CompletedCareerSeries";
    public static string CompletedFullCareerMode = "CompletedFullCareerMode";

    
}
