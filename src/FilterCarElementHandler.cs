/*
 * Drives one car-type filter row. Init finds this row's car type among the saved car filters,
 * copies that entry's state onto the toggle and keeps the entry, so each later toggle change
 * writes into it and saves preferences. A toggle change runs the base sound first, then refreshes
 * sprites and saves, then reports the car type and state to analytics.
 */
using System.Collections.Generic;
using FSG.Util;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class FilterCarElementHandler : FilterElementHandler
{
    private PlayerPreferences.SettingsData.CarFilter _carFilter;
    public Image CarImage;
    public GameConstants.CarTypes CarType;

    private void Start()
    {
        this.CheckReferenceSet(this.CarImage);
    }

    protected override void OnToggleValueChanged(bool state)
    {
        base.OnToggleValueChanged(state);
        this.RefreshVisualsAndSave(state);
        FSGSingleton<AnalyticsManager>.Instance.SendCustomEvent(AnalyticsConstants.MPFilters, new Dictionary<string, object>
        {
            { this.CarType.Description(), state ? AnalyticsConstants.Off : AnalyticsConstants.On }
        });
    }

    public override void Init()
    {
        base.Init();
        // The loop does not stop at a match, so if two saved filters share this car type the last
        // one is kept.
        foreach (PlayerPreferences.SettingsData.CarFilter filter in FSGSingleton<PlayerPreferencesManager>.Instance.Prefs.Settings.CarFilters)
        {
            if (filter.CarType == this.CarType)
            {
                this._carFilter = filter;
                this.ToggleInstance.isOn = filter.State;
                this.RefreshVisualsAndSave(filter.State);
            }
        }

        // With no matching entry, toggling still updates the sprites and saves, but the state is
        // stored nowhere.
        if (this._carFilter == null)
        {
            FSG.Log.FSGDebug.LogWarningFormat("Car filter {0} - {1} data will not be saved", name, this.CarType);
        }
    }

    private void RefreshVisualsAndSave(bool state)
    {
        if (this._carFilter != null)
        {
            this._carFilter.State = state;
        }

        this.OnOffToggleImage.sprite = state ? this.OffState : this.OnState;
        FSGSingleton<PlayerPreferencesManager>.Instance.SavePlayerPrefChanges();

        this.CarImage.sprite = FSGSingleton<UIManager>.Instance.GetSpriteForCarType(this.CarType, false);
    }
}
