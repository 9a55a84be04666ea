// Stand-in for Photon PUN classic (PhotonNetwork): an in-process game server for one client.
using System;
using System.Collections.Generic;
using System.Linq;
using ExitGames.Client.Photon;
using UnityEngine;
using Object = UnityEngine.Object;

// Connection, lobby, rooms with custom properties, players, master client, PhotonNetwork.Instantiate.
// Server answers and callbacks come on a later frame; callbacks go by name to every active MonoBehaviour.
public static class PhotonNetwork {
    // Settings the game writes.
    public static ServerSettings PhotonServerSettings = new ServerSettings();
    public static float BackgroundTimeout = 60f;
    public static AuthenticationValues AuthValues;
    public static bool autoJoinLobby = true, automaticallySyncScene;
    public static int sendRateOnSerialize = 10;
    public static TypedLobby lobby { get; set; } = TypedLobby.Default;

    // Host hook: while true every connect attempt fails (no server reachable), followed by OnDisconnectedFromPhoton.
    public static bool ConnectFails;

    static readonly List<Room> s_rooms = new List<Room>();
    static readonly List<PhotonView> s_spawned = new List<PhotonView>();
    static readonly List<(int frame, Action act)> s_queue = new List<(int, Action)>();
    static GameObject s_runner;
    static Room s_room;
    static bool s_leaving, s_connecting;
    static float s_sinceSend;
    static int s_lastViewId;

    public static bool connected { get; private set; }
    public static bool insideLobby { get; private set; }
    public static PhotonPlayer player { get; private set; } = new PhotonPlayer(true, -1, "");
    public static Room room => s_room;
    public static bool inRoom => s_room != null && !s_leaving;
    public static bool isMasterClient => player.IsMasterClient;
    public static PhotonPlayer[] playerList => s_room == null ? new[] { player } : s_room.players.ToArray();
    public static int GetPing() => connected ? Mathf.RoundToInt(Time.unscaledDeltaTime * 1000f) : 0;

    public static bool ConnectUsingSettings(string gameVersion) {
        if (connected || s_connecting) { Debug.LogWarning("ConnectUsingSettings: already connected or connecting"); return false; }
        s_connecting = true;
        Later(() => {
            if (!s_connecting) return;
            s_connecting = false;
            if (ConnectFails) { Broadcast("OnDisconnectedFromPhoton"); return; }
            connected = true;
            Broadcast("OnConnectedToPhoton");
            ToMaster();
        });
        return true;
    }

    public static void Disconnect() { if (connected || s_connecting) Later(Drop); }

    // Host hook: the connection is lost (network drop): OnLeftRoom if in a room, then OnDisconnectedFromPhoton.
    public static void SimulateConnectionLoss() => Disconnect();

    public static bool CreateRoom(string roomName, RoomOptions options, TypedLobby typedLobby) {
        if (!connected || s_room != null) { Debug.LogError("CreateRoom: not connected, or already in a room"); return false; }
        options = options ?? new RoomOptions();
        roomName = string.IsNullOrEmpty(roomName) ? Guid.NewGuid().ToString() : roomName;
        Later(() => {
            if (!connected) return;
            if (s_rooms.Any(r => r.Name == roomName)) {
                Broadcast("OnPhotonCreateRoomFailed", (object)new object[] { (short)32766, "A game with the specified id already exist." });
                return;
            }
            var room = new Room {
                Name = roomName, MaxPlayers = options.MaxPlayers, IsOpen = options.IsOpen, IsVisible = options.IsVisible,
                lobbyKeys = options.CustomRoomPropertiesForLobby ?? new string[0], cleanupOnLeave = options.CleanupCacheOnLeave,
            };
            if (options.CustomRoomProperties != null) room.CustomProperties.MergeStripped(options.CustomRoomProperties);
            s_rooms.Add(room);
            Enter(room);
            Broadcast("OnCreatedRoom");
            Broadcast("OnJoinedRoom");
        });
        return true;
    }

    public static bool JoinRoom(string roomName) {
        if (!connected || s_room != null) { Debug.LogError("JoinRoom: not connected, or already in a room"); return false; }
        Later(() => {
            if (!connected) return;
            var r = s_rooms.FirstOrDefault(x => x.Name == roomName);
            object[] fail = r == null ? new object[] { (short)32758, "Game does not exist" }
                : !r.IsOpen ? new object[] { (short)32764, "Game closed" }
                : r.MaxPlayers > 0 && r.PlayerCount >= r.MaxPlayers ? new object[] { (short)32765, "Game full" } : null;
            if (fail != null) { Broadcast("OnPhotonJoinRoomFailed", (object)fail); return; }
            Enter(r);
            Broadcast("OnJoinedRoom");
        });
        return true;
    }

