/*
 * Runs screen navigation for the menus and race UI on one object that is kept across scene loads.
 * Awake gathers the panel references through the helper's out parameters and checks the inspector
 * references, and it must finish before ShowUI, which calls them without null checks. ShowUI
 * updates a three-deep screen history, hides panels through HideAllUI, then enables the set for
 * the requested screen and sets the car preview rotation. HideAllUI reads the already-updated
 * current screen to decide whether the multiplayer frame stays and whether controls are disabled.
 * The time-of-day and car-type getters fall back with a warning, and track icons load from
 * Resources.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using System.Xml.Serialization;
using FSG.Log;
using FSG.Util;

/// <summary>
/// Fields marked HideInInspector are filled in Awake rather than in the inspector; the other public
/// references and sprites must be set in the inspector.
/// </summary>
public class UIManager : FSGSingleton<UIManager>
{
    [HideInInspector] public HomeScreenUI HomeScreenUIInstance;
    [HideInInspector] public TopBarUI TopBarUIInstance;
    [HideInInspector] public BottomBarUI BottomBarUIInstance;
    [HideInInspector] public ScrollableMainMenu ScrollableMainMenuInstance;
    [HideInInspector] public CarSelectionUI CarSelectionUIInstance;
    [HideInInspector] public TrackSelectionUI TrackSelectionUIInstance;
    [HideInInspector] public HotLapsUI HotLapsUIInstance;
    [HideInInspector] public LoadingScreenUI LoadingScreenUIInstance;
    [HideInInspector] public InGameScreenUI InGameScreenUIInstance;
    [HideInInspector] public RaceOptionsUI RaceOptionsUIInstance;
    [HideInInspector] public AppSettingsUI AppSettingsUIInstance;
    [HideInInspector] public EndOfGameUI EndOfGameUIInstance;
    [HideInInspector] public NameEntryUI NameEntryUIInstance;
    [HideInInspector] public VersionErrorUI VersionErrorUIInstance;
    [HideInInspector] public LinkErrorUI LinkErrorUInstance;
    [HideInInspector] public LeaderboardsUI LeaderboardsUInstance;
    [HideInInspector] public MultiplayerUI MultiplayerUIInstance;
    [HideInInspector] public ParallaxUI ParallaxUIInstance;
    [HideInInspector] public CareerUI CareerUIInstance;
    [HideInInspector] public StatisticsUI StatisticsUIInstance;
    [HideInInspector] public PasswordEntryUI PasswordEntryUIInstance;
    [HideInInspector] public MultiPlayerWaitingRoomUI MultiPlayerWaitingRoomUIInstance;
    [HideInInspector] public MultiPlayerPleaseWaitUI MultiPlayerPleaseWaitUIInstance;
    [HideInInspector] public MultiPlayerFiltersUI MultiPlayerFiltersUIInstance;
    [HideInInspector] public MultiPlayerCreateRaceUI MultiPlayerCreateRaceUIInstance;
    [HideInInspector] public MultiPlayerLobbyUI MultiPlayerLobbyUIInstance;
    [HideInInspector] public MultiPlayerBottomBarUI MultiPlayerBottomBarUIInstance;
    [HideInInspector] public PrivateRaceCreationUI PrivateRaceCreationUIInstance;
    [HideInInspector] public GenericWarningUI GenericWarningUIInstance;
    

    /// <summary>
    /// Although public, this canvas is reassigned in Awake through an out argument, so any
    /// inspector value is replaced; only the InGame case turns it on, and HideAllUI turns it off on
    /// every other change.
    /// </summary>
    public Canvas DirtOnScreenCanvas;
    /// <summary>
    /// Not looked up in Awake, so it must come from the inspector; HideAllUI hides it and ShowUI
    /// sets its rotation on every screen change.
    /// </summary>
    public CarRenderTexture CarRenderTextureInstance;
 
    /// <summary>
    /// Returned by the getters below; Awake checks only the non-glow sprites in these groups.
    /// </summary>
    [Header("Input Mode Sprites")]
    public Sprite TiltSteeringSprite;
    public Sprite VirtualWheelSprite;
    public Sprite DirectionalArrowsSprite;

    [Header("Day Time Sprites")]
    public Sprite DayTimeSprite;
    public Sprite DayTimeGlowSprite;
    public Sprite SunsetTimeSprite;
    public Sprite SunsetTimeGlowSprite;
    public Sprite NightTimeSprite;
    public Sprite NightTimeGlowSprite;

    [Header("Car Type Sprites")]
    public Sprite MidgetCarSprite;
    public Sprite WingedCarSprite;
    public Sprite NonWingedCarSprite;
    public Sprite MidgetCarGlowSprite;
    public Sprite WingedCarGlowSprite;
    public Sprite NonWingedCarGlowSprite;

    /// <summary>
    /// Resources folder names; GetSpriteForTrack joins one of them with the track enum name to form
    /// the load path.
    /// </summary>
    private const string TRACK_SELECTION_ICONS_BIG = "TrackSelectionIconsBig";
    private const string TRACK_SELECTION_ICONS_SMALL = "TrackSelectionIconsSmall";
    private const string TRACK_SELECTION_ICONS_TRANSPARENT = "TrackSelectionIconsTransparent";

    /// <summary>
    /// Three-deep history kept only by ShowUI; all three start at None, the enum's first value,
    /// until the first screen is shown.
    /// </summary>
    public UIManager.UIScreen CurrentUIScreen { get; private set; }
    public UIManager.UIScreen PreviousUIScreen { get; private set; }
    public UIManager.UIScreen PrePreviousUIScreen { get; private set; }
    /// <summary>
    /// These four are exactly the screens whose ShowUI cases show the top bar with flags (true,
    /// false, true, false) together with the scrollable menu and the bottom bar.
    /// </summary>
    public bool IsOnScrollableMenu
    {
        get
        {
            return CurrentUIScreen == UIManager.UIScreen.HomeScreen || CurrentUIScreen == UIManager.UIScreen.SinglePlayer || CurrentUIScreen == UIManager.UIScreen.MultiPlayerLobby || CurrentUIScreen == UIManager.UIScreen.CareerScreen;
        }
    }

    public const string DC_PLAYER_APPEND = " - DC";
    
    /// <summary>
    /// Chooses which Resources folder GetSpriteForTrack reads from.
    /// </summary>
    public enum TrackIconType
    {
        Transparent,
        Small,
        Big
    }

    /// <summary>
    /// Declaration order matters: HideAllUI treats every value from MultiPlayerLobby through
    /// PrivateRaceCreation as a multiplayer screen by numeric range, so inserting or moving a
    /// member changes which screens keep the multiplayer frame and bar.
    /// </summary>
    public enum UIScreen
    {
        None,
        HomeScreen,
        Settings,
        InGame,
        CarSelection,
        TrackSelection,
        SinglePlayer,
        MultiPlayerLobby,
        MultiPlayerWaitingRoom,
        MultiPlayerCreateRace,
        MultiPlayerFilter,
        MultiPlayerPasswordEntry,
        MultiPlayerPleaseWait,
        PrivateRaceCreation,
        CareerScreen,
        LoadingScreen,
        RaceOptionsScreen,
        EndOfGame,
        EndOfGameCareer,
        NameEntry,
        VersionError,
        LinkError,
        LeaderboardsScreen,
        AppSettingsScreen,
        StatisticsScreen,
        AFKWarningScreen,
        GenericWarning,
        FailedCareerSeriesWarningScreen,
        BannedWarningScreen,
        ResetCareerModeScreen
    }

    protected override void Awake()
    {
        // The base Awake runs first, before any panel lookup.
        base.Awake();
        
        // Each out argument is assigned by the helper, replacing whatever the field held; ShowUI
        // and HideAllUI call these fields without null checks.
        MonobehaviourHelpers.CheckChildComponentExists(this, out DirtOnScreenCanvas);
        MonobehaviourHelpers.CheckChildComponentExists(this, out HomeScreenUIInstance);
        MonobehaviourHelpers.CheckChildComponentExists(this, out BottomBarUIInstance);
        MonobehaviourHelpers.CheckChildComponentExists(this, out ScrollableMainMenuInstance);
        MonobehaviourHelpers.CheckChildComponentExists(this, out CarSelectionUIInstance);
        MonobehaviourHelpers.CheckChildComponentExists(this, out TrackSelectionUIInstance);
        MonobehaviourHelpers.CheckChildComponentExists(this, out HotLapsUIInstance);
        MonobehaviourHelpers.CheckChildComponentExists(this, out LoadingScreenUIInstance);
        MonobehaviourHelpers.CheckChildComponentExists(this, out InGameScreenUIInstance);
        MonobehaviourHelpers.CheckChildComponentExists(this, out RaceOptionsUIInstance);
        MonobehaviourHelpers.CheckChildComponentExists(this, out EndOfGameUIInstance);
        MonobehaviourHelpers.CheckChildComponentExists(this, out NameEntryUIInstance);
        MonobehaviourHelpers.CheckChildComponentExists(this, out VersionErrorUIInstance);
        MonobehaviourHelpers.CheckChildComponentExists(this, out LinkErrorUInstance);
        MonobehaviourHelpers.CheckChildComponentExists(this, out LeaderboardsUInstance);
        MonobehaviourHelpers.CheckChildComponentExists(this, out MultiplayerUIInstance);
        MonobehaviourHelpers.CheckChildComponentExists(this, out PasswordEntryUIInstance);
        MonobehaviourHelpers.CheckChildComponentExists(this, out CareerUIInstance);
        MonobehaviourHelpers.CheckChildComponentExists(this, out StatisticsUIInstance);
        MonobehaviourHelpers.CheckChildComponentExists(this, out TopBarUIInstance);
        MonobehaviourHelpers.CheckChildComponentExists(this, out AppSettingsUIInstance);
        MonobehaviourHelpers.CheckChildComponentExists(this, out GenericWarningUIInstance);
        MonobehaviourHelpers.CheckChildComponentExists(this, out ParallaxUIInstance);
        MonobehaviourHelpers.CheckChildComponentExists(this, out MultiPlayerWaitingRoomUIInstance);
        MonobehaviourHelpers.CheckChildComponentExists(this, out MultiPlayerPleaseWaitUIInstance);
        MonobehaviourHelpers.CheckChildComponentExists(this, out MultiPlayerFiltersUIInstance);
        MonobehaviourHelpers.CheckChildComponentExists(this, out MultiPlayerCreateRaceUIInstance);
        MonobehaviourHelpers.CheckChildComponentExists(this, out MultiPlayerLobbyUIInstance);
        MonobehaviourHelpers.CheckChildComponentExists(this, out MultiPlayerBottomBarUIInstance);
        MonobehaviourHelpers.CheckChildComponentExists(this, out PrivateRaceCreationUIInstance);
        
        // These references are only checked here, not assigned, so they must already be set in the
        // inspector.
        MonobehaviourHelpers.CheckReferenceSet(this, CarRenderTextureInstance);
        MonobehaviourHelpers.CheckReferenceSet(this, TiltSteeringSprite);
        MonobehaviourHelpers.CheckReferenceSet(this, VirtualWheelSprite);
        MonobehaviourHelpers.CheckReferenceSet(this, DirectionalArrowsSprite);
        MonobehaviourHelpers.CheckReferenceSet(this, DayTimeSprite);
        MonobehaviourHelpers.CheckReferenceSet(this, SunsetTimeSprite);
        MonobehaviourHelpers.CheckReferenceSet(this, NightTimeSprite);
        MonobehaviourHelpers.CheckReferenceSet(this, MidgetCarSprite);
        MonobehaviourHelpers.CheckReferenceSet(this, WingedCarSprite);
        MonobehaviourHelpers.CheckReferenceSet(this, NonWingedCarSprite);

        // Keeps this object and its child panels across scene loads, so the screen history and
        // panel references survive scene changes.
        DontDestroyOnLoad(gameObject);
    }

    /// <summary>
    /// Runs after Awake, so the panel fields are already filled when ShowUI first dereferences
    /// them; from the all-None history this leaves Current = HomeScreen and Previous = None.
    /// </summary>
    public void Start()
    {
        ShowUI(UIScreen.HomeScreen);
        TopBarUIInstance.Show(true, false, true ,false);
    }

    /// <summary>
    /// With no earlier screen, PreviousUIScreen is None, which ShowUI handles only through its
    /// default branch after hiding every panel.
    /// </summary>
    public void ShowPreviousScreen()
    {
        ShowUI(PreviousUIScreen);
    }

    public void ShowUI(UIScreen uiscreen)
    {
        // Asking for the screen already shown does nothing: no history change and no panel
        // refresh.
        if (CurrentUIScreen == uiscreen) return;

        // Going back to the previous screen pops one level instead of pushing. Example: Home, then
        // AppSettings, then NameEntry gives Previous = AppSettings and PrePrevious = Home; showing
        // AppSettings then leaves Previous = Home, so a second back goes Home rather than
        // returning to NameEntry.
        if (uiscreen == PreviousUIScreen)
        {
            PreviousUIScreen = PrePreviousUIScreen;
            // The screen before that is not kept, so the history bottoms out at Home.
            PrePreviousUIScreen = UIScreen.HomeScreen;
            CurrentUIScreen = uiscreen;

            FSGDebug.LogFormat("Setting UI to first layer to avoid cyclic flow. {0}", CurrentUIScreen);
        }
        else
        {
            // Forward move: every entry shifts down one level and the oldest is dropped.
            PrePreviousUIScreen = PreviousUIScreen;
            PreviousUIScreen = CurrentUIScreen;
            CurrentUIScreen = uiscreen;
        }

        // Called after the history update because HideAllUI tests CurrentUIScreen; called before,
        // it would judge the multiplayer range and the controls against the screen being left.
        HideAllUI();

        FSGDebug.LogFormat("Showing UI: {0}", uiscreen);
        // A case enables only what it names; a case that omits the bottom bar, as EndOfGame does,
        // leaves it as the previous screen had it, since HideAllUI does not touch it.
        switch (uiscreen)
        {
            case UIScreen.HomeScreen:
                TopBarUIInstance.Show(true, false, true, false);
                CarRenderTextureInstance.Show(true);                
                ScrollableMainMenuInstance.Show(true);
                HomeScreenUIInstance.Show(true);
                BottomBarUIInstance.Show(true);
                ParallaxUIInstance.Show(true);
                // Only the Home case resets the scrollable menu, and it does so after the menu is
                // shown.
                ScrollableMainMenuInstance.SetScrollableMenu(GameConstants.ScrollableMenu.HomeScreen, true);
                break;
            case UIScreen.SinglePlayer:
                TopBarUIInstance.Show(true, false, true, false);
                ParallaxUIInstance.Show(true);
                CarRenderTextureInstance.Show(true);
                ScrollableMainMenuInstance.Show(true);
                HomeScreenUIInstance.Show(false);
                BottomBarUIInstance.Show(true);
                HotLapsUIInstance.Show(true);
                break;
            case UIScreen.CarSelection:
                TopBarUIInstance.Show(false, false, false, false);
                CarRenderTextureInstance.Show(true);                
                ScrollableMainMenuInstance.Show(true);
                CarSelectionUIInstance.Show(true);
                BottomBarUIInstance.Show(false);
                ParallaxUIInstance.Show(true);
                break;
            case UIScreen.TrackSelection:
                TopBarUIInstance.Show(false, false, false, false);
                ScrollableMainMenuInstance.Show(true);                
                TrackSelectionUIInstance.Show(true);
                BottomBarUIInstance.Show(false);
                ParallaxUIInstance.Show(true);
                break;
            case UIScreen.LoadingScreen:
                TopBarUIInstance.Show(false, false, false, false);
                BottomBarUIInstance.Show(false);
                LoadingScreenUIInstance.Show(true);
                break;
            case UIScreen.InGame:
                TopBarUIInstance.Show(false, false, false, false);
                HomeScreenUIInstance.Show(false);
                LoadingScreenUIInstance.Show(false);
                BottomBarUIInstance.Show(false);
                InGameScreenUIInstance.Show(true);
                ScrollableMainMenuInstance.Show(false);                
                // The only case that turns this canvas on.
                DirtOnScreenCanvas.gameObject.SetActive(true);
                break;
            case UIScreen.RaceOptionsScreen:
                //Show top bar options when game paused
                if (ApplicationManager.Instance.IsPaused)
                {
                    // The fourth flag is false when the last race mode was multiplayer: a paused
                    // career race passes true, a paused multiplayer race false.
                    TopBarUIInstance.Show(true, true, false, PlayerPreferencesManager.Instance.Prefs.Settings.LastRaceMode != GameConstants.RaceType.MultiPlayer);
                }
                else
                {
                    TopBarUIInstance.Show(false, false, false, false);                    
                }
                                
                BottomBarUIInstance.Show(false);              
                RaceOptionsUIInstance.Show(true);
                ParallaxUIInstance.Show(true);
                break;
            case UIScreen.EndOfGame:
                TopBarUIInstance.Show(false, false, false, false);
                EndOfGameUIInstance.Show(true);
                CarRenderTextureInstance.Show(true);
                break;
            case UIScreen.EndOfGameCareer:
                TopBarUIInstance.Show(false, false, false, false);
                HomeScreenUIInstance.Show(false);
                BottomBarUIInstance.Show(false);
                // The second flag is true only here; the CareerScreen case and HideAllUI pass
                // false.
                CareerUIInstance.Show(true, true);
                CarRenderTextureInstance.Show(true);
                break;
            case UIScreen.CareerScreen:
                TopBarUIInstance.Show(true, false, true, false);
                ParallaxUIInstance.Show(true);
                ScrollableMainMenuInstance.Show(true);
                HomeScreenUIInstance.Show(false);
                BottomBarUIInstance.Show(true);
                CareerUIInstance.Show(true, false);
                break;
            case UIScreen.NameEntry:
                TopBarUIInstance.Show(false, false, false, false);
                NameEntryUIInstance.Show(true);
                ParallaxUIInstance.Show(true);
                BottomBarUIInstance.Show(true);
                // PreviousUIScreen is already updated here, so after a forward move it names the
                // screen just left; the settings panel stays visible only when name entry was
                // opened from AppSettingsScreen.
                AppSettingsUIInstance.Show(PreviousUIScreen == UIScreen.AppSettingsScreen);
                break;
            case UIScreen.MultiPlayerPasswordEntry:
                TopBarUIInstance.Show(false, false, false, false);
                PasswordEntryUIInstance.Show(true);
                ParallaxUIInstance.Show(true);                
                break;
            case UIScreen.VersionError:
                TopBarUIInstance.Show(false, false, false, false);
                VersionErrorUIInstance.Show(true);
                break;
            case UIScreen.LinkError:
                TopBarUIInstance.Show(false, false, false, false);
                LinkErrorUInstance.Show(true);
                ParallaxUIInstance.Show(true);
                break;
            case UIScreen.StatisticsScreen:
                TopBarUIInstance.Show(false, false, false, false);
                ParallaxUIInstance.Show(true);
                CarRenderTextureInstance.Show(true);
                StatisticsUIInstance.Show(true);
                break;
            case UIScreen.LeaderboardsScreen:
                TopBarUIInstance.Show(false, false, false, false);
                ParallaxUIInstance.Show(true);
                LeaderboardsUInstance.Show(true);
                break;
            case UIScreen.AppSettingsScreen:
                TopBarUIInstance.Show(false, false, false, false);
                ParallaxUIInstance.Show(true);
                BottomBarUIInstance.Show(true);
                AppSettingsUIInstance.Show(true);
                break;
            case UIScreen.MultiPlayerWaitingRoom:
                ParallaxUIInstance.Show(true);
                MultiPlayerWaitingRoomUIInstance.Show(true);
                // Hidden explicitly because HideAllUI keeps the multiplayer bar within the
                // multiplayer range, and this screen sits inside it.
                MultiPlayerBottomBarUIInstance.Show(false);
                TopBarUIInstance.Show(false, false, false, false);
                BottomBarUIInstance.Show(false);
                break;
            case UIScreen.MultiPlayerPleaseWait:
                TopBarUIInstance.Show(false, false, false, false);
                ParallaxUIInstance.Show(true);
                BottomBarUIInstance.Show(false);
                MultiPlayerBottomBarUIInstance.Show(false);
                MultiPlayerPleaseWaitUIInstance.Show(true);
                break;
            case UIScreen.MultiPlayerFilter:
                ParallaxUIInstance.Show(true);
                BottomBarUIInstance.Show(true);
                MultiPlayerFiltersUIInstance.Show(true);
                MultiPlayerBottomBarUIInstance.Show(true);
                // The bar state is set after Show; the Lobby, CreateRace and PrivateRaceCreation
                // cases do the same with their own state.
                MultiPlayerBottomBarUIInstance.CurrentState = MultiPlayerBarElement.MultiPlayerBarAction.ShowFilters;
                break;
            case UIScreen.MultiPlayerCreateRace:
                ParallaxUIInstance.Show(true);
                BottomBarUIInstance.Show(true);
                MultiPlayerCreateRaceUIInstance.Show(true);
                MultiPlayerBottomBarUIInstance.Show(true);
                MultiPlayerBottomBarUIInstance.CurrentState = MultiPlayerBarElement.MultiPlayerBarAction.ShowCreate;
                break;
            case UIScreen.MultiPlayerLobby:
                TopBarUIInstance.Show(true, false, true, false);                
                BottomBarUIInstance.Show(true);
                MultiplayerUIInstance.Show(true);
                HomeScreenUIInstance.Show(false);
                ScrollableMainMenuInstance.Show(true);
                ParallaxUIInstance.Show(true);
                MultiPlayerLobbyUIInstance.Show(true);
                MultiPlayerBottomBarUIInstance.Show(true);
                MultiPlayerBottomBarUIInstance.CurrentState = MultiPlayerBarElement.MultiPlayerBarAction.ShowLobby;
                break;
            case UIScreen.PrivateRaceCreation:
                ParallaxUIInstance.Show(true);
                BottomBarUIInstance.Show(true);                
                MultiPlayerCreateRaceUIInstance.Show(true);
                MultiPlayerBottomBarUIInstance.Show(true);
                // Builds on the create-race panel and the ShowCreate bar state, adding the private
                // panel on top.
                PrivateRaceCreationUIInstance.Show(true);
                MultiPlayerBottomBarUIInstance.CurrentState = MultiPlayerBarElement.MultiPlayerBarAction.ShowCreate;
                break;
            case UIScreen.AFKWarningScreen:
                // HideAllUI calls ShowAFK(false) on every change, so this view lasts only until
                // the next ShowUI.
                GenericWarningUIInstance.ShowAFK(true);
                ParallaxUIInstance.Show(true);
                break;
            case UIScreen.GenericWarning:
                GenericWarningUIInstance.ShowGenericWarning();
                ParallaxUIInstance.Show(true);
                break;
            case UIManager.UIScreen.FailedCareerSeriesWarningScreen:
                GenericWarningUIInstance.ShowFailedCareerSeries();
                ParallaxUIInstance.Show(true);
                break;
            case UIManager.UIScreen.BannedWarningScreen:
                GenericWarningUIInstance.ShowBannedScreen();
                ParallaxUIInstance.Show(true);
                break;
            case UIManager.UIScreen.ResetCareerModeScreen:
                GenericWarningUIInstance.ShowResetCareerModeScreen();
                ParallaxUIInstance.Show(true);
                break;
            default:
                // Screens without a case, such as Settings and None, have still updated the
                // history and hidden all panels before reaching this log.
                FSGDebug.LogErrorFormat("No support for screen: {0}", uiscreen);
                break;
        }

        // Runs for every requested screen, the default branch included.
        CarRenderTextureInstance.SetCarRotationForScreen(uiscreen);
    }

    /// <summary>
    /// Any LastRaceMode other than MultiPlayer or Career falls to the single-player screen.
    /// </summary>
    public void OnHomeButtonPress()
    {
        if (PlayerPreferencesManager.Instance.Prefs.Settings.LastRaceMode == GameConstants.RaceType.MultiPlayer)
        {
            ShowUI(UIScreen.MultiPlayerLobby);            
        }
        else if (PlayerPreferencesManager.Instance.Prefs.Settings.LastRaceMode == GameConstants.RaceType.Career)
        {
            ShowUI(UIScreen.CareerScreen);
        }
        else
        {
            ShowUI(UIScreen.SinglePlayer);
        }
    }

    /// <summary>
    /// Returns the glow variant only when glow is true and dayTime matches a case.
    /// </summary>
    public Sprite GetPreferredDayTimeSprite(GameConstants.DayNight dayTime, bool glow = false)
    {
        switch (dayTime)
        {
            case GameConstants.DayNight.Day:
                return glow ? DayTimeGlowSprite : DayTimeSprite;
            case GameConstants.DayNight.SunSet:
                return glow ? SunsetTimeGlowSprite : SunsetTimeSprite;
            case GameConstants.DayNight.Night:
                return glow ? NightTimeGlowSprite : NightTimeSprite;
        }

        // Unmatched values return the plain day sprite, even when glow was asked for.
        FSGDebug.LogWarningFormat("No day time sprite for {0}", dayTime);

        return DayTimeSprite;
    }

    /// <summary>
    /// Returns the glow variant only when glowVersion is true and the type matches a case.
    /// </summary>
    public Sprite GetSpriteForCarType(GameConstants.CarTypes carTypes, bool glowVersion = false)
    {
        switch (carTypes)
        {
            case GameConstants.CarTypes.WingedCar:
                return glowVersion ? WingedCarGlowSprite : WingedCarSprite;
            case GameConstants.CarTypes.NonWingedCar:
                return glowVersion ? NonWingedCarGlowSprite : NonWingedCarSprite;
            case GameConstants.CarTypes.MidgetCar:
                return glowVersion ? MidgetCarGlowSprite : MidgetCarSprite;
        }

        // Unmatched types return the plain winged sprite, even when the glow version was asked
        // for.
        FSGDebug.LogWarningFormat("No car sprite for {0}", carTypes);
        return WingedCarSprite;
    }

    /// <summary>
    /// Loads from Resources on every call, with no caching and no warning; Resources.Load returns
    /// null when nothing is found at the path.
    /// </summary>
    public Sprite GetSpriteForTrack(GameConstants.Tracks trackName, TrackIconType iconType = TrackIconType.Transparent)
    {
        string path = string.Empty;
        switch (iconType)
        {
            case TrackIconType.Transparent:
                // The enum's name forms the file name, e.g. Small gives
                // "TrackSelectionIconsSmall/" followed by the track's name, so renaming a Tracks
                // member requires renaming its icon assets.
                path =  $"{TRACK_SELECTION_ICONS_TRANSPARENT}/{trackName}";
                break;
            case TrackIconType.Small:
                path =  $"{TRACK_SELECTION_ICONS_SMALL}/{trackName}";
                break;
            case TrackIconType.Big:
                path =  $"{TRACK_SELECTION_ICONS_BIG}/{trackName}";
                break;
        }        

        return Resources.Load<Sprite>(path);
    }

    /// <summary>
    /// Turns off every panel a case might enable. The top bar and the bottom bar are not hidden
    /// here, so each case sets them itself; the multiplayer bar is hidden on leaving the
    /// multiplayer screens.
    /// </summary>
    private void HideAllUI()
    {   
        // Runs after ShowUI has set CurrentUIScreen, so the checks at the end see the screen being
        // opened, not the one being left.
        GenericWarningUIInstance.ShowAFK(false);     
        CarRenderTextureInstance.Show(false);
        HotLapsUIInstance.Show(false);
        HomeScreenUIInstance.Show(false);       
        CarSelectionUIInstance.Show(false);        
        TrackSelectionUIInstance.Show(false);        
        LoadingScreenUIInstance.Show(false);
        InGameScreenUIInstance.Show(false);
        RaceOptionsUIInstance.Show(false);        
        EndOfGameUIInstance.Show(false);        
        NameEntryUIInstance.Show(false);
        LeaderboardsUInstance.Show(false);
        ParallaxUIInstance.Show(false);
        CareerUIInstance.Show(false, false);
        AppSettingsUIInstance.Show(false);
        StatisticsUIInstance.Show(false);
        PasswordEntryUIInstance.Show(false);
        MultiPlayerWaitingRoomUIInstance.Show(false);
        MultiPlayerPleaseWaitUIInstance.Show(false);
        MultiPlayerFiltersUIInstance.Show(false);
        MultiPlayerCreateRaceUIInstance.Show(false);
        MultiPlayerLobbyUIInstance.Show(false);
        PrivateRaceCreationUIInstance.Show(false);
        DirtOnScreenCanvas.gameObject.SetActive(false);
        LinkErrorUInstance.Show(false);

        // The multiplayer frame and its bar stay up only while moving between the multiplayer screens.
        if (CurrentUIScreen < UIScreen.MultiPlayerLobby || CurrentUIScreen > UIScreen.PrivateRaceCreation)
        {
            // Example: moving from MultiPlayerLobby to MultiPlayerFilter leaves the frame and bar
            // up, while moving to HomeScreen hides both.
            MultiplayerUIInstance.Show(false);
            MultiPlayerBottomBarUIInstance.Show(false);
        }

        // On every screen except InGame, CF2FSGManager is called with DisableAllControls(true); on
        // InGame this step is skipped.
        if (CurrentUIScreen != UIScreen.InGame)
        {
            CF2FSGManager.Instance.DisableAllControls(true);
        }

    }

}
