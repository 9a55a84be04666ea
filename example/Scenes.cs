/*
 * Describes the game's scenes for Inspector and SceneManager. Register clears Inspector's setup
 * and array-length tables, then fills them along with the companion components, the types shown at
 * start and the per-type setup delegates. It also lets MenuParts, ServiceParts and
 * MultiplayerParts add their own entries. Finally it registers one builder per scene name.
 * BuildFirst and BuildMenu create the objects with Inspector.Make and end with
 * Inspector.ActivateAll. SetUpCareer and SetUpLeaderboards rearrange a built screen's parts into
 * the layout its code expects.
 */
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
        // Clearing first means a second call to Register starts these two tables from empty rather
        // than keeping old entries.
        Inspector.Setups.Clear();
        Inspector.ArrayLengths.Clear();
        Inspector.ShownAtStart.UnionWith(new[] { typeof(InitLoadingUI), typeof(HomeScreenUI), typeof(HotLapsUI), typeof(CareerUI), typeof(BottomBarUI) });
        Inspector.Companions[typeof(TrackerOHD)] = new[] { typeof(CanvasGroup) };
        // The career map gets one element per career stage, so SetUpCareer's loop over those
        // elements never indexes past GameConstants.CareerStage.
        foreach (var (field, length) in new[] {
            ("CareerUI.CareerPositionElements", 9), ("CareerUI.CareerMapRaceElements", GameConstants.CareerStage.Length),
            ("EndOfGameUI.HotLapsResultElements", 10), ("EndOfGameUI.SinglePlayerResultElements", 10),
            ("EndOfGameUI.MultiPlayerResultElements", GameConstants.MULTIPLAYER_DEFAULT_PLAYER_COUNT), ("InGameScreenUI.InGamePositionElements", 8),
            ("InGameScreenUI.CountdownSprites", 3), ("RaceOptionsUI.InputControlModes", GameConstants.CONTROLMODE_LENGTH), ("TrackerOHD.ArrowWingsRectTransforms", 2) })
            Inspector.ArrayLengths[field] = length;
        Inspector.Companions[typeof(CareerRankingUIElement)] = new[] { typeof(UnityEngine.UI.Image) };
        Inspector.Companions[typeof(CareerMapRaceElement)] = new[] { typeof(Animator) };
        Inspector.Setups[typeof(CareerUI)] = c => SetUpCareer((CareerUI)c);
        Inspector.Setups[typeof(CareerRankingUIElement)] = c => ((CareerRankingUIElement)c).DriverNameText.gameObject.AddComponent<UnityEngine.UI.Outline>();
        Inspector.Setups[typeof(LeaderboardsUI)] = c => SetUpLeaderboards((LeaderboardsUI)c);
        // The other part tables are registered after the clears above, so those clears never
        // remove their entries.
        MenuParts.Register();
        ServiceParts.Register();
        MultiplayerParts.Register();
        SceneManager.RegisterScene(First, BuildFirst);
        SceneManager.RegisterScene(GameConstants.BOOTSTRAP_SCENE, BuildMenu);
        // The empty backdrop scene gets a builder that creates nothing.
        SceneManager.RegisterScene(GameConstants.EMPTY_SCENE, () => { });
        RaceScene.Register();
    }

    /// <summary>The career screen as its prefab holds it: standings rows in the layout group, a map pin per career track, the celebration hidden.</summary>
    static void SetUpCareer(CareerUI career)
    {
        // Each standings row is moved under the vertical layout group so the group arranges the
        // rows.
        foreach (var row in career.CareerPositionElements)
            row.transform.SetParent(career.CareerRankingsVerticalLayoutGroup.transform);
        // Element i gets career stage i, so the map pins follow the stage order.
        for (int i = 0; i < career.CareerMapRaceElements.Length; i++)
            career.CareerMapRaceElements[i].CareerTrack = GameConstants.CareerStage[i];
        // The close button goes inside the celebration object so that hiding the celebration hides
        // the button too.
        career.CompletedCareerCloseButton.transform.SetParent(career.CompletedCareerSeriesGo.transform);
        career.CompletedCareerSeriesGo.SetActive(false);
        career.FireworksParentGo.SetActive(false);
    }

    /// <summary>The leaderboards prefab: the track picker holds the car toggles and the track grid; the board holds the
    /// rows, their texts and the player's own row; the row and button templates the code copies are kept hidden.</summary>
    static void SetUpLeaderboards(LeaderboardsUI board)
    {
        // Every value of Tracks is treated as a track that has a leaderboard.
        board.TracksWithLeaderboards = (GameConstants.Tracks[])Enum.GetValues(typeof(GameConstants.Tracks));
        foreach (var part in new Component[] { board.CloseButtonMainScreen, board.ScrollViewContent.transform, board.CarToggleGroup })
            part.transform.SetParent(board.TrackSelectionGameObject.transform);
        foreach (GameConstants.CarTypes car in Enum.GetValues(typeof(GameConstants.CarTypes)))
        {
            // One toggle per CarTypes value is made, named after that value, with a CarTag that
            // records which car it stands for.
            var toggle = Inspector.Make(car.ToString(), board.CarToggleGroup.transform, typeof(UnityEngine.UI.Toggle), typeof(CarTag)).GetComponent<UnityEngine.UI.Toggle>();
            toggle.GetComponent<CarTag>().Car = car;
            toggle.group = board.CarToggleGroup;
            // Only the car whose value is 0 starts switched on, so the toggle group opens with
            // exactly one selection.
            toggle.isOn = car == 0;
        }
        // The player's own row sits on the board itself, outside the scrolling list.
        board.PlayerStaticEntry = Inspector.Make("PlayerStaticEntry", board.LeaderboardDisplayGameObject.transform, typeof(LeaderboardEntryUI)).GetComponent<LeaderboardEntryUI>();
        foreach (var part in new Component[] { board.CloseButtonContentScreen, board.CarText, board.TrackImage, board.LeaderboardScrollView, board.LoadingText.transform, board.NoLeaderboardText.transform })
            part.transform.SetParent(board.LeaderboardDisplayGameObject.transform);
        // The rows' content goes inside the scroll view so that it scrolls.
        board.LeaderboardContent.transform.SetParent(board.LeaderboardScrollView);
        board.LoadingText.AddComponent<UnityEngine.UI.Text>().text = "Loading...";
        board.NoLeaderboardText.AddComponent<UnityEngine.UI.Text>().text = "No times on this leaderboard yet";
        // The inactive Templates object keeps the button and row templates under the board but
        // never shown; the code copies them from there.
        var templates = new GameObject("Templates").transform;
        templates.SetParent(board.transform);
        templates.gameObject.SetActive(false);
        board.TrackItemButton.transform.SetParent(templates);
        board.LeaderboardEntryTemplate.transform.SetParent(templates);
    }

    static void BuildFirst()
    {
        // Each manager gets its own object, named after its type, carrying DontDestroy.
        foreach (var type in Managers)
            Inspector.Make(type.Name, null, type, typeof(DontDestroy));
        // The loading screen is made without DontDestroy, unlike the managers.
        Inspector.Make(nameof(InitLoadingUI), null, typeof(InitLoadingUI));
        Inspector.ActivateAll();
    }

    static void BuildMenu()
    {
        // The Canvas goes on the same object as UIManager.
        Inspector.Make(nameof(UIManager), null, typeof(Canvas), typeof(UIManager));
        foreach (var type in MenuManagers)
            Inspector.Make(type.Name, null, type, typeof(DontDestroy));
        // PhotonView is added before PhotonManager on the same object, which is also kept with
        // DontDestroy.
        Inspector.Make(nameof(PhotonManager), null, typeof(PhotonView), typeof(PhotonManager), typeof(DontDestroy));
        Inspector.ActivateAll();
    }
}
