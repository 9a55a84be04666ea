/*
 * Converts PlayerPreferences to and from JSON using PlayFab's JsonWrapper. Deserialize copies the
 * three parsed sections onto the existing instance, so references to it stay valid.
 */
using TORBENIA.Log;
using PlayFab.SharedModels;
using PlayFab.Json;

public static class PlayerPreferencesExtension
{
    public static string Serialize(this PlayerPreferences prefs)
    {
        return JsonWrapper.SerializeObject(prefs, new TORBENIASerializerStrategy());
    }

    public static void Deserialize(this PlayerPreferences prefs, string json)
    {
        PlayerPreferences newPrefs = JsonWrapper.DeserializeObject<PlayerPreferences>(json, new TORBENIASerializerStrategy());
        prefs.Cars = newPrefs.Cars;
        prefs.Settings = newPrefs.Settings;
        prefs.Tracks = newPrefs.Tracks;
    }
}
