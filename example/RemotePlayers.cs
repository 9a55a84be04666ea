using System;
using System.Collections.Generic;
using System.Linq;
using ExitGames.Client.Photon;
using FSG.Util;
using UnityEngine;
using LR = LoadingScreenUI.MultiplayerLoadingState;

/// <summary>
/// The other players, added by the `room`, `player` and `leave` commands through the Photon stand-in's
/// host hooks, and played plainly as the game server would see them: a remote player is ready at once,
/// takes each loading step when the local player takes it, spawns its car on its grid place when the
/// local car spawns, lets IRDS drive it (streaming its pose here) and sends its end-of-race message as
/// it finishes, and votes to restart when the local player does. When the room's master is one of
/// them, it plays the host's part too, through the RPCs a host's client sends.
/// </summary>
public class RemotePlayers : MonoBehaviour
{
    static RemotePlayers s_instance;
    static readonly List<int> s_finished = new List<int>();
    static string s_sent;
    static float s_remainingTimeToRestart;

    /// <summary>room TRACK CAR TIME LAPS PLAYERS [NAME PASSWORD]: another player's room in the lobby.</summary>
    public static void AddRoom(string args)
    {
        var a = (args ?? "").Split(' ', StringSplitOptions.RemoveEmptyEntries);
        if (a.Length != 5 && a.Length != 7) throw new ArgumentException("usage: room TRACK CAR TIME LAPS PLAYERS [NAME PASSWORD]");
        var track = Enum.Parse<GameConstants.Tracks>(a[0], true);
        var car = Enum.Parse<GameConstants.CarTypes>(a[1], true);
        var taken = PhotonNetwork.GetRoomList().Select(r => r.Name).ToList();
        int n = 1;
        while (taken.Contains($"{track},{car},{n}")) n++;
        PhotonNetwork.AddRemoteRoom($"{track},{car},{n}", new Hashtable {
            { PhotonManager.STATUS_KEY, FSGRaceRoom.State.WaitingRoom }, { PhotonManager.TRACK_KEY, (int)track }, { PhotonManager.CAR_KEY, (int)car },
            { PhotonManager.DAYTIME_KEY, (int)Enum.Parse<GameConstants.DayNight>(a[2], true) }, { PhotonManager.LAPS_KEY, int.Parse(a[3]) },
            { PhotonManager.NAME_KEY, a.Length > 5 ? a[5] : "" }, { PhotonManager.PASSWORD_KEY, a.Length > 5 ? a[6] : "" } }, int.Parse(a[4]), GameConstants.MULTIPLAYER_DEFAULT_PLAYER_COUNT);
        Ensure();
    }

    /// <summary>player NICK: another player joins the current room.</summary>
    public static PhotonPlayer Join(string nick)
    {
        if (string.IsNullOrEmpty(nick)) throw new ArgumentException("usage: player NICK");
        if (!PhotonNetwork.inRoom) throw new InvalidOperationException("not in a room");
        Ensure();
        return PhotonNetwork.AddRemotePlayer(nick, null);
    }

    /// <summary>leave NICK: that player leaves the current room.</summary>
    public static void Leave(string nick)
    {
        var player = PhotonNetwork.playerList.FirstOrDefault(p => !p.IsLocal && p.NickName == nick);
        if (player == null) throw new ArgumentException("no other player " + nick + " in the room");
        PhotonNetwork.RemoveRemotePlayer(player);
    }

    static void Ensure()
    {
        if (s_instance != null) return;
        var go = new GameObject(nameof(RemotePlayers));
        DontDestroyOnLoad(go);
        s_instance = go.AddComponent<RemotePlayers>();
        PhotonView.Sent = rpc => { if (rpc == "EndOfGameMessage_RPC" && !PhotonNetwork.isMasterClient) HostFinished(PhotonNetwork.player); };
    }

    void Update()
    {
        if (!PhotonNetwork.inRoom) return;
        var me = PhotonNetwork.player.CustomProperties;
        var ids = PhotonNetwork.playerList.Select(p => p.ID).OrderBy(id => id).ToList();
        foreach (var p in PhotonNetwork.playerList.Where(p => !p.IsLocal))
        {
            var props = p.CustomProperties;
            var changes = new Hashtable();
            if (props[PhotonManager.READY_CHECK_KEY] == null) changes[PhotonManager.READY_CHECK_KEY] = true;
            if (!Equals(props[PhotonManager.WANTS_TO_RESTART_KEY], me[PhotonManager.WANTS_TO_RESTART_KEY])) changes[PhotonManager.WANTS_TO_RESTART_KEY] = me[PhotonManager.WANTS_TO_RESTART_KEY];

            // Loading steps: a new loading (a race, or a restart) starts over, a later step is followed; the car comes with Spawned.
            LR mine = (LR)Convert.ToInt32(me[PhotonManager.LOADING_READY_KEY] ?? 0), theirs = (LR)Convert.ToInt32(props[PhotonManager.LOADING_READY_KEY] ?? 0);
            var car = FindObjectsOfType<PhotonView>().FirstOrDefault(v => v.ownerId == p.ID);
            if (mine == LR.Loading && (theirs < LR.Loading || theirs == LR.Spawned))
            {
                if (car != null) PhotonNetwork.Destroy(car.gameObject);
                changes[PhotonManager.GRID_POSITION_KEY] = ids.IndexOf(p.ID);
                changes[PhotonManager.DRIVER_KEY] = me[PhotonManager.DRIVER_KEY];
                changes[PhotonManager.LOADING_READY_KEY] = mine;
                changes[PhotonManager.BEST_LAP_TIME_KEY] = null;
            }
            else if (mine > theirs && mine < LR.Spawned) changes[PhotonManager.LOADING_READY_KEY] = mine;
            else if (mine == LR.Spawned && theirs == LR.Activated)
            {
                var slot = IRDSPlaceCars.instance.gridPositionsCarsRollingStart.GetChild((int)props[PhotonManager.GRID_POSITION_KEY]);
                PhotonNetwork.InstantiateFor(p, "Cars/" + PhotonManager.Instance.GetCurrentRaceRoom().Car, slot.position, slot.rotation);
                changes[PhotonManager.LOADING_READY_KEY] = LR.Spawned;
            }
            else if (car != null && theirs == LR.Spawned) Drive(p, car);
            if (changes.Count > 0) PhotonNetwork.SetRemotePlayerProperties(p, changes);
        }
        if (!PhotonNetwork.isMasterClient) Host(PhotonNetwork.playerList);
    }

