using UnityEngine;

/// <summary>
/// Scene singleton base. The first instance to Awake becomes Instance; a later copy of the same T
/// (a reloaded scene holding a DontDestroyOnLoad manager) destroys its own GameObject.
/// Instance is null while none exists. Before any Awake has registered one (Awake order is not
/// guaranteed, and some subclasses skip base.Awake) the scene is searched for one.
/// </summary>
public abstract class FSGSingleton<T> : MonoBehaviour where T : MonoBehaviour
{
    static T _instance;

    public static T Instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = FindObjectOfType<T>();
            }
            return _instance;
        }
    }

    protected virtual void Awake()
    {
        if (!Register(this))
        {
            Destroy(gameObject);
        }
    }

    /// <summary>
    /// Shared with FSGPunSingleton, so both bases keep one instance per T. Returns false when
    /// another instance is already alive.
    /// </summary>
    internal static bool Register(MonoBehaviour candidate)
    {
        if (Instance != null && Instance != candidate)
        {
            return false;
        }
        _instance = (T)candidate;
        return true;
    }
}
