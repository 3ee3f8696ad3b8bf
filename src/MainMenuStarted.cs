/*
 * Waits frame by frame until both tutorial flags in the inventory are set, then one more second.
 * It then shows the prison-available menu when the remote setting asks for it, and afterwards runs
 * the startup content.
 */
using System;
using System.Collections;
using Menus;
using UniRx;
using UnityEngine;
using Zenject;

public class MainMenuStarted : MonoBehaviour
{
	[Inject] Inventory inventory;
	[Inject] private ApplicationSetup.Stages.AllStages allStages;
	[Inject] private IRemoteSettings remoteSettings;
	
	private ShowContentAtStartup showContentAtStartup;

	private void Awake()
	{
		// Looked up in Awake so it is ready before the Start coroutine uses it.
		showContentAtStartup = FindObjectOfType<ShowContentAtStartup>();
	}

	private IEnumerator Start()
	{
		while (HasTutorialEnded() == false)
		{
			yield return null;
		}

		yield return new WaitForSeconds(1.0f);

		// Do runs MainMenu_Run when the observable emits: at once for ReturnUnit, or when the menu
		// observable emits.
		ShowPrisionAvailableIfNeeded()
			.Do(_ => showContentAtStartup.MainMenu_Run())
			.Subscribe()
			.AddTo(this);
	}

	private IObservable<Unit> ShowPrisionAvailableIfNeeded() 
	{
		bool shouldNotifyUser = remoteSettings.showPrisionAvailableAtStart;

		// The menu is skipped when the remote setting is off or the player already bought chapter
		// index 4.
		if (shouldNotifyUser == false ||
			allStages.chapters[4].HasPlayerPurchaced(inventory))
		{
			return Observable.ReturnUnit();
		}

		return PrisionAvailableMenu.ShowAsObservable();
	}

	private bool HasTutorialEnded()
	{
		return inventory.tutorialGameMechanics && inventory.tutorialMenuNavigation;
	}
}
