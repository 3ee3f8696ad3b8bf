/*
 * Shows an error message in a menu that its close button dismisses. Show opens it and sets the
 * text. ShowAsObservable does the same on subscription and then sends the menu's closed
 * notifications to the subscriber.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UniRx;

using Renbevan.MenuSystem;

namespace Menus
{
	public class ErrorMenu : Menu<ErrorMenu>
	{
		[SerializeField] private TextMeshProUGUI errorMessageText;
		[SerializeField] private Button closeButton;

		private void Start()
		{
			closeButton.onClick.AddListener(Close);
		}

		public static void Show(string errorMessage)
		{
			Open();
			instance.errorMessageText.text = errorMessage;
		}

		public static IObservable<Unit> ShowAsObservable(string errorMessage)
		{
			return Observable.Create<Unit>(observer =>
			{
				Open();
				instance.errorMessageText.text = errorMessage;
				
				// Nothing opens until someone subscribes, and disposing the returned subscription
				// stops the closed notifications from being forwarded.
				return instance.OnClosedAsObservable().Subscribe(observer);
			});
		}
	}
}
