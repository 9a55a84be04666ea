/*
 * Screen for choosing a car type and the driver skin for it, backed by the player preferences.
 * Show refreshes toggles and sprites from the last played car type and takes input focus. Picking
 * a car toggle saves the preferred car, raises OnCarTypeSelectionChange, which OnEnable wires to
 * SetSpritesForCarType, and shows that car's driver bio. The skin buttons cycle through the driver
 * list with wrap-around and save the new skin. The apply button, the background button, Submit and
 * Escape all return to the previous screen.
 */
using UnityEngine;
using UnityEngine.UI;

public class CarSelectionUI : UIScreen, InputManager.IInputHandler
{
    [Header("Controls")]
    public Button ApplyButton;
    public Button NextCarSkinButton;
    public Button PreviousCarSkinButton;
    public ToggleGroup CarToggleGroupComponent;

    [Header("Bio")]
    public Text DriverBioNameText;
    public Text DriverBioNickNameText;
    public Text DriverBioAgeText;
    public Text DriverBioYearsRacingText;
    public Text DriverBioHometownText;
    public Text DriverBioHobbiesText;

    [Header("Cars Images and Sprites")]
    public Image MidgetCarVisualImage;
    public Image WingedCarVisualImage;
    public Image NonWingedCarVisualImage;

    public Image CarTypeTopTextBanner;
    public Sprite MidgetCarTopTextbannerSprite;
    public Sprite WingedCarTopTextbannerSprite;
    public Sprite NonWingedTopCarTextbannerSprite;

    public Image CarTypeTextBanner;
    public Sprite MidgetCarTextbannerSprite;
    public Sprite WingedCarTextbannerSprite;
    public Sprite NonWingedCarTextbannerSprite;


    /// <summary>
    /// Public so other code can subscribe; while this screen is enabled SetSpritesForCarType is one
    /// of its handlers.
    /// </summary>
    public System.Action<GameConstants.CarTypes> OnCarTypeSelectionChange;
    /// <summary>
    /// Filled once in Awake from the toggle group's children; GetComponentsInChildren skips
    /// inactive children by default, so toggles on objects inactive at Awake are never wired up.
    /// </summary>
    private Toggle[] _carToggles;
    private const string DRIVER_DATA_TITLE_COLOR = "ebb70c";
    private const string DRIVER_DATA_CONTENT_COLOR = "fcfcfe";

    private void Awake()
    {
        this.CheckReferenceSet(this.DriverBioNameText);
        this.CheckReferenceSet(this.DriverBioNickNameText);
        this.CheckReferenceSet(this.DriverBioAgeText);
        this.CheckReferenceSet(this.DriverBioYearsRacingText);
        this.CheckReferenceSet(this.DriverBioHometownText);
        this.CheckReferenceSet(this.DriverBioHobbiesText);

        this.CheckReferenceSet(this.MidgetCarVisualImage);
        this.CheckReferenceSet(this.WingedCarVisualImage);
        this.CheckReferenceSet(this.NonWingedCarVisualImage);
        this.CheckReferenceSet(this.CarToggleGroupComponent);
        this.CheckReferenceSet(this.CarTypeTextBanner);
        this.CheckReferenceSet(this.NextCarSkinButton);
        this.CheckReferenceSet(this.PreviousCarSkinButton);
        this.CheckReferenceSet(this.CarTypeTopTextBanner);
        this.CheckReferenceSet(this.ApplyButton);

        this._carToggles = this.CarToggleGroupComponent.GetComponentsInChildren<Toggle>();
    }

    /// <summary>
    /// Every listener added here is removed in OnDisable, so disabling and enabling again does not
    /// stack duplicates.
    /// </summary>
    private void OnEnable()
    {
        OnCarTypeSelectionChange += this.SetSpritesForCarType;

        this.ApplyButton.onClick.AddListener(OnApplyButtonClick);
        // Clicking the background behaves like Apply and closes the screen.
        this.MainBackgroundButton.onClick.AddListener(OnApplyButtonClick);

        this.NextCarSkinButton.onClick.AddListener(OnNextSkinButtonClick);
        this.PreviousCarSkinButton.onClick.AddListener(OnPreviousSkinButtonClick);

        foreach (Toggle toggle in this._carToggles)
        {
            toggle.onValueChanged.AddListener(OnCarToggleChanged);
        }
    }

