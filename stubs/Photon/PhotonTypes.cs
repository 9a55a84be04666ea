// Stand-in for Photon PUN classic: the data types (Hashtable, players, rooms, options, RPC/serialize types, PunBehaviour).
using System;
using System.Collections.Generic;
using System.Linq;
using ExitGames.Client.Photon;

namespace ExitGames.Client.Photon {
    // Photon's Hashtable: a missing key reads as null.
    public class Hashtable : Dictionary<object, object> {
        public Hashtable() { }
        public Hashtable(IDictionary<object, object> d) : base(d) { }
        public new object this[object key] {
            get => TryGetValue(key, out var v) ? v : null;
            set => base[key] = value;
        }
        // Merges changes as the server caches them: null removes a key, enums travel as their number.
        internal void MergeStripped(Hashtable changes) {
            foreach (var kv in changes) {
                if (kv.Value == null) Remove(kv.Key);
                else base[kv.Key] = kv.Value is Enum ? Convert.ToInt32(kv.Value) : kv.Value;
            }
        }
        public override string ToString() => "{" + string.Join(", ", this.Select(kv => kv.Key + "=" + kv.Value)) + "}";
    }
}

namespace Photon {
    // Base of the game's Photon-aware classes: the callbacks PhotonNetwork sends by name, and photonView.
    public class PunBehaviour : UnityEngine.MonoBehaviour {
        public PhotonView photonView => GetComponent<PhotonView>();
        public virtual void OnConnectedToPhoton() { }
        public virtual void OnConnectedToMaster() { }
        public virtual void OnJoinedLobby() { }
        public virtual void OnCreatedRoom() { }
        public virtual void OnJoinedRoom() { }
        public virtual void OnLeftRoom() { }
        public virtual void OnPhotonCreateRoomFailed(object[] codeAndMsg) { }
        public virtual void OnPhotonJoinRoomFailed(object[] codeAndMsg) { }
        public virtual void OnPhotonPlayerConnected(PhotonPlayer newPlayer) { }
        public virtual void OnPhotonPlayerDisconnected(PhotonPlayer otherPlayer) { }
        public virtual void OnPhotonCustomRoomPropertiesChanged(Hashtable propertiesThatChanged) { }
        public virtual void OnDisconnectedFromPhoton() { }
    }
}

/// <summary>
/// Only four targets exist in this stub; PUN classic also has the buffered ones (AllBuffered,
/// OthersBuffered, AllBufferedViaServer).
/// </summary>
public enum PhotonTargets { All, Others, MasterClient, AllViaServer }
public enum CustomAuthenticationType : byte { Custom = 0, None = byte.MaxValue }

[AttributeUsage(AttributeTargets.Method)]
public class PunRPC : Attribute { }

public class AuthenticationValues {
    public CustomAuthenticationType AuthType = CustomAuthenticationType.None;
    public string AuthGetParameters = "";
    public void AddAuthParameter(string key, string value) =>
        AuthGetParameters += (AuthGetParameters.Length > 0 ? "&" : "") + Uri.EscapeDataString(key) + "=" + Uri.EscapeDataString(value ?? "");
}

public class ServerSettings { public string PreferredRegion = "eu"; }

public class TypedLobby {
    public static readonly TypedLobby Default = new TypedLobby();
    public string Name = "";
    public bool IsDefault => string.IsNullOrEmpty(Name);
    public override string ToString() => "lobby '" + Name + "'" + (IsDefault ? " (default)" : "");
}

public class RoomOptions {
    public bool IsVisible = true, IsOpen = true, CleanupCacheOnLeave = true;
    public byte MaxPlayers;
    public Hashtable CustomRoomProperties;
    public string[] CustomRoomPropertiesForLobby;
}

