/*
 * Keeps a pool of on-screen labels, one per race position, and places them over tracked AI cars
 * each update. Init must run before UpdateData: it builds or resets the pool, picks a vertical
 * offset from the last played car type and caches the main camera. AddTracker registers cars, and
 * UpdateData picks each car's label by its race position minus one. It hides the player's own
 * slot, projects a raised point above each car to the screen and fades the label with distance
 * through the curves. Cleanup empties the tracked list but keeps the pool.
 */
using UnityEngine;
using System.Collections.Generic;

public class TrackerManager : MonoBehaviour
{
    public TrackerOHD TrackerOHDTemplate;

    public AnimationCurve AlphaFalloffCurve;
    public AnimationCurve YOffsetByDistanceCurve;

    /// <summary>
    /// UpdateData indexes the pool by race position, so positions above this count fall outside the
    /// list.
    /// </summary>
    public int PreloadOHDCount = 25;
    public float MidgetOffset = 0.9f;
    public float WingedOffset = 1.4f;
    public float NonWingedOffset = 0.9f;

    const float DISTANCE_TO_SWITCH_SHADER = 1.7f;

    public List<TrackerOHD> TrackerOHDs = new List<TrackerOHD>();
    private List<AIAPI> TrackedObjects = new List<AIAPI>();

    private Camera _mainCamera;
    private Vector3 _trackerOffset;

    public void Init()
    {
        // Labels are only created on the first call; later calls just hide existing ones and
        // assume the list already holds PreloadOHDCount entries.
        bool baseInit = false;
        if (TrackerOHDs.Count == 0)
        {
            baseInit = true;
        }

        for (int index = 0; index < PreloadOHDCount; index++)
        {
            if (baseInit)
            {
                TrackerOHD cachedOHD = Instantiate(TrackerOHDTemplate);
                cachedOHD.transform.SetParent(transform);
                cachedOHD.transform.localScale = Vector3.one;
                TrackerOHDs.Add(cachedOHD);
                // Count is read after Add, so labels are numbered 1 to PreloadOHDCount, matching
                // index = position - 1.
                cachedOHD.SetPlacementText(TrackerOHDs.Count);
                cachedOHD.SetAlpha(0.0f);
            }
            else
            {
                TrackerOHDs[index].SetAlpha(0.0f);
            }
        }

        // Unmatched car types keep the previous offset, which is zero on a first Init, placing
        // labels at the car's origin.
        switch (FSGSingleton<PlayerPreferencesManager>.Instance.Prefs.Cars.LastPlayedCarType)
        {
            case GameConstants.CarTypes.MidgetCar:
                _trackerOffset = new Vector3(0.0f, MidgetOffset, 0.0f);
                break;
            case GameConstants.CarTypes.NonWingedCar:
                _trackerOffset = new Vector3(0.0f, NonWingedOffset, 0.0f);
                break;
            case GameConstants.CarTypes.WingedCar:
                _trackerOffset = new Vector3(0.0f, WingedOffset, 0.0f);
                break;
            default:
                break;
        }
     

        _mainCamera = Camera.main;
    }

    public void Cleanup()
    {
        TrackedObjects.Clear();
    }

    public void AddTracker(AIAPI trackedCar)
    {
        TrackedObjects.Add(trackedCar);
    }

    public void UpdateData()
    {
        // A position of zero or less means none is assigned, so no label is touched.
        if (FSGSingleton<PlayerAPI>.Instance.RacePosition <= 0)
        {
            return;
        }

        int playerIndex = FSGSingleton<PlayerAPI>.Instance.RacePosition - 1;
        TrackerOHDs[playerIndex].SetAlpha(0.0f);   //ensuring player is not tracked

        // Unity reports destroyed objects as null, so this drops cars that left; their old slots
        // would otherwise stay visible after positions shift.
        int numEntriesRemoved = TrackedObjects.RemoveAll(p => p == null);
        //player leaves during the race 
        if (numEntriesRemoved > 0)
        {
            foreach (TrackerOHD trackerOHD in TrackerOHDs)
            {
                trackerOHD.SetAlpha(0.0f);   //if a player leaves the race, all OHDs need to be updated
            }
        }

        foreach (AIAPI ObjectToTrack in TrackedObjects)
        {
            if (ObjectToTrack.RacePosition <= 0)
            {
                continue;
            }

            int index = ObjectToTrack.RacePosition - 1;

            // This camera distance drives the shader choice and the height curve; alpha uses a
            // second distance taken from the raised point.
            float distanceBetweenCars = Vector3.Distance(ObjectToTrack.transform.position, _mainCamera.transform.position);
            if (FSGSingleton<PlayerPreferencesManager>.Instance.Prefs.Settings.LastRaceMode == GameConstants.RaceType.MultiPlayer)
            {
                if (distanceBetweenCars < DISTANCE_TO_SWITCH_SHADER)
                {
                    ObjectToTrack.SetOutlineShader();
                }
                else
                {
                    ObjectToTrack.SetDirtShader();
                }
            }

            float yOffset = YOffsetByDistanceCurve.Evaluate(distanceBetweenCars);
            // The offset is scaled by the curve, e.g. a winged offset of 1.4 with a curve value of
            // 0.5 lifts the point 0.7 units.
            Vector3 trackerPosition = (ObjectToTrack.transform.position + (_trackerOffset * yOffset));
            //set point above player
            Vector3 screenPos = _mainCamera.WorldToScreenPoint(trackerPosition);
            //if the outline is behind the camera, we must set alpha to 0.0f so it doesn't render 
            if (screenPos.z < 0.0f)
            {
                TrackerOHDs[index].SetAlpha(0.0f);
                continue;
            }

            distanceBetweenCars = Vector3.Distance(trackerPosition, _mainCamera.transform.position);
            float newAlpha = AlphaFalloffCurve.Evaluate(distanceBetweenCars);


            TrackerOHDs[index].SetAlpha(newAlpha);
            // Hidden labels keep their last position and name until they fade back in.
            if (newAlpha > 0.0f)
            {
                TrackerOHDs[index].SetPosition(screenPos);
                TrackerOHDs[index].SetPlayerName(ObjectToTrack.name);
            }
        }
    }
}
