/*
 * Adds set-ups to Inspector for menu components, so each runs right after the component's
 * serialized fields are filled and can use the references the fill made. The set-ups add the parts
 * those references don't reach: key bindings, the bottom bar's page tabs, the home screen's
 * decorative widgets, a loading wheel, a car decal and the credits panel. Register has to run
 * before the roots are filled, or none of these set-ups will run.
 */
using System;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.UI;

/// <summary>
/// Menu parts the prefabs held beyond the code's references: the bottom bar's page tabs, the key
/// bindings, the stats button's pop-in animator, the credits scroller and the decorative widgets.
/// </summary>
public static class MenuParts
{
    public static void Register()
    {
        // The game's one mixer, which AudioManager sets and AudioSetupOnStartUp sets at start from the saved volumes.
        Inspector.Add<AudioManager>(audio => audio.AudioMixerInstance = Resources.Load<AudioMixer>("MainMixer"));
        // The set-up runs after the fill, so it overwrites whatever the fill loaded for this
        // field.
        Inspector.Add<AudioSetupOnStartUp>(audio => audio.AudioMixerInstance = Resources.Load<AudioMixer>("MainMixer"));
        Inspector.Add<InputManager>(input =>
        {
            // Six bindings: the four arrows, Return and Escape.
            foreach (var (key, command) in new[] { (KeyCode.UpArrow, InputManager.Command.Up), (KeyCode.DownArrow, InputManager.Command.Down),
                (KeyCode.LeftArrow, InputManager.Command.Left), (KeyCode.RightArrow, InputManager.Command.Right),
                (KeyCode.Return, InputManager.Command.Submit), (KeyCode.Escape, InputManager.Command.Escape) })
                input.KeyBindings.Add(new InputManager.CommandKey { Key = key, Command = command });
        });
        Inspector.Add<BottomBarUI>(bar =>
        {
            // A tab per menu page (HomeScreenTab, SinglePlayerTab, ...), the first one on.
            var group = bar.MainBackgroundButton.gameObject.AddComponent<ToggleGroup>();
            foreach (GameConstants.ScrollableMenu page in Enum.GetValues(typeof(GameConstants.ScrollableMenu)))
            {
                // A child made here joins the root's hierarchy, so the next pass of FillAll's loop
                // fills its fields too.
                var tab = Inspector.Make(page + "Tab", bar.MainBackgroundButton.transform, typeof(Toggle), typeof(BottomBarElement));
                tab.GetComponent<BottomBarElement>().ScrollableMenuInstance = page;
                // Only the page whose enum value is 0 starts on.
                tab.GetComponent<Toggle>().isOn = page == 0;
                tab.GetComponent<Toggle>().group = group;
            }
        });
        Inspector.Add<HomeScreenUI>(home =>
        {
            // The animator goes on the stats button's own object, so the pop-in acts on the button
            // itself.
            home.StatsButton.gameObject.AddComponent<Animator>();
            var plate = Inspector.Make("NamePlateGlow", home.NamePlateButton.transform, typeof(Image), typeof(AlphaPingPong));
            plate.GetComponent<AlphaPingPong>().ImageToPingPong = plate.GetComponent<Image>();
            var glow = Inspector.Make("LeaderboardsGlow", home.LeaderboardsButton.transform, typeof(Image), typeof(SimpleGlowPingPong));
            glow.GetComponent<SimpleGlowPingPong>().ImageToModifyAlpha = glow.GetComponent<Image>();
            var shine = Inspector.Make("LogoShine", home.GameLogoImage.transform, typeof(ShineScroll)).GetComponent<ShineScroll>();
            shine.ScrollbarInstance = shine.GetComponent<Scrollbar>();
            // The handle is a bare child whose transform is cast to RectTransform.
            shine.ScrollbarInstance.handleRect = (RectTransform)Inspector.Make("Shine", shine.transform).transform;
        });
        Inspector.Add<InitLoadingUI>(loading =>
        {
            var wheel = Inspector.Make("LoadingWheel", loading.transform, typeof(Image), typeof(SimpleSpriteRotate));
            wheel.GetComponent<SimpleSpriteRotate>().TransformToRotate = wheel.transform;
        });
        // Each car render texture gets its own Decal child.
        Inspector.Add<CarRenderTexture>(car => Inspector.Make("Decal", car.transform, typeof(SetRandomTexture)));
        Inspector.Add<AppSettingsUI>(settings =>
        {
            // The credits panel scrolls by itself and holds its close button; it opens hidden.
            settings.CreditsGameObject.AddComponent<AutoScroller>();
            // The button is moved under the credits panel first so that hiding the panel on the
            // next line hides the button too.
            settings.CreditsCloseButton.transform.SetParent(settings.CreditsGameObject.transform);
            settings.CreditsGameObject.SetActive(false);
            settings.NotificationToggle.gameObject.AddComponent<AnimationToggleHelper>();
            var label = settings.MusicVolumeSlider.gameObject.AddComponent<SliderValueTextChange>();
            label.TextAreaToPlace = settings.MusicVolumeSliderText;
            label.TextTemplate = "Music: <color=#e9a70c>{0}</color>";
        });
    }
}
