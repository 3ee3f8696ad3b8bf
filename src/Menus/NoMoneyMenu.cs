/*
 * Tells the player they lack money, and its button closes this menu and opens the store menu.
 */
using UnityEngine;
using UnityEngine.UI;

using Renbevan.MenuSystem;
using Newtonsoft.Json;

namespace Menus
{
	public class NoMoneyMenu : Menu<NoMoneyMenu>
	{
		[SerializeField] private Button openStoreButton;

		private void Start()
		{
			openStoreButton.onClick.AddListener(() =>
			{
				Close();
				StoreMenu.Show();
			});
		}

		public static void Show()
		{
			Open();
		}
	}
}
