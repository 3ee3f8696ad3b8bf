using System;
using AudioSystem;
using Renbevan.MenuSystem;
using Sirenix.OdinInspector;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UniRx;

namespace Menus
{
	/// <summary>
	/// Asks the player a yes or no question, with an optional price. Internal_Show fills in the
	/// text and price and returns the first button click, true for yes and false for no, playing
	/// the matching sound. The observable variants open the menu on subscription, pass the answer
	/// to the subscriber and then close the menu. Show wraps this with a callback.
	/// </summary>
	public class YesNoDialogMenu : Menu<YesNoDialogMenu>
	{
		[SerializeField] private TextMeshProUGUI messageText;

		[Title("Actions")]
		[SerializeField] private Button yesButton = null;
		[SerializeField] private Button noButton = null;

		[Title("Audio")]
		[SerializeField] private AudioGroup yesSound;
		[SerializeField] private AudioGroup noSound;

		[Title("Optinal Show Price")]
		[SerializeField] private GameObject itemPriceContainer = null;
		[SerializeField] private TextMeshProUGUI itemPriceText = null;

		public static void Show(string message, Action<bool> resultCallback)
		{
			Open();
			// AddTo ties the callback subscription to the menu instance's lifetime.
			ShowAsObservable(message).Subscribe(resultCallback).AddTo(instance);
		}

		public static IObservable<bool> ShowAsObservable(string message)
		{
			return Observable.Create<bool>(observer =>
			{
				Open();
				return instance
					.Internal_Show(message, false, 0)
					.Do(observer)
					.Subscribe(_ => Close());
			});
		}

		public static IObservable<bool> ShowWithPriceAsObservable(string message, int price)
		{
			return Observable.Create<bool>(observer =>
			{
				Open();
				return instance
					.Internal_Show(message, true, price)
					.Do(observer)
					.Subscribe(_ => Close());
			});
		}
		
		private IObservable<bool> Internal_Show(string message, bool showPrice, int price)
		{
			messageText.text = message;

			// Plain questions hide the price container, and the price text is only written when
			// the container is shown.
			itemPriceContainer.SetActive(showPrice);
			if (showPrice)
			{
				itemPriceText.text = price.ToString();
			}
			
			var yesClickObservable = yesButton.OnClickAsObservable().Select(_ => true);
			var noClickObservable = noButton.OnClickAsObservable().Select(_ => false);
			
			return yesClickObservable.Merge(noClickObservable)
				.Do(isYes => (isYes ? yesSound : noSound).Play())
				.Take(1);
		}

		/// <summary>
		/// Overridden with an empty body, so back presses do nothing in this menu.
		/// </summary>
		public override void OnBackPressed() { }
	}
}
