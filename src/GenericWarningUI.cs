/*
 * Shows a single warning panel whose title, body text and buttons are rewritten by whichever Show
 * method is called. Most variants hide the Yes/No buttons, leave only Close and play the error
 * sound. The career-reset variant shows Yes/No instead, and Yes resets career data. Close and No
 * share one handler, which returns to the career screen or the home screen.
 */
using UnityEngine;
using UnityEngine.UI;
using TORBENIA.Util;

public class GenericWarningUI : UIScreen
{
	public Text TitleText;
	public Text CentreText;
	public Button NoButton;
	public Button YesButton;
	public Button CloseButton;
	
	#region MonoBehaviour
	void Awake()
	{
		MonobehaviourHelpers.CheckReferenceSet(this, TitleText);
		MonobehaviourHelpers.CheckReferenceSet(this, CentreText);
		MonobehaviourHelpers.CheckReferenceSet(this, NoButton);
		MonobehaviourHelpers.CheckReferenceSet(this, YesButton);
		MonobehaviourHelpers.CheckReferenceSet(this, CloseButton);
	}
	
	/// <summary>
	/// Adding listeners here and removing the same ones in OnDisable keeps exactly one registration
	/// per button across repeated enable/disable cycles.
	/// </summary>
	void OnEnable()
	{
		NoButton.onClick.AddListener(OnNoButtonClicked);
		YesButton.onClick.AddListener(OnYesButtonClicked);
		CloseButton.onClick.AddListener(OnCloseButtonClicked);
	}

	void OnDisable()
	{
		NoButton.onClick.RemoveListener(OnNoButtonClicked);
		YesButton.onClick.RemoveListener(OnYesButtonClicked);
		CloseButton.onClick.RemoveListener(OnCloseButtonClicked);
	}
	#endregion	//MonoBehaviour

	#region External API
	/// <summary>
	/// With state false this hides the panel but still rewrites the texts; the error sound plays
	/// only when showing.
	/// </summary>
	public void ShowAFK(bool state)
	{
		Show(state);
		
		TitleText.text = "AFK";
		ShowActionButtons(false);
		if(state)
		{
			TORBENIASingleton<AudioManager>.Instance.PlaySound(SoundNames.error);
		}
		CentreText.text = "You have been away for too long. Try again later.";
	}

	public void ShowGenericWarning()
	{
		Show(true);
		ShowActionButtons(false);
		TitleText.text = "Something went wrong";
		CentreText.text = "Please try again later.";
		TORBENIASingleton<AudioManager>.Instance.PlaySound(SoundNames.error);
	}
	
	public void ShowFailedCareerSeries()
	{
		Show(true);
		ShowActionButtons(false);
		TitleText.text = "Failed Career Series";
		TORBENIASingleton<AudioManager>.Instance.PlaySound(SoundNames.error);
		CentreText.text = "You need to finish first to proceed to the next career series.  \nBest of luck!";	
		// Puts the career status back to InRaces as a side effect of showing this warning.
		CareerModeManager.Instance.CurrentCareerStatus = CareerModeManager.CareerStatus.InRaces;
	}

	public void ShowBannedScreen()
	{
		Show(true);
		ShowActionButtons(false);
		TitleText.text = "You're banned";
		TORBENIASingleton<AudioManager>.Instance.PlaySound(SoundNames.error);
		CentreText.text = "You may still practice but can't post leaderboard results, race online or career races.";	
	}
	
	public void ShowResetCareerModeScreen()
	{
		Show(true);
		ShowActionButtons(true);
		TitleText.text = "Reset Career Progress?";
		CentreText.text = "This cannot be undone.";
		NoButton.interactable = true;
		// Yes is clickable only while a PlayFab client session is logged in; No is always
		// clickable.
		YesButton.interactable = PlayFab.PlayFabClientAPI.IsClientLoggedIn();
	}
	#endregion	//External API

	#region Private
	void Show(bool state)
	{
		// Does nothing when the requested state already matches IsShowing, so repeated calls do
		// not re-toggle MainBackgroundButton.
		if(state == IsShowing)
		{
			return;
		}
		MainBackgroundButton.gameObject.SetActive(state);
		IsShowing = state;
	}

	void OnCloseButtonClicked()
	{
		// Returns to the career screen only when the screen before this one was EndOfGameCareer;
		// from every other screen it goes home.
		if(TORBENIASingleton<UIManager>.Instance.PreviousUIScreen == UIManager.UIScreen.EndOfGameCareer)
		{
			TORBENIASingleton<UIManager>.Instance.ShowUI(UIManager.UIScreen.CareerScreen);
		}
		else
		{
			TORBENIASingleton<UIManager>.Instance.ShowUI(UIManager.UIScreen.HomeScreen);
		}
		TORBENIASingleton<AudioManager>.Instance.PlaySound(SoundNames.close);
	}
	
	void ShowActionButtons(bool state)
	{
		NoButton.gameObject.SetActive(state);
		YesButton.gameObject.SetActive(state);
	}
	
	void OnNoButtonClicked()
	{
		OnCloseButtonClicked();
	}

	void OnYesButtonClicked()
	{
		// Both buttons are disabled before the reset so that further clicks cannot start it again.
		// Only ShowResetCareerModeScreen re-enables them.
		NoButton.interactable = false;
		YesButton.interactable = false;
		CareerModeManager.Instance.ResetCareerModeData();
	}
	#endregion	//Private
}
