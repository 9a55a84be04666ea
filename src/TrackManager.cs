/*
 * Finds the scene's race manager, car camera and statistics components when it wakes, reusing the
 * manager and camera if already assigned, then at start shows the in-game screen unless the last
 * race mode was multiplayer.
 */
using UnityEngine;



public class TrackManager : FSGSingleton<TrackManager>
{
    public IRDSManager IRDSManagerInstance;
    [HideInInspector]
    public IRDSCarCamera IRDSCarCameraInstance;
    [HideInInspector]
    public IRDSStatistics IRDSStatisticsInstance;

    public TrackManager()
    {

    }

    protected override void Awake()
    {
        base.Awake();

        if (IRDSManagerInstance == null)
        {
            IRDSManagerInstance = FindObjectOfType<IRDSManager>();
        }

        if (IRDSCarCameraInstance == null)
        {
            IRDSCarCameraInstance = FindObjectOfType<IRDSCarCamera>();
        }

        // Unlike the two fields above, this lookup is unconditional and replaces any assigned
        // value.
        IRDSStatisticsInstance = FindObjectOfType<IRDSStatistics>();
    }

    void Start()
    {
        if (FSGSingleton<PlayerPreferencesManager>.Instance.Prefs.Settings.LastRaceMode != GameConstants.RaceType.MultiPlayer)
        {
            FSGSingleton<UIManager>.Instance.ShowUI(UIManager.UIScreen.InGame);
        }
    }
}