    /// <summary>
    /// The remote master starts the race once every player is ready, then spawns and starts it as each step is reached by all,
    /// and sends the restart once all voted or its wait ran out (the player's own PhotonManager counts the same 60 s).
    /// </summary>
    static void Host(PhotonPlayer[] players)
    {
        float remaining = PhotonManager.Instance.RemainingTimeToRestart;
        bool restartWaitRanOut = s_remainingTimeToRestart > 0 && remaining <= 0 && s_finished.Count >= players.Length;
        s_remainingTimeToRestart = remaining;
        Func<LR, bool> allAt = step => players.All(p => (LR)Convert.ToInt32(p.CustomProperties[PhotonManager.LOADING_READY_KEY] ?? 0) == step);
        if (PhotonManager.Instance.GetCurrentRaceRoom().Status == FSGRaceRoom.State.WaitingRoom && players.All(p => Equals(p.CustomProperties[PhotonManager.READY_CHECK_KEY], true)))
        {
            PhotonNetwork.room.SetCustomProperties(new Hashtable { { PhotonManager.STATUS_KEY, FSGRaceRoom.State.Ingame } });
            Send("StartRace_RPC", players.Select(p => p.ID).OrderBy(id => id).ToList().IntListToBytes());
        }
        else if (allAt(LR.Activated) && s_sent != "SpawnCar_RPC") Send("SpawnCar_RPC");
        else if (allAt(LR.Spawned) && s_sent == "SpawnCar_RPC")
        {
            s_finished.Clear();
            Send("IRDSStartRace_RPC");
        }
        else if ((restartWaitRanOut || players.All(p => Equals(p.CustomProperties[PhotonManager.WANTS_TO_RESTART_KEY], true))) && s_sent == "IRDSStartRace_RPC") Send("RestartGameFlowTrigger_RPC");
    }

    /// <summary>The remote master's handling of EndOfGameMessage_RPC: the finished players' ids go to every client.</summary>
    static void HostFinished(PhotonPlayer player)
    {
        s_finished.Add(player.ID);
        PhotonManager.Instance.photonView.ReceiveRPC(Master, "BroadcastEndOfGameMessageResult_RPC", s_finished.IntListToBytes());
    }

    /// <summary>A step of the race's flow from the remote master; each is sent once.</summary>
    static void Send(string rpc, params object[] args)
    {
        s_sent = rpc;
        PhotonManager.Instance.photonView.ReceiveRPC(Master, rpc, args);
    }

    static PhotonPlayer Master => PhotonNetwork.playerList.First(p => p.IsMasterClient);

    /// <summary>Streams the car's pose as its owner's client sends it (round the lap IRDS counts for it), and reports its finish once.</summary>
    static void Drive(PhotonPlayer p, PhotonView car)
    {
        var ai = car.GetComponent<IRDSCarControllerAI>();
        if (ai == null || ai.lapTime <= 0) return;
        if (ai.GetLap() > IRDSStatistics.totalLaps)
        {
            if (p.CustomProperties[PhotonManager.BEST_LAP_TIME_KEY] != null) return;
            PhotonNetwork.SetRemotePlayerProperties(p, new Hashtable { { PhotonManager.BEST_LAP_TIME_KEY, ai.GetFastestLapTime() } });
            if (PhotonNetwork.isMasterClient) PhotonManager.Instance.photonView.ReceiveRPC(p, "EndOfGameMessage_RPC");
            else HostFinished(p);
            return;
        }
        float a = 2f * Mathf.PI * (ai.GetLap() + ai.GetCurrentLapTime() / ai.lapTime), r = 50f + 3f * (ai.myGridPosition % 3);
        var pose = new Vector3(r * Mathf.Cos(a), 0f, r * Mathf.Sin(a));
        car.ReceiveSerializeData(pose.Vector3ToBytes().Concat(Quaternion.Euler(0f, -a * Mathf.Rad2Deg, 0f).QuaternionToBytes())
            .Concat(new byte[5 * 4]).Concat(Vector3.zero.Vector3ToBytes()).Concat(new byte[6 * 4]).Concat(Vector3.zero.Vector3ToBytes()).ToArray());
    }
}
