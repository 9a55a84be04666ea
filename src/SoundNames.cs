/// <summary>
/// Sound ids played through AudioManager.
/// </summary>
public enum SoundNames
{
    /// <summary>
    /// Values follow declaration order from 0 (back is 0, yellowPin is 20), so inserting a member
    /// renumbers every later one.
    /// </summary>
    back,
    CarNitro,
    click,
    close,
    error,
    ExplosionGeneric,
    flagaus,
    flagusa,
    leaderboardtabs,
    multiplayerBell01,
    pointsupdate,
    select,
    seriesname,
    slider,
    snap,
    startRace321,
    statsupdate,
    success,
    tabChange,
    tearoff,
    yellowPin
}
