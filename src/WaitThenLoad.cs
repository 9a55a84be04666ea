using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Sits in the first scene: a frame after it starts it loads the bootstrap scene in the
/// background, holding the activation until InitLoadingUI allows it.
/// </summary>
public class WaitThenLoad : MonoBehaviour
{
    /// <summary>Null until the load starts.</summary>
    public AsyncOperation LoadBootStrapOperation { get; private set; }

    void Start()
    {
        StartCoroutine(LoadAfterAFrame());
    }

    IEnumerator LoadAfterAFrame()
    {
        yield return null;
        LoadBootStrapOperation = SceneManager.LoadSceneAsync(GameConstants.BOOTSTRAP_SCENE);
        LoadBootStrapOperation.allowSceneActivation = false;
    }
}
