/*
 * Runs the loading screen. The static LoadScene records the target build index and opens the scene
 * named "load screen". There, this component shows a tutorial prefab from Resources, loads the
 * target asynchronously while updating the slider, and activates it once the loading scene has
 * been up for two seconds. The tutorial comes from a fixed table keyed by level index, and the
 * player's highest stage level decides between a level's own tutorial and a random one.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Extensions;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Zenject;
using Random = UnityEngine.Random;

public class SceneLoader : MonoBehaviour {
	[SerializeField]
	private Slider progressSlider;

	[Inject]
	private Inventory inventory;

	private static int nextScene;

	private AsyncOperation op;
	
	private IEnumerator Start() {
		// The level index is the target build index minus 2, so loading scene 5 asks for the
		// tutorial of level 3.
		var tutorialToLoadKey = GetTutorialToLoad(nextScene - 2);
		var tutorialResource = Resources.LoadAsync($"Loadscreen/{tutorialToLoadKey}");
		yield return tutorialResource;
		Instantiate(tutorialResource.asset);
		
		op = SceneManager.LoadSceneAsync(nextScene);
		// With activation held, progress stops rising at 0.9, and the new scene waits until the
		// two-second minimum is reached.
		op.allowSceneActivation = false;
		while (Time.timeSinceLevelLoad < 2f) {
			progressSlider.value = op.progress;
			
			yield return null;
		}
		
		op.allowSceneActivation = true;
	}

	private void OnDestroy() {
		Resources.UnloadUnusedAssets();
	}

	public string GetTutorialToLoad(int levelIndex) {
		if (levelIndex == 68) {
			return "Tutorial 1 - Kill Zombies from Behind";
		}
		
		var maxAllowedLevelIndex = 1;
		if (inventory.stageData.Length > 0) {
			// Highest stage level index minus 2, but at least 1; with no stage data only tutorials
			// up to level 1 are eligible.
			maxAllowedLevelIndex = Mathf.Max(1, inventory.stageData.Max(data => data.levelIndex) - 2);
		}

		var tutorialsToLoad = GetAllTutorialsToLoad();
		// A level beyond the allowed range that has its own tutorial gets that tutorial: with
		// allowed 3, level 9 gives Use Brick.
		if (levelIndex > maxAllowedLevelIndex && tutorialsToLoad.Any(pair => pair.Key == levelIndex)) {
			return tutorialsToLoad.First(pair => pair.Key == levelIndex).Value;
		}

		// Otherwise, roughly 30% of loads show the double-action tutorial.
		if (Random.value > 0.7f) {
			return "Tutorial 10 - Double action with collectables";
		}
		
		// Else a tutorial with a key up to the allowed index is picked; with allowed 1, only the
		// level-1 tutorial qualifies.
		var maxIndexToLoad = Mathf.Min(maxAllowedLevelIndex, tutorialsToLoad.Max(pair => pair.Key));
		return tutorialsToLoad
			.Where(pair => pair.Key <= maxIndexToLoad)
			.Random()
			.Value;
	}

	/// <summary>
	/// Keys are level indices and the array is not in key order, so callers look entries up by key.
	/// </summary>
	public static KeyValuePair<int, string>[] GetAllTutorialsToLoad() {
		var firstScenario = new KeyValuePair<int, string>(1, "Tutorial 1 - Kill Zombies from Behind");
		var killOneAtATime = new KeyValuePair<int, string>(2, "Tutorial 5 - Double Kill");
		
		var pushBox = new KeyValuePair<int, string>(3, $"Tutorial 2 - Push Box");
		var pistol = new KeyValuePair<int, string>(4, $"Tutorial 3 - Pistol");
		var zombieStopsAtBoxes = new KeyValuePair<int, string>(5, $"Tutorial 9 - Zombie stop at boxes");
		var doubleAction = new KeyValuePair<int, string>(6, $"Tutorial 10 - Double action with collectables");
		
		var useBrick = new KeyValuePair<int, string>(9, $"Tutorial 4 - Use Brick");
		
		var holes = new KeyValuePair<int, string>(17, $"Tutorial 6 - Holes");
		var rangedHuman = new KeyValuePair<int, string>(19, $"Tutorial 7 - Ranged Humans");
		var zombieAttackHuman = new KeyValuePair<int, string>(20, $"Tutorial 8 - Zombies Kill Humans");

		var tutorialsToLoad = new[] {
			firstScenario,
			pushBox,
			pistol,
			useBrick,
			killOneAtATime,
			holes,
			rangedHuman,
			zombieAttackHuman,
			zombieStopsAtBoxes,
			doubleAction,
		};
		return tutorialsToLoad;
	}
	
	public static void LoadScene(string sceneName) {
		LoadScene(ScenesFromBuildSettings.GetSceneIndexByName(sceneName));
	}

	public static void LoadScene(int sceneIndex) {
		nextScene = sceneIndex;
		SceneManager.LoadScene("load screen");
	}
}
