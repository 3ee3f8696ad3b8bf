/*
 * Shows a text message that the menu closes by itself three seconds after its Start runs.
 */
using System.Collections;
using Renbevan.MenuSystem;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Menus
{
	public class SimpleNotificationMenu : Menu<SimpleNotificationMenu>
	{
		[SerializeField] private TextMeshProUGUI messageText;
		
		private IEnumerator Start()
		{
			yield return new WaitForSeconds(3);
			Close();
		}

		public static void Show(string message)
		{
			Open();
			instance.messageText.text = message;
		}
	}
}
