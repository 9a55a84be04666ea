// Stand-in for Internet Reachability Verifier: reports the status the host sets in SimulatedStatus.
using UnityEngine;

public class InternetReachabilityVerifier : MonoBehaviour {
    public enum Status { Offline, PendingVerification, Error, Mismatch, NetVerified }
    public delegate void StatusChangedDelegate(Status newStatus);

    /// <summary>Host setting: the status reported from the verifier's first Update on; a change is announced on the next frame.</summary>
    public static Status SimulatedStatus = Status.NetVerified;

    static InternetReachabilityVerifier _instance;

    public StatusChangedDelegate statusChangedDelegate;
    public Status status { get; private set; } = Status.PendingVerification;

    /// <summary>The verifier in the scene, or one made on a hidden DontDestroyOnLoad object.</summary>
    public static InternetReachabilityVerifier Instance {
        get {
            if (_instance == null) _instance = FindObjectOfType<InternetReachabilityVerifier>();
            if (_instance == null) {
                var go = new GameObject("InternetReachabilityVerifier");
                DontDestroyOnLoad(go);
                _instance = go.AddComponent<InternetReachabilityVerifier>();
            }
            return _instance;
        }
    }

    void Awake() { if (_instance == null) _instance = this; }

    void Update() {
        if (status == SimulatedStatus) return;
        status = SimulatedStatus;
        if (statusChangedDelegate != null) statusChangedDelegate(status);
    }
}
