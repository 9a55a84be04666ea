// Stand-in for Photon PUN classic: PhotonView (network id, owner, RPCs to [PunRPC] methods, OnPhotonSerializeView).
using System.Linq;
using System.Reflection;
using UnityEngine;

public class PhotonView : MonoBehaviour {
    const BindingFlags All = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
    public int viewID;
    public int ownerId;   // 0: a scene object, run by the master client
    public PhotonPlayer owner => PhotonNetwork.FindPlayer(ownerId);
    public bool isMine => ownerId == 0 ? PhotonNetwork.isMasterClient : ownerId == PhotonNetwork.player.ID;
    // Host hook: each RPC this client sends that reaches another player (all but MasterClient from the master).
    public static System.Action<string> Sent;

    // All and MasterClient run here at once, AllViaServer on the next frame (back from the server); Others never here.
    public void RPC(string methodName, PhotonTargets target, params object[] parameters) {
        if (!PhotonNetwork.inRoom) { Debug.LogError("PhotonView.RPC " + methodName + ": not in a room"); return; }
        if (target != PhotonTargets.MasterClient || !PhotonNetwork.isMasterClient) Sent?.Invoke(methodName);
        if (target == PhotonTargets.Others || target == PhotonTargets.MasterClient && !PhotonNetwork.isMasterClient) return;
        var sender = PhotonNetwork.player;
        if (target == PhotonTargets.AllViaServer) PhotonNetwork.Later(() => Execute(methodName, sender, parameters));
        else Execute(methodName, sender, parameters);
    }

    // Host hook: an RPC that a remote player sent to this view; it runs on the next frame.
    public void ReceiveRPC(PhotonPlayer sender, string methodName, params object[] parameters) =>
        PhotonNetwork.Later(() => Execute(methodName, sender, parameters));

    // Host hook: serialized data from the remote owner; OnPhotonSerializeView reads it on the next frame.
    public void ReceiveSerializeData(params object[] data) => PhotonNetwork.Later(() => Serialize(false, data));

    void Execute(string methodName, PhotonPlayer sender, object[] args) {
        if (this == null) return;
        args = args ?? new object[0];
        bool found = false;
        foreach (var b in GetComponents<MonoBehaviour>())
            foreach (var m in b.GetType().GetMethods(All).Where(m => m.Name == methodName && m.IsDefined(typeof(PunRPC), true))) {
                var ps = m.GetParameters();
                object[] call = ps.Length == args.Length + 1 && ps[ps.Length - 1].ParameterType == typeof(PhotonMessageInfo)
                    ? args.Append(new PhotonMessageInfo(sender)).ToArray() : args;
                if (ps.Length != call.Length) continue;
                found = true;
                EngineHost.Guard(() => m.Invoke(b, call));
            }
        if (!found) Debug.LogError("PhotonView with ID " + viewID + ": no [PunRPC] method " + methodName + " taking " + args.Length + " argument(s)");
    }

    // Runs the observed components' OnPhotonSerializeView (every MonoBehaviour here that defines it).
    internal void Serialize(bool write, object[] data) {
        if (this == null) return;
        var stream = new PhotonStream(write, data);
        var info = new PhotonMessageInfo(write ? PhotonNetwork.player : owner);
        var sig = new[] { typeof(PhotonStream), typeof(PhotonMessageInfo) };
        foreach (var b in GetComponents<MonoBehaviour>()) {
            var m = b.GetType().GetMethod("OnPhotonSerializeView", All, null, sig, null);
            if (m != null && b.enabled) EngineHost.Guard(() => m.Invoke(b, new object[] { stream, info }));
        }
    }
}
