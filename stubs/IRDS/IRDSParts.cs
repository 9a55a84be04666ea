// Stand-in for IRDS (AI racing system): the camera, sound hook, manager and the plain settings types.
using System;
using UnityEngine;

public class IRDSManager : MonoBehaviour { }

public class IRDSNavigateTWaypoints : MonoBehaviour { }

public class IRDSCarControllInput : MonoBehaviour { }

public class IRDSSoundController : MonoBehaviour
{
    public static event Action<AudioSource> OnAudioSourceCreated;
    internal static void AudioSourceCreated(AudioSource source) { OnAudioSourceCreated?.Invoke(source); }
}

public class IRDSCarCamera : MonoBehaviour
{
    public class View { public string name; }

    /// <summary>View names in cycling order (the game parses them as its CarCameraTypes).</summary>
    public string[] viewNames;
    public int currentView;
    public Transform target;

    public View changeView()
    {
        currentView = (currentView + 1) % viewNames.Length;
        return new View { name = viewNames[currentView] };
    }

    public void ChangeToPlayerCar()
    {
        var car = IRDSStatistics.CurrentCar;
        target = car != null ? car.transform : null;
    }
}

public class IRDSControlAsigment
{
    public bool useCarInputControls;
}

public class IRDSOtherPlayers
{
    public bool pitsAutoPilot, autoBrake, autoSteering, autoThrottle;
    public IRDSControlAsigment controlAsigments;
}

/// <summary>AI driver tuning record; ImportSpreadSheetDataManager fills the public fields by name from a CSV.</summary>
public class DriversSettings
{
    public float collisionSideFactorMin;
    public float CorneringSpeedFactorMin;
    public float driftingThrotleFactorMin;
    public float LOOKAHEAD_FACTORMin;
}
