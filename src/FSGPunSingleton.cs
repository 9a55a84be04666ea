using UnityEngine;

/// <summary>
/// Singleton base for Photon components: the PUN callbacks and photonView come from PunBehaviour,
/// and the instance is the one FSGSingleton keeps for T, so both names agree.
/// </summary>
public abstract class FSGPunSingleton<T> : Photon.PunBehaviour where T : MonoBehaviour
{
    public static T Instance { get { return FSGSingleton<T>.Instance; } }

    protected virtual void Awake()
    {
        if (!FSGSingleton<T>.Register(this))
        {
            Destroy(gameObject);
        }
    }
}
