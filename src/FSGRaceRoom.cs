/// <summary>
/// Plain data for one race room: track, car type, time of day, laps, password and player counts. A
/// non-empty password makes it private. ServerID parses and caches the third comma-separated part
/// of ID, so "a,b,12" gives 12.
/// </summary>
public class FSGRaceRoom
{
    public enum State { None, WaitingRoom, Ingame }
    public string ID;
    public string Name;
    public GameConstants.Tracks Track;
    public GameConstants.CarTypes Car;
    public GameConstants.DayNight Time;
    public int Laps;
    public string Password;
    public int PlayersInRoom;
    public byte MaxPlayersInRoom;
    public State Status;
    public bool IsPrivate
    {
        get { return !string.IsNullOrEmpty(Password); }
    }

    private int _serverId = -1;
    public int ServerID
    {
        get 
        {
            if (_serverId == -1)
            {
                _serverId = int.Parse(ID.Split(',')[2]);
            }
            return _serverId;             
        }
    }
}
