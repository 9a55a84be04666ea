using UnityEngine;

/// <summary>
/// The TORBENIA name of FSGSingleton: it shares the same Instance per T.
/// </summary>
public abstract class TORBENIASingleton<T> : FSGSingleton<T> where T : MonoBehaviour
{
}
