using System;
using System.Linq;
using EVP;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// The race scenes, one a track under its GameConstants.Tracks name (ApplicationManager's RaceSceneName), the car
/// prefabs "Cars/&lt;CarType&gt;" that IRDS and PhotonNetwork.Instantiate spawn, and the race menus' parts the
/// prefabs held beyond the code's references (car, track and time toggles, control modes, slider ranges).
/// </summary>
public static class RaceScene
{
    public static void Register()
    {
        foreach (string track in Enum.GetNames(typeof(GameConstants.Tracks)))
            SceneManager.RegisterScene(track, Build);
        foreach (string car in Enum.GetNames(typeof(GameConstants.CarTypes)))
            Resources.RegisterPrefab("Cars/" + car, MakeCar(car));

        // The pickers start with nothing on, so the first Show switches the saved choice on and fills its details.
        Inspector.Add<CarSelectionUI>(ui =>
        {
            SavedOpen(ui);
            foreach (GameConstants.CarTypes car in Enum.GetValues(typeof(GameConstants.CarTypes)))
                Inspector.Grouped(Inspector.Make(car + "Toggle", ui.CarToggleGroupComponent.transform, typeof(Toggle), typeof(CarTag)), ui.CarToggleGroupComponent).GetComponent<CarTag>().Car = car;
        });
        Inspector.Add<TrackSelectionUI>(ui =>
        {
            foreach (GameConstants.Tracks track in Enum.GetValues(typeof(GameConstants.Tracks)))
                Inspector.Grouped(Inspector.Make(track.ToString(), ui.TrackSelectionToggleGroup.transform, typeof(Toggle), typeof(TrackTag)), ui.TrackSelectionToggleGroup).GetComponent<TrackTag>().Track = track;
            foreach (var toggle in new[] { ui.DayTimeToggle, ui.SunsetTimeToggle, ui.NightTimeToggle })
                Inspector.Grouped(toggle.gameObject, ui.TimeToggleGroup).transform.SetParent(ui.TimeToggleGroup.transform);
        });
        Inspector.Add<RaceOptionsUI>(ui =>
        {
            SavedOpen(ui);
            for (int i = 0; i < ui.InputControlModes.Length; i++)
            {
                var mode = ui.InputControlModes[i];
                mode.ControlModeInstance = (GameConstants.ControlMode)i;
                mode.name = mode.ControlModeInstance.ToString();
                mode.transform.SetParent(ui.ControlsToggleGroup.transform);
                mode.InputControlModeToggle = Inspector.Grouped(Inspector.Make("Toggle", mode.transform, typeof(Toggle), typeof(Image)), ui.ControlsToggleGroup).GetComponent<Toggle>();
            }
            foreach (var slider in new[] { ui.TiltSensitivitySlider, ui.ArrowSensitivitySlider, ui.SteeringSensitivitySlider })
            {
                slider.gameObject.AddComponent<CanvasGroup>();
                slider.handleRect = (RectTransform)Inspector.Make("Handle", slider.transform).transform;
            }
            // Each slider holds its label (and its step button), so a slider hidden in a race takes them along.
            foreach (var (part, slider) in new (Component, Slider)[] { (ui.NumberOfLapsText, ui.LapsSlider), (ui.AILevelSliderText, ui.AILevelSlider),
                (ui.AILevelButton, ui.AILevelSlider), (ui.AIQuantitySliderText, ui.AIQuantitySlider), (ui.AIQuantityButton, ui.AIQuantitySlider),
                (ui.TiltSensitivitySliderText, ui.TiltSensitivitySlider), (ui.ArrowSensitivitySliderText, ui.ArrowSensitivitySlider),
                (ui.SteeringSensitivitySliderText, ui.SteeringSensitivitySlider) })
                part.transform.SetParent(slider.transform);
            foreach (var (slider, max) in new[] { (ui.AILevelSlider, GameConstants.AIDIFFICULTY_LENGTH - 1), (ui.AIQuantitySlider, GameConstants.NUMBER_OF_AI_CARS) })
            {
                slider.wholeNumbers = true;
                slider.maxValue = max;
            }
        });
        // Each results layout holds its rows, so only the race mode's rows show.
        Inspector.Add<EndOfGameUI>(ui =>
        {
            foreach (var (rows, layout) in new (Component[], GameObject)[] { (ui.HotLapsResultElements, ui.HotLapsEndOfRaceBgGo),
                (ui.SinglePlayerResultElements, ui.SinglePlayerEndOfRaceBgGo), (ui.MultiPlayerResultElements, ui.MultiPlayerEndOfRaceBgGo) })
                foreach (var row in rows) row.transform.SetParent(layout.transform);
        });
        // The HUD's position cards: a background image and an outlined name.
        Inspector.Companions[typeof(InGamePositionElement)] = new[] { typeof(Image) };
        Inspector.Add<InGamePositionElement>(card => card.DriverNameText.gameObject.AddComponent<Outline>());
    }

    /// <summary>The screen was saved open, so its Awake finds the toggles on its panel (it collects only active
    /// ones); the menu's first screen change hides it.</summary>
    static void SavedOpen(UIScreen screen) => typeof(UIScreen).GetProperty(nameof(UIScreen.IsShowing)).SetValue(screen, true);

