/*
 * Binds one filter toggle to the saved TrackFilter entry whose Track matches this element's Track.
 * It mirrors the toggle into that entry, refreshes the label, sprite and track icon, and saves
 * preferences. User changes also send an analytics event keyed by the track's description.
 */
using System.Collections.Generic;
using FSG.Util;
using UnityEngine;
using UnityEngine.UI;

public class FilterTrackElementHandler : FilterElementHandler
{
    private PlayerPreferences.SettingsData.TrackFilter _trackFilter;
    
    public Text TrackText;
    public Image TrackImage;
    
    public GameConstants.Tracks Track;
    
    void Start()
    {
        TrackText.CheckReferenceSet(this);
        TrackImage.CheckReferenceSet(this);
    }

    protected override void OnToggleValueChanged(bool state)
    {
        base.OnToggleValueChanged(state);
        RefreshVisualsAndSave(state);
        
        var customEvent = new Dictionary<string, object>
        {
            {Track.Description(), state ? AnalyticsConstants.Off : AnalyticsConstants.On}
        };
        
        FSGSingleton<AnalyticsManager>.Instance.SendCustomEvent(AnalyticsConstants.MPFilters, customEvent);
    }

    public override void Init()
    {
        base.Init();
        
        // The loop does not stop at the first match, so with duplicate entries for one track the
        // last one is kept, and each match triggers a save.
        foreach (var filter in FSGSingleton<PlayerPreferencesManager>.Instance.Prefs.Settings.TrackFilters)
        {
            if (filter.Track != Track) continue;
     
            _trackFilter = filter;
            ToggleInstance.isOn = filter.State;
 
            RefreshVisualsAndSave(filter.State);
        }
 
        // With no matching entry _trackFilter stays null, and the toggle's state is not saved.
        if (_trackFilter == null)
        {
            FSG.Log.FSGDebug.LogWarningFormat("Track filter filter {0} - {1} data will not be saved", name, Track);
        }
    }
 
    private void RefreshVisualsAndSave(bool state)
    {
        // When no entry matched, the visuals still update and preferences are saved, but the
        // toggle state itself is kept nowhere.
        if (_trackFilter != null) _trackFilter.State = state;
        TrackText.text = Track.Description();
        OnOffToggleImage.sprite = state ? OffState : OnState;
        FSGSingleton<PlayerPreferencesManager>.Instance.SavePlayerPrefChanges();
        TrackImage.sprite = FSGSingleton<UIManager>.Instance.GetSpriteForTrack(Track, UIManager.TrackIconType.Transparent);
    }
}
