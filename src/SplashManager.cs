/*
 * Shows the splash for delayTime seconds, then loads MainScene.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;

public class SplashManager : MonoBehaviour {

    public float delayTime = 3f;

    /// <summary>
    /// Unity runs an IEnumerator Start as a coroutine.
    /// </summary>
    private IEnumerator Start() {
        yield return new WaitForSeconds(delayTime);
        SceneManager.LoadScene("MainScene");
    }
}