    // OnLeftRoom on the next frame, then back on the master server (lobby) the frame after.
    public static bool LeaveRoom() {
        if (!inRoom) { Debug.LogWarning("LeaveRoom: not in a room"); return false; }
        s_leaving = true;
        Later(() => {
            if (s_room == null) return;
            LeaveNow();
            Later(ToMaster);
        });
        return true;
    }

    // Open, visible rooms other than the own one, with only their lobby properties; empty outside the lobby.
    public static RoomInfo[] GetRoomList() =>
        insideLobby ? s_rooms.Where(r => r != s_room && r.IsOpen && r.IsVisible).Select(r => r.Snapshot()).ToArray() : new RoomInfo[0];

    // Clones the prefab registered at Resources/<prefabName>; its PhotonViews get ids and the local owner.
    public static GameObject Instantiate(string prefabName, Vector3 position, Quaternion rotation, byte group) {
        if (!inRoom) { Debug.LogError("PhotonNetwork.Instantiate " + prefabName + ": not in a room"); return null; }
        return Spawn(player, prefabName, position, rotation);
    }

    public static void Destroy(GameObject go) {
        if (go == null) return;
        s_spawned.RemoveAll(v => v == null || v.gameObject == go);
        Object.Destroy(go);
    }

    // ---- Host hooks (the start and the tests play the other players through these) ----

    // Another player's room on the server, listed in the lobby with all of `props`; its first player is the master.
    public static Room AddRemoteRoom(string name, Hashtable props, int playerCount, byte maxPlayers) {
        var r = new Room { Name = name, MaxPlayers = maxPlayers, masterId = 1 };
        if (props != null) { r.CustomProperties.MergeStripped(props); r.lobbyKeys = props.Keys.OfType<string>().ToArray(); }
        for (int i = 0; i < Math.Max(1, playerCount); i++) r.players.Add(new PhotonPlayer(false, r.nextId++, "Player" + (i + 1)));
        s_rooms.Add(r);
        return r;
    }

    // A remote player joins the current room: OnPhotonPlayerConnected on the next frame.
    public static PhotonPlayer AddRemotePlayer(string nickName, Hashtable props) {
        if (s_room == null) throw new InvalidOperationException("AddRemotePlayer: not in a room");
        var p = new PhotonPlayer(false, s_room.nextId++, nickName);
        if (props != null) p.CustomProperties.MergeStripped(props);
        s_room.players.Add(p);
        Later(() => Broadcast("OnPhotonPlayerConnected", p));
        return p;
    }

    // A remote player leaves the current room: the master passes on if it was theirs; next frame
    // OnPhotonPlayerDisconnected, then their networked objects are removed.
    public static void RemoveRemotePlayer(PhotonPlayer p) {
        var r = s_room;
        if (r == null || p == null || p.IsLocal || !r.players.Contains(p)) return;
        RemoveFrom(r, p);
        Later(() => {
            Broadcast("OnPhotonPlayerDisconnected", p);
            if (r.cleanupOnLeave) DestroySpawned(v => v.ownerId == p.ID);
        });
    }

    // A remote player changes their custom properties (OnPhotonPlayerPropertiesChanged next frame).
    public static void SetRemotePlayerProperties(PhotonPlayer p, Hashtable props) => p.SetCustomProperties(props);

    // An object a remote player instantiated in the current room (isMine false; owner = that player).
    public static GameObject InstantiateFor(PhotonPlayer owner, string prefabName, Vector3 position, Quaternion rotation) =>
        Spawn(owner, prefabName, position, rotation);

    // Forgets the server, the connection, queued answers and settings (tests call it with EngineHost.Reset).
    public static void Reset() {
        s_rooms.Clear(); s_spawned.Clear(); s_queue.Clear();
        if (s_runner != null) Object.DestroyImmediate(s_runner);
        s_runner = null; s_room = null;
        s_leaving = s_connecting = ConnectFails = automaticallySyncScene = false;
        connected = insideLobby = false;
        s_sinceSend = 0; s_lastViewId = 0;
        player = new PhotonPlayer(true, -1, "");
        PhotonServerSettings = new ServerSettings();
        BackgroundTimeout = 60f; AuthValues = null; autoJoinLobby = true; sendRateOnSerialize = 10; lobby = TypedLobby.Default;
    }