    private void OnDisable()
    {
        OnCarTypeSelectionChange -= this.SetSpritesForCarType;

        this.ApplyButton.onClick.RemoveListener(OnApplyButtonClick);
        this.MainBackgroundButton.onClick.RemoveListener(OnApplyButtonClick);

        this.NextCarSkinButton.onClick.RemoveListener(OnNextSkinButtonClick);
        this.PreviousCarSkinButton.onClick.RemoveListener(OnPreviousSkinButtonClick);

        foreach (Toggle toggle in this._carToggles)
        {
            toggle.onValueChanged.RemoveListener(OnCarToggleChanged);
        }
    }

    /// <summary>
    /// Does nothing if the state is unchanged; hiding only deactivates the background button and
    /// does not give up focus.
    /// </summary>
    public void Show(bool state)
    {
        if (this.IsShowing == state)
        {
            return;
        }
        this.IsShowing = state;

        if (this.IsShowing)
        {
            this.RefreshVisuals();
            this.SetFocus(true);
        }

        // The background button is shown and hidden with the screen, so it can only close an open
        // screen.
        this.MainBackgroundButton.gameObject.SetActive(state);
    }

    public void SetFocus(bool state)
    {
        if (state)
        {
            FSGSingleton<InputManager>.Instance.CurrentActiveInputHandler = this;
        }
    }

    public void OnInputCommand(InputManager.Command command)
    {

        // Left and Right map to the next and previous skin; Up and Down both swap between the
        // midget and non-winged cars.
        if (command == InputManager.Command.Left)
        {
            this.OnNextSkinButtonClick();
        }
        else if (command == InputManager.Command.Right)
        {
            this.OnPreviousSkinButtonClick();
        }
        else if (command == InputManager.Command.Up)
        {
            this.HandleUpInput();
        }
        else if (command == InputManager.Command.Down)
        {
            this.HandleDownInput();
        }
        else if (command == InputManager.Command.Submit || command == InputManager.Command.Escape)
        {
            this.OnApplyButtonClick();
        }
    }

    public GameObject GetSelectedGameObject()
    {
        return null;
    }


    /// <summary>
    /// Each toggle in the group reports here, so switching cars sends false from the old toggle and
    /// true from the new one; only true is acted on. The listener gets no sender, so the loop looks
    /// for the first toggle that is on, and that toggle needs a CarTag component.
    /// </summary>
    private void OnCarToggleChanged(bool state)
    {

        if (state)
        {
            foreach (Toggle toggle in this._carToggles)
            {
                if (toggle.isOn)
                {
                    CarTag carTag = toggle.GetComponent<CarTag>();
                    FSGSingleton<PlayerPreferencesManager>.Instance.SetPreferredCar(carTag.Car);
                    this.OnCarTypeSelectionChange(carTag.Car);

                    // The bio comes from the first saved skin entry for this car type; if none
                    // matches, the bio stays as it was.
                    foreach (PlayerPreferences.CarData.SkinData skinData in FSGSingleton<PlayerPreferencesManager>.Instance.Prefs.Cars.CarTypeSkin)
                    {
                        if (skinData.CarType == carTag.Car)
                        {
                            this.SetDriverBioData(GameConstants.GetDriverData(skinData.Driver));
                            break;
                        }
                    }

                    break;
                }
            }
            // The sound plays even when no toggle is found on.
            FSGSingleton<AudioManager>.Instance.PlaySound(SoundNames.leaderboardtabs, CarToggleGroupComponent);
        }
    }

    /// <summary>
    /// With three drivers, index 0 goes to 1, index 2 wraps to 0, and a driver missing from the
    /// list (index -1) goes to 0.
    /// </summary>
    private void OnNextSkinButtonClick()
    {
        int nextCarDriverIndex = -1;
        GameConstants.Driver[] driversList;
        int currentIndex;
        this.GetCurrentDriverInfo(out currentIndex, out driversList);

        if (currentIndex == driversList.Length - 1)
        {
            nextCarDriverIndex = 0;
        }
        else
        {
            nextCarDriverIndex = currentIndex + 1;
        }

        GameConstants.Driver newDriver = driversList[nextCarDriverIndex];
        this.SetDriverBioData(GameConstants.GetDriverData(newDriver));

        FSGSingleton<PlayerPreferencesManager>.Instance.ChangeSkin(newDriver);
        FSGSingleton<AudioManager>.Instance.PlaySound(SoundNames.click, this.NextCarSkinButton);
    }

