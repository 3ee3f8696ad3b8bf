/*
 * Auto-advances a promotional banner carousel and opens the promotion menu on taps. A timer moves
 * to the next page every carouselInterval seconds and wraps around after the last page. Pressing
 * the scroll rect stops the timer, and each release starts it again. A press and release no more
 * than clickMaxDistance pixels apart counts as a tap.
 */
using System;
using UniRx;
using UniRx.Triggers;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.EventSystems;
using UnityEngine.UI.Extensions;

public class PromoBanner : MonoBehaviour {
	[SerializeField]
	private ScrollSnap horizontalScrollSnap;
	
	[Space]
	[Sirenix.OdinInspector.SuffixLabel("sec")]
	[SerializeField]
	private float carouselInterval = 2f;
	
	[Sirenix.OdinInspector.MinValue(0)]
	[SerializeField]
	private float clickMaxDistance = 20;
	
	private CompositeDisposable disposable;

	private void Start () {
		disposable = new CompositeDisposable();
		disposable.AddTo(this);
		
		IObservable<PointerEventData> onPointerUp = horizontalScrollSnap._scroll_rect.OnPointerUpAsObservable();
		IObservable<PointerEventData> onPointerDown = horizontalScrollSnap._scroll_rect.OnPointerDownAsObservable();
		
		Vector2 pointerDownClickPosition = Vector2.zero;
		onPointerDown.Subscribe(p => { pointerDownClickPosition = p.position; });
		onPointerUp.Subscribe(p => {
			var pointerUpClickPosition = p.position;
			var distance = (pointerDownClickPosition - pointerUpClickPosition).magnitude;
			if (distance <= clickMaxDistance)
				DynamicPromotionMenu.Show();
		}).AddTo(disposable);

		// TakeUntil completes the timer on the next press, so it does not change pages while the
		// user drags.
		IObservable<long> onTimer =
			Observable.Interval(TimeSpan.FromSeconds(carouselInterval))
			          .Do(_ => Next())
			          .TakeUntil(onPointerDown);
		onTimer.Subscribe().AddTo(disposable);
		
		onPointerUp.Subscribe(_ => {
			onTimer.Subscribe().AddTo(disposable);
		}).AddTo(disposable);
	}

	private void Next() {
		int currentPage = horizontalScrollSnap.CurrentPage();
		int count = horizontalScrollSnap._scroll_rect.content.childCount;
		
		// With 3 pages, page 2 returns to page 0 instead of advancing.
		if (currentPage + 1 >= count)
			horizontalScrollSnap.ChangePage(0);
		else
			horizontalScrollSnap.NextScreen();
	}
}
