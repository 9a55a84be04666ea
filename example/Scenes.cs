using System;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// The game's scenes as the Unity project lays them out: which objects carry which components.
/// </summary>
public static class Scenes
{
    public const string First = "Init";

    /// <summary>The managers that live from the first scene on (each kept by DontDestroy).</summary>
    static readonly Type[] Managers =
    {
        typeof(ApplicationManager), typeof(AudioManager), typeof(AudioSetupOnStartUp), typeof(PlayerPreferencesManager),
        typeof(PlayerStatisticsManager), typeof(ExperienceManager), typeof(PlayFabManager), typeof(AnalyticsManager),
        typeof(LocalNotificationManager), typeof(RateAppManager), typeof(LeaderboardManager), typeof(CareerModeManager),
        typeof(ImportSpreadSheetDataManager), typeof(FSG.Log.FSGDebugManager), typeof(CF2FSGManager), typeof(CarRenderTexture),
        typeof(AutoTextTyper),
    };

    /// <summary>The managers that sign in and connect once the menus exist, kept from the menu scene on.</summary>
    static readonly Type[] MenuManagers =
    {
        typeof(InputManager), typeof(LoginManager), typeof(FacebookManager), typeof(GameCenterManager), typeof(DebugUIManager),
    };

    public static void Register()
    {
        Inspector.Setups.Clear();
        Inspector.ArrayLengths.Clear();
        Inspector.ShownAtStart.UnionWith(new[] { typeof(InitLoadingUI), typeof(HomeScreenUI), typeof(HotLapsUI), typeof(CareerUI), typeof(BottomBarUI) });
        Inspector.Companions[typeof(TrackerOHD)] = new[] { typeof(CanvasGroup) };
        foreach (var (field, length) in new[] {
            ("CareerUI.CareerPositionElements", 9), ("CareerUI.CareerMapRaceElements", CareerModeManager.RACE_COUNT_IN_SERIES),
            ("EndOfGameUI.HotLapsResultElements", 10), ("EndOfGameUI.SinglePlayerResultElements", 10),
            ("EndOfGameUI.MultiPlayerResultElements", 15), ("InGameScreenUI.InGamePositionElements", 8),
            ("InGameScreenUI.CountdownSprites", 3), ("RaceOptionsUI.InputControlModes", 3), ("TrackerOHD.ArrowWingsRectTransforms", 2) })
            Inspector.ArrayLengths[field] = length;
        Inspector.Setups[typeof(LeaderboardsUI)] = c => ((LeaderboardsUI)c).TracksWithLeaderboards = (GameConstants.Tracks[])Enum.GetValues(typeof(GameConstants.Tracks));
        SceneManager.RegisterScene(First, BuildFirst);
        SceneManager.RegisterScene(GameConstants.BOOTSTRAP_SCENE, BuildMenu);
        SceneManager.RegisterScene(GameConstants.EMPTY_SCENE, () => { });
    }

    static void BuildFirst()
    {
        foreach (var type in Managers)
            Inspector.Make(type.Name, null, type, typeof(DontDestroy));
        Inspector.Make(nameof(InitLoadingUI), null, typeof(InitLoadingUI));
        Inspector.ActivateAll();
    }

    static void BuildMenu()
    {
        Inspector.Make(nameof(UIManager), null, typeof(Canvas), typeof(UIManager));
        foreach (var type in MenuManagers)
            Inspector.Make(type.Name, null, type, typeof(DontDestroy));
        Inspector.Make(nameof(PhotonManager), null, typeof(PhotonView), typeof(PhotonManager), typeof(DontDestroy));
        Inspector.ActivateAll();
    }
}
