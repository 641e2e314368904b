/*
 * Waits for the end of the first frame, then loads build-index scene 1.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.SceneManagement;

public class SplashController : MonoBehaviour {

	IEnumerator Start() {
		yield return Yielders.EndOfFrame;
		SceneManager.LoadScene (1);
	}
}
