/// <summary>
/// Holds one player's end-of-race status and fastest lap, which starts at -1 until set.
/// </summary>
public class MPEndOfRacePlayerStatus
{
    public MultiPlayerResultElement.CurrentPlayerStatus CurrentPlayerStatus;
    public float FastestLapTime = -1f;
}