    // ---- Inner workings ----

    internal static PhotonPlayer FindPlayer(int id) =>
        id <= 0 ? null : s_room?.players.FirstOrDefault(p => p.ID == id) ?? (player.ID == id ? player : null);

    // Runs `act` on a later frame from the hidden runner.
    internal static void Later(Action act) {
        if (s_runner == null) {
            s_runner = new GameObject("PhotonRunner");
            s_runner.AddComponent<PhotonRunner>();
            Object.DontDestroyOnLoad(s_runner);
        }
        s_queue.Add((Time.frameCount, act));
    }

    // Sends a PUN callback by name to every active MonoBehaviour that defines it.
    internal static void Broadcast(string method, params object[] args) {
        foreach (var b in Object.FindObjectsOfType<MonoBehaviour>())
            if (b != null) b.Send(method, args.Length == 0 ? null : args);
    }

    internal static void Pump() {
        int now = Time.frameCount;
        var due = s_queue.FindAll(q => q.frame != now);
        s_queue.RemoveAll(q => q.frame != now);
        foreach (var q in due) EngineHost.Guard(() => { q.act(); return null; });

        // Local views write their state sendRateOnSerialize times a second (nobody receives it here).
        if (!inRoom) return;
        s_sinceSend += Time.unscaledDeltaTime;
        if (s_sinceSend < 1f / Mathf.Max(1, sendRateOnSerialize) - 0.001f) return;
        s_sinceSend = 0;
        foreach (var v in Object.FindObjectsOfType<PhotonView>()) if (v.enabled && v.isMine) v.Serialize(true, null);
    }

    static void ToMaster() {
        if (!connected) return;
        if (!autoJoinLobby) { Broadcast("OnConnectedToMaster"); return; }
        insideLobby = true;
        lobby = TypedLobby.Default;
        Broadcast("OnJoinedLobby");
    }

    static void Enter(Room r) {
        player.ID = r.nextId++;
        r.players.Add(player);
        if (r.players.All(p => p.ID != r.masterId)) r.masterId = player.ID;
        s_room = r;
        s_leaving = insideLobby = false;
    }

    // Leaving cleans up every networked object here, as PUN does.
    static void LeaveNow() {
        DestroySpawned(v => true);
        RemoveFrom(s_room, player);
        s_room = null;
        s_leaving = false;
        player.ID = -1;
        Broadcast("OnLeftRoom");
    }

    static void Drop() {
        if (!connected && !s_connecting) return;
        s_connecting = false;
        if (s_room != null) LeaveNow();
        connected = insideLobby = false;
        Broadcast("OnDisconnectedFromPhoton");
    }

    static void RemoveFrom(Room r, PhotonPlayer p) {
        r.players.Remove(p);
        if (r.players.Count == 0) s_rooms.Remove(r);
        else if (r.masterId == p.ID) r.masterId = r.players.Min(x => x.ID);
    }

    static void DestroySpawned(Func<PhotonView, bool> which) {
        foreach (var v in s_spawned.Where(v => v != null && which(v)).ToList()) Object.Destroy(v.gameObject);
        s_spawned.RemoveAll(v => v == null || which(v));
    }

    static GameObject Spawn(PhotonPlayer owner, string prefabName, Vector3 position, Quaternion rotation) {
        var prefab = Resources.Load<GameObject>(prefabName);
        if (prefab == null) { Debug.LogError("PhotonNetwork.Instantiate: no prefab registered at " + prefabName); return null; }
        // Ids go on the template before cloning, so the clone's Awake already sees its owner.
        var views = prefab.GetComponentsInChildren<PhotonView>(true);
        foreach (var v in views) { v.ownerId = owner.ID; v.viewID = owner.ID * 1000 + ++s_lastViewId % 999 + 1; }
        GameObject go;
        try { go = Object.Instantiate(prefab, position, rotation); }
        finally { foreach (var v in views) v.ownerId = v.viewID = 0; }
        go.SetActive(true);   // registered prefabs are kept as inactive templates
        s_spawned.AddRange(go.GetComponentsInChildren<PhotonView>(true));
        return go;
    }
}

// The hidden runner: pumps PhotonNetwork's queue and serialization each frame.
internal sealed class PhotonRunner : MonoBehaviour {
    void Update() => PhotonNetwork.Pump();
}