    private void OnPreviousSkinButtonClick()
    {
        int prevCarDriverIndex = -1;
        GameConstants.Driver[] driversList;
        int currentIndex;
        this.GetCurrentDriverInfo(out currentIndex, out driversList);

        // Wraps from the first driver to the last, as does a driver not in the list (index -1).
        if (currentIndex <= 0)
        {
            prevCarDriverIndex = driversList.Length - 1;
        }
        else
        {
            prevCarDriverIndex = currentIndex - 1;
        }

        // With three drivers, index 2 goes to 1 and index 0 wraps to 2.
        GameConstants.Driver newDriver = driversList[prevCarDriverIndex];
        this.SetDriverBioData(GameConstants.GetDriverData(newDriver));

        FSGSingleton<PlayerPreferencesManager>.Instance.ChangeSkin(newDriver);
        FSGSingleton<AudioManager>.Instance.PlaySound(SoundNames.click, this.PreviousCarSkinButton);

    }
    /// <summary>
    /// Closing always goes back through ShowPreviousScreen rather than to a fixed screen.
    /// </summary>
    private void OnApplyButtonClick()
    {
        FSGSingleton<UIManager>.Instance.ShowPreviousScreen();
        FSGSingleton<AudioManager>.Instance.PlaySound(SoundNames.close, null);
    }

    /// <summary>
    /// Swaps between MidgetCar and NonWingedCar by turning the other car's toggle on; the toggle
    /// group and OnCarToggleChanged then follow that change. With WingedCar last played nothing
    /// happens.
    /// </summary>
    private void HandleDownInput()
    {
        if (FSGSingleton<PlayerPreferencesManager>.Instance.Prefs.Cars.LastPlayedCarType == GameConstants.CarTypes.MidgetCar)
        {
            foreach (Toggle toggle in this._carToggles)
            {
                CarTag carTag = toggle.GetComponent<CarTag>();
                if (carTag.Car == GameConstants.CarTypes.NonWingedCar)
                {
                    toggle.isOn = true;
                }
            }
        }
        else if (FSGSingleton<PlayerPreferencesManager>.Instance.Prefs.Cars.LastPlayedCarType == GameConstants.CarTypes.NonWingedCar)
        {
            foreach (Toggle toggle in this._carToggles)
            {
                CarTag carTag = toggle.GetComponent<CarTag>();
                if (carTag.Car == GameConstants.CarTypes.MidgetCar)
                {
                    toggle.isOn = true;
                }
            }
        }
    }

    /// <summary>
    /// Same swap as HandleDownInput, so Up and Down have the same effect.
    /// </summary>
    private void HandleUpInput()
    {
        if (FSGSingleton<PlayerPreferencesManager>.Instance.Prefs.Cars.LastPlayedCarType == GameConstants.CarTypes.MidgetCar)
        {
            foreach (Toggle toggle in this._carToggles)
            {
                CarTag carTag = toggle.GetComponent<CarTag>();
                if (carTag.Car == GameConstants.CarTypes.NonWingedCar)
                {
                    toggle.isOn = true;
                }
            }

        }
        else if (FSGSingleton<PlayerPreferencesManager>.Instance.Prefs.Cars.LastPlayedCarType == GameConstants.CarTypes.NonWingedCar)
        {
            foreach (Toggle toggle in this._carToggles)
            {
                CarTag carTag = toggle.GetComponent<CarTag>();
                if (carTag.Car == GameConstants.CarTypes.MidgetCar)
                {
                    toggle.isOn = true;
                }
            }

        }
    }

    /// <summary>
    /// Reads the last played car type rather than a toggle, so the screen opens on the car stored
    /// in the preferences.
    /// </summary>
    private void RefreshVisuals()
    {
        GameConstants.CarTypes currentCar = FSGSingleton<PlayerPreferencesManager>.Instance.Prefs.Cars.LastPlayedCarType;
        this.SetSpritesForCarType(currentCar);

        foreach (Toggle toggle in this._carToggles)
        {
            // Toggles are matched by object name: MidgetCar must be on an object named
            // "MidgetCarToggle", and every other toggle is turned off. Setting isOn raises
            // onValueChanged when the value changes, so this can run OnCarToggleChanged while the
            // screen is enabled.
            toggle.isOn = (toggle.name == string.Format("{0}Toggle", currentCar));
        }

        // The loader receives the enum name as a string, such as "WingedCar".
        FSGSingleton<ApplicationManager>.Instance.IRDSLoader.selectedCar = currentCar.ToString();
    }

