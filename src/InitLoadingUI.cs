/*
 * Shows a loading screen with a progress bar that fills over a fixed five seconds, independent of
 * the real load, plus a random loading tip. Once that fill has finished and the bootstrap scene
 * load has reached 0.9 progress or completed, it fades the canvas through a coroutine and then
 * allows the scene to activate. IsAnimatingInOut serves as the flag for the fake fill still
 * running.
 */
using System.Collections.Generic;
using MovementEffects;
using FSG.Util;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The init loading UI that shows when the game loads the 1st scene
/// </summary>
public class InitLoadingUI : UIScreen {
    private bool _hasFakeLoaded;
    private bool _isActivatingScene;
    /// <summary>
    /// Seconds since Awake; drives the fake bar, so 2.5 s shows 50 %.
    /// </summary>
    private float _elapsedTimeLoading;
    private const float MIN_ALPHA = 0.5f;
    private const float TOTAL_TIME_TO_FAKE_LOAD = 5f;
    public Text LoadingTipsText;
    public Text LoadingPercentageText;
    public Image LoadingBarFillImage;
    public WaitThenLoad WaitThenLoadInstance;
    public CanvasGroup InitLoadingCanvasGroup;

    private void Awake() {
        MonobehaviourHelpers.CheckReferenceSet(this, LoadingTipsText);
        MonobehaviourHelpers.CheckReferenceSet(this, LoadingBarFillImage);
        MonobehaviourHelpers.CheckReferenceSet(this, WaitThenLoadInstance);
        MonobehaviourHelpers.CheckReferenceSet(this, LoadingPercentageText);
        MonobehaviourHelpers.CheckReferenceSet(this, InitLoadingCanvasGroup);

        IsAnimatingInOut = true;
        MainBackgroundButton.gameObject.SetActive(true);
        InitLoadingCanvasGroup.alpha = 1;
        LoadingBarFillImage.fillAmount = 0;
        LoadingTipsText.text = GameConstants.GetRandomLoadingTip();
    }

    private void Update() {
        if (IsAnimatingInOut) {
            _elapsedTimeLoading += Time.deltaTime;

            var percentage = Mathf.Clamp01(_elapsedTimeLoading / TOTAL_TIME_TO_FAKE_LOAD);
            LoadingBarFillImage.fillAmount = percentage;
            LoadingPercentageText.text = $"{percentage * 100f:0} %";

            // The fill has to pass the full duration before the scene may activate, even when the
            // real load finished sooner.
            if (_elapsedTimeLoading > TOTAL_TIME_TO_FAKE_LOAD) {
                _hasFakeLoaded = true;
                IsAnimatingInOut = false;
            }
        }

        // Until WaitThenLoad has started the load operation there is nothing to wait on.
        if (WaitThenLoadInstance.LoadBootStrapOperation == null) {
            return;
        }

        // An async load held back from activation stops at 0.9 progress, so reaching that value
        // counts as loaded.
        if (WaitThenLoadInstance.LoadBootStrapOperation.isDone || WaitThenLoadInstance.LoadBootStrapOperation.progress >= 0.9f) {
            if (_hasFakeLoaded && !_isActivatingScene) {
                // Handle fake loading
                _isActivatingScene = true;
                Timing.RunCoroutine(AnimateHide());
            }
        }
    }

    private IEnumerator<float> AnimateHide() {
        IsAnimatingInOut = false;
        var elapsedTimeAnimation = 0.0f;
        while (elapsedTimeAnimation < TimeToHide) {
            var delta = (elapsedTimeAnimation) / TimeToHide;
            // The value starts at 1.5 and falls to just above MIN_ALPHA, so the canvas does not
            // fade below 0.5 before the scene switch.
            InitLoadingCanvasGroup.alpha = 1 - delta + MIN_ALPHA;

            elapsedTimeAnimation += TimeBetweenRefresh;
            yield return Timing.WaitForSeconds(TimeBetweenRefresh);
        }

        // Allowing activation after the fade completes lets the loaded scene replace this one.
        WaitThenLoadInstance.LoadBootStrapOperation.allowSceneActivation = true;
    }
}
