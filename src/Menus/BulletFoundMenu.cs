using Renbevan.MenuSystem;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace Menus
{
	public class BulletFoundMenu : Menu<BulletFoundMenu>
	{
		[SerializeField] private CanvasGroup canvasGroup;
		[SerializeField] private Image hearthImage;
		[SerializeField] private Transform hearthEndTrasnform;

		void PlayFoundAnimation(Vector3 screenPoint)
		{
			hearthImage.transform.position = screenPoint;

			// It waits 1.7 s, then moves for 1 s while scaling for 0.5 s, holds for 0.5 s and
			// fades for 0.5 s. The menu closes about 3.2 s after it opens.
			Sequence bulletInMapSequence = DOTween.Sequence()
				.AppendInterval(1.7f)
				.Append(hearthImage.transform.DOMove(hearthEndTrasnform.position, 1))
				.Join(DOTween.Sequence()
					.Append(hearthImage.transform.DOScale(0.5f, 0.5f))
					.AppendInterval(0.5f)
					.Append(hearthImage.DOFade(0, 0.5f)))
				.AppendCallback(Close);
		}

		public static void Show(Vector3 wpos)
		{
			Open();
			// The image is placed in screen space, so the world point is converted through the
			// main camera.
			var screenPoint = Camera.main.WorldToScreenPoint(wpos);
			instance.PlayFoundAnimation(screenPoint);
		}
	}
}
