/*
 * Keeps the private-race filter toggle, its sprite and the saved PrivateRaceFilterState preference
 * in step, and reports each user change to analytics under the MP filters event. Init loads the
 * saved state into the toggle, and both paths go through SetToggleState, which saves preferences
 * on every call.
 */
using System.Collections.Generic;

public class FilterPasswordElementHandler : FilterElementHandler
{
    protected override void OnToggleValueChanged(bool state)
    {
        base.OnToggleValueChanged(state);

        SetToggleState(state);
        
        var customEvent = new Dictionary<string, object>
        {
            {AnalyticsConstants.MPPasswordFilter, state ? AnalyticsConstants.Off : AnalyticsConstants.On}
        };
        
        FSGSingleton<AnalyticsManager>.Instance.SendCustomEvent(AnalyticsConstants.MPFilters, customEvent);
    }
    
    public override void Init()
    {
        base.Init();

        ToggleInstance.isOn = FSGSingleton<PlayerPreferencesManager>.Instance.Prefs.Settings.PrivateRaceFilterState;
        SetToggleState(FSGSingleton<PlayerPreferencesManager>.Instance.Prefs.Settings.PrivateRaceFilterState);
    }

    private void SetToggleState(bool state)
    {
        // A true state maps to the Off sprite here and to the Off analytics value above.
        OnOffToggleImage.sprite = state ? OffState : OnState;
        FSGSingleton<PlayerPreferencesManager>.Instance.Prefs.Settings.PrivateRaceFilterState = state;
        FSGSingleton<PlayerPreferencesManager>.Instance.SavePlayerPrefChanges();
    }
}