    /// <summary>IRDS and the camera first (TrackManager finds them as it wakes), then the hub, the crowd and the
    /// track: a surface showing the day texture, a baked probe and lightmap, and per time of day its lights and sky.</summary>
    static void Build()
    {
        var irds = Inspector.Make("IRDS", null, typeof(IRDSManager), typeof(IRDSStatistics), typeof(IRDSPlaceCars), typeof(IRDSSoundController), typeof(IRDSManagerFSGAssistant));
        var camera = Inspector.Make("MainCamera", null, typeof(Camera), typeof(IRDSCarCamera));
        camera.tag = "MainCamera";
        var hub = Inspector.Make(nameof(TrackManager), null, typeof(TrackManager)).GetComponent<TrackManager>();
        hub.IRDSManagerInstance = irds.GetComponent<IRDSManager>();
        hub.IRDSCarCameraInstance = camera.GetComponent<IRDSCarCamera>();
        hub.IRDSCarCameraInstance.viewNames = Enum.GetNames(typeof(GameConstants.CarCameraTypes));
        hub.IRDSStatisticsInstance = irds.GetComponent<IRDSStatistics>();
        Inspector.Make("Crowd", null, typeof(CrowdAudioSource));

        var textures = new TrackPostProcessor.MaterialChangeData.DayChangeTexture
        {
            DayTexture = new Texture2D { name = "TrackDay" }, SunsetTexture = new Texture2D { name = "TrackSunset" }, NightTexture = new Texture2D { name = "TrackNight" },
        };
        var surface = new Material { name = "Track", mainTexture = textures.DayTexture };
        Inspector.Make("TrackSurface", null, typeof(MeshRenderer)).GetComponent<MeshRenderer>().material = surface;
        Inspector.Make("ReflectionProbe", null, typeof(ReflectionProbe)).GetComponent<ReflectionProbe>().bakedTexture = new Cubemap { name = "ReflectionProbe-0" };
        LightmapSettings.lightmaps = new[] { new LightmapData { lightmapColor = new Texture2D { name = "Lightmap-0_comp_light" } } };

        var post = Inspector.Make(nameof(TrackPostProcessor), null, typeof(TrackPostProcessor)).GetComponent<TrackPostProcessor>();
        post.Data = ((GameConstants.DayNight[])Enum.GetValues(typeof(GameConstants.DayNight))).Select(mode => new TrackPostProcessor.DayNightData
        {
            DayNight = mode, ObjectsToEnable = new[] { Inspector.Make(mode + "Lights", null) }, Skybox = new Material { name = "Sky" + mode },
        }).ToArray();
        post.MaterialData = new[] { new TrackPostProcessor.MaterialChangeData { Material = surface, Textures = textures } };
        post.TireMarksRenderer = Inspector.Make("TireMarks", null, typeof(TireMarksRenderer)).GetComponent<TireMarksRenderer>();
        post.TireParticleEmitter = Inspector.Make("TireDirt", null, typeof(TireParticleEmitter)).GetComponent<TireParticleEmitter>();
        Inspector.ActivateAll();
    }

    /// <summary>A car as its prefab holds it: IRDS driving, the EVP vehicle with four wheels, the game's car helpers,
    /// body and helmet renderers, the camera mount, and the network parts MPAPI keeps in multiplayer only.</summary>
    static GameObject MakeCar(string car)
    {
        var go = Inspector.Make(car, null, typeof(Rigidbody), typeof(BoxCollider), typeof(AudioSource), typeof(IRDSCarControllerAI),
            typeof(IRDSNavigateTWaypoints), typeof(IRDSCarControllInput), typeof(VehicleController), typeof(VehicleTireEffects), typeof(VehicleAudio),
            typeof(VehicleStandardInput), typeof(ThrottleInputOverride), typeof(CoGController), typeof(DirtScript), typeof(PhotonView),
            typeof(CarSmoothing), typeof(MPAPI));
        Inspector.Make("Body", go.transform, typeof(MeshRenderer));
        var pilot = Inspector.Make("Pilot", go.transform, typeof(PilotAnimator)).GetComponent<PilotAnimator>();
        pilot.PilotHelmetMeshRenderer = Inspector.Make("Helmet", pilot.transform, typeof(MeshRenderer)).GetComponent<MeshRenderer>();
        var mount = Inspector.Make("CameraPosition", go.transform, typeof(IRDSCameraPosition));
        mount.transform.localPosition = new Vector3(0f, 1.5f, -4f);
        mount.GetComponent<IRDSCameraPosition>().distance = 4f;

        var wheels = new[] { "FL", "FR", "RL", "RR" }.Select(w => Inspector.Make("Wheel" + w, go.transform, typeof(WheelCollider))).ToArray();
        go.GetComponent<VehicleController>().wheels = wheels.Select(w => new Wheel { wheelTransform = w.transform }).ToArray();
        var mp = go.GetComponent<MPAPI>();
        mp.WheelColliders = wheels.Select(w => w.GetComponent<Collider>()).ToArray();
        mp.BodyCollider = go.GetComponent<BoxCollider>();
        go.GetComponent<DirtScript>().ColliderComponent = mp.BodyCollider;
        Inspector.FillAll();
        return go;
    }
}
