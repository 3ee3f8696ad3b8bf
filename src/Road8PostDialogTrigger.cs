/*
 * Plays the assigned timeline once, the first time any dialog menu closes after this object
 * starts.
 */
using System.Linq;
using UniRx;
using UnityEngine;
using UnityEngine.Playables;

public class Road8PostDialogTrigger : MonoBehaviour {
	public PlayableDirector playableDirector;

	private void Start () {
		MenuManager.instance.OnMenuClosedAsObservable()
		           .First(menu => menu is DialogMenu)
							 .Subscribe(_ => Triggered())
		           .AddTo(this);
	}

	private void Triggered() {
		playableDirector.Play();
	}
}
