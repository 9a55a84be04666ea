using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Multiplayer parts the prefabs held beyond the code's references: the lobby tabs, the create-race
/// pickers (a toggle per track, car and time of day, tagged), the filter rows (a row is its own
/// toggle) and the loading screen's player row template.
/// </summary>
public static class MultiplayerParts
{
    public static void Register()
    {
        // The tabs register themselves on their first frame, and the lobby looks them up as it opens, so the
        // bar's panel is there from the start (the menu never hides it before the lobby shows it).
        Inspector.ShownAtStart.Add(typeof(MultiPlayerBottomBarUI));
        Inspector.Add<MultiPlayerBottomBarUI>(bar =>
        {
            // LobbyTab, CreateTab, FiltersTab; the lobby one on.
            var group = bar.MainBackgroundButton.gameObject.AddComponent<ToggleGroup>();
            foreach (MultiPlayerBarElement.MultiPlayerBarAction action in Enum.GetValues(typeof(MultiPlayerBarElement.MultiPlayerBarAction)))
            {
                var tab = Inspector.Make(action.ToString().Replace("Show", "") + "Tab", bar.MainBackgroundButton.transform, typeof(Toggle), typeof(MultiPlayerBarElement));
                tab.GetComponent<MultiPlayerBarElement>().Action = action;
                Inspector.Grouped(tab, group, action == 0);
            }
        });
        Inspector.Add<MultiPlayerCreateRaceUI>(create =>
        {
            foreach (GameConstants.Tracks track in Enum.GetValues(typeof(GameConstants.Tracks)))
                Inspector.Grouped(Inspector.Make(track.ToString(), create.TrackToggleGroup.transform, typeof(Toggle), typeof(TrackTag)), create.TrackToggleGroup, track == 0).GetComponent<TrackTag>().Track = track;
            foreach (GameConstants.DayNight time in Enum.GetValues(typeof(GameConstants.DayNight)))
                Inspector.Grouped(Inspector.Make(time.ToString(), create.TimeOfDayToggleGroup.transform, typeof(Toggle), typeof(TimeTag)), create.TimeOfDayToggleGroup, time == 0).GetComponent<TimeTag>().Time = time;
            foreach (var (toggle, car) in new[] { (create.WingedCarToggle, GameConstants.CarTypes.WingedCar),
                (create.NonWingedCarToggle, GameConstants.CarTypes.NonWingedCar), (create.MidgetCarToggle, GameConstants.CarTypes.MidgetCar) })
                Inspector.Grouped(toggle.gameObject, create.CarToggleGroup, car == 0).AddComponent<CarTag>().Car = car;
        });
        Inspector.Add<MultiPlayerFiltersUI>(filters =>
        {
            // <Car>Filter, <Track>Filter and PrivateRaceFilter rows; true hides those races.
            foreach (GameConstants.CarTypes car in Enum.GetValues(typeof(GameConstants.CarTypes)))
                FilterRow<FilterCarElementHandler>(filters, car.ToString()).CarType = car;
            foreach (GameConstants.Tracks track in Enum.GetValues(typeof(GameConstants.Tracks)))
                FilterRow<FilterTrackElementHandler>(filters, track.ToString()).Track = track;
            FilterRow<FilterPasswordElementHandler>(filters, "PrivateRace");
        });
        Inspector.Add<LoadingScreenUI>(loading =>
        {
            var templates = new GameObject("Templates").transform;
            templates.SetParent(loading.transform);
            templates.gameObject.SetActive(false);
            loading.MultiplayerHandlerPrefab.transform.SetParent(templates);
        });
        Inspector.Add<LoadingScreenElementHandler>(row => row.NameText.gameObject.AddComponent<Outline>());
        Inspector.Add<WaitingRoomElementHandler>(row => row.HostText.text = "HOST");
        Inspector.Add<EndOfGameUI>(end =>
        {
            // The warning panel holds its message and its two close buttons, and opens hidden.
            end.NotEnoughPlayersGo.AddComponent<Text>().text = "NOT ENOUGH PLAYERS TO RESTART";
            end.NotEnoughPlayersBgButton.transform.SetParent(end.NotEnoughPlayersGo.transform);
            end.NotEnoughPlayersCloseButton.transform.SetParent(end.NotEnoughPlayersGo.transform);
            end.NotEnoughPlayersGo.SetActive(false);
        });
    }

    static T FilterRow<T>(MultiPlayerFiltersUI filters, string name) where T : FilterElementHandler
    {
        var row = Inspector.Make(name + "Filter", filters.MainBackgroundButton.transform, typeof(Toggle), typeof(Image), typeof(T)).GetComponent<T>();
        row.OnOffToggle = row.ToggleInstance = row.GetComponent<Toggle>();
        row.OnOffToggleImage = row.GetComponent<Image>();
        return row;
    }
}