    /// <summary>
    /// Looks up the driver saved for the last played car type in the driver list; the first match
    /// wins, and the index is -1 when that driver is not in the list.
    /// </summary>
    private void GetCurrentDriverInfo(out int currentDriverIndex, out GameConstants.Driver[] driverList)
    {
        currentDriverIndex = -1;
        GameConstants.Driver currentDriver = FSGSingleton<PlayerPreferencesManager>.Instance.Prefs.Cars.GetDriverForCarType(FSGSingleton<PlayerPreferencesManager>.Instance.Prefs.Cars.LastPlayedCarType);
        driverList = GameConstants.GetDriversForCarType();

        for (int index = 0; index < driverList.Length; index++)
        {
            if (driverList[index] == currentDriver)
            {
                currentDriverIndex = index;
                break;
            }
        }
    }

    /// <summary>
    /// All three car images are reset to their unselected sprite first, then only the chosen type
    /// gets its selected sprite and banners. A value outside the three cases leaves every image
    /// unselected and the banners as they were.
    /// </summary>
    private void SetSpritesForCarType(GameConstants.CarTypes carType)
    {
        this.MidgetCarVisualImage.sprite = FSGSingleton<UIManager>.Instance.GetSpriteForCarType(GameConstants.CarTypes.MidgetCar, false);
        this.WingedCarVisualImage.sprite = FSGSingleton<UIManager>.Instance.GetSpriteForCarType(GameConstants.CarTypes.WingedCar, false);
        this.NonWingedCarVisualImage.sprite = FSGSingleton<UIManager>.Instance.GetSpriteForCarType(GameConstants.CarTypes.NonWingedCar, false);

        switch (carType)
        {
            case GameConstants.CarTypes.MidgetCar:
                this.CarTypeTextBanner.sprite = MidgetCarTextbannerSprite;
                this.CarTypeTopTextBanner.sprite = MidgetCarTopTextbannerSprite;

                this.MidgetCarVisualImage.sprite = FSGSingleton<UIManager>.Instance.GetSpriteForCarType(GameConstants.CarTypes.MidgetCar, true);
                break;
            case GameConstants.CarTypes.WingedCar:
                this.CarTypeTextBanner.sprite = WingedCarTextbannerSprite;
                this.CarTypeTopTextBanner.sprite = WingedCarTopTextbannerSprite;

                this.WingedCarVisualImage.sprite = FSGSingleton<UIManager>.Instance.GetSpriteForCarType(GameConstants.CarTypes.WingedCar, true);
                break;
            case GameConstants.CarTypes.NonWingedCar:
                this.CarTypeTextBanner.sprite = NonWingedCarTextbannerSprite;
                this.CarTypeTopTextBanner.sprite = NonWingedTopCarTextbannerSprite;

                this.NonWingedCarVisualImage.sprite = FSGSingleton<UIManager>.Instance.GetSpriteForCarType(GameConstants.CarTypes.NonWingedCar, true);
                break;
        }

    }

    /// <summary>
    /// Numbers of zero or less and null or empty strings show "-----". Strings are cut to a maximum
    /// length of 42 for hobbies and 21 for hometown and nickname, so a 30-character hometown shows
    /// its first 21; Mathf.Min keeps Substring in range for shorter strings.
    /// </summary>
    private void SetDriverBioData(FSGDriver driver)
    {
        DriverBioNameText.text = driver.RealName;

        this.DriverBioAgeText.text = driver.Age <= 0 ? "-----" : driver.Age.ToString();
        this.DriverBioYearsRacingText.text = driver.YearsRacing <= 0 ? "-----" : driver.YearsRacing.ToString();
        this.DriverBioHobbiesText.text = (string.IsNullOrEmpty(driver.Hobbies)) ? "-----" : driver.Hobbies.Substring(0, Mathf.Min(driver.Hobbies.Length, 42));
        this.DriverBioHometownText.text = (string.IsNullOrEmpty(driver.HomeTown)) ? "-----" : driver.HomeTown.Substring(0, Mathf.Min(driver.HomeTown.Length, 21));
        this.DriverBioNickNameText.text = (string.IsNullOrEmpty(driver.NickName)) ? "-----" : driver.NickName.Substring(0, Mathf.Min(driver.NickName.Length, 21));
    }
}
