/*
 * Runs the race setup menu screen. It shows the saved track, day or night choice, control mode,
 * sensitivity, player name, AI and lap settings from PlayerPreferencesManager, and sends its four
 * buttons to other screens or to race loading. Show switches visibility and refreshes the visuals.
 * SetFocus makes this screen InputManager's active handler, so OnInputCommand receives direction,
 * submit and escape commands. Those commands move a selection among the buttons through
 * CurrentlySelectedObject, and Down from the start button or Escape hands focus to the bottom bar.
 * Starting a race picks the race type from the saved AI count before the race scene loads.
 */
using FSG.Util;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class HotLapsUI : UIScreen, InputManager.IInputHandler
{

	/// <summary>
	/// This is the default selection each time the screen gains focus, and RefreshVisuals rewrites
	/// its label to match the AI count.
	/// </summary>
	public Button StartRaceButton;
    public Text StartRaceButtonText;
	
    #region Car Selection Area

    [Header("Car Selection Area")]
    public Button CarSelectionButton;

    #endregion

    #region Track Options Area
    [Header("Track Area")]    
    public Image PreferredTrackImage;               // Image of the track
    /// <summary>
    /// Both images show the last-played day or night choice: RefreshVisuals fills this one with the
    /// false variant of GetPreferredDayTimeSprite and the next one with the true variant.
    /// </summary>
    public Image PreferredRaceTimeImage;
    public Image PreferredRaceTimeImage2;
    public Button TrackSelectionButton;             // For selecting the tracks
    #endregion    

    #region Race Options Area
    [Header("Race Options Area")]

    public Text PlayerNameText;
    public Text PreferredInputModeText;             // Text of input mode
    public Image PreferredInputModeImage;           // Image  of input mode   
    public Button RaceSettingsSelectionButton;

    /// <summary>
    /// Shows the sensitivity of the preferred control mode only, formatted to one decimal place.
    /// </summary>
    public Text PreferredInputModeSensitivityText;  // Text of input mode sensitivity    

    /// <summary>
    /// When the saved AI quantity is zero, both AI texts show " - " instead of values.
    /// </summary>
    public Text AILevelText;
    public Text AIQuantityText;

    public Text CurrentLapCountText;

    #endregion

    /// <summary>
    /// Backing field for the keyboard-navigation selection; it stays null until SetFocus(true)
    /// first assigns the start button.
    /// </summary>
    private Button _currentlySelectedObject;
    private Button CurrentlySelectedObject
    {
        get
        {
            return _currentlySelectedObject;
        }
        // Assigning a button also moves Unity's selection highlight, but only under keyboard
        // controls; otherwise only the field changes and no Unity selection follows.
        set
        {
            _currentlySelectedObject = value;

            if ( FSGSingleton<InputManager>.Instance.KeyboardControls )
            {
                _currentlySelectedObject.Select();
            }
        }
    }
 
    /// <summary>
    /// Runs CheckReferenceSet on every inspector reference that the listeners and RefreshVisuals
    /// use later.
    /// </summary>
    private void Awake()
    {
		this.CheckReferenceSet( StartRaceButton );
        this.CheckReferenceSet( StartRaceButtonText );
 
        this.CheckReferenceSet( CarSelectionButton );

        this.CheckReferenceSet( PreferredTrackImage );
        this.CheckReferenceSet( PreferredRaceTimeImage );
        this.CheckReferenceSet( PreferredRaceTimeImage2 );
        this.CheckReferenceSet( TrackSelectionButton );

        this.CheckReferenceSet( PlayerNameText );
        this.CheckReferenceSet( PreferredInputModeText );
        this.CheckReferenceSet( PreferredInputModeImage );
        this.CheckReferenceSet( RaceSettingsSelectionButton );
        this.CheckReferenceSet(PreferredInputModeSensitivityText);

        this.CheckReferenceSet( AILevelText );
        this.CheckReferenceSet( AIQuantityText );

        this.CheckReferenceSet( CurrentLapCountText );
    }

	private void Start ()
	{
        // Setup parent object & sibling index
        transform.SetParent( FSGSingleton<UIManager>.Instance.ScrollableMainMenuInstance.MainBackgroundButton.transform );
        // Index 0 puts the screen first among MainBackgroundButton's children, so Unity UI draws
        // it before and beneath its later siblings.
        transform.SetSiblingIndex( 0 );
    }

    /// <summary>
    /// Listeners are added here and removed in OnDisable, so disabling and re-enabling the object
    /// never stacks a second copy of any click handler.
    /// </summary>
    private void OnEnable()
	{
        StartRaceButton.onClick.AddListener( OnStartRaceButtonClick );
        CarSelectionButton.onClick.AddListener( OnCarSelectionButtonClick );
        TrackSelectionButton.onClick.AddListener( OnTrackSelectionButtonClick );
        RaceSettingsSelectionButton.onClick.AddListener( OnRaceOptionsButtonClick );
	}

    private void OnDisable()
    {
        StartRaceButton.onClick.RemoveListener( OnStartRaceButtonClick );
        CarSelectionButton.onClick.RemoveListener( OnCarSelectionButtonClick );
        TrackSelectionButton.onClick.RemoveListener( OnTrackSelectionButtonClick );
        RaceSettingsSelectionButton.onClick.RemoveListener( OnRaceOptionsButtonClick );
    }

    #region UI Screen

    /// <summary>
    /// Returns early when the state is unchanged, so visuals refresh only on a real switch. Showing
    /// does not take input focus, so SetFocus(true) must be called for that, while hiding drops
    /// focus.
    /// </summary>
    public void Show( bool state )
    {
        if ( IsShowing == state )
        {
            return;
        }

        IsShowing = state;

        RefreshVisuals();

        if ( IsShowing == false )
        {
            SetFocus( false );
        }
    }

    /// <summary>
    /// Losing focus only clears the EventSystem selection and leaves
    /// InputManager.CurrentActiveInputHandler as it was.
    /// </summary>
    public void SetFocus( bool state )
    {
        // State = true we can accept input, state = false we ignore input
        if ( state )
        {            
            // The handler is registered before the selection is set, so later commands reach this
            // screen with the start button already selected.
            FSGSingleton<InputManager>.Instance.CurrentActiveInputHandler = this;
            CurrentlySelectedObject = StartRaceButton;
        }
        else
        {
            EventSystem.current.SetSelectedGameObject( null );
        }
    }

    public void OnInputCommand( InputManager.Command command )
    {
        // All commands are ignored unless keyboard controls are active, which matches the setter
        // that only moves Unity's highlight in that mode.
        if ( FSGSingleton<InputManager>.Instance.KeyboardControls == false )
            return;

        if ( command == InputManager.Command.Left )
        {
            HandleLeftInput();
        }
        else if ( command == InputManager.Command.Right )
        {
            HandleRightInput();
        }
        else if ( command == InputManager.Command.Up )
        {
            HandleUpInput();
        }
        else if ( command == InputManager.Command.Down )
        {
            HandleDownInput();
        }
        else if ( command == InputManager.Command.Submit )
        {
            HandleSubmitInput();
        }
        else if ( command == InputManager.Command.Escape )
        {
            HandleEscapeInput();
        }
    }

    public GameObject GetSelectedGameObject()
    {
        // Returns null before the screen has first taken focus, because the selection is still
        // unset then.
        return CurrentlySelectedObject == null ? null : CurrentlySelectedObject.gameObject;
    }
    #endregion    

    private void OnCarSelectionButtonClick()
    {
        FSGSingleton<UIManager>.Instance.ShowUI( UIManager.UIScreen.CarSelection );
        FSGSingleton<AudioManager>.Instance.PlaySound( SoundNames.click );
    }

    private void OnTrackSelectionButtonClick()
    {
        FSGSingleton<UIManager>.Instance.ShowUI( UIManager.UIScreen.TrackSelection );
        FSGSingleton<AudioManager>.Instance.PlaySound( SoundNames.click );
    }

    private void OnRaceOptionsButtonClick()
    {
        FSGSingleton<UIManager>.Instance.ShowUI( UIManager.UIScreen.RaceOptionsScreen );
        FSGSingleton<AudioManager>.Instance.PlaySound(SoundNames.click);
    }

    private void OnStartRaceButtonClick()
    {
        // Changing the RaceMode depending upon the aiQuantity
        int aiQuantity = FSGSingleton<PlayerPreferencesManager>.Instance.Prefs.Tracks.AIQuantity;
        // The current AI count is stored again through the manager's setter before the race type
        // is chosen from it.
        FSGSingleton<PlayerPreferencesManager>.Instance.SetAIQuantity( aiQuantity );

        // Any opponent count above zero gives SinglePlayer, whatever the count; for example, 3 AI
        // still maps to SinglePlayer and 0 maps to HotLaps.
        GameConstants.RaceType raceMode = aiQuantity > 0 ? GameConstants.RaceType.SinglePlayer : GameConstants.RaceType.HotLaps;
        FSGSingleton<PlayerPreferencesManager>.Instance.SetRaceMode( raceMode );

        // Shows the loading screen first, then starts the scene load, then plays the select sound.
        FSGSingleton<UIManager>.Instance.ShowUI( UIManager.UIScreen.LoadingScreen );
        FSGSingleton<ApplicationManager>.Instance.LoadSceneToStartRace();
        FSGSingleton<AudioManager>.Instance.PlaySound( SoundNames.select );    
    }

    /// <summary>
    /// Buttons form a row of car, track and race settings, with start below track. Left from track
    /// or start goes to car, and from race settings goes to track. On car, Left does nothing and
    /// plays no sound.
    /// </summary>
    private void HandleLeftInput()
    {
        if ( CurrentlySelectedObject == TrackSelectionButton || CurrentlySelectedObject == StartRaceButton )
        {
            CurrentlySelectedObject = CarSelectionButton;
            FSGSingleton<AudioManager>.Instance.PlaySound( SoundNames.select );
        }
        else if ( CurrentlySelectedObject == RaceSettingsSelectionButton )
        {
            CurrentlySelectedObject = TrackSelectionButton;
            FSGSingleton<AudioManager>.Instance.PlaySound( SoundNames.select );
        }
    }

    /// <summary>
    /// Right from track or start goes to race settings, and from car goes to track. On race
    /// settings, Right does nothing.
    /// </summary>
    private void HandleRightInput()
    {
        if ( CurrentlySelectedObject == TrackSelectionButton || CurrentlySelectedObject == StartRaceButton )
        {
            CurrentlySelectedObject = RaceSettingsSelectionButton;
            FSGSingleton<AudioManager>.Instance.PlaySound( SoundNames.select );
        }
        else if ( CurrentlySelectedObject == CarSelectionButton )
        {
            CurrentlySelectedObject = TrackSelectionButton;
            FSGSingleton<AudioManager>.Instance.PlaySound( SoundNames.select );
        }
    }

    /// <summary>
    /// Only start moves up, to the track button; Up from the top row has no effect.
    /// </summary>
    private void HandleUpInput()
    {
        if ( CurrentlySelectedObject == StartRaceButton )
        {
            CurrentlySelectedObject = TrackSelectionButton;
            FSGSingleton<AudioManager>.Instance.PlaySound( SoundNames.select );
        }
    }

    /// <summary>
    /// From start, Down leaves this screen for the bottom bar; from any top-row button it returns
    /// to start.
    /// </summary>
    private void HandleDownInput()
    {
        if ( CurrentlySelectedObject == StartRaceButton )
        {
            SetFocus( false );
            FSGSingleton<UIManager>.Instance.BottomBarUIInstance.SetFocus( true );
            FSGSingleton<AudioManager>.Instance.PlaySound( SoundNames.select );
        }
        else
        {
            CurrentlySelectedObject = StartRaceButton;
            FSGSingleton<AudioManager>.Instance.PlaySound( SoundNames.select );
        }
    }

    private void HandleSubmitInput()
    {
        // Fires the selected button's onClick as a click would, so the matching handler plays its
        // own sound; nothing extra plays here.
        _currentlySelectedObject.onClick.Invoke();
    }

    private void HandleEscapeInput()
    {
        // Hands focus to the bottom bar just as Down from start does, but plays the close sound
        // instead of select.
        SetFocus( false );
        FSGSingleton<UIManager>.Instance.BottomBarUIInstance.SetFocus( true );
        FSGSingleton<AudioManager>.Instance.PlaySound( SoundNames.close );
    }

    /// <summary>
    /// Reads preferences only when Show actually switches state, so settings changed on another
    /// screen appear the next time this screen is hidden and shown again.
    /// </summary>
    private void RefreshVisuals()
    {
        // Preferred track info        
        PreferredTrackImage.sprite = FSGSingleton<UIManager>.Instance.GetSpriteForTrack( FSGSingleton<PlayerPreferencesManager>.Instance.Prefs.Tracks.LastPlayedTrack, UIManager.TrackIconType.Big );
        PreferredRaceTimeImage.sprite = FSGSingleton<UIManager>.Instance.GetPreferredDayTimeSprite( FSGSingleton<PlayerPreferencesManager>.Instance.Prefs.Tracks.LastPlayedTrackDayNight, false ); // Day / night icon
        PreferredRaceTimeImage2.sprite = FSGSingleton<UIManager>.Instance.GetPreferredDayTimeSprite( FSGSingleton<PlayerPreferencesManager>.Instance.Prefs.Tracks.LastPlayedTrackDayNight, true ); // Day / night icon
        
        // Preferred race setting info
        switch (FSGSingleton<PlayerPreferencesManager>.Instance.Prefs.Settings.PreferedControlMode)
        {
            // Only these three modes set the icon, and any other ControlMode value keeps whatever
            // sprite the image already had.
            case GameConstants.ControlMode.TiltSteering:
                PreferredInputModeImage.sprite = FSGSingleton<UIManager>.Instance.TiltSteeringSprite;                           // Input mode
                break;
            case GameConstants.ControlMode.VirtualWheel:
                PreferredInputModeImage.sprite = FSGSingleton<UIManager>.Instance.VirtualWheelSprite;                           // Input mode
                break;
            case GameConstants.ControlMode.DirectionalArrows:
                PreferredInputModeImage.sprite = FSGSingleton<UIManager>.Instance.DirectionalArrowsSprite;                           // Input mode
                break;
        }

        // The sensitivity list is indexed by the control mode's integer value, so a mode whose
        // value is 2 reads element 2; a sensitivity of 2 then displays as "2.0".
        float currentSensitivity = FSGSingleton<PlayerPreferencesManager>.Instance.Prefs.Settings.ControlsSensitivity[(int)FSGSingleton<PlayerPreferencesManager>.Instance.Prefs.Settings.PreferedControlMode].Sensitivity;
        PreferredInputModeSensitivityText.text = string.Format("Sensitivity: <color=#e9a70c><size=15>{0:0.0}</size></color>", currentSensitivity);

        PreferredInputModeText.text = string.Format( "{0}", FSGSingleton<PlayerPreferencesManager>.Instance.Prefs.Settings.PreferedControlMode.Description() );

        // Display Player Name
        PlayerNameText.text = string.Format( "{0}", FSGSingleton<PlayerPreferencesManager>.Instance.Prefs.Settings.PlayerName );

        // AI Quantity & AI Difficulty Level Text
        int aiQuantity = FSGSingleton<PlayerPreferencesManager>.Instance.Prefs.Tracks.AIQuantity;
        // The count is read once here, but each text below reads the preference again directly.
        if ( aiQuantity > 0 )
        {
            AILevelText.enabled = true;
            AIQuantityText.text = string.Format("{0}", FSGSingleton<PlayerPreferencesManager>.Instance.Prefs.Tracks.AIQuantity );
            AILevelText.text = string.Format("{0}", FSGSingleton<PlayerPreferencesManager>.Instance.Prefs.Tracks.AIDifficultyLevel );

        }
        else
        {
            // With no opponents both values become " - ", and the start button below then reads
            // "START HOT LAPS" instead of "START RACE".
            AILevelText.text = string.Format(" - ");
            AIQuantityText.text = string.Format(" - ");
        }
        // Laps Count Text
        CurrentLapCountText.text = string.Format( "{0}", FSGSingleton<PlayerPreferencesManager>.Instance.Prefs.Settings.LastLapsCount );

        // If AI > 0, then START RACE else START HOT LAPS 
        StartRaceButtonText.text = (FSGSingleton<PlayerPreferencesManager>.Instance.Prefs.Tracks.AIQuantity > 0 ? "START RACE" : "START HOT LAPS" );
    }
}