// A lobby-list entry: a snapshot of a room with only its lobby properties.
public class RoomInfo {
    public string Name { get; internal set; }
    public Hashtable CustomProperties { get; internal set; } = new Hashtable();
    public virtual int PlayerCount { get; internal set; }
    public byte MaxPlayers { get; internal set; }
    public bool IsOpen { get; set; } = true;
    public bool IsVisible { get; set; } = true;
    public override string ToString() => string.Format("Room: '{0}' {1},{2} {3}/{4} players.", Name, IsVisible ? "visible" : "hidden", IsOpen ? "open" : "closed", PlayerCount, MaxPlayers);
}

// A room as the stand-in server keeps it; PhotonNetwork.room is the one the local player is in.
public class Room : RoomInfo {
    internal readonly List<PhotonPlayer> players = new List<PhotonPlayer>();
    internal string[] lobbyKeys = new string[0];
    internal int masterId, nextId = 1;
    internal bool cleanupOnLeave = true;
    public override int PlayerCount => players.Count;

    public void SetCustomProperties(Hashtable propertiesToSet) {
        CustomProperties.MergeStripped(propertiesToSet);
        if (PhotonNetwork.inRoom && PhotonNetwork.room == this) PhotonNetwork.Later(() => PhotonNetwork.Broadcast("OnPhotonCustomRoomPropertiesChanged", propertiesToSet));
    }
    internal RoomInfo Snapshot() => new RoomInfo {
        Name = Name, PlayerCount = PlayerCount, MaxPlayers = MaxPlayers, IsOpen = IsOpen, IsVisible = IsVisible,
        CustomProperties = new Hashtable(CustomProperties.Where(kv => lobbyKeys.Contains(kv.Key as string)).ToDictionary(kv => kv.Key, kv => kv.Value)),
    };
}

public class PhotonPlayer {
    public int ID { get; internal set; } = -1;
    /// <summary>
    /// Setting this only changes the field on this client; in PUN classic a remote player's name
    /// can't be set, and the local player's new name is sent to the room.
    /// </summary>
    public string NickName { get; set; } = "";
    public readonly bool IsLocal;
    public Hashtable CustomProperties { get; } = new Hashtable();
    public Hashtable AllProperties => new Hashtable(CustomProperties) { [(byte)255] = NickName };
    public bool IsMasterClient => PhotonNetwork.room != null && PhotonNetwork.room.masterId == ID && PhotonNetwork.room.players.Contains(this);
    public PhotonPlayer(bool isLocal, int id, string nickName) { IsLocal = isLocal; ID = id; NickName = nickName; }

    // Merges the changes (null removes a key); in a room every client hears OnPhotonPlayerPropertiesChanged.
    public void SetCustomProperties(Hashtable propertiesToSet) {
        CustomProperties.MergeStripped(propertiesToSet);
        if (PhotonNetwork.inRoom) PhotonNetwork.Later(() => PhotonNetwork.Broadcast("OnPhotonPlayerPropertiesChanged", (object)new object[] { this, propertiesToSet }));
    }
    public override string ToString() => string.Format("#{0:00} '{1}'{2}", ID, NickName, IsMasterClient ? "(master)" : "");
}

public class PhotonMessageInfo {
    public readonly PhotonPlayer sender;
    public PhotonMessageInfo(PhotonPlayer sender) { this.sender = sender; }
}

public class PhotonStream {
    readonly List<object> _data;
    int _read;
    public bool isWriting { get; }
    public PhotonStream(bool write, object[] incoming = null) { isWriting = write; _data = new List<object>(incoming ?? new object[0]); }
    /// <summary>
    /// Values are added even when the stream is reading; PUN classic logs an error and ignores
    /// SendNext on a reading stream.
    /// </summary>
    public void SendNext(object obj) => _data.Add(obj);
    /// <summary>
    /// Reading past the end, or from a writing stream, gives null here; PUN classic logs an error
    /// for a writing stream and throws past the end.
    /// </summary>
    public object ReceiveNext() => _read < _data.Count ? _data[_read++] : null;
}
