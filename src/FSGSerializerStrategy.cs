using PlayFab.Json;

/// <summary>
/// The game's JSON format for saved and cloud data: PlayFab's POCO strategy, with the
/// [JsonProperty] names as keys. TORBENIASerializerStrategy is the same format under its other name.
/// </summary>
public class FSGSerializerStrategy : PocoJsonSerializerStrategy
{
}
