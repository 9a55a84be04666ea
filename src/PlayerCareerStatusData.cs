/*
 * Holds the player's current career series and race index, and converts them to and from JSON with
 * PlayFab's JsonWrapper using a custom serializer strategy.
 */
using System;
using PlayFab.Json;

public class PlayerCareerStatusData
{
    public GameConstants.CareerSeries SeriesId;
    /// <summary>
    /// Kept as a string; CareerUI parses it with int.Parse and adds one for display.
    /// </summary>
    public string RaceSeriesIndex;

    public static string SerializeToJson(PlayerCareerStatusData playerCareerStatusData)
    {
        return JsonWrapper.SerializeObject(playerCareerStatusData, new TORBENIASerializerStrategy());
    }

    public static PlayerCareerStatusData DeserializeFromJson(string jsonString)
    {
        return JsonWrapper.DeserializeObject<PlayerCareerStatusData>(jsonString, new TORBENIASerializerStrategy());
    }

    public override string ToString()
    {
        return String.Format("Stage Id: {0} - Race index: {1}.", SeriesId, RaceSeriesIndex);
    }
}
