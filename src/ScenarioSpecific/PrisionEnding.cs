/*
 * Waits for the director to start and then finish playing, and half a second later loads build
 * index 2 through the loading screen.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Playables;

namespace ScenarioSpecific {
	public class PrisionEnding : MonoBehaviour {
		public PlayableDirector director;

		private IEnumerator Start() {
			while (director.state != PlayState.Playing) {
				yield return null;
			}

			while (director.state == PlayState.Playing) {
				yield return null;
			}
			
			yield return new WaitForSeconds(0.5f);
			
			GoToMainMenu();
		}

		private void GoToMainMenu() {
			SceneLoader.LoadScene(2);
		}
	}
}
